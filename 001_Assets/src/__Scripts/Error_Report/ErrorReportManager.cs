/*
 * Sends error reports to the server as PUT requests, each carrying the question id, a message, the
 * device info from AppSystemInfo and a list of error type ids.
 */
using System;
using UniRx.Async;
using System.Collections.Generic;
using System.Linq;
using Valderix.Service.Requests;
using Valderix.Service.Response;
using Valderix.Exceptions;

public class ErrorReportManager : Singleton<ErrorReportManager>
{
    public async UniTask<ServerResponse> SubmitErrorReport(int qid, int[] errorTypeIds, string content)
    {
        var request = APIErrorReport.ErrorReport(qid, content, AppSystemInfo.InfoData, errorTypeIds.ToList());
        return await RequestManager.Instance.DoPutQueryAsync(request);
    }

    public async void SubmitLoadQuestionErrorReport(int qid)
    {
        // Non-positive ids are dropped without any request; as async void, callers cannot await
        // this or observe a failed PUT.
        if (qid <= 0)
        {
            return;
        }
        var content = string.Format("App cannot load question, image not found 403 error? (qid = {0})", qid);
        var request = APIErrorReport.ErrorReport(qid, content, AppSystemInfo.InfoData, new List<int> { 1 });
        await RequestManager.Instance.DoPutQueryAsync(request);
    }
}
