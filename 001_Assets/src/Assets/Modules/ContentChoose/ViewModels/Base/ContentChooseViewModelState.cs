/*
 * Models the content-choose loading state as an immutable snapshot that also records what changed
 * from the previous snapshot. It also declares the attribute that marks methods to receive
 * published states.
 */
using System;
using Modules.Core.Domain.Events;

namespace ViewModels.Contents.Base
{
    public sealed class ContentChooseViewModelState
    {
        public bool IsLoading { get; }
        public bool IsNotLoading => !IsLoading;
        public bool HasLoadingBackground { get; }
        public StateChanges Changes { get; }

        public ContentChooseViewModelState(bool isLoading, bool hasLoadingBackground,
            ContentChooseViewModelState previousState = null)
        {
            IsLoading = isLoading;
            HasLoadingBackground = hasLoadingBackground;
            // With no previous state the change counts as true. Otherwise only a flip of IsLoading
            // counts, so a change in HasLoadingBackground alone gives false.
            Changes = new StateChanges(previousState == null || previousState.IsLoading != isLoading);
        }

        /// <summary>
        /// Returns a new instance on each read; its IsLoadingChanged is true.
        /// </summary>
        public static ContentChooseViewModelState InitialState => new ContentChooseViewModelState(false, false);

        public sealed class StateChanges
        {
            public bool IsLoadingChanged { get; }

            public StateChanges(bool isLoadingChanged)
            {
                IsLoadingChanged = isLoadingChanged;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContentChooseViewModelStateChangedHandler : DomainEventHandler
    {
        /// <summary>
        /// Fixes the event type, so only ContentChooseViewModelState instances reach methods that
        /// carry this attribute.
        /// </summary>
        public ContentChooseViewModelStateChangedHandler() : base(typeof(ContentChooseViewModelState))
        {
        }
    }
}
