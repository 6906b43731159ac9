/*
 * Runs batches of PagamoTask work through a single PagamoTaskExecuter component, created on this
 * object in Awake, and turns failures into error reports and tip modals. RunTasks sets the
 * executer's loading-modal options for each call, registers the task and awaits execution. Any
 * exception is passed to OnExecuteTasksFailed, which reads the _showExceptionTip flag stored by
 * the same call.
 */
using System;
using Valderix;
using Valderix.Exceptions;
using UniRx.Async;
using I2.Loc;
using UnityEngine;

public class GlobalTaskExecuter : Singleton<GlobalTaskExecuter>
{

    private const bool ShowLoadingProgressModal = false;

    private PagamoTaskExecuter _pagamoTaskExecuter;

    private bool _showExceptionTip = true;

    private void Awake()
    {
        _pagamoTaskExecuter = CreateInitTaskExecuter(ShowLoadingProgressModal);
    }

    public async UniTask RunTasks(PagamoTask tasks, bool showLoadingProgressModal = false,
        string loadingProgressDescription = "", bool showExceptionTip = true, bool fullProgressOnException = false)
    {
        SetupLoadingProgressModal(showLoadingProgressModal, loadingProgressDescription, fullProgressOnException);
        // Stored in a field rather than passed along, so a later RunTasks call overwrites the
        // value that an earlier, still running call will use on failure.
        _showExceptionTip = showExceptionTip;
        // If the executer is already running, the task goes to its waiting queue and ExecuteTasks
        // returns at once after setting a continue flag. In that case this await finishes before
        // the task has run.
        _pagamoTaskExecuter.RegisterTask(tasks);
        try
        {
            await _pagamoTaskExecuter.ExecuteTasks();
        }
        catch (Exception err)
        {
            OnExecuteTasksFailed(err);
        }
    }

    private PagamoTaskExecuter CreateInitTaskExecuter(bool showLoadingProgressModal)
    {
        return new PagamoTaskExecuterBuilder(gameObject)
            .SetShowLoadingProgressModal(showLoadingProgressModal)
            .Build();
    }

    private void SetupLoadingProgressModal(bool showLoadingProgressModal, string loadingProgressDescription,
        bool fullProgressOnException)
    {
        if (_pagamoTaskExecuter == null)
            return;
        _pagamoTaskExecuter.ShowLoadingProgressModal = showLoadingProgressModal;
        _pagamoTaskExecuter.LoadingProgressDescription = loadingProgressDescription;
        _pagamoTaskExecuter.FullProgressOnException = fullProgressOnException;
    }

    private void OnExecuteTasksFailed(Exception err)
    {
        // Every failure is reported, whichever branch follows.
        Singleton<ErrorManager>.Instance.ReportExceptionError(err);
        if (_showExceptionTip)
        {
            // A NullReferenceException shows a localized generic tip instead of its own message.
            var tipMsg = err is NullReferenceException ? ScriptLocalization.Get("Error/NullReferenceTip") : err.Message;
            if (err is IPagamoTaskException pagamoTaskException)
            {
                if (pagamoTaskException.IsShowTip)
                {
                    // Closing the tip signs the account out.
                    Singleton<ModalFactory>.Instance.ShowTip(tipMsg,
                        () => { Singleton<AccountProviderManager>.Instance.SignOut(); });
                }
                else if (pagamoTaskException.IsRethrow)
                {
                    throw err;
                }
            }
            else
            {
                Singleton<ModalFactory>.Instance.ShowTip(tipMsg,
                    () => { Singleton<AccountProviderManager>.Instance.SignOut(); });
            }
        }
        else
        {
            // With tips turned off, the error goes back to the RunTasks caller after being
            // reported.
            throw err;
        }
    }
}
