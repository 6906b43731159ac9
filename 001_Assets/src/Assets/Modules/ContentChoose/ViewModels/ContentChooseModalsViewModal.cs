/*
 * Holds one shared confirm modal and one shared tip modal behind a static Instance that is created
 * on first access. Every caller of Instance reuses the same two modal view models.
 */
using Modules.Core.Infrastructure;

namespace ViewModels.Contents.ContentChoose.Modal
{
    public sealed class ContentChooseModalsViewModal : ViewModel
    {
        private static ContentChooseModalsViewModal _instance;
        public static ContentChooseModalsViewModal Instance =>
            _instance ?? (_instance = new ContentChooseModalsViewModal());

        public ContentChooseModalConfirmViewModel Confirm { get; } = new ContentChooseModalConfirmViewModel();
        public ContentChooseModalTipViewModel Tip { get; } = new ContentChooseModalTipViewModel();
    }
}
