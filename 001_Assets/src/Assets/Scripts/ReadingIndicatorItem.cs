/*
 * Drives one numbered indicator in a reading question strip. It works either in normal mode, keyed
 * by a ReadingSubQuestionPair, or in exam mode, keyed by a question id. The last SetQuestion or
 * SetExamQuestion call chooses the mode and the click listener. Select fires that listener and
 * shows the "chosen" background, and Deselect shows the "general" one. SetIsAnswered and
 * SetIsUnAnswered swap which sprites those two use. A separate answer image shows correct, wrong
 * or pending.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ReadingIndicatorItem : MonoBehaviour
{
    public Image imgBackground;
    public Image imgAnswer;
    public Text txtNumber;
    public Sprite spriteGeneral;
    public Sprite spriteChosen;
    public Sprite spriteCorrect;
    public Sprite spriteWrong;
    public Sprite spritePending;

    [FormerlySerializedAs("spriteAnswerd")]
    public Sprite spriteAnswered;
    [FormerlySerializedAs("spriteAnswerdChosen")]
    public Sprite spriteAnsweredChosen;
    [FormerlySerializedAs("spriteUnAnswerd")]
    public Sprite spriteUnAnswered;
    [FormerlySerializedAs("spriteUnAnswerdChosen")]
    public Sprite spriteUnAnsweredChosen;

    public Color colorUnanswered;
    public Color colorAnswered;

    // Exam
    [FormerlySerializedAs("questionID")]
    public int questionId = -1;

    public ReadingSubQuestionPair questionPair;

    private QuestionView _questionView;
    private PanelQuestionReading _readingPanel;
    private WebViewObj _targetWebview;

    /// <summary>
    /// Chooses which event Select raises: the pair listener when false, the exam id listener when
    /// true.
    /// </summary>
    private bool _isExam;
    private bool _isClickable = true;

    private int _index;

    private event ReadingIndicatorPage.OnIndicatorClickListener OnEmmiIndicatorClick;
    private event ReadingIndicatorPage.OnExamIndicatorClickListener OnEmmiExamIndicatorClick;

    private void Start()
    {
        DebugAssert();
    }

    public void SetIsCorrect(bool isCorrect, bool isPending = false)
    {
        imgAnswer.gameObject.SetActive(true);

        // Pending overrides the correctness flag, so SetIsCorrect(true, true) shows the pending
        // sprite.
        if (isPending)
        {
            imgAnswer.sprite = spritePending;
        }
        else
        {
            imgAnswer.sprite = isCorrect ? spriteCorrect : spriteWrong;
        }
    }

    public void SetIsAnswered()
    {
        // Only the sprite fields change here, not imgBackground, so the new look appears at the
        // next Select or Deselect.
        spriteGeneral = spriteAnswered;
        spriteChosen = spriteAnsweredChosen;
        txtNumber.color = colorAnswered;
    }

    public void SetIsUnAnswered()
    {
        spriteGeneral = spriteUnAnswered;
        spriteChosen = spriteUnAnsweredChosen;
        txtNumber.color = colorUnanswered;
    }

    private void DebugAssert()
    {
    }

    public void SetQuestion(ReadingSubQuestionPair pair, int index,
        ReadingIndicatorPage.OnIndicatorClickListener listener)
    {
        _isExam = false;
        OnEmmiIndicatorClick = listener;
        gameObject.SetActive(true);
        questionPair = pair;
        _index = index;
        // The displayed number is the index passed in, not derived from the pair.
        txtNumber.text = _index.ToString();
    }

    public void SetExamQuestion(int qId, int index, ReadingIndicatorPage.OnExamIndicatorClickListener listener)
    {
        _isExam = true;
        OnEmmiExamIndicatorClick = listener;
        gameObject.SetActive(true);
        questionId = qId;
        _index = index;
        txtNumber.text = _index.ToString();
    }

    public void ItemClick()
    {
        // Only user clicks through ItemClick respect _isClickable. Calling Select directly always
        // fires the listener.
        if (!_isClickable)
        {
            return;
        }

        Select();
    }

    public void ShowCorrectOrWrong(bool flag)
    {
        imgAnswer.sprite = flag ? spriteCorrect : spriteWrong;
        imgAnswer.gameObject.SetActive(true);
    }

    public void Deselect()
    {
        imgBackground.sprite = spriteGeneral;
    }

    public void Select()
    {
        // Only the listener for the current mode fires, and a missing listener is skipped. The
        // background still changes either way.
        if (!_isExam && OnEmmiIndicatorClick != null)
        {
            OnEmmiIndicatorClick(questionPair);
        }

        if (_isExam && OnEmmiExamIndicatorClick != null)
        {
            OnEmmiExamIndicatorClick(questionId);
        }

        imgBackground.sprite = spriteChosen;
    }

    public void SetClickable(bool isClickable)
    {
        _isClickable = isClickable;
    }
}
