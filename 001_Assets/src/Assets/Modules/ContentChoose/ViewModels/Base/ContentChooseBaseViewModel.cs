/*
 * Gives content-choose view models one shared loading state plus helpers for commands and
 * analytics. LoadingAction marks the state as loading while an async action runs, then marks it
 * not loading again. StateManager keeps each new state in the static State and publishes it
 * through DomainEventHandler. Because State is static, every derived view model reads and writes
 * the same value.
 */
using System;
using Controllers.Contents;
using Modules.Core.Domain.Events;
using Modules.Core.Infrastructure;
using UniRx.Async;
using ViewModels.Contents.ContentChoose.Modal;

namespace ViewModels.Contents.Base
{
    /// Base of the content-choose view models: they share one ContentChoose (kept by the repository) and one state.
    public abstract class ContentChooseBaseViewModel : ViewModel
    {
        /// <summary>
        /// Starts as InitialState, whose Changes reports IsLoadingChanged true because it has no
        /// previous state. The private setter means only this class and its nested StateManager
        /// replace it.
        /// </summary>
        protected static ContentChooseViewModelState State { get; private set; } = ContentChooseViewModelState.InitialState;

        /// <summary>
        /// Fetched from the repository on every read; it is not cached here.
        /// </summary>
        protected Models.Contents.ContentChoose ContentChoose => ContentChooseRepository.GetContentChoose();
        protected ContentChooseController ContentChooseController { get; } = new ContentChooseController();
        protected ContentChooseRepository ContentChooseRepository { get; } = new ContentChooseRepository();
        protected ContentChooseModalsViewModal Modals => ContentChooseModalsViewModal.Instance;

        /// <summary>
        /// isBackgroundLoading becomes HasLoadingBackground. The finally block resets both flags
        /// even when the action throws, and the exception still reaches the caller.
        /// </summary>
        protected async UniTask LoadingAction(Func<UniTask> action, bool isBackgroundLoading = false)
        {
            StateManager.UpdateState(new ContentChooseViewModelState(true, isBackgroundLoading));
            try
            {
                await action();
            }
            finally
            {
                StateManager.UpdateState(new ContentChooseViewModelState(false, false));
            }
        }

        /// <summary>
        /// Runs the command's guard first; when the guard refuses, the returned task completes
        /// without running the body.
        /// </summary>
        protected UniTask ExecuteCommand(Command command) => command.CheckExecuteAsync();

        protected void LogAnalyticsEvent(IAnalyticsLog analyticsLog, AnalyticsLoggerConfig loggerConfig = null) =>
            Singleton<AnalyticsManager>.Instance.Log(analyticsLog, loggerConfig);

        protected static class StateManager
        {
            /// Keeps the new state (with its changes from the old one) and hands it to the [ContentChooseViewModelStateChangedHandler] methods.
            public static void UpdateState(ContentChooseViewModelState newState)
            {
                // Built against the current State, so Changes compares old and new IsLoading; for
                // example, old false and new true gives IsLoadingChanged true.
                State = new ContentChooseViewModelState(newState.IsLoading, newState.HasLoadingBackground, State);
                // Published after State is replaced, so a handler that reads State sees the new
                // value.
                DomainEventHandler.Publish(State);
            }
        }
    }
}
