/*
 * Runs a pop-up context menu built from a fixed pool of prefab buttons. While it is hidden,
 * callers fill it with SetupCommand, AddSliderCommand or AddSplitStacksCommand. OnEnable then
 * sizes the window from the active buttons, places it at the mouse, registers the buttons for
 * navigation and selects one. A button click looks up its bound integer and raises OnCmdSelected
 * or runs the two-step split-stack flow. OnDisable hides the extra controls, clears every bind and
 * raises OnHide, so each opening needs fresh setup.
 */
using System;
using System.Collections.Generic;
using MELLAFEN;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None, false, false)]
    public class CommonContextMenu : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] protected ContextMenuSliderButton _sliderButton;
        [SerializeField] protected ContextMenuSplitStacksButton _splitStacksButton;
        public RectTransform windowRect;
        public CommonButton[] commandButtons;

        /// <summary>
        /// Events start with empty handlers so they can be invoked without a null check when nobody
        /// has subscribed.
        /// </summary>
        public event Action OnHide = () => { };
        public event Action<int> OnCmdSelected = (a) => { };
        public event Action<int, int> OnSplitStackConfirmed = (a, b) => { };

        /// <summary>
        /// Reserved command values for the split-stack flow; a caller binding either number would
        /// be handled as that flow rather than passed to OnCmdSelected.
        /// </summary>
        private const int SPLIT_STACKS_CMD = 99999;
        private const int SPLIT_STACKS_CONFIRM = 100000;
        private Timer _skipFadeTimer = new Timer();
        /// <summary>
        /// Maps each active button to the value reported when it is clicked; SetupCommand fills it
        /// and ClearBinds empties it.
        /// </summary>
        private Dictionary<CommonButton, int> _commandBinds = new Dictionary<CommonButton, int>();
        private List<CommonButton> _activeButtonsList = new List<CommonButton>();

        public int SliderButtonSelectedValue => _sliderButton.Value;

        /// <summary>
        /// Takes the first inactive button in commandButtons; if all are already active, the
        /// command is dropped without notice. Non-interactable commands get a red caption.
        /// </summary>
        public void SetupCommand(string caption, int bindedVal, bool interactable = true)
        {
            for (var index = 0; index < commandButtons.Length; index++)
            {
                var commandButton = commandButtons[index];
                if (!commandButton.gameObject.activeSelf)
                {
                    var actualizedCaption = FormatHelper.FirstLetterToUpperCase(caption);
                    commandButton.SetInteractable(interactable, true);
                    if (!interactable)
                    {
                        actualizedCaption = FormatHelper.WrapInColor(actualizedCaption, Colors.Red);
                    }

                    commandButton.gameObject.SetActive(true);
                    commandButton.InitCaption(actualizedCaption);
                    Localization.ActualizeFontAndSize(commandButton.captionText, TextContext.None);
                    _commandBinds.Add(commandButton, bindedVal);
                    _activeButtonsList.Add(commandButton);
                    //move button to bottom
                    commandButton.transform.SetAsLastSibling();

                    return;
                }
            }
        }

        public void AddSliderCommand(int defaultValue, int minValue, int maxValue)
        {
            _sliderButton.gameObject.SetActive(true);
            _sliderButton.transform.SetAsLastSibling();
            _sliderButton.Initialize(defaultValue, minValue, maxValue);
        }

        public void AddSplitStacksCommand(BasePickupItem item)
        {
            _splitStacksButton.Initialize(item);
            SetupCommand(Localization.Get("ui.context.SplitStacks"), SPLIT_STACKS_CMD);
        }

        public void ClearBinds()
        {
            for (var index = 0; index < commandButtons.Length; index++)
            {
                commandButtons[index].gameObject.SetActive(false);
                commandButtons[index].Select(false);
            }

            _commandBinds.Clear();

            _activeButtonsList.Clear();
        }

        /// <summary>
        /// Places the window's top-left corner at the screen projection of a world point, using a
        /// null camera as for an overlay canvas, then flips the window if its bottom-right corner
        /// leaves the screen.
        /// </summary>
        public void SnapToPosition(Vector3 worldPos)
        {
            var pivot = new Vector2(0, 0);
            var wPos = RectTransformUtility.WorldToScreenPoint(null, worldPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UI.ScreenRoot, wPos, null, out pivot);

            windowRect.localPosition = pivot;

            //process tooltip local rect flip
            var rectWindowSize = windowRect.sizeDelta;
            var wPos2 = RectTransformUtility.WorldToScreenPoint(null,
                windowRect.TransformPoint(rectWindowSize.x, -rectWindowSize.y, 0));

            //process tooltip graphics flip
            var flipRight = wPos2.x > Screen.width;
            var flipDown = wPos2.y < 0;
            if (flipRight || flipDown)
            {
                // If the bottom-right corner lands past the right edge, the window shifts left by
                // its width; if it lands below the screen bottom, the window shifts up by its
                // height. For example, width 120 and pivot x 900 give x 780.
                float x = pivot.x + (flipRight ? -rectWindowSize.x : 0);
                float y = pivot.y + (flipDown ? rectWindowSize.y : 0);

                windowRect.localPosition = new Vector3(x, y, 0);
            }
            else
            {
                windowRect.localPosition = pivot;
            }
        }

        void Awake()
        {
            for (var index = 0; index < commandButtons.Length; index++)
            {
                commandButtons[index].OnClick += OnContextCommandClick;
            }
        }

        void OnEnable()
        {
            var fixedButtons = 0;
            // An active slider adds one fixed-height row to the size, since it is not one of
            // commandButtons.
            if (_sliderButton.gameObject.activeSelf)
            {
                fixedButtons++;
            }

            InitSize(fixedButtons);
            RecalculatePosition();

            _skipFadeTimer.Start();

            foreach (var button in  _activeButtonsList)
            {
                UI.Navigation.RegisterElement(button);
            }

            // Selects only the first bind the dictionary enumerates, then stops.
            foreach (var bind in _commandBinds)
            {
                bind.Key.Select(true);
                UI.Navigation.Select(bind.Key);
                break;
            }
        }

        private void OnDisable()
        {
            // The extra controls are hidden here so the next opening starts with only what the
            // caller sets up again.
            _sliderButton.gameObject.SetActive(false);
            _splitStacksButton.gameObject.SetActive(false);
            ClearBinds();
            OnHide();
        }

        private void OnContextCommandClick(CommonButton button, int clickCount)
        {
            // Clicks come only from the commandButtons wired in Awake; the indexer throws if the
            // clicked button has no bind.
            var bind = _commandBinds[button];
            if (bind == SPLIT_STACKS_CMD)
            {
                // First step of splitting: the command list is replaced by the split-stack control
                // and a single confirm command, and InitSize(1) reserves a row for that control.
                ClearBinds();
                _splitStacksButton.gameObject.SetActive(true);
                SetupCommand(Localization.Get("ui.context.SplitStacksConfirm"), SPLIT_STACKS_CONFIRM);
                InitSize(1);
            }
            else
            {
                if (bind == SPLIT_STACKS_CONFIRM)
                {
                    // The split amounts are read from the control before the menu is hidden.
                    OnSplitStackConfirmed(_splitStacksButton.LeftVal, _splitStacksButton.RightVal);
                    UI.Hide<CommonContextMenu>();
                }
                else
                {
                    UI.Hide<CommonContextMenu>();
                    OnCmdSelected(bind);
                }
            }
        }

        /// <summary>
        /// Height is 8 units of padding, 16 per active button and 1 between each pair of rows. For
        /// example, three active buttons and one extra row give 8 + 48 + 16 + 3 = 75.
        /// </summary>
        void InitSize(int additionalButtons = 0)
        {
            var baseH = 8;
            var buttonsCounter = 0;

            for (var index = 0; index < commandButtons.Length; index++)
            {
                if (commandButtons[index].gameObject.activeSelf)
                {
                    baseH += 16; //button fixed size
                    buttonsCounter++;
                }
            }

            baseH += 16 * additionalButtons; //button fixed size
            buttonsCounter += additionalButtons;

            baseH += (buttonsCounter - 1);
            windowRect.sizeDelta = new Vector2(windowRect.sizeDelta.x, baseH);
        }

        /// <summary>
        /// Uses the same placement and flip rule as SnapToPosition, but anchored at the current
        /// mouse position; subclasses may override it.
        /// </summary>
        protected virtual void RecalculatePosition()
        {
            var rectTransform = windowRect;
            var pivot = new Vector2(0, 0);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(UI.ScreenRoot, Input.mousePosition, null, out pivot);
            rectTransform.localPosition = pivot;


            //process tooltip local rect flip
            var rectSize = rectTransform.sizeDelta;
            var wPos2 = RectTransformUtility.WorldToScreenPoint(null,
                rectTransform.TransformPoint(rectSize.x, -rectSize.y, 0));

            //process tooltip graphics flip
            var flipRight = wPos2.x > Screen.width;
            var flipDown = wPos2.y < 0;
            if (flipRight || flipDown)
            {
                float x = pivot.x + (flipRight ? -rectSize.x : 0);
                float y = pivot.y + (flipDown ? rectSize.y : 0);

                rectTransform.localPosition = new Vector3(x, y, 0);
            }
            else
            {
                rectTransform.localPosition = pivot;
            }
        }

        /// <summary>
        /// A click that reaches the menu itself, rather than a command button, closes it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            UI.Hide<CommonContextMenu>();
        }
    }
}
