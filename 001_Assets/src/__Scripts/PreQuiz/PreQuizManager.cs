/*
 * Checks the server for a pending pre-quiz and submits its answers. CheckPreQuiz saves the quiz,
 * hides the loading modal, switches to the answer screen and returns true; it returns false when
 * CheckSkipPreQuiz matches the error, and otherwise shows a tip and rethrows.
 */
using System;
using System.Linq;
using UniRx.Async;
using Valderix.Models;
using Valderix.Service.Requests;
using Valderix.Service.Response;
using Valderix.Exceptions;

public class PreQuizManager : Singleton<PreQuizManager>
{
    private const string PreQuizNotFound = "PRE_QUIZ003";
    private const string PreQuizInRoom = "PRE_QUIZ002";

    public async UniTask<bool> CheckPreQuiz()
    {
        var request = APIMap.PreQuiz();
        try
        {
            var response = await RequestManager.Instance.DoQueryAsync(request);
            QuestionManager.Instance.SavePreQuiz(response.GetJsonData());
            // The loading modal is hidden only on this success path.
            ModalFactory.Instance.HideLoadingModal();
            ScenesController.Instance.SwitchScreen("MainMenu", "AnswerQuestion");
            return true;
        }
        catch (Exception e)
        {
            if (CheckSkipPreQuiz(e))
            {
                return false;
            }

            ModalFactory.Instance.ShowTip("CheckPreQuiz Error : " + e.Message);
            throw e;
        }
    }

    public async UniTask<ServerResponse> DoSubmitPreQuizAnswers(string[] answers)
    {
        var request = APIRooms.PreQuizSubmit(answers.ToList());
        return await RequestManager.Instance.DoQueryAsync(request);
    }

    /// <summary>
    /// Only a ResponseHasErrorException carrying one of the two codes counts; any other exception
    /// yields false and is rethrown by CheckPreQuiz.
    /// </summary>
    private static bool CheckSkipPreQuiz(Exception err)
    {
        if (err is ResponseHasErrorException)
        {
            var errResponse = (ResponseHasErrorException)err;
            return errResponse.ErrorCode == PreQuizNotFound || errResponse.ErrorCode == PreQuizInRoom;
        }

        return false;
    }
}
