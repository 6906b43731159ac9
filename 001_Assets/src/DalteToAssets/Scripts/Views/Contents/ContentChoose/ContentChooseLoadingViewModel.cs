/*
 * Exposes the loading flags of the shared content-choose state, and asks its view to refresh only
 * when a state change marks loading as changed.
 */
using Modules.Core.Infrastructure;
using ViewModels.Contents.Base;


namespace ViewModels.Contents.ContentChoose
{
  public class ContentChooseLoadingViewModel : ContentChooseBaseViewModel
  {
    public bool IsLoading => State.IsLoading;
    public bool HasLoadingBackground => State.HasLoadingBackground;


    [ContentChooseViewModelStateChangedHandler]
    void OnStateChanges(ContentChooseViewModelState newState)
    {
      if (newState.Changes.IsLoadingChanged)
        NotifyViewModelUpdated();
    }
  }
}
