/*
 * Base of view models. It exposes change events, a shared Empty placeholder, and calls that add or
 * remove the instance in DomainEventHandler's static registry.
 */
using System;
using Modules.Core.Domain.Events;

namespace Modules.Core.Infrastructure
{
    public abstract class ViewModel
    {
        /// <summary>
        /// One shared instance; IsEmpty compares against it by reference.
        /// </summary>
        public static ViewModel Empty { get; } = new EmptyViewModel();

        public bool IsEmpty => this == Empty;

        public event Action<ViewModel> ViewModelChanged;
        public event Action ViewModelUpdated;

        /// Lets this view model's [XxxHandler] methods receive the published events.
        public void RegisterHandlers() => DomainEventHandler.Register(this);

        /// <summary>
        /// The static registry keeps a reference to this view model until this is called.
        /// </summary>
        public void UnRegisterHandlers() => DomainEventHandler.UnRegister(this);

        protected void NotifyViewModelUpdated() => ViewModelUpdated?.Invoke();

        private sealed class EmptyViewModel : ViewModel
        {
        }
    }
}
