/*
 * Fills a card page's fixed set of items with a chunk of question ids and hides the unused items.
 * It passes lookups, graded results and answered state on to those items.
 */
using CSharpFunctionalExtensions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class QCardPage : MonoBehaviour {
  #region Inspector
  public Button btnClose;
  public List<QCardItem> qCardItems;
  public List<int> questionIds;
  bool _isInitialized;
  #endregion

  #region Public Methods
  /// <summary>
  /// Item i gets id qList[i] and number startOrder+i, so a start of 16 numbers the first item 16.
  /// Items past the end of the list are hidden, and ids beyond the item count are not shown.
  /// </summary>
  public void SetQuestions(List<int> qList, int startOrder) {
    Initialize();
    questionIds = qList;

    for (var i = 0; i < qCardItems.Count; ++i) {
      if (i < questionIds.Count) {
        qCardItems[i].gameObject.SetActive(true);
        qCardItems[i].SetQuestion(questionIds[i], i + startOrder);
      } else {
        qCardItems[i].gameObject.SetActive(false);
      }
    }
  }

  public QCardItem GetItemById(int qId) {
    return qCardItems.FirstOrDefault(q => q.qId == qId);
  }

  public void SetExamResults(ExamResult result) {
    foreach (var qr in result.questionResults) {
      // Results for questions on other pages match no item here and are skipped.
      var qCardItem = qCardItems.FirstOrDefault(qc => qc.qId == qr.questionId);
      if (qCardItem != null) {
        qCardItem.SetIsCorrect(qr.isCorrect, qr.isPending);
      }
    }
  }

  public void SetAllAnswered() {
    qCardItems.ForEach(q => q.SetAnswered());
  }
  #endregion

  #region Utility
  void Initialize() {
    // The close listener is added only on the first call.
    if (_isInitialized) {
      return;
    }
    AddListeners();
    _isInitialized = true;
  }

  void AddListeners() {
    btnClose.onClick.AddListener(() => Singleton<PanelQCard>.Instance.Hide());
  }

  #endregion
}
