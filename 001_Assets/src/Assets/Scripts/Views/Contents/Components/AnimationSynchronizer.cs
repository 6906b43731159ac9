/*
 * Keeps several Animators in step on one shared looping clock. Each frame, a counter advances and
 * wraps to zero after duration seconds. Its value is written as a 0–1 fraction into every
 * animator's "Time" float. Enabling the component restarts the clock at zero.
 */
using UnityEngine;

namespace Views.Contents.Components
{
    public class AnimationSynchronizer : MonoBehaviour
    {
        [SerializeField] private float duration;
        [SerializeField] private Animator[] animators;

        private static readonly int AnimTime = Animator.StringToHash("Time");

        private float _currentTime;

        private void OnEnable()
        {
            Reset();
        }

        private void Update()
        {
            CountDownTime();
            SyncAnimators();
        }

        private void Reset()
        {
            _currentTime = 0;
        }

        /// <summary>
        /// Wraps to exactly 0 rather than carrying the overflow: with duration 2, time 1.9 and a
        /// 0.2 s frame, 2.1 exceeds 2, so the next value is 0, not 0.1.
        /// </summary>
        private void CountDownTime()
        {
            if (_currentTime + Time.deltaTime <= duration)
            {
                _currentTime += Time.deltaTime;
            }
            else
            {
                _currentTime = 0;
            }
        }

        private void SyncAnimators()
        {
            if (animators.Length == 0)
            {
                return;
            }

            foreach (Animator animator in animators)
            {
                // Disabled animators are held at fraction 0 instead of following the clock.
                if (animator.enabled)
                {
                    animator.SetFloat(AnimTime, _currentTime / duration);
                }
                else
                {
                    animator.SetFloat(AnimTime, 0);
                }
            }
        }
    }
}
