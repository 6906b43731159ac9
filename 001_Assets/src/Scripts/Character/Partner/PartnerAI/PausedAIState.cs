/*
 * Turns dragging off; NextState goes to ToyPlayingAIState for toy-playing partners, otherwise
 * PreparingAIState.
 */
using UnityEngine;

namespace PartnerAI
{
    public class PausedAIState : IAIState
    {
        internal override bool IsDraggable => false;

        internal override bool IsClickable => true;

        public override void NextState()
        {
            if (PartnerAi.PartnerAttr.PartnerType == PetInfoAttr.Type.PlayingToy)
            {
                PartnerAi.ChangeAiState(new ToyPlayingAIState());
                return;
            }

            PartnerAi.ChangeAiState(new PreparingAIState());
        }
    }
}
