/*
 * Drives a partner on the hex map. This MonoBehaviour holds one current IAIState, ticks it each
 * frame and then sets the body, shadow and marker heights. States switch through ChangeAiState,
 * which also binds each new state back to this object. Input from PartnerCollider (click, drag
 * check, pick up, drag, release) and map events (the back-to-my-land button, map view updates,
 * MapRefresh) arrive here and either change the state or are passed on to DraggedAIState. Flags
 * such as IsTeleporting, IsNoPath, IsDropped, DragProgress and the drop cooldown are shared with
 * the states, which use them to choose their next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx.Async;
using UnityEngine;

namespace PartnerAI
{
    public abstract class IPartnerAi : MonoBehaviour
    {
        /// <summary>
        /// Seconds a RotateTo tween takes to reach the new facing.
        /// </summary>
        [SerializeField]
        private float rotateDuration = 0.5f;

        /// <summary>
        /// Seconds after DropCoolDown starts during which clicks, drag checks, pick-ups and drags
        /// are ignored.
        /// </summary>
        [SerializeField]
        private float dropCoolDownTime = 2f;

        /// <summary>
        /// Local height for the body, shadow and marker when the hexagon under the partner has the
        /// highlighted GcId; otherwise the base height is 0.
        /// </summary>
        [SerializeField]
        internal float elevatedHeight = 0.4f;

        /// <summary>
        /// Full drag lift. UpdateHeight adds half of it scaled by DragProgress, so progress 1 with
        /// the default value adds 0.5.
        /// </summary>
        [SerializeField]
        internal float dragHeight = 1f;

        /// <summary>
        /// When false, UpdateMoveType always picks Walk; when true, it picks uniformly among every
        /// MoveType value.
        /// </summary>
        [SerializeField]
        private bool canJump = false;

        [SerializeField]
        internal float moveProbability = 0.7f;

        /// <summary>
        /// Rotation sequences still running. RotateTo adds and removes its own, and StopTweens
        /// kills and clears them all.
        /// </summary>
        internal List<Sequence> TweenSequences = new List<Sequence>();

        /// <summary>
        /// Update skips both the state tick and the height work while this is null.
        /// </summary>
        protected IAIState AiState;

        private bool _isDropCoolDown;

        /// <summary>
        /// True from the start of a Teleport until its sequence completes. It blocks a second
        /// teleport and hides the shadow.
        /// </summary>
        internal bool IsTeleporting { get; private set; }
        internal bool IsRotating { get; private set; }
        internal bool IsNoPath { get; set; }
        internal bool IsDropped { get; set; }
        internal float DragProgress { get; set; }
        internal Vector3 PrevDirection { get; set; }
        internal MoveType MoveType { get; private set; }
        internal PetInfoAttr PartnerAttr { get; private set; }
        internal Queue<Hexagon> TargetPath { get; set; }
        internal Hexagon StartHexagon { get; set; }
        internal Hexagon TargetHexagon { get; set; }
        internal Hexagon PathHexagon { get; set; }
        internal PartnerCollider PartnerCollider { get; private set; }
        internal PartnerAnimationController PartnerAnimationController { get; private set; }
        internal PartnerMarker PartnerMarker { get; private set; }
        internal PartnerClickIndicator PartnerClickIndicator { get; private set; }


        public abstract void SetStartedPartnerAi();

        /// <summary>
        /// Gathers the sibling components, lets the subclass set its first state, and only then
        /// applies the default attributes. It registers for MapRefresh and hides the click
        /// indicator.
        /// </summary>
        private void Awake()
        {
            PartnerAnimationController = new PartnerAnimationController(gameObject);
            PartnerCollider = GetComponent<PartnerCollider>();
            PartnerMarker = GetComponent<PartnerMarker>();
            PartnerClickIndicator = GetComponent<PartnerClickIndicator>();
            SetStartedPartnerAi();
            SetStartPartnerAttr();

            GameEventManager.Instance.RegisterObserver(GameEvent.MapRefresh, new MapRefreshObserverPartnerAI(this));

            if (PartnerClickIndicator != null)
            {
                PartnerClickIndicator.Hide();
            }
        }

        /// <summary>
        /// OnDisable undoes each of these subscriptions, so a disabled partner gets no button,
        /// map-view or collider input. The static map-view event is only touched when a MapManager
        /// instance exists.
        /// </summary>
        private void OnEnable()
        {
            Singleton<MapMenu>.Instance.btnBackToMyLand.onClick.AddListener(OnBackToMyLand);

            if (Singleton<MapManager>.Instance != null)
            {
                MapManager.OnMapViewUpdated += OnCheckPreparing;
            }

            RegisterPartnerColliderInput();
        }

        private void OnDisable()
        {
            Singleton<MapMenu>.Instance.btnBackToMyLand.onClick.RemoveListener(OnBackToMyLand);

            if (Singleton<MapManager>.Instance != null)
            {
                MapManager.OnMapViewUpdated -= OnCheckPreparing;
            }

            UnRegisterPartnerColliderInput();
        }

        /// <summary>
        /// Heights are set after the state runs, so they reflect any state change made during this
        /// tick.
        /// </summary>
        private void Update()
        {
            if (AiState != null)
            {
                AiState.Update();
                UpdateHeight();
            }
        }

        public void SwitchColliderInput(bool isEnabled)
        {
            if (PartnerCollider == null)
            {
                return;
            }

            PartnerCollider.enabled = isEnabled;
        }

        public void SetPetInfoAttr(PetInfoAttr petInfoAttr)
        {
            PartnerAttr = petInfoAttr;
        }

        /// <summary>
        /// Replaces the state without calling anything on the old one. It returns the new state so
        /// callers can cast it and call it right away, as OnPartnerClicked does.
        /// </summary>
        internal IAIState ChangeAiState(IAIState newAiState)
        {
            AiState = newAiState;
            AiState.SetPartnerAI(this);

            return AiState;
        }

        internal async UniTask Teleport(Vector3 destination)
        {
            // A destination closer than epsilon counts as already reached, so no tween runs.
            var epsilon = 0.001f;

            if (IsTeleporting ||
                Mathf.Abs((destination - transform.position).magnitude) < epsilon)
            {
                return;
            }

            IsTeleporting = true;

            // Example with destination z 0: the partner moves to z -10 over 1.5 s, jumps to (x, y,
            // -10), then moves back to z 0 over 1 s.
            var intermroteDestination = new Vector3(destination.x, destination.y, destination.z - 10);

            await DOTween.Sequence()
                .Append(transform.DOMoveZ(-10, 1.5f))
                .Append(transform.DOMove(intermroteDestination, 0f))
                .Append(transform.DOMoveZ(destination.z, 1f));

            IsTeleporting = false;
        }

        internal void UpdateMoveType()
        {
            if (canJump)
            {
                var moveTypes = Enum.GetValues(typeof(MoveType));
                var random = new System.Random();
                MoveType = (MoveType)moveTypes.GetValue(random.Next(moveTypes.Length));
            }
            else
            {
                MoveType = MoveType.Walk;
            }
        }

        /// <summary>
        /// Next(0, n) returns 0 to n-1, so every element is equally likely. An empty input makes
        /// ElementAt throw, so callers pass non-empty sets: CreatedAIState checks the count first,
        /// and SummonAroundCenter falls back to the center coordinate.
        /// </summary>
        internal Hexagon PickRandomHexagon(IEnumerable<Hexagon> hexagons)
        {
            var random = new System.Random();
            var array = hexagons.ToArray();
            var item = array.ElementAt(random.Next(0, array.Length));
            return item;
        }

        /// <summary>
        /// Fire-and-forget. It stores the direction, starts the moving animation and tweens toward
        /// a rotation that looks along the direction with world forward as the up hint. IsRotating
        /// stays true until the tween completes.
        /// </summary>
        internal async void RotateTo(Vector3 direction)
        {
            IsRotating = true;
            PrevDirection = direction;

            var lookRotation = Quaternion.LookRotation(direction, Vector3.forward);

            PartnerAnimationController?.AnimateSetMoving(true);

            var sequence = DOTween.Sequence();

            TweenSequences.Add(sequence);

            await sequence.Append(transform.DORotateQuaternion(lookRotation, rotateDuration));

            IsRotating = false;
            TweenSequences.Remove(sequence);
        }

        /// <summary>
        /// Calls made during an active cooldown return early, so the window is not extended.
        /// </summary>
        internal async void DropCoolDown()
        {
            if (_isDropCoolDown)
            {
                return;
            }

            _isDropCoolDown = true;

            await UniTask.Delay(TimeSpan.FromSeconds(dropCoolDownTime));

            _isDropCoolDown = false;
        }

        /// <summary>
        /// Rounds the position to the nearest hex centre and tweens there in 0.06 s on x and y
        /// only, keeping the current z.
        /// </summary>
        internal void MoveAndSnapToNearestPosition(Vector3 position)
        {
            var hexCoord = MapUtils.WorldToMapHexCoordRound(position);
            var snapPosition = hexCoord.ToPix().ToVector3();

            transform
                .DOMove(new Vector3(snapPosition.x, snapPosition.y, transform.position.z), .06f)
                .SetEase(Ease.InSine);
        }

        /// <summary>
        /// Both vectors are normalised, so the smallest squared difference means the smallest angle
        /// from the current forward. Ties keep the earlier neighbour, because only a strictly
        /// smaller distance replaces the index.
        /// </summary>
        internal Vector3 GetNearestDirection()
        {
            var centerPosition = MapUtils.WorldToMapHexCoordRound(transform.position);
            var neighborDirections = HexUtils
                .GetRoundNeighbors(centerPosition)
                .Select(neighbor => (neighbor.ToPix() - centerPosition.ToPix()).ToVector3().normalized)
                .ToList();
            var index = 0;
            var minDistance = float.MaxValue;

            for (var i = 0; i < neighborDirections.Count; i++)
            {
                var direction = neighborDirections[i];
                var distance = (direction - transform.forward.normalized).sqrMagnitude;

                if (distance >= minDistance)
                {
                    continue;
                }

                index = i;
                minDistance = distance;
            }

            return neighborDirections[index];
        }

        internal void StopTweens()
        {
            // Kills every tracked sequence, then empties the list so no sequence is killed a
            // second time.
            for (var i = TweenSequences.Count - 1; i >= 0; i--)
            {
                TweenSequences[i].Kill();
            }

            TweenSequences.Clear();
        }

        internal void FaceCamera()
        {
            var cameraView = Singleton<CameraView>.Instance.Camera;

            if (cameraView == null)
            {
                return;
            }

            var cameraPosition = cameraView.transform.position;
            // The target uses the camera's x and y at z 0.
            var direction = (new Vector3(cameraPosition.x, cameraPosition.y) - transform.position).normalized;

            RotateTo(direction);
        }

        /// <summary>
        /// Too far means the partner's hex lies outside the camera viewport.
        /// </summary>
        private bool IsCameraViewTooFar()
        {
            var hexCoord = new PixCoord(transform.position).ToHex();

            return !Singleton<CameraView>.Instance.IsInsideCameraViewPort(hexCoord);
        }

        private void RegisterPartnerColliderInput()
        {
            if (PartnerCollider == null)
            {
                return;
            }

            PartnerCollider.OnPartnerClickListener += OnPartnerClicked;
            PartnerCollider.OnPartnerDragCheckListener += OnPartnerDragCheck;
            PartnerCollider.OnPartnerDragDownListener += OnPartnerPickUp;
            PartnerCollider.OnPartnerDragListener += OnPartnerDrag;
            PartnerCollider.OnPartnerDragReleaseListener += OnPartnerDragRelease;
        }

        private void UnRegisterPartnerColliderInput()
        {
            if (PartnerCollider == null)
            {
                return;
            }

            PartnerCollider.OnPartnerClickListener -= OnPartnerClicked;
            PartnerCollider.OnPartnerDragCheckListener -= OnPartnerDragCheck;
            PartnerCollider.OnPartnerDragDownListener -= OnPartnerPickUp;
            PartnerCollider.OnPartnerDragListener -= OnPartnerDrag;
            PartnerCollider.OnPartnerDragReleaseListener -= OnPartnerDragRelease;
        }

        /// <summary>
        /// General attributes stay in place until SetPetInfoAttr or OnPartnerRefresh replaces them.
        /// </summary>
        private void SetStartPartnerAttr()
        {
            PartnerAttr = new PetInfoAttr()
            {
                PartnerType = PetInfoAttr.Type.General
            };
        }

        private void UpdateHeight()
        {
            var body = transform.GetChild(0);

            if (body == null)
            {
                return;
            }

            var selfCenter = MapUtils.WorldToMapHexCoordRound(transform.position);
            var hexagon = Singleton<HexagonManager>.Instance.GetHexagon(selfCenter);

            if (hexagon == null)
            {
                return;
            }

            var isHighlighted = Singleton<HexagonSelectManager>.Instance.HighlightedGcId == hexagon.GcId;
            var bodyPosition = body.localPosition;
            // Worked example: with a highlighted hex, default fields and DragProgress 0.5, the
            // body y is 0.4 + 0.5 × 1 × 0.5 = 0.65.
            var height = isHighlighted ? elevatedHeight : 0;

            // The body is left untouched while the state is DraggedAIState.
            if (!AiState.CheckState(typeof(DraggedAIState)))
            {
                body.localPosition = new Vector3(bodyPosition.x, height + DragProgress * dragHeight * .5f, bodyPosition.z);
            }

            var shadow = transform.GetChild(1);

            if (shadow == null)
            {
                return;
            }

            // The shadow is hidden while paused or teleporting.
            shadow.gameObject.SetActive(!AiState.CheckState(typeof(PausedAIState)) && !IsTeleporting);

            var shadowPosition = shadow.localPosition;
            var localPosition = transform.localPosition;

            // The shadow's local y is offset by the partner's local z. Mid-teleport at z -10 with
            // no highlight, the shadow y is 10.
            shadow.localPosition = new Vector3(shadowPosition.x, height - localPosition.z, shadowPosition.z);

            var question = transform.GetChild(2);

            if (question == null)
            {
                return;
            }

            // The marker shows only while the partner is dragged and not paused.
            question.gameObject.SetActive(!AiState.CheckState(typeof(PausedAIState)) && AiState.CheckState(typeof(DraggedAIState)));

            var questionPosition = question.localPosition;

            question.localPosition = new Vector3(questionPosition.x, height - localPosition.z, questionPosition.z);
        }

        /// <summary>
        /// Only acts during a drag. It tweens the partner onto the self centre hex over 0.5 s, then
        /// finishes the drag through the normal release path at that position.
        /// </summary>
        private async void DropAroundCenter()
        {
            if (!AiState.CheckState(typeof(DraggedAIState)))
            {
                return;
            }

            var currentSelfCenter = Singleton<HexagonManager>.Instance.GetSelfCenterHexCoord();
            var neighborHexCoord = currentSelfCenter.ToPix().ToVector3();

            await transform.DOMove(neighborHexCoord, .5f);

            OnPartnerDragRelease(neighborHexCoord);
        }

        /// <summary>
        /// Only for draggable states. It picks a random neighbour of the self centre that is one of
        /// the player's own hexagons, or the centre itself when there is none.
        /// </summary>
        private void SummonAroundCenter()
        {
            if (!AiState.IsDraggable)
            {
                return;
            }

            var selfCenter = Singleton<HexagonManager>.Instance.GetSelfCenterHexCoord();
            var neighborHexInfos = HexUtils.GetRoundNeighbors(selfCenter)
                .Select(hexCoord => Singleton<HexagonManager>.Instance.GetHexagon(hexCoord))
                .Where(hexagon => hexagon != null && hexagon.IsSelf)
                .ToList();
            var hexCoord = neighborHexInfos.Count == 0 ? selfCenter : PickRandomHexagon(neighborHexInfos).HexCoord;

            SummonTo(hexCoord);
        }

        private void SummonTo(HexCoord hexCoord)
        {
            // The distance is rounded first: 3.4 rounds to 3 and is ignored, while 3.6 rounds to 4
            // and summons.
            if (Mathf.Round(HexCoord.Distance(new PixCoord(transform.position).ToHex(), hexCoord)) <= 3)
            {
                return;
            }

            var hexagonInfo = Singleton<HexagonManager>.Instance.GetHexagon(hexCoord);

            if (hexagonInfo == null || hexagonInfo.IsReset)
            {
                return;
            }

            // Children are shown again because OnCheckPreparing hides them when the camera is too
            // far.
            ShowHideChildren(true);

            StartHexagon = hexagonInfo;

            ChangeAiState(new SummonedAIState());
        }

        private void ShowHideChildren(bool isShow)
        {
            foreach (Transform child in transform) child.gameObject.SetActive(isShow);
        }

        /// <summary>
        /// Runs on map view updates but leaves summoned and dragged partners alone. Leaving the
        /// viewport pauses the partner; coming back into view lets a paused state pick its next
        /// state.
        /// </summary>
        private void OnCheckPreparing()
        {
            if (AiState.CheckState(typeof(SummonedAIState)) || AiState.CheckState(typeof(DraggedAIState)))
            {
                return;
            }

            var isCameraViewTooFar = IsCameraViewTooFar();

            if (isCameraViewTooFar)
            {
                ChangeAiState(new PausedAIState());
            }
            else
            {
                if (AiState.CheckState(typeof(PausedAIState)))
                {
                    ((PausedAIState)AiState).NextState();
                }
            }

            ShowHideChildren(!isCameraViewTooFar);
        }

        /// <summary>
        /// The back-to-my-land button finishes an active drag at home; otherwise it summons the
        /// partner near home.
        /// </summary>
        private void OnBackToMyLand()
        {
            if (AiState.CheckState(typeof(DraggedAIState)))
            {
                DropAroundCenter();
            }
            else
            {
                SummonAroundCenter();
            }
        }

        /// <summary>
        /// Ignored when the state is not clickable, during the drop cooldown, or while a dialogue
        /// is showing. Otherwise the partner switches to speaking at the click point.
        /// </summary>
        private void OnPartnerClicked(Vector3 clickPosition)
        {
            if (!AiState.IsClickable)
            {
                return;
            }

            if (_isDropCoolDown)
            {
                return;
            }

            if (Singleton<PartnerManager>.Instance.IsDialoguesShowing())
            {
                return;
            }

            ((SpeakingAIState)ChangeAiState(new SpeakingAIState())).OnPartnerSpeak(clickPosition);
        }

        /// <summary>
        /// Reports how far a press has gone toward becoming a drag. It mirrors that progress in the
        /// animation, lift and indicator, and stops running rotations.
        /// </summary>
        private void OnPartnerDragCheck(float progress, Vector3 clickPosition)
        {
            if (!AiState.IsDraggable)
            {
                return;
            }

            if (_isDropCoolDown)
            {
                return;
            }

            // Input bypass is switched off in OnPartnerDragRelease when no drag state took over.
            Singleton<InputManager>.Instance.IsBypassAllEvent(true);

            DragProgress = progress;
            PartnerAnimationController?.AnimateDraggingProgress(progress);

            if (PartnerClickIndicator != null)
            {
                if (progress > 0)
                {
                    PartnerClickIndicator.Indicate(clickPosition);
                }
                else
                {
                    PartnerClickIndicator.Hide();
                }
            }

            if (AiState.IsDraggable)
            {
                StopTweens();
            }
        }

        private void OnPartnerPickUp()
        {
            if (!AiState.IsDraggable)
            {
                return;
            }

            if (_isDropCoolDown)
            {
                return;
            }

            Singleton<PartnerManager>.Instance.LockInputOnPartner(gameObject);
            Singleton<HexagonSelectManager>.Instance.SetIgnorePanel(true);

            // Only the first pick-up switches to DraggedAIState and hides the menu and info panel.
            // Edge scrolling is enabled on every call.
            if (!AiState.CheckState(typeof(DraggedAIState)))
            {
                Singleton<MapMenu>.Instance.SwitchMenuPanel(false, true);
                Singleton<HexagonInfoPanel>.Instance.HideHexagonInfoPanel();
                ChangeAiState(new DraggedAIState());
                ((DraggedAIState)AiState).OnPartnerPickUp();
            }

            Singleton<CameraView>.Instance.EdgeScroll(true, true);
        }

        private void OnPartnerDrag(Vector3 position, Vector3 clickPosition)
        {
            if (!AiState.CheckState(typeof(DraggedAIState)) || _isDropCoolDown)
            {
                return;
            }

            ((DraggedAIState)AiState).Drag(position, clickPosition);
        }

        /// <summary>
        /// Outside a drag, a release only resets the drag-check feedback: input bypass, progress,
        /// animation and indicator.
        /// </summary>
        private void OnPartnerDragRelease(Vector3 position)
        {
            if (!AiState.CheckState(typeof(DraggedAIState)))
            {
                Singleton<InputManager>.Instance.IsBypassAllEvent(false);

                DragProgress = 0f;

                PartnerAnimationController?.AnimateDraggingProgress(0f);

                if (PartnerClickIndicator != null)
                {
                    PartnerClickIndicator.Hide();
                }

                return;
            }

            ((DraggedAIState)AiState).OnPartnerDragReleaseAsync(position);
        }

        /// <summary>
        /// A null argument is ignored. A non-null argument that is not a PetInfoAttr sets
        /// PartnerAttr to null through the as cast.
        /// </summary>
        private void OnPartnerRefresh(IAttribute arg)
        {
            if (arg == null)
            {
                return;
            }

            PartnerAttr = arg as PetInfoAttr;
        }
    }
}
