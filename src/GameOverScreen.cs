/*
 * Shows the end-of-run screen. Configure must supply Statistics before the object is enabled,
 * because OnEnable reads them. OnEnable resets the alpha and `_hiding`, fills the statistics list
 * from a pool, and starts two fades in parallel: the canvas group fading in and the `_fade` image
 * darkening to black. The end button starts Hiding only once, guarded by `_hiding`. Hiding fades
 * music and the UI, then raises LeaveToMenu. The combat-log button toggles a combat log view
 * attached to this screen's group.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None, false)]
    public class GameOverScreen : MonoBehaviour, IProcessable
    {
        [Header("Visual Settings")]
        [SerializeField] [Range(0, 5)] private float _fadeDuration;
        [SerializeField] [Range(0, 5)] private float _animationDelay;
        [SerializeField] [Range(0, 10)] private float _statisticsDelay;
        [SerializeField] [Range(0, 10)] private float _globalFadeDuration;
        [SerializeField] private Image _fade;
        [SerializeField] private CommonButton _theEndButton;
        [SerializeField] private CommonButton _combatLogButton;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private RectTransform _statisticsRect;
        [SerializeField] private Pool _itemPropsPool;
        [SerializeField] private PortraitDescriptor _logoPortrait;
        [SerializeField] private PortraitView _logoPortaitView;
        private Statistics _statistics;
        /// <summary>
        /// Starting from an empty lambda lets LeaveToMenu be invoked with no subscribers without a
        /// null check.
        /// </summary>
        public event Action LeaveToMenu = () => { };

        /// <summary>
        /// Set on the first end click and cleared in OnEnable; while set, both buttons ignore
        /// clicks so the exit fade cannot start twice.
        /// </summary>
        private bool _hiding;

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
        }

        public void Configure(Statistics statistics)
        {
            _statistics = statistics;
        }

        private void Awake()
        {
            _theEndButton.OnClick += TheEndButtonClicked;
            _combatLogButton.OnClick += CombatLogButtonOnClick;
        }

        private void OnEnable()
        {
            _logoPortaitView.SetPortrait(_logoPortrait);
            _canvasGroup.alpha = 0f;
            _hiding = false;
            InitStatisticView();

            // The two fades run at once with their own durations, `_fadeDuration` for the canvas
            // and `_globalFadeDuration` for the overlay image.
            StartCoroutine(FadeIn(_fadeDuration));
            StartCoroutine(FadeFadeIn(_globalFadeDuration));

            UI.Navigation.RegisterElement(_theEndButton);
            UI.Navigation.Select(_theEndButton);
        }

        private void TheEndButtonClicked(CommonButton arg1, int arg2)
        {
            if (_hiding)
            {
                return;
            }

            _hiding = true;
            StartCoroutine(Hiding());
        }

        private void CombatLogButtonOnClick(CommonButton arg1, int arg2)
        {
            if (_hiding)
            {
                return;
            }

            // A second click while the log is showing hides it instead of opening another one.
            if (UI.IsShowing<CombatLogView>())
            {
                UI.Hide<CombatLogView>();
                return;
            }

            // The log's close callback hides it again, and background clicks also go back.
            UI.Chain<CombatLogView>()
                .Invoke(v => v.Configure(true, true, () => UI.Hide<CombatLogView>()))
                .Show()
                .SetBackgroundColor(Colors.Transparent)
                .SetBackOnBackgroundClick(true)
                .AttachToGroup<GameOverScreen>();
        }

        /// <summary>
        /// Music and the UI fade both use the same 8f duration. LeaveToMenu fires only after the UI
        /// fade coroutine has finished.
        /// </summary>
        private IEnumerator Hiding()
        {
            MusicPlayer.Instance.DoFadeIn(8f);
            yield return UI.Fade.ProcessFadeIn(8f);
            LeaveToMenu();
        }

        /// <summary>
        /// Alpha follows time / duration; with a duration of 2 and 0.5 elapsed, alpha is 0.25. The
        /// loop exits before reaching 1, so the final assignment completes it. A duration of 0
        /// skips the loop, with no division, and sets alpha to 1 at once.
        /// </summary>
        private IEnumerator FadeIn(float duration)
        {
            var time = 0f;
            while(time < duration)
            {
                _canvasGroup.alpha = time / duration;
                time += Time.deltaTime;
                yield return null;
            }
            _canvasGroup.alpha = 1f;
        }

        /// <summary>
        /// Fades the `_fade` image from clear to opaque black, waiting for the end of each frame
        /// before setting the next alpha. The last step is below 1, so the final assignment sets
        /// full black, and a zero duration goes straight to black.
        /// </summary>
        public IEnumerator FadeFadeIn(float duration)
        {
            _fade.enabled = true;
            _fade.color = Color.clear;
            for (var time = 0f; time < duration; time += Time.deltaTime)
            {
                yield return new WaitForEndOfFrame();
                var a = time / duration;
                _fade.color = new Color(0f, 0f, 0f, a);
            }
            _fade.color = Color.black;
        }

        private void InitStatisticView()
        {
            // Lines from an earlier showing go back to the pool first, so enabling the screen
            // again does not add a second set.
            foreach (Transform child in _statisticsRect)
            {
                _itemPropsPool.Put(child.gameObject);
            }

            // Each entry pairs a property label type with its value text. The amputations-received
            // line adds the battle and self-amputation counts together.
            var statisticsData = new (ItemPropertyType propertyType, string value)[]
            {
                (ItemPropertyType.MissionsComplete, _statistics.GetStatistic(StatisticType.TotalMissionsComplete).ToString()),
                (ItemPropertyType.PlayerDeathStat, _statistics.GetStatistic(StatisticType.PlayerDeath).ToString()),
                (ItemPropertyType.HumansKilled, _statistics.GetKillStatistic(CreatureClass.Human).ToString()),
                (ItemPropertyType.QuasimorphKilled, _statistics.GetKillStatistic(CreatureClass.Quasimorph).ToString()),
                (ItemPropertyType.QuasimorphBaronsKilled, _statistics.GetKillStatistic(CreatureClass.QuasimorphBaron).ToString()),
                (ItemPropertyType.AllyKilledStat, _statistics.GetStatistic(StatisticType.AllyKill).ToString()),
                (ItemPropertyType.ChipUnlockedStat, _statistics.GetStatistic(StatisticType.ChipUnlock).ToString()),
                (ItemPropertyType.TotalIncomeStat, _statistics.GetStatistic(StatisticType.TotalIncome).ToString()),
                (ItemPropertyType.AmputationGetStat, _statistics.GetSumOfStatistics(StatisticType.AmputationBattleGet, StatisticType.AmputationSelf).ToString()),
                (ItemPropertyType.AmputationDoneStat, _statistics.GetStatistic(StatisticType.AmputationBattleDone).ToString()),
                (ItemPropertyType.CannibalismStat, _statistics.GetStatistic(StatisticType.Cannibalism).ToString())
            };

            StartCoroutine(DelayedStart(statisticsData));
        }

        private IEnumerator DelayedStart((ItemPropertyType propertyType, string value)[] statisticsData)
        {
            // little pause for juice
            yield return new WaitForSeconds(_statisticsDelay);
            // Each panel starts `_animationDelay` later than the one before; with a delay of 0.2
            // the eleven panels start at 0, 0.2, … 2.0.
            var totalDelay = 0f;
            foreach (var stat in statisticsData)
            {
                CreateStatisticPanel(stat.propertyType, stat.value, totalDelay);
                totalDelay += _animationDelay;
            }
        }

        private void CreateStatisticPanel(ItemPropertyType propertyType, string value, float delay)
        {
            // The line is parented with worldPositionStays false, so its layout follows
            // `_statisticsRect`.
            var newPropLine = _itemPropsPool.Take();
            newPropLine.GetComponent<TooltipProperty>().Initialize(propertyType, value);
            newPropLine.transform.SetParent(_statisticsRect, false);
            var rect = newPropLine.GetComponent<RectTransform>();

            // The line starts at x = 480 and slides to x = -320 over 0.5 with OutExpo after its
            // delay, keeping its y position.
            var val1 = 480f;
            rect.anchoredPosition = new Vector2(val1, rect.anchoredPosition.y);
            var val2 = -320f;
            rect.DOAnchorPosX(val2, 0.5f).SetDelay(delay).SetEase(Ease.OutExpo);
        }
    }
}
