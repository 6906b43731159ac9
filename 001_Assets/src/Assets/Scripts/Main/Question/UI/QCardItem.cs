/*
 * One question card entry. It shows the question's order number and swaps between selected and
 * unselected sprites. After an answer it moves to the answered sprite pair and colour, and after
 * grading it shows a correct, wrong or pending mark. Clicking it closes the card and selects that
 * question in PanelExam.
 */
using System;
using CSharpFunctionalExtensions;
using UnityEngine;
using UnityEngine.UI;

public class QCardItem : MonoBehaviour {
  #region Inspector

  public Button btnSelect;
  public Image imgResult;
  public Sprite spriteNormal;
  public Sprite spritePressed;
  public Sprite spriteSelectedNormal;
  public Sprite spriteSelectedPressed;
  public Sprite spriteCorrect;
  public Sprite spriteWrong;
  public Sprite spritePending;
  public Sprite spriteSelected;
  public Sprite spriteUnselected;
  public Color colorAnswered;
  public Color colorUnanswered;
  public Text txtOrder;
  #endregion
  #region Private Fields
  public int qId;
  #endregion

  #region Public Methods
  /// <summary>
  /// Resets the item to the unanswered sprites and colour and hides any result mark before showing
  /// the id's order number.
  /// </summary>
  public void SetQuestion(int id, int odr) {
    InitItem();
    gameObject.SetActive(true);
    qId = id;
    txtOrder.text = odr.ToString();
    imgResult.gameObject.SetActive(false);
  }

  public void SetIsCorrect(bool isCorrect, bool isPending = false) {
    imgResult.gameObject.SetActive(true);
    if (isPending) {
      imgResult.sprite = spritePending;
    } else {
      imgResult.sprite = isCorrect ? spriteCorrect : spriteWrong;
    }
  }

  public void Select() {
    btnSelect.image.sprite = spriteSelected;
  }

  public void Unselect() {
    btnSelect.image.sprite = spriteUnselected;
  }

  /// <summary>
  /// Changes which sprites Select and Unselect apply, so the item keeps its answered look through
  /// later selections; it shows the unselected answered sprite at once.
  /// </summary>
  public void SetAnswered() {
    spriteSelected = spriteSelectedPressed;
    spriteUnselected = spritePressed;
    btnSelect.image.sprite = spriteUnselected;
    txtOrder.color = colorAnswered;
  }
  #endregion

  #region Utility
  void InitItem() {
    spriteSelected = spriteSelectedNormal;
    spriteUnselected = spriteNormal;
    txtOrder.color = colorUnanswered;
    SetListener();
  }

  void SetListener() {
    btnSelect.onClick.AddListener(async () => {
      // After half a second it deselects every card item, highlights this one, closes the card and
      // selects the question in PanelExam.
      await UniRx.Async.UniTask.Delay(TimeSpan.FromSeconds(0.5));
      Singleton<PanelQCard>.Instance.DeselectAllIndicators();
      Select();
      Singleton<PanelQCard>.Instance.Hide();
      Singleton<QuestionView>.Instance.panelExam.SelectAndMovetoIndicator(qId);
    });
  }

  #endregion
}
