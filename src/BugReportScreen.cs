/*
 * Lets the player type a bug report, confirm it and send it, optionally with a screenshot, then
 * shows a success or failure block. OnEnable resets the three blocks and focuses the input field.
 * LateUpdate keeps the send button enabled only while there is text. Sending goes through a
 * confirm dialog, filters the text and, inside dungeon or space mode, first captures a screenshot
 * with this screen faded out. SendCallback clears the sending flag and swaps blocks according to
 * the result.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None, false, false)]
    public class BugReportScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private InputField _inputField;
        [SerializeField] private InputFieldWrapper _inputFieldWrapper;
        [SerializeField] private CommonButton _sendReportButton;
        [SerializeField] private CommonButton _showPlayerLogButton;
        [SerializeField] private TextMeshProUGUI _failedReason;
        [SerializeField] private GameObject _sendBlock;
        [SerializeField] private GameObject _failBlock;
        [SerializeField] private GameObject _successBlock;
        [SerializeField] private CommonButton _backButton;

        [InjectState] private readonly State _state;

        private Texture2D _screenshot;

        public bool IsSendingReport { get; private set; }

        /// <summary>
        /// Blocks further processing while a report is in flight or the visible input field has
        /// focus, so typing does not reach other handlers.
        /// </summary>
        public void Process(out bool interruptProcessing) =>
            interruptProcessing = IsSendingReport || (_inputField.IsActive() && _inputField.isFocused);

        private void OnEnable()
        {
            _inputField.text = string.Empty;
            _inputField.ActivateInputField();
            _sendBlock.gameObject.SetActive(true);
            _failBlock.gameObject.SetActive(false);
            _successBlock.gameObject.SetActive(false);
            IsSendingReport = false;
            _showPlayerLogButton.gameObject.SetActive(true);
            _inputFieldWrapper.ClearCustomTransitions();
            // Pressing down from the input field moves navigation to the send button.
            _inputFieldWrapper.AddCustomTransition(Direction.Down, _sendReportButton);
            UI.Navigation.Select(_inputFieldWrapper);
        }

        private void Awake()
        {
            _sendReportButton.OnClick += SendReportButtonOnClick;
            _showPlayerLogButton.OnClick += ShowPlayerLogButtonOnClick;
            _backButton.OnClick += BackButtonOnClick;
        }

        /// <summary>
        /// Runs only while the send block is visible; an empty field keeps the send button
        /// disabled.
        /// </summary>
        private void LateUpdate()
        {
            if (_sendBlock.gameObject.activeSelf)
            {
                _sendReportButton.SetInteractable(_inputField.text.Length > 0);
            }
        }

        /// <summary>
        /// Frees the captured screenshot texture when the screen closes.
        /// </summary>
        private void OnDisable() => Destroy(_screenshot);

        private void SendReportButtonOnClick(CommonButton obj, int clickCount)
        {
            // Ignores clicks while a send is already in progress, so one report cannot be
            // submitted twice.
            if (IsSendingReport)
            {
                return;
            }

            UI.Chain<ConfirmDialogWindow>()
                .Invoke(v => v.Configure(ConfirmSendReportDialog, "ui.bugreport.confirmsendreport"))
                .Show(true);
        }

        private void ConfirmSendReportDialog(ConfirmDialogWindow.Option obj)
        {
            if (obj == ConfirmDialogWindow.Option.Yes)
            {
                IsSendingReport = true;

                // The subject combines the current date, the application version and the current
                // language.
                var subject = $"Репорт от {DateTime.Now:dd MMMM yyyy}, {Application.version}, {Singleton<Localization>.Instance.CurrentLang}";
                // Keeps only letters, digits, '.', '_', space and '%'. For example, "crash! at
                // 5:00" becomes "crash at 500".
                var input = new string(_inputField.text.Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == ' ' || c == '%').ToArray());

                // If filtering removes every character, a fixed placeholder body is sent instead.
                if (string.IsNullOrEmpty(input))
                {
                    input = "пустой репорт";
                }

                // A screenshot is attempted only when a dungeon or space game mode instance
                // exists; otherwise the report goes out without one.
                if (SingletonMonoBehaviour<DungeonGameMode>.Instance != null || SingletonMonoBehaviour<SpaceGameMode>.Instance != null)
                {
                    StartCoroutine(SendReportWithScreenshot(subject, input));
                }
                else
                {
                    BugReporter.SendReport(_state, subject, input, SendCallback);
                }
            }
        }

        private void ShowPlayerLogButtonOnClick(CommonButton obj, int clickCount)
        {
            // Converts the log path to backslashes and runs explorer.exe with "/select," so the
            // folder opens with the log file highlighted.
            var path = LogCollector.GetLogPath().Replace("/", "\\");
            var file = "explorer.exe";
            var args = "/select," + path;
            StartExternalProcess.Start(file, args, System.IO.Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// Both outcomes hide the send block. On failure, the log file path is formatted into the
        /// localized failure text.
        /// </summary>
        private void SendCallback(bool success, string error)
        {
            IsSendingReport = false;
            _sendBlock.gameObject.SetActive(false);

            if (success)
            {
                _failBlock.gameObject.SetActive(false);
                _successBlock.gameObject.SetActive(true);
            }
            else
            {
                var logFile = LogCollector.GetLogPath();
                _failedReason.text = FormatHelper.SafeFormat(Localization.Get("ui.bugreport.failedbody"), logFile);
                Localization.ActualizeFontAndSize(_failedReason, TextContext.LongText);
                _failBlock.gameObject.SetActive(true);
                _successBlock.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Makes this screen fully transparent and shows the default view, so the capture shows the
        /// game rather than the report form.
        /// </summary>
        private IEnumerator SendReportWithScreenshot(string subject, string input)
        {
            _canvasGroup.alpha = 0;
            UI.Show(UI.DefaultView, warnAlreadyShowing: false);

            // ScreenCapture.CaptureScreenshotAsTexture needs the frame to be finished rendering,
            // hence the wait for end of frame before capturing.
            yield return new WaitForEndOfFrame();

            _screenshot = ScreenCapture.CaptureScreenshotAsTexture();

            _canvasGroup.alpha = 1;
            UI.Hide(UI.DefaultView);
            // The texture is kept in _screenshot so OnDisable can destroy it after the send.
            BugReporter.SendReport(_state, subject, input, SendCallback, _screenshot, true);
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount) => UI.Back();
    }
}
