/*
 * Keeps the partner still for a while, then plans a route. The first Update starts the timer and
 * stops the walk animation, and later Updates count it down by frame time. When it reaches zero,
 * UpdateTarget runs and ends in NextState.
 */
namespace PartnerAI
{
using UnityEngine;

public class IdleAIState : IAIState
    {
        internal override bool IsDraggable => true;

        internal override bool IsClickable => true;

        /// <summary>
        /// Idle lasts a random 10 to 30 seconds, or a fixed 10 right after a drop.
        /// </summary>
        private readonly float _minIdleDuration = 10F;
        private readonly float _maxIdleDuration = 30F;
        private readonly float _dropIdleTime = 10F;

        private float _idleTimer;
        private bool _isIdle;

        public override void NextState()
        {
            if (PartnerAi.IsNoPath)
            {
                PartnerAi.ChangeAiState(new PreparingAIState());
            }
            else if (Random.value < PartnerAi.moveProbability)
            {
                PartnerAi.ChangeAiState(new MovingAIState());
            }
            else
            {
                PartnerAi.ChangeAiState(new IdleAIState());
            }

            // IsDropped is cleared on every exit, so only the first idle after a drop uses the
            // fixed time.
            PartnerAi.IsDropped = false;
        }

        public override void Update()
        {
            base.Update();
            Idle();
            UpdateIdleTimer(UpdateTarget);
        }

        private void Idle()
        {
            if (_isIdle)
            {
                return;
            }

            _isIdle = true;
            _idleTimer = PartnerAi.IsDropped ? _dropIdleTime : Random.Range(_minIdleDuration, _maxIdleDuration);

            if (PartnerAi.PartnerAnimationController != null)
            {
                PartnerAi.PartnerAnimationController.AnimateSetMoving(false);
            }
        }

        private void UpdateIdleTimer(System.Action onIdleFinished)
        {
            if (!_isIdle)
            {
                return;
            }

            if (_idleTimer > 0F)
            {
                _idleTimer -= Time.deltaTime;
                return;
            }

            _idleTimer = 0F;
            _isIdle = false;
            onIdleFinished();
        }
    }
}
