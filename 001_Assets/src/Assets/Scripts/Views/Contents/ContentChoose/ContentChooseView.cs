/*
 * Ties the ContentChoose view model to the scene: each enable makes a fresh one and starts it, and
 * each disable destroys it. What InitViewFromViewModel subscribes, DestroyViewFromViewModel
 * unsubscribes, and both child views are initialised, started and destroyed together with this
 * one. The loading, confirm and tip view models only raise ViewModelUpdated. The handlers read
 * their state and make ModalFactory calls whose buttons run the view models' commands.
 */
using UnityEngine;
using UnityEngine.UI;
using ViewModels.Contents.ContentChoose;
using ViewModels.Contents.ContentChoose.Modal;
using Views.Base;

namespace Views.Contents.ContentChoose
{
    /// The ContentChoose screen's root: each time the screen is shown it makes the screen's view model, hands its parts
    /// to the child views and loads the contents; its modals and loading are shown through the game's ModalFactory.
    public sealed class ContentChooseView : View
    {
        [SerializeField] private ContentsScrollNavigationView contentsScrollNavigationView;
        [SerializeField] private DoingChaptersView doingChaptersView;
        [SerializeField] private Button btnBack;

        /// <summary>
        /// Casts the base ViewModel; the three sub-view-model properties read through it on every
        /// use.
        /// </summary>
        private ContentChooseViewModel ContentChooseViewModel => (ContentChooseViewModel) ViewModel;
        private ContentChooseLoadingViewModel LoadingViewModel => (ContentChooseLoadingViewModel) ContentChooseViewModel.ContentChooseLoadingViewModel;
        private ContentChooseModalConfirmViewModel ConfirmViewModel => (ContentChooseModalConfirmViewModel) ContentChooseViewModel.ContentChooseModalConfirmViewModel;
        private ContentChooseModalTipViewModel TipViewModel => (ContentChooseModalTipViewModel) ContentChooseViewModel.ContentChooseModalTipViewModel;
        private static ModalFactory ModalFactory => Singleton<ModalFactory>.Instance;

        private void Awake()
        {
            // Added once, but the lambda reads ContentChooseViewModel at click time, so it reaches
            // whichever view model the current enable made.
            btnBack.onClick.AddListener(() => ContentChooseViewModel.CheckGoBackCommand.CheckExecute());
        }

        private void OnEnable()
        {
            // A new view model on every enable, so no state carries over from an earlier showing.
            InitView(new ContentChooseViewModel());
            StartView();
        }

        private void OnDisable()
        {
            DestroyView();
        }

        protected override void InitViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            contentsScrollNavigationView.InitView(ContentChooseViewModel.ContentsScrollNavigationViewModel);
            doingChaptersView.InitView(ContentChooseViewModel.DoingChaptersViewModel);
            // Paired with UnRegisterHandlers in DestroyViewFromViewModel.
            LoadingViewModel.RegisterHandlers();
            // Each subscription has a matching removal on destroy; keeping the pairs matched stops
            // discarded view models from calling into this view.
            LoadingViewModel.ViewModelUpdated += HandleLoadingUpdated;
            ConfirmViewModel.ViewModelUpdated += HandleConfirmUpdated;
            TipViewModel.ViewModelUpdated += HandleTipUpdated;
            ContentChooseViewModel.OnGoBack += HandleGoBack;
        }

        protected override void StartViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            contentsScrollNavigationView.StartView();
            doingChaptersView.StartView();
            // Contents start loading only after both child views have started.
            ContentChooseViewModel.LoadContentsCommand.CheckExecute();
        }

        protected override void DestroyViewFromViewModel(Modules.Core.Infrastructure.ViewModel viewModel)
        {
            contentsScrollNavigationView.DestroyView();
            doingChaptersView.DestroyView();
            LoadingViewModel.UnRegisterHandlers();
            LoadingViewModel.ViewModelUpdated -= HandleLoadingUpdated;
            ConfirmViewModel.ViewModelUpdated -= HandleConfirmUpdated;
            TipViewModel.ViewModelUpdated -= HandleTipUpdated;
            ContentChooseViewModel.OnGoBack -= HandleGoBack;
        }

        private void HandleLoadingUpdated()
        {
            // Each update shows or hides the loading modal from IsLoading, and the background
            // follows HasLoadingBackground.
            if (LoadingViewModel.IsLoading)
                ModalFactory.ShowLoadingModal(LoadingViewModel.HasLoadingBackground ? ModalFactory.HasBackground.Yes : ModalFactory.HasBackground.No);
            else
                ModalFactory.HideLoadingModal();
        }

        private void HandleConfirmUpdated()
        {
            var confirm = ConfirmViewModel;
            // Updates while not showing are ignored; this handler never hides a confirm.
            if (!confirm.IsShowing)
                return;
            // The checkbox variant passes the checkbox state on to the confirm or decline command.
            if (confirm.IsCheckUnderstood)
                ModalFactory.ShowConfirmWithUnderstoodCheck(Modal.ConfirmType.YesNo, confirm.Message,
                    isChecked => confirm.ConfirmWithUnderstoodCheckCommand.CheckExecute(isChecked),
                    isChecked => confirm.DeclineWithUnderstoodCheckCommand.CheckExecute(isChecked),
                    confirm.ConfirmButtonText, confirm.DeclineButtonText);
            else
                ModalFactory.ShowConfirm(Modal.ConfirmType.YesNo, confirm.Message,
                    () => confirm.ConfirmCommand.CheckExecute(), () => confirm.DeclineCommand.CheckExecute(),
                    confirm.ConfirmButtonText, confirm.DeclineButtonText);
        }

        private void HandleTipUpdated()
        {
            // Shows the tip only; it is never hidden from here.
            if (TipViewModel.IsShowing)
                ModalFactory.ShowTip(TipViewModel.Message, () => TipViewModel.OkCommand.CheckExecute(), TipViewModel.OkButtonText);
        }

        private void HandleGoBack()
        {
            // Leaving goes through the scene controller's back navigation.
            Singleton<ScenesController>.Instance.BackToPreviousScreen();
        }
    }
}
