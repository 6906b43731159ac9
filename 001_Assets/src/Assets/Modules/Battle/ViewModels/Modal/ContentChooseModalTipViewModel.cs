/*
 * Backs a one-button tip modal whose label and optional follow-up command come from the shown
 * ModalTipContent. Pressing OK runs the follow-up first and then hides the modal.
 */
using Modules.Core.Infrastructure;

namespace ViewModels.Contents.ContentChoose.Modal
{
    public sealed class ContentChooseModalTipViewModel : Base.ContentChooseModalBaseViewModel<ContentChooseModalTipViewModel.ModalTipContent>
    {
        public class ModalTipContent : Content
        {
            public string OkButtonText;

            public Command AfterOkCommand;
        }

        public string OkButtonText => ModalContent.OkButtonText;

        public Command OkCommand { get; }

        public ContentChooseModalTipViewModel()
        {
            OkCommand = new Command(Ok);
        }

        private void Ok()
        {
            // The null-conditional call lets a tip shown without a follow-up simply close.
            ModalContent.AfterOkCommand?.CheckExecute();
            HideCommand.CheckExecute();
        }
    }
}
