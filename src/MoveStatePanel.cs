/*
 * Shows the player's movement mode and action points on the HUD and lets the player switch modes.
 * Each frame, Update reads the injected player and refreshes the mode icon, a forced-next-mode
 * preview, a pooled row of action point segments, the turn buttons and the point counter. The turn
 * buttons queue a ChangeSpeedModeCommand only when the queue is empty and the player may change
 * mode. Hovering the panel's own object builds a movement tooltip. InputController mode changes
 * switch between keyboard and controller hints.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MoveStatePanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _nowModeIcon;
        [SerializeField] private Image _nextModeIcon;
        [SerializeField] private Image _arrowIcon;
        [SerializeField] private Image _hoverBorder;
        [SerializeField] private RectTransform _apBarTransform;
        [SerializeField] private GameObject _keyboardHint;
        [SerializeField] private GameObject _controllerHint;
        [SerializeField] private GameObject _forceModeBlock;
        [SerializeField] private TextMeshProUGUI _actionPointsLeft;
        [SerializeField] private CommonButton _turnLeftBtn;
        [SerializeField] private CommonButton _turnRightBtn;
        [SerializeField] private UiFrameAnimator[] _runLimitNotifies;
        [SerializeField] private Sprite _normalSegment;
        [SerializeField] private Sprite _disabledSegment;
        [SerializeField] private Sprite _slowManSprite;
        [SerializeField] private Sprite _normalManSprite;
        [SerializeField] private Sprite _runManSprite;
        [SerializeField] private Sprite _slowManDisabledSprite;
        [SerializeField] private Sprite _normalManDisabledSprite;
        [SerializeField] private Sprite _runManDisabledSprite;
        [SerializeField] private Sprite _arrowToLowerMode;
        [SerializeField] private Sprite _arrowToUpperMode;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly PlayerCommandQueue _playerCommandQueue;
        private bool _createdTooltip;
        private readonly List<APBarSegment> _apBarSegments = new List<APBarSegment>();
        /// <summary>
        /// Start values that the first reading is meant to miss, so the first Update with a nonzero
        /// maximum builds the segments and writes the counter.
        /// </summary>
        private int _prevMaxAP = -1;
        private int _prevActionPointsVal = int.MaxValue;
        /// <summary>
        /// Read through _creatures on every access, so it always follows the current player
        /// creature.
        /// </summary>
        private Player Player => _creatures.Player;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Only a raycast hit on this panel's own object counts; pointers over child elements
            // do not open the tooltip.
            if (!eventData.pointerCurrentRaycast.gameObject.Equals(gameObject))
            {
                return;
            }

            // Guard against rebuilding the tooltip, since OnPointerMove calls this on every move
            // over the panel.
            if (_createdTooltip)
            {
                return;
            }

            _hoverBorder.gameObject.SetActive(true);
            _createdTooltip = true;
            SingletonMonoBehaviour<TooltipFactory>.Instance.BuildMovementStateTooltip(Player.Mercenary,
                Player.MovementState, Player.ActionPointsLeft);
        }
        
        public void PlayRunNotification()
        {
            foreach (var runLimitNotify in _runLimitNotifies)
            {
                if (runLimitNotify.gameObject.activeInHierarchy)
                {
                    runLimitNotify.Play();
                }
            }
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            // Re-checks hover as the pointer moves: leaving the panel's own object hides the
            // tooltip and border, and coming back builds them once.
            if (eventData == null || eventData.pointerCurrentRaycast.gameObject == null || !eventData.pointerCurrentRaycast.gameObject.Equals(gameObject))
            {
                OnPointerExit(eventData);
                return;
            }
            OnPointerEnter(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }

            _createdTooltip = false;
            _hoverBorder.gameObject.SetActive(false);
        }

        private void Awake()
        {
            // Subscribed in Awake and removed in OnDestroy, so the hints keep following input
            // changes while the panel is disabled.
            SingletonMonoBehaviour<InputController>.Instance.InputModeChanged += OnInputModeChanged;
        }

        private void Start()
        {
            _turnLeftBtn.OnClick += TurnLeftBtnOnClick;
            _turnRightBtn.OnClick += TurnRightBtnOnClick;
        }

        private void OnInputModeChanged(InputController.InputMode inputMode)
        {
            var controllerMode = inputMode == InputController.InputMode.Controller;
            _keyboardHint.SetActive(!controllerMode);
            _controllerHint.SetActive(controllerMode);
        }

        private void TurnRightBtnOnClick(CommonButton obj, int clickCount)
        {
            if (!_playerCommandQueue.Empty || !Player.CanChangeMoveState)
            {
                return;
            }
            _playerCommandQueue.Add(new ChangeSpeedModeCommand(Direction.Right));
        }

        private void TurnLeftBtnOnClick(CommonButton obj, int clickCount)
        {
            if (!_playerCommandQueue.Empty || !Player.CanChangeMoveState)
            {
                return;
            }
            _playerCommandQueue.Add(new ChangeSpeedModeCommand(Direction.Left));
        }

        private void Update()
        {
            if (Player == null)
            {
                return;
            }

            RefreshIcon();
            
            RefreshActionPoints(Player.ActionPointsLeft, MoveSystem.GetMaxActionPoints(Player.MovementState, Player.CreatureData));
            
            // && binds tighter than ||, so the left button hides only when the player is already
            // Slow and no forced state other than Slow is pending. Example: Slow with forced Run
            // stays visible, and Slow with None hides. The right button mirrors this for Run.
            _turnLeftBtn.gameObject.SetActive(Player.MovementState != CreatureMovementState.Slow ||
                                              Player.ForcedNextState != CreatureMovementState.None && Player.ForcedNextState != CreatureMovementState.Slow);
            _turnRightBtn.gameObject.SetActive(Player.MovementState != CreatureMovementState.Run ||
                                               Player.ForcedNextState != CreatureMovementState.None && Player.ForcedNextState != CreatureMovementState.Run);
            
            var actionPointsVal = Player.ActionPointsLeft;
            // The text, colour and font are updated only when the value changes; zero or less
            // shows in red.
            if (actionPointsVal != _prevActionPointsVal)
            {
                _actionPointsLeft.text = actionPointsVal.ToString();
                _actionPointsLeft.color = actionPointsVal > 0 ? Colors.Green : Colors.Red;
                Localization.ActualizeFontAndSize(_actionPointsLeft, TextContext.SmallNumbers);
            }
            _prevActionPointsVal = Player.ActionPointsLeft;
        }

        private void RefreshIcon()
        {
            switch (Player.MovementState)
            {
                case CreatureMovementState.Slow:
                    _icon.sprite = _slowManSprite;
                    break;
                case CreatureMovementState.Normal:
                    _icon.sprite = _normalManSprite;
                    break;
                case CreatureMovementState.Run:
                    _icon.sprite = _runManSprite;
                    break;
            }

            // A pending forced state swaps the single icon for a now-to-next pair: the current
            // sprite moves to _nowModeIcon, and the next mode uses the disabled sprite set.
            if (Player.ForcedNextState != CreatureMovementState.None)
            {
                _forceModeBlock.SetActive(true);
                _icon.enabled = false;
                _nowModeIcon.sprite = _icon.sprite;
                switch (Player.ForcedNextState)
                {
                    case CreatureMovementState.Slow:
                        _nextModeIcon.sprite = _slowManDisabledSprite;
                        break;
                    case CreatureMovementState.Normal:
                        _nextModeIcon.sprite = _normalManDisabledSprite;
                        break;
                    case CreatureMovementState.Run:
                        _nextModeIcon.sprite = _runManDisabledSprite;
                        break;
                }

                // The comparison uses the enum's underlying values, so the arrow depends on their
                // declared order. An equal current and forced state picks the lower-mode arrow.
                _arrowIcon.sprite = Player.MovementState >= Player.ForcedNextState ? _arrowToLowerMode : _arrowToUpperMode;
            }
            else
            {
                _icon.enabled = true;
                _forceModeBlock.SetActive(false);
            }
        }

        private void RefreshActionPoints(int currentAP, int maxAP)
        {
            // A zero maximum leaves the bar as it was.
            if (maxAP == 0)
            {
                return;
            }

            // Segments are rebuilt only when the maximum changes, and segment i lights when i is
            // below the current points. Example: a maximum of 5 with 3 points left lights segments
            // 0 to 2 and dims 3 and 4.
            if (maxAP != _prevMaxAP)
            {
                RebuildAPSegments(maxAP);
                _prevMaxAP = maxAP;
            }

            for (var i = 0; i < _apBarSegments.Count; i++)
            {
                _apBarSegments[i].SetState(i < currentAP);
            }
        }

        private void RebuildAPSegments(int maxAP)
        {
            // Old segments go back to the pool before new ones are taken, so the row holds exactly
            // maxAP segments under _apBarTransform.
            foreach (var segment in _apBarSegments)
            {
                UI.Pools.ApBarSlices.Put(segment.gameObject, true);
            }
            _apBarSegments.Clear();

            for (var i = 0; i < maxAP; i++)
            {
                var segmentObj = UI.Pools.ApBarSlices.Take();

                segmentObj.transform.SetParent(_apBarTransform, false);
                var segment = segmentObj.GetComponent<APBarSegment>();
                segment.Initialize(_normalSegment, _disabledSegment);
                _apBarSegments.Add(segment);
            }
        }

        private void OnEnable()
        {
            // The event fires only on changes, so enabling applies the current mode directly.
            OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
            
            // Active run-limit animations are stopped and reset to frame 0, so none resumes
            // partway through.
            foreach (var runLimitNotify in _runLimitNotifies)
            {
                if (runLimitNotify.gameObject.activeInHierarchy)
                {
                    runLimitNotify.Stop();
                    runLimitNotify.SetFrame(0);
                }
            }
        }

        private void OnDisable()
        {
            OnPointerExit(null);
        }

        private void OnDestroy()
        {
            // The singleton may already be gone during teardown, so the handler is removed only
            // while it exists.
            if (SingletonMonoBehaviour<InputController>.Instance != null)
            {
                SingletonMonoBehaviour<InputController>.Instance.InputModeChanged -= OnInputModeChanged;
            }
            OnPointerExit(null);
        }
    }
}
