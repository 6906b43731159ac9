/*
 * Teleports the partner to StartHexagon with PathHexagon cleared, then plans a route. NextState
 * goes to PreparingAIState when no route was found, otherwise to IdleAIState. Update does nothing
 * while a teleport runs.
 */
using UnityEngine;

namespace PartnerAI
{
    public class SummonedAIState : IAIState
    {
        internal override bool IsDraggable => false;

        internal override bool IsClickable => false;

        public override void NextState()
        {
            if (PartnerAi.IsNoPath)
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
            Summon();
        }

        private async void Summon()
        {
            if (PartnerAi.IsTeleporting)
            {
                return;
            }

            PartnerAi.PathHexagon = null;

            await PartnerAi.Teleport(PartnerAi.StartHexagon.PixCoord.ToVector3());
            UpdateTarget();
        }
    }
}
