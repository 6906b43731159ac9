/*
 * Base of the partner state machine. Each state holds its partner, reports whether it can be
 * dragged or clicked, and replaces itself through ChangeAiState in NextState. UpdateTarget is the
 * shared route planner: it fills TargetPath and PathHexagon or sets IsNoPath, and then always
 * calls NextState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PartnerAI
{
    public abstract class IAIState
    {
        /// <summary>
        /// Set through SetPartnerAI; every other member reads it.
        /// </summary>
        protected IPartnerAi PartnerAi;
        internal abstract bool IsDraggable { get; }
        internal abstract bool IsClickable { get; }

        public abstract void NextState();
        public void SetPartnerAI(IPartnerAi partnerAI)
        {
            PartnerAi = partnerAI;
        }

        public virtual void Update()
        {
            CheckPartnerType();
        }

        /// <summary>
        /// Exact type match, so a subclass of the given type does not count.
        /// </summary>
        internal bool CheckState(Type state)
        {
            return GetType().Equals(state);
        }


        protected void UpdateTarget()
        {
            Dictionary<(int, int), Hexagon> selfHexagons =
                HexagonManager.Instance.GetHexagonsByGcId(HexagonManager.Instance.SelfGcid);
            // One own hex or fewer leaves nowhere to go, and a start hex marked IsReset cannot
            // begin a path.
            if (selfHexagons == null || selfHexagons.Count <= 1 ||
                PartnerAi.StartHexagon.IsReset)
            {
                PartnerAi.IsNoPath = true;
            }
            else
            {
                System.Random rnd = new System.Random();
                // Candidates are the own hexes other than the start, minus reset ones, in shuffled
                // order. The query is lazy, so Contains and the loop each enumerate it again with
                // fresh random keys.
                var randomHexes = selfHexagons.Values
                    .Where(h => h != PartnerAi.StartHexagon && !h.IsReset)
                    .OrderBy(h =>rnd.Next());

                if (PartnerAi.TargetHexagon != null &&
                    !PartnerAi.TargetHexagon.IsReset &&
                    randomHexes.Contains(PartnerAi.TargetHexagon))
                {
                    PartnerAi.TargetPath =
                        HexagonManager.Instance.FindPathToTarget(PartnerAi.StartHexagon, PartnerAi.TargetHexagon);
                }
                else
                {
                    // Candidates are tried until one yields a non-empty path with no reset hex on
                    // it. If none does, the check below sets IsNoPath.
                    foreach (Hexagon hexagon in randomHexes)  
                    {
                        if (hexagon.IsReset)
                            continue;
                        
                        PartnerAi.TargetPath = HexagonManager.Instance.FindPathToTarget(
                            PartnerAi.StartHexagon,
                            hexagon);
                        if (PartnerAi.TargetPath.Count == 0)
                        {
                            continue;
                        }

                        if (!PartnerAi.TargetPath
                                .Any(h => h.IsReset))
                        {
                            PartnerAi.TargetHexagon = hexagon;
                            break;
                        }
                    }
                }

                if (PartnerAi.TargetPath.Count == 0 ||
                    PartnerAi.TargetPath.Any(h => h.IsReset))
                {
                    PartnerAi.IsNoPath = true;
                }
                else
                {
                    PartnerAi.IsNoPath = false;
                    // The first hex becomes the next step, and the rest stays queued for
                    // MovingAIState to take on arrival.
                    PartnerAi.PathHexagon = PartnerAi.TargetPath.Dequeue();
                    PartnerAi.UpdateMoveType();
                }
            }

            NextState();
        }

        /// <summary>
        /// Toy-playing partners are sent to ToyPlayingAIState once, because CheckState stops repeat
        /// switches.
        /// </summary>
        private void CheckPartnerType()
        {
            if (PartnerAi.PartnerAttr.PartnerType == PetInfoAttr.Type.General)
            {
                return;
            }

            if (PartnerAi.PartnerAttr.PartnerType == PetInfoAttr.Type.PlayingToy)
            {
                if (!CheckState(typeof(ToyPlayingAIState)))
                {
                    PartnerAi.ChangeAiState(new ToyPlayingAIState());
                }
            }
        }
    }
}
