/*
 * Shows a true/false dialog with a random arithmetic question. It passes callbackAction with the
 * correct result and a tip action with a smaller wrong result as the two choices. The wrong choice
 * shows a localized tip, which then runs wrongAction.
 */
using I2.Loc;
using TMPro;
using UnityEngine.Events;
using static Modal;

public class ParentalGateManager : Singleton<ParentalGateManager>
{
    public void ShowParentalGate(UnityAction callbackAction, UnityAction wrongAction = null)
    {
        // Range's int upper bound is exclusive: ans1 is 1 to 9, and ans2 and ans3 are 1 to 14.
        int ans1 = UnityEngine.Random.Range(1, 10);
        int ans2 = UnityEngine.Random.Range(1, 15);
        int ans3 = UnityEngine.Random.Range(1, 15);

        int correctAnswer = (ans1 + ans2) * ans3;

        // Always 1 to 11 below the correct value, so it never matches. For example, 3, 5 and 2
        // give 16, shown as "( 5 + 3 ) x 2 = ?", with a wrong choice between 5 and 15.
        int unCorrectAnswer = correctAnswer - UnityEngine.Random.Range(1,12);

        string question = string.Format("( {0} + {1} ) x {2} = ?", ans2.ToString(), ans1.ToString(), ans3.ToString());

        UnityAction unCorrectCallback = delegate {
            Singleton<ModalFactory>.Instance.ShowTip(
                message: ScriptLocalization.Get("ParentalGate/Tip/IncorrectAnswer"), 
                action: wrongAction, 
                null, 
                messageAlignment: TextAlignmentOptions.TopLeft
            );
        };

        Singleton<ModalFactory>.Instance.ShowConfirm(
            ConfirmType.TrueFalse, 
            string.Format("{0}\n\n{1}", ScriptLocalization.Get("ParentalGate/Tip/AnswerQuestion"), question), 
            callbackAction, 
            unCorrectCallback, 
            correctAnswer.ToString(), 
            unCorrectAnswer.ToString(),
            TextAlignmentOptions.Center, 
            "#5ADB00", 
            "#FF4D00"
        );
    }
}
