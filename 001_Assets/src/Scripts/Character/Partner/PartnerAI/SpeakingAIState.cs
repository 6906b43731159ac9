/*
 * Reacts to a click on the partner. A general partner locks input and opens its dialogue panel. A
 * toy-playing partner gets a yes/no prompt to stop playing. Both paths end in OnCancelSpeak, which
 * unlocks input, starts the drop cooldown, hides the effect and calls NextState. Update skips the
 * base toy check, so a toy-playing partner stays here while the prompt is open.
 */
using static Modal;
using UnityEngine;
using BestHTTP;
using I2.Loc;

namespace PartnerAI
{
    public class SpeakingAIState : IAIState
    {
        internal override bool IsDraggable => false;

        internal override bool IsClickable => false;

        private bool _isSpeaking;

        public override void NextState()
        {
            if (PartnerAi.PartnerAttr.PartnerType == PetInfoAttr.Type.PlayingToy)
            {
                PartnerAi.ChangeAiState(new ToyPlayingAIState());
                return;
            }

            PartnerAi.ChangeAiState(new PreparingAIState());
        }

        public override void Update()
        {
            Speaking();
        }

        /// <summary>
        /// The branch follows the partner type at the moment of the call.
        /// </summary>
        internal void OnPartnerSpeak(Vector3 clickPosition)
        {
            if (PartnerAi.PartnerAttr.PartnerType == PetInfoAttr.Type.PlayingToy)
            {
                PartnerToyPlayClicked(clickPosition);
                return;
            }

            PartnerClicked(clickPosition);
        }

        private void Speaking()
        {
            if (_isSpeaking)
            {
                return;
            }

            _isSpeaking = true;
            if (PartnerAi.PartnerAnimationController != null)
            {
                PartnerAi.PartnerAnimationController.AnimateSetMoving(false);
            }
        }

        private void PartnerClicked(Vector3 clickPosition)
        {
            FrontClicked(clickPosition);
            PartnerManager.Instance.LockInputOnPartner(PartnerAi.gameObject);
            PartnerManager.Instance.DialoguePanel.ShowDialogues(PartnerAi.name,
                OnCancelSpeak);
        }

        private void PartnerToyPlayClicked(Vector3 clickPosition)
        {
            FrontClicked(clickPosition);
            // Yes waits for the cancel-playing request and sets the type to General, so NextState
            // goes to PreparingAIState. No keeps the toy type, so NextState returns to
            // ToyPlayingAIState.
            ModalFactory.Instance.ShowConfirm(ConfirmType.YesNo,
                ScriptLocalization.Get("Map/Partner/ConfirmCancelPlaying"),
                async () =>
                {
                    await RequestManager.Instance.DoQueryAsync(APIPartner.CancelPlaying(), HTTPMethods.Post);
                    PartnerAi.PartnerAttr.PartnerType = PetInfoAttr.Type.General;
                    OnCancelSpeak();
                },
                OnCancelSpeak);
        }

        private void OnCancelSpeak()
        {
            PartnerManager.Instance.UnlockInput();
            PartnerAi.DropCoolDown();
            PartnerAi.PartnerAnimationController.HidePartnerEffect();
            NextState();
        }

        private void FrontClicked(Vector3 clickPosition)
        {
            if (PartnerAi.PartnerAnimationController != null)
            {
                PartnerAi.PartnerAnimationController.AnimateDraggingProgress(0F);
            }

            // Both click paths clear any partial drag progress in the animation and on the
            // partner.
            PartnerAi.DragProgress = 0F;
            if (PartnerAi.PartnerClickIndicator != null)
            {
                PartnerAi.PartnerClickIndicator.Flash(clickPosition);
            }

            var partnerPosition = PartnerAi.transform.position;
            // The hex is read before the snap below can move the partner.
            var hex = new PixCoord(partnerPosition).ToHex();
            HexagonSelectManager.Instance.FocusOnHexagon(
                hex,
                12F);
            PartnerAi.MoveAndSnapToNearestPosition(partnerPosition);
            PartnerAi.FaceCamera();
        }
    }
}
