/*
 * Places the partner when it first appears. Each frame it collects the player's own hexagons that
 * are not reset and sets IsNoPath when there are none. Otherwise it picks a start hexagon,
 * teleporting to a random one when needed, and calls UpdateTarget. NextState then moves on to
 * preparing, idle or moving.
 */
using System.Linq;

namespace PartnerAI
{
    public class CreatedAIState : IAIState
    {
        internal override bool IsDraggable => false;
        internal override bool IsClickable => false;

        public override void Update()
        {
            Created();
        }

        public override void NextState()
        {
            if (PartnerAi.IsNoPath)
            {
                PartnerAi.ChangeAiState(new PreparingAIState());
            }
            else if (CheckState(typeof(IdleAIState)) || PartnerAi.IsDropped)
            {
                PartnerAi.ChangeAiState(new IdleAIState());
            }
            else
            {
                PartnerAi.ChangeAiState(new MovingAIState());
            }
        }

        /// <summary>
        /// Runs every frame from Update and is async void, so nothing waits for it. The
        /// IsTeleporting check keeps a second teleport from starting while the first is still
        /// awaited.
        /// </summary>
        private async void Created()
        {
            if (PartnerAi.IsTeleporting)
            {
                return;
            }

            if (Singleton<HexagonManager>.Instance.GetHexagonsByGcId(Singleton<HexagonManager>.Instance.SelfGcid) is not { } selfHexes)
            {
                PartnerAi.IsNoPath = true;

                return;
            }

            // Reset hexagons are left out, so they can never be chosen as a start.
            var availableHex = selfHexes.Values.Where(h => !h.IsReset).ToArray();

            if (availableHex.Length == 0)
            {
                PartnerAi.IsNoPath = true;

                return;
            }

            // A random start plus a teleport is used when there is no usable PathHexagon or only
            // one hexagon is available. In every other case the partner continues from PathHexagon
            // without moving.
            if (PartnerAi.PathHexagon == null || PartnerAi.PathHexagon.IsReset || availableHex.Length == 1)
            {
                var currentHexCoord = Singleton<HexagonManager>.Instance.GetSelfCenterHexCoord();
                
                Singleton<HexagonManager>.Instance.GetHexagon(currentHexCoord);
                PartnerAi.StartHexagon = PartnerAi.PickRandomHexagon(availableHex);

                await PartnerAi.Teleport(PartnerAi.StartHexagon.PixCoord.ToVector3());

                UpdateTarget();
            }
            else
            {
                PartnerAi.StartHexagon = PartnerAi.PathHexagon;

                UpdateTarget();
            }
        }
    }
}
