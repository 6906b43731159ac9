/*
 * Keeps a toy-playing partner at the hex in its attributes. The first Update sets it as
 * PathHexagon, teleports there and faces the camera, then after 1.5 s shows the happy effect.
 * NextState hides the effect and returns to idle; PlayToy calls it once the type is no longer
 * PlayingToy.
 */
using System;
using UnityEngine;

namespace PartnerAI
{
    using UniRx.Async;

public class ToyPlayingAIState : IAIState
    {
        internal override bool IsDraggable => false;

        internal override bool IsClickable => true;

        /// <summary>
        /// Guards the one-time setup, since Update runs every frame.
        /// </summary>
        private bool _isPlaying;

        public override void NextState()
        {
            PartnerAi.PartnerAnimationController.HidePartnerEffect();
            PartnerAi.ChangeAiState(new IdleAIState());
        }

        public override void Update()
        {
            PlayToy();
        }

        private async void PlayToy()
        {
            if (PartnerAi.PartnerAttr.PartnerType != PetInfoAttr.Type.PlayingToy)
            {
                NextState();
            }

            if (_isPlaying)
            {
                return;
            }
            
            _isPlaying = true;
            PartnerAi.PathHexagon =
                HexagonManager.Instance.GetHexagon(new HexCoord(PartnerAi.PartnerAttr.X, PartnerAi.PartnerAttr.Y));
            await PartnerAi.Teleport(new HexCoord(
                PartnerAi.PartnerAttr.X,
                PartnerAi.PartnerAttr.Y).ToPix().ToVector3());
            PartnerAi.FaceCamera();
            await UniTask.Delay(TimeSpan.FromSeconds(1.5f));

            if (PartnerAi.PartnerAnimationController != null)
            {
                PartnerAi.PartnerAnimationController.AnimateSetMoving(false);
                PartnerAi.PartnerAnimationController.ShowPartnerEffect(PartnerEffect.Happy);
            }
        }
    }
}
