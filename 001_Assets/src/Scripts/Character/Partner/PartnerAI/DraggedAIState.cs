/*
 * Moves the partner while the player drags it across the hex map and decides where it lands. Each
 * frame, Update shows the drop marker only while the partner sits on a hex centre. Drag,
 * OnPartnerPickUp and OnPartnerDragReleaseAsync move, raise and lower the model. A release over a
 * hex outside the player's own area keeps this state. A release over an own hex lowers the model,
 * restores input and panels, and leaves for PreparingAIState with IsDropped set.
 */
using UnityEngine;

namespace PartnerAI
{
    using DG.Tweening;
    using DG.Tweening.CustomPlugins.Async;
    using UniRx.Async;

public class DraggedAIState : IAIState
    {
        internal override bool IsDraggable => true;

        internal override bool IsClickable => false;

        /// <summary>
        /// IsDropped is set before the switch so PreparingAIState goes straight to IdleAIState,
        /// which then uses its fixed drop idle time.
        /// </summary>
        public override void NextState()
        {
            PartnerAi.IsDropped = true;
            PartnerAi.ChangeAiState(new PreparingAIState());
        }

        public override void Update()
        {
            UpdateDragMark();
        }

        private void UpdateDragMark()
        {
            if (PartnerAi.PartnerMarker == null)
            {
                return;
            }

            Vector3 position = PartnerAi.transform.position;
            HexCoord hexCoord = MapUtils.WorldToMapHexCoordRound(position);
            Vector3 hexPos = hexCoord.ToPix().ToVector3();
            Hexagon hexagon = HexagonManager.Instance.GetHexagon(hexCoord);
            // A squared distance below 0.001 means the partner is within about 0.03 units of the
            // rounded hex centre. Mark gets true only when that hex exists and is the player's
            // own.
            if (Vector3.SqrMagnitude(hexPos - position) < 0.001f)
            {
                PartnerAi.PartnerMarker.Mark(hexagon != null && hexagon.IsSelf);
            }
            else
            {
                PartnerAi.PartnerMarker.UnMark();
            }
        }

        private async UniTask DropDown()
        {
            if (PartnerAi.PartnerAnimationController != null)
            {
                PartnerAi.PartnerAnimationController.AnimateDragging(false);
                PartnerAi.PartnerAnimationController.AnimateDroppedDown();
            }

            await UpdateDraggedHeight(false);
        }

        private async UniTask Pickup()
        {
            await UpdateDraggedHeight(true);
        }

        private async UniTask UpdateDraggedHeight(bool isDragged)
        {
            // Only the first child is raised, so the root position used for snapping and the
            // marker check stays on the map.
            Transform model = PartnerAi.transform.GetChild(0);
            if (model == null)
            {
                return;
            }

            // The height is the base plus the drag offset. For example, elevatedHeight 0.5 and
            // dragHeight 1 give 1.5 while held and 0.5 after the drop, or 1 and 0 when another
            // area is highlighted. The model tweens there over 0.2 s.
            float height = HexagonSelectManager.Instance.HighlightedGcId ==
                           HexagonManager.Instance.SelfGcid ? PartnerAi.elevatedHeight : 0f;
            height += isDragged ? PartnerAi.dragHeight : 0f;
            await model.DOLocalMoveY(height, 0.2f);
        }

        internal async void OnPartnerDragReleaseAsync(Vector3 position)
        {
            HexCoord dropHex = MapUtils.WorldToMapHexCoordRound(position);
            Hexagon dropHexagon = HexagonManager.Instance.GetHexagon(dropHex);

            // A bad drop keeps the partner in DraggedAIState and only stops edge scrolling and
            // tells the collider to skip its long-press threshold.
            if (dropHexagon == null || !dropHexagon.IsSelf)
            {
                if (PartnerAi.PartnerCollider != null)
                {
                    PartnerAi.PartnerCollider.isSkipLongPressThreshold = true;
                }

                if (PartnerAi.PartnerClickIndicator != null)
                {
                    PartnerAi.PartnerClickIndicator.Hide();
                }

                CameraView.Instance.EdgeScroll(false, true);
                return;
            }

            // State and input are restored only after the lowering tween has finished.
            await DropDown();
            PartnerAi.DropCoolDown();
            PartnerAi.PathHexagon = dropHexagon;
            PartnerAi.DragProgress = 0f;

            if (PartnerAi.PartnerCollider != null)
            {
                PartnerAi.PartnerCollider.isSkipLongPressThreshold = false;
            }

            if (PartnerAi.PartnerClickIndicator != null)
            {
                PartnerAi.PartnerClickIndicator.Hide();
            }

            MapMenu.Instance.SwitchMenuPanel(true, true);
            CameraView.Instance.EdgeScroll(false, false);
            PartnerManager.Instance.UnlockInput();
            HexagonSelectManager.Instance.SetIgnorePanel(false);
            NextState();
        }

        internal void Drag(Vector3 position, Vector3 clickPosition)
        {
            if (PartnerAi.PartnerClickIndicator != null)
            {
                PartnerAi.PartnerClickIndicator.Indicate(clickPosition);
            }

            if (PartnerAi.PartnerAnimationController != null)
            {
                PartnerAi.PartnerAnimationController.AnimateDragging(true);
            }

            // PrevDirection is stored so MovingAIState's turn check starts from the facing set
            // here. World Z is the up axis for the 0.06 s rotation.
            PartnerAi.MoveAndSnapToNearestPosition(position);
            Vector3 direction = PartnerAi.GetNearestDirection();
            PartnerAi.PrevDirection = direction;
            Quaternion rotation = Quaternion.LookRotation(direction, Vector3.forward);
            PartnerAi.transform.DORotateQuaternion(rotation, 0.06f).SetEase(Ease.InOutExpo);
        }

        internal async void OnPartnerPickUp()
        {
            PartnerAi.StopTweens();
            await Pickup();
        }
    }
}
