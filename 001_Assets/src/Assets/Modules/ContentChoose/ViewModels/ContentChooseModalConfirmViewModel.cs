/*
 * Backs a two-choice confirm modal whose labels, mode and follow-up commands all come from the
 * ModalConfirmContent it is shown with. Plain confirm and decline each await their optional
 * follow-up and then ask the modal to hide. When IsCheckUnderstood is set, the view uses the
 * with-check commands instead. These pass the user's bool, a do-not-show-again flag, to the
 * matching follow-up, and they can run only in that mode.
 */
using Modules.Core.Infrastructure;

namespace ViewModels.Contents.ContentChoose.Modal
{
    public sealed class ContentChooseModalConfirmViewModel : Base.ContentChooseModalBaseViewModel<ContentChooseModalConfirmViewModel.ModalConfirmContent>
    {
        public class ModalConfirmContent : Content
        {
            /// <summary>
            /// Selects the variant: true enables the two with-check commands and routes the choice
            /// to the CheckUnderstood follow-ups.
            /// </summary>
            public bool IsCheckUnderstood;

            public string ConfirmButtonText;
            public string DeclineButtonText;

            public Command AfterConfirmCommand;
            public Command AfterDeclineCommand;

            public Command<bool> AfterConfirmCheckUnderstoodCommand;
            public Command<bool> AfterDeclineCheckUnderstoodCommand;
        }

        public bool IsCheckUnderstood => ModalContent.IsCheckUnderstood;

        public string ConfirmButtonText => ModalContent.ConfirmButtonText;
        public string DeclineButtonText => ModalContent.DeclineButtonText;

        /// <summary>
        /// A button appears only for a non-null, non-empty label, so leaving DeclineButtonText
        /// empty gives a single-button confirm.
        /// </summary>
        public bool HasConfirmButton => !string.IsNullOrEmpty(ConfirmButtonText);
        public bool HasDeclineButton => !string.IsNullOrEmpty(DeclineButtonText);

        private bool CanConfirmWithUnderstoodCheck => ModalContent.IsCheckUnderstood;
        private bool CanDeclineWithUnderstoodCheck => ModalContent.IsCheckUnderstood;

        public Command ConfirmCommand { get; }
        public Command DeclineCommand { get; }
        public Command<bool> ConfirmWithUnderstoodCheckCommand { get; }
        public Command<bool> DeclineWithUnderstoodCheckCommand { get; }

        public ContentChooseModalConfirmViewModel()
        {
            ConfirmCommand = new Command(Confirm);
            DeclineCommand = new Command(Decline);

            // The guard ignores the bool argument and reads only the current content, so these
            // commands are enabled or disabled for each modal as it is shown.
            ConfirmWithUnderstoodCheckCommand = new Command<bool>(_ => CanConfirmWithUnderstoodCheck,
                ConfirmWithUnderstoodCheck);
            DeclineWithUnderstoodCheckCommand = new Command<bool>(_ => CanDeclineWithUnderstoodCheck,
                DeclineWithUnderstoodCheck);
        }

        private async UniRx.Async.UniTask Confirm()
        {
            if (ModalContent.AfterConfirmCommand != null)
            {
                // Awaited, so the follow-up finishes before the modal is asked to hide; with no
                // follow-up the modal goes straight to hiding.
                await ModalContent.AfterConfirmCommand.CheckExecuteAsync();
            }
            HideCommand.CheckExecuteAsync();
        }

        private async UniRx.Async.UniTask Decline()
        {
            if (ModalContent.AfterDeclineCommand != null)
            {
                await ModalContent.AfterDeclineCommand.CheckExecuteAsync();
            }
            HideCommand.CheckExecuteAsync();
        }

        private async UniRx.Async.UniTask ConfirmWithUnderstoodCheck(bool isNotShowAgain)
        {
            if (ModalContent.AfterConfirmCheckUnderstoodCommand != null)
            {
                await ModalContent.AfterConfirmCheckUnderstoodCommand.CheckExecuteAsync(isNotShowAgain);
            }
            HideCommand.CheckExecuteAsync();
        }

        private async UniRx.Async.UniTask DeclineWithUnderstoodCheck(bool isNotShowAgain)
        {
            if (ModalContent.AfterDeclineCheckUnderstoodCommand != null)
            {
                await ModalContent.AfterDeclineCheckUnderstoodCommand.CheckExecuteAsync(isNotShowAgain);
            }
            HideCommand.CheckExecuteAsync();
        }
    }
}
