using System.Linq;
using Modules.Core.Infrastructure;
using ViewModels.Contents.Base;
using UnityEngine;


namespace Views.Base
{
  /// <summary>
  ///   <para>
  ///     Class representing a view in the application.
  ///   </para>
  ///   <para>
  ///     This abstract class can be inherited by subclasses in order to add new 
  ///     Views into the application. View objects update and show information
  ///     about a specific ViewModel, and these ViewModels contain data for
  ///     all the different states of what is being shown.
  ///   </para>
  ///   <para>
  ///     All View's methods have a default definition in order to decrease
  ///     code clutter for child-View definitions, allowing to take advantage
  ///     of only overriding the methods being used. All methods could be
  ///     overrided in any subclass if need be.
  ///   </para>
  /// </summary>
  public abstract class View : MonoBehaviour
  {
    /// <summary>
    /// Starts as the shared empty model, so a view that was never initialised stays hidden and
    /// skips every virtual hook.
    /// </summary>
    protected ViewModel ViewModel { get; private set; } = ViewModel.Empty;


    /// <summary>
    /// Sets the model, subscribes, shows the view only if the model is non-empty, then fills it.
    /// Subscribing comes first so an empty model can still announce its replacement.
    /// </summary>
    public void InitView(ViewModel viewModel, bool isRegisterHandlers = true)
    {
      ViewModel = viewModel;
      RegisterHandlersForViewModel(ViewModel, isRegisterHandlers);
      gameObject.SetActive(!ViewModel.IsEmpty);

      if (!ViewModel.IsEmpty)
        InitViewFromViewModel(ViewModel);
    }
    public void StartView()
    {
      if (!ViewModel.IsEmpty)
        StartViewFromViewModel(ViewModel);
    }
    public void DestroyView()
    {
      UnRegisterHandlersForViewModel(ViewModel);

      if (!ViewModel.IsEmpty)
        DestroyViewFromViewModel(ViewModel);
    }


    // Update
    void UpdateView()
    {
      gameObject.SetActive(!ViewModel.IsEmpty);

      if (!ViewModel.IsEmpty)
        UpdateViewFromViewModel(ViewModel);
    }
    /// <summary>
    /// Order matters: DestroyView unsubscribes from the old model before InitView subscribes to the
    /// new one, so one event never reaches this view twice.
    /// </summary>
    void ChangeView(ViewModel viewModel)
    {
      DestroyView();
      InitView(viewModel);
      StartView();
    }
    void RegisterHandlersForViewModel(ViewModel viewModel, bool isRegisterHandlers)
    {
      // An empty model only needs ViewModelChanged, so the view can swap in real content later. It
      // has no update or handler registration of its own.
      if (viewModel.IsEmpty)
      {
        if (isRegisterHandlers)
        {
          viewModel.ViewModelChanged += ChangeView;
        }
      }
      else
      {
        if (isRegisterHandlers)
        {
          viewModel.ViewModelChanged += ChangeView;
          viewModel.ViewModelUpdated += UpdateView;
          viewModel.RegisterHandlers();
        }
        else
        {
          // With registration turned off, only updates are heard. The model's own handlers and
          // ChangeView are left alone.
          viewModel.ViewModelUpdated += UpdateView;
        }
      }
    }
    void UnRegisterHandlersForViewModel(ViewModel viewModel)
    {
      if (viewModel.IsEmpty)
      {
        // Removing a handler that was never added is a no-op for C# events, so this also fits
        // views built with registration turned off.
        viewModel.ViewModelChanged -= ChangeView;
      }
      else
      {
        viewModel.ViewModelUpdated -= UpdateView;
        viewModel.ViewModelChanged -= ChangeView;
        viewModel.UnRegisterHandlers();
      }
    }


    // Virtual methods
    /// Initializes View with data from its ViewModel.
    protected virtual void InitViewFromViewModel(ViewModel viewModel) { }

    /// Shows View after initialization from its ViewModel.
    protected virtual void StartViewFromViewModel(ViewModel viewModel) { }

    /// Updates View considering data from its ViewModel.
    protected virtual void UpdateViewFromViewModel(ViewModel viewModel) { }

    /// Command for destruction of View according to its ViewModel.
    protected virtual void DestroyViewFromViewModel(ViewModel viewModel) { }
  }
}
