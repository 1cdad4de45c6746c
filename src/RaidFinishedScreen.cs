/*
 * Builds and shows the end-of-raid screen. On each enable it fills the caption and message from
 * localized strings and copies the dungeon HUD's blood mask. The caption depends on whether the
 * win conditions passed, and the message changes for a victory death. It then runs a coroutine
 * that waits and fades the canvas in. The first continue click forces full opacity, stops the
 * coroutine and raises ResumeGame.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class RaidFinishedScreen : MonoBehaviour, IProcessable
    {
        /// <summary>
        /// The empty default handler lets ResumeGame be invoked without a null check.
        /// </summary>
        public event System.Action ResumeGame = () => { };

        [SerializeField] private BloodMaskHud _bloodMask;
        
        [SerializeField] private CommonButton _continueButton;

        [SerializeField] private CanvasGroup _canvasGroup;

        [SerializeField] private TextMeshProUGUI _messageText;

        [SerializeField] private TextMeshProUGUI _caption;

        [SerializeField] private Color _operativeNameColor;

        [SerializeField] private float _startDelay;
        [SerializeField] private float _fadeInDuration;

        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly Mercenaries _mercenaries;
        [Inject] private readonly Creatures _creatures;

        private bool _hiding;
        private bool _showed;

        public void Process(out bool interruptProcessing)
        {
            // Sets the interruption flag on every call, whatever the screen's state.
            interruptProcessing = true;
        }

        private void Awake()
        {
            // Subscribed in Awake rather than OnEnable, so showing the screen again adds no
            // duplicate handler.
            _continueButton.OnClick += ContinueButtonOnOnClick;
        }

        private void OnEnable()
        {
            var operativeName = FormatHelper.WrapInColor(_mercenaries.MercenaryInRaid.AgentName.ToUpper(), _operativeNameColor);
            var gameFinished = _raidMetadata.WinCondition.WinConditionsPassed ? "ui.caption.missionfinished" : "ui.caption.evacuationfinished";
            
            if (_creatures.Player.CreatureData.Health.ReasonOfDeath == HealthInfo.DeathReason.VictoryDeath)
            {
                _messageText.text = FormatHelper.SafeFormat(Localization.Get("ui.gamefinished.victorydeath"), operativeName);
            }
            else
            {
                _messageText.text = FormatHelper.SafeFormat(Localization.Get("ui.gamefinished.message"), operativeName);
            }
            _caption.text = Localization.Get(gameFinished);
            Localization.ActualizeFontAndSize(_caption, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_messageText, TextContext.LongText);

            // Reset on every enable, so a later showing can be dismissed again.
            _hiding = false;
            _showed = false;

            _bloodMask.Copy(UI.Get<DungeonHudScreen>().BloodMask);

            StartCoroutine(ShowGameFinished());
        }

        private IEnumerator ShowGameFinished()
        {
            MusicPlayer.Instance.DoFadeIn(0.1f);
            
            // Starts almost transparent and is raised to 1 over _fadeInDuration once _startDelay
            // has passed.
            _canvasGroup.alpha = 0.01f;
            
            yield return new WaitForSeconds(_startDelay);
            
            _canvasGroup.DOFade(1, _fadeInDuration);

            yield return new WaitForSeconds(_fadeInDuration);
            _showed = true;
        }

        private void ContinueButtonOnOnClick(CommonButton obj, int clickCount)
        {
            // Ignores repeated clicks so ResumeGame fires once per showing.
            if (_hiding)
                return;

            _hiding = true;

            // Setting alpha first leaves the screen fully visible even when the click lands during
            // the delay.
            _canvasGroup.alpha = 1;
            
            StopAllCoroutines();
            ResumeGame();
        }
    }
}
