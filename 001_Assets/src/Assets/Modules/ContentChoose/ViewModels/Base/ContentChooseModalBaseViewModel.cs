/*
 * Base for modal view models that show a content object carrying a message. ShowCommand stores the
 * content and sets IsShowing, HideCommand clears IsShowing, and both then raise ViewModelUpdated.
 */
using Modules.Core.Infrastructure;

namespace ViewModels.Contents.Base
{
    /// <summary>
    /// T must derive from the nested Content class, so a subclass can pass its own Content subtype
    /// with extra fields.
    /// </summary>
    public abstract class ContentChooseModalBaseViewModel<T> : ViewModel where T : ContentChooseModalBaseViewModel<T>.Content
    {
        public class Content
        {
            public string Message;
        }

        public bool IsShowing { get; private set; }
        /// <summary>
        /// Null before the first Show, or when Show was given null.
        /// </summary>
        public string Message => ModalContent?.Message;

        public Command<T> ShowCommand { get; }
        public Command HideCommand { get; }

        protected T ModalContent { get; private set; }

        protected ContentChooseModalBaseViewModel()
        {
            ShowCommand = new Command<T>(Show);
            // Hide runs only while showing. ModalContent is kept after hiding, so Message still
            // returns the last message.
            HideCommand = new Command(() => IsShowing, Hide);
        }

        private void Show(T content)
        {
            ModalContent = content;
            IsShowing = true;
            NotifyViewModelUpdated();
        }

        private void Hide()
        {
            IsShowing = false;
            NotifyViewModelUpdated();
        }
    }
}
