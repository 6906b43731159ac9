/*
 * Moves the partner along TargetPath one hex at a time. Each Update waits while a turn or step
 * tween runs. Otherwise it turns toward PathHexagon if the facing is off, starts one step if not
 * yet there, or dequeues the next hex on arrival. With the queue empty and the last hex reached,
 * TargetHexagon becomes StartHexagon and NextState picks the next state.
 */
using DG.Tweening;
using DG.Tweening.CustomPlugins.Async;
using UnityEngine;

namespace PartnerAI
{
    public class MovingAIState : IAIState
    {
        internal override bool IsDraggable => true;

        internal override bool IsClickable => true;

        /// <summary>
        /// A step takes 1.6 s walking or 0.8 s jumping, whatever the distance.
        /// </summary>
        private readonly float _walkDuration = 1.6F;
        private readonly float _jumpDuration = 0.8F;

        /// <summary>
        /// Set while a step tween runs, so Update does not start a second step on top of it.
        /// </summary>
        private bool _isMoving;

        public override void NextState()
        {
            if (PartnerAi.PartnerAttr.PartnerType == PetInfoAttr.Type.PlayingToy)
            {
                PartnerAi.ChangeAiState(new ToyPlayingAIState());
                return;
            }

            // With moveProbability 0.3, about three arrivals in ten go straight to planning
            // another route and the rest idle first.
            if (Random.value < PartnerAi.moveProbability)
            {
                PartnerAi.ChangeAiState(new PreparingAIState());
            }
            else
            {
                PartnerAi.ChangeAiState(new IdleAIState());
            }
        }

        public override void Update()
        {
            base.Update();
            MoveAndCheckArrived();
        }

        /// <summary>
        /// A squared gap above 0.001 between the unit vector toward the hex and PrevDirection
        /// counts as needing a turn.
        /// </summary>
        private bool IsNeedRotate()
        {
            Vector3 moveDirection = (PartnerAi.PathHexagon.PixCoord.ToVector3() - PartnerAi.transform.position);
            moveDirection = moveDirection.normalized - PartnerAi.PrevDirection;
            return moveDirection.sqrMagnitude > 0.001f;
        }

        private void MoveAndCheckArrived()
        {
            // A null or reset step hex halts movement rather than skipping it.
            if (PartnerAi.PathHexagon == null ||
                PartnerAi.PathHexagon.IsReset ||
                PartnerAi.IsRotating || _isMoving)
            {
                return;
            }

            bool isArrived = (PartnerAi.transform.position -
                            PartnerAi.PathHexagon.PixCoord.ToVector3()).sqrMagnitude < 0.001f;
            if ((PartnerAi.TargetPath != null && PartnerAi.TargetPath.Count > 0) || !isArrived)
            {
                // Has path or not arrived
                if (!isArrived)
                {
                    if (IsNeedRotate())
                    {
                        Rotate();
                    }
                    else
                    {
                        Move();
                    }
                }
                else
                {
                    // This runs only when arrived with hexes still queued, so the queue is
                    // non-empty here.
                    PartnerAi.PathHexagon = PartnerAi.TargetPath.Dequeue();
                }
            }
            else
            {
                // No path and arrived, pick end position and go to next state
                PartnerAi.StartHexagon = PartnerAi.TargetHexagon;
                NextState();
            }
        }

        private void Rotate()
        {
            Vector3 moveDirection = (PartnerAi.PathHexagon.PixCoord.ToVector3() - PartnerAi.transform.position)
                .normalized;
            PartnerAi.RotateTo(moveDirection);
        }

        private void Move()
        {
            switch (PartnerAi.MoveType)
            {
                case MoveType.Walk:
                    Walk();
                    break;
                case MoveType.Jump:
                    Jump();
                    break;
            }
        }

        /// <summary>
        /// Update returns at once; _isMoving clears only when the tween completes.
        /// </summary>
        private async void Walk()
        {
            _isMoving = true;

            Vector3 position = PartnerAi.PathHexagon.PixCoord.ToVector3();
            if (PartnerAi.PartnerAnimationController != null)
            {
                PartnerAi.PartnerAnimationController.AnimateSetMoving(true);
            }

            Sequence walkSequence = DOTween.Sequence();
            // The walk sequence is listed in TweenSequences only while it runs. Jump's tween is
            // not listed.
            PartnerAi.TweenSequences.Add(walkSequence);
            await walkSequence.Append(
                PartnerAi.transform.DOMove(position, _walkDuration)
                    .SetEase(Ease.Linear));
            _isMoving = false;
            PartnerAi.TweenSequences.Remove(walkSequence);
        }

        private async void Jump()
        {
            _isMoving = true;

            Vector3 position = PartnerAi.PathHexagon.PixCoord.ToVector3();
            if (PartnerAi.PartnerAnimationController != null)
            {
                PartnerAi.PartnerAnimationController.AnimateSetMoving(true);
            }

            await PartnerAi.transform
                .DOJumpZ(position, 1.0F, 1, _jumpDuration);
            _isMoving = false;
        }
    }
}
