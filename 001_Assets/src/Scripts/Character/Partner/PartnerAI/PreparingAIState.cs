/*
 * Picks where the partner starts before it sets off. Without a usable path hex, or with a single
 * active own hex, it teleports to the own area's centre, or to a random active hex when the centre
 * has no hexagon. Otherwise it starts from PathHexagon. UpdateTarget then plans the route and
 * calls NextState.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace PartnerAI
{
    public class PreparingAIState : IAIState
    {
        internal override bool IsDraggable => true;

        internal override bool IsClickable => true;

        /// <summary>
        /// Set before any early return, so a busy teleport or missing own hexes ends this
        /// instance's attempt without calling NextState.
        /// </summary>
        private bool _isPrepare;

        public override void NextState()
        {
            if (PartnerAi.IsDropped)
            {
                PartnerAi.ChangeAiState(new IdleAIState());
                return;
            }

            if (PartnerAi.PartnerAttr.PartnerType == PetInfoAttr.Type.PlayingToy)
            {
                PartnerAi.ChangeAiState(new ToyPlayingAIState());
                return;
            }

            PartnerAi.ChangeAiState(new MovingAIState());
        }

        public override void Update()
        {
            base.Update();
            Prepare();
        }

        private async void Prepare()
        {
            if (_isPrepare)
            {
                return;
            }

            _isPrepare = true;

            if (PartnerAi.IsTeleporting)
            {
                return;
            }
            
            Dictionary<(int, int), Hexagon> selfHexagons =
                HexagonManager.Instance.GetHexagonsByGcId(HexagonManager.Instance.SelfGcid);
            if (selfHexagons == null)
            {
                PartnerAi.IsNoPath = true;
                return;
            }

            Hexagon[] activeHexagons = selfHexagons.Values.Where(h => !h.IsReset).ToArray();
            if (activeHexagons.Length == 0)
            {
                PartnerAi.IsNoPath = true;
                return;
            }

            if (PartnerAi.PathHexagon == null || PartnerAi.PathHexagon.IsReset || activeHexagons.Length == 1)
            {
                HexCoord selfCenter = HexagonManager.Instance.GetSelfCenterHexCoord();
                Hexagon centerHexagon = HexagonManager.Instance.GetHexagon(selfCenter);
                PartnerAi.StartHexagon = centerHexagon != null ? centerHexagon : PartnerAi.PickRandomHexagon(activeHexagons);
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
