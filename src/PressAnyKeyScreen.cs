/*
 * Shows a title prompt in the main menu group with pulsing text. When enabled, it applies the
 * saved controls mode, and it opens the main menu on the first key or button press from any
 * device.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.MainMenu, false)]
    public class PressAnyKeyScreen : MonoBehaviour, IProcessable
    {
        [SerializeField]
        private PortraitDescriptor _logoPortrait;

        [SerializeField]
        private PortraitView _logoPortaitView;

        [SerializeField]
        private TextMeshProUGUI _anyPressText;

        private bool _modeChanged;

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
        }

        private void Awake()
        {
            _logoPortaitView.SetPortrait(_logoPortrait);
            // Fades the prompt to 35% opacity over 0.8 seconds and back, looping forever because
            // of the -1 loop count.
            _anyPressText.DOFade(0.35f, 0.8f).SetLoops(-1, LoopType.Yoyo);
        }

        private void OnEnable()
        {
            // Bold is added only for non-hieroglyphic languages.
            if (!Localization.Instance.IsHieroglyphic)
            {
                _anyPressText.fontStyle |= FontStyles.Bold;
            }

            var input = SingletonMonoBehaviour<InputController>.Instance;

            // With auto-detection off, the saved mode is applied. A saved controller mode with no
            // controller connected turns auto-detection on instead of forcing controller input.
            if (SingletonMonoBehaviour<GameSettings>.Instance.AutoDetectControlsMode == false)
            {
                if (SingletonMonoBehaviour<GameSettings>.Instance.ControlsMode == InputController.InputMode.Controller)
                {
                    if (input.ConnectedControllersCount == 0)
                    {
                        SingletonMonoBehaviour<GameSettings>.Instance.AutoDetectControlsMode = true;
                    }
                    else
                    {
                        input.ChangeWorkMode(InputController.InputMode.Controller);
                    }
                }
                else
                {
                    input.ChangeWorkMode(SingletonMonoBehaviour<GameSettings>.Instance.ControlsMode);
                }
            }
        }

        private void Update()
        {
            // Checked every frame while the screen is enabled.
            if (SingletonMonoBehaviour<InputController>.Instance.AnyControllerKeyPressed ||
                SingletonMonoBehaviour<InputController>.Instance.AnyKeyboardOrMouseKeyPressed)
            {
                UI.Chain<MainMenuScreen>().HideAll().Show();
            }
        }
    }
}
