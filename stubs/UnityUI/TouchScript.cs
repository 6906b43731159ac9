// Stand-in for TouchScript's gestures (TouchScript.Gestures): ScreenTransformGesture and TapGesture with their events and
// values. There is no touch input: the Raise* methods (stand-in only) play a gesture for the player and tests.
using System;
using UnityEngine;

namespace TouchScript.Gestures
{
    public abstract class Gesture : MonoBehaviour
    {
        public Vector2 ScreenPosition { get; protected set; }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;

        public void RaiseTapped(Vector2 screenPosition)
        {
            if (!isActiveAndEnabled) return;
            ScreenPosition = screenPosition;
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ScreenTransformGesture : Gesture
    {
        public event EventHandler<EventArgs> TransformStarted, Transformed, TransformCompleted;
        public Vector3 DeltaPosition { get; private set; }
        public float DeltaScale { get; private set; } = 1;
        public float DeltaRotation { get; private set; }

        public void RaiseTransformStarted(Vector2 screenPosition) => Raise(TransformStarted, screenPosition, Vector3.zero, 1, 0);
        public void RaiseTransformed(Vector2 screenPosition, Vector3 deltaPosition, float deltaScale = 1, float deltaRotation = 0) =>
            Raise(Transformed, screenPosition, deltaPosition, deltaScale, deltaRotation);
        public void RaiseTransformCompleted(Vector2 screenPosition) => Raise(TransformCompleted, screenPosition, Vector3.zero, 1, 0);

        /// <summary>
        /// Each Raise* call fires its event at once with the values passed in; in TouchScript these
        /// events follow recognised pointer movement, and the deltas are computed from the
        /// pointers.
        /// </summary>
        void Raise(EventHandler<EventArgs> e, Vector2 screenPosition, Vector3 deltaPosition, float deltaScale, float deltaRotation)
        {
            if (!isActiveAndEnabled) return;
            ScreenPosition = screenPosition;
            DeltaPosition = deltaPosition;
            DeltaScale = deltaScale;
            DeltaRotation = deltaRotation;
            e?.Invoke(this, EventArgs.Empty);
        }
    }
}
