/*
 * Shows the death screen during a dungeon run. On enable it copies the HUD blood mask, then after
 * a delay fades the panel in while a curve-driven coroutine ramps a grayscale volume, and finally
 * plays a laugh clip. The continue button stops those coroutines and raises ResumeGame once per
 * enable. The combat log key, or a click on the compact log, opens the combat log view attached to
 * this screen's group and anchored bottom-centre.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class DeathInRaidScreen : MonoBehaviour, IProcessable
    {
        [SerializeField]
        private BloodMaskHud _bloodMask;
        [SerializeField]
        private CommonButton _continueButton;
        [SerializeField]
        private GameObject _titleBlock;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private float _startDelay;
        [SerializeField]
        private float _fadeInDuration;
        [SerializeField]
        private AudioClip _demonsLaughClip;
        [SerializeField]
        private Volume _grayscaleVolume;
        [SerializeField]
        private AnimationCurve _grayscaleFadeIn;
        [SubInject]
        [SerializeField]
        private CombatLogView _compactedCombatLogView;
        
        public event Action ResumeGame = () => { };
        private bool _hiding;
        private bool _showed;

        public void Process(out bool interruptProcessing)
        {
            // Always interrupts processing, so while this screen is processed no later handler
            // sees the input.
            interruptProcessing = true;
            var inputController = InputController.Instance;
            if (inputController.Mode == InputController.InputMode.KeyboardAndMouse && inputController.IsKeyDown("CombatLog"))
            {
                CompactedCombatLogViewOnClicked();
            }
        }

        private void Awake()
        {
            _continueButton.OnClick += ContinueButtonOnOnClick;
            _compactedCombatLogView.Configure(disableDepthFilter: false, compactedCombatLogView: true, CompactedCombatLogViewOnClicked);
        }

        private void OnEnable()
        {
            _hiding = false;
            _showed = false;
            _bloodMask.Copy(UI.Get<DungeonHudScreen>().BloodMask);
            StartCoroutine(ShowGameOver());
            UI.Navigation.RegisterElement(_continueButton);
            UI.Navigation.Select(_continueButton);
        }

        private void LateUpdate()
        {
            _titleBlock.gameObject.SetActive(!UI.IsShowing<CombatLogView>());
        }

        private IEnumerator ShowGameOver()
        {
            MusicPlayer.Instance.DoFadeIn(0.1f);
            // The panel starts at alpha 0.01 and the volume at weight 0, so the delayed fades
            // start from a near-invisible state.
            _canvasGroup.alpha = 0.01f;
            _grayscaleVolume.weight = 0;
            yield return new WaitForSeconds(_startDelay);
            StartCoroutine(FadeInGrayScale());
            // Both fades run in parallel; after the panel fade's duration the volume is forced to
            // full weight even if its curve runs longer.
            DOTweenModuleUI.DOFade(_canvasGroup, 1, _fadeInDuration);
            yield return new WaitForSeconds(_fadeInDuration);
            _showed = true;
            _grayscaleVolume.weight = 1;
            SoundController.Instance.PlayUiSound(_demonsLaughClip);
        }

        private IEnumerator FadeInGrayScale()
        {
            float t = 0;
            // The ramp lasts until the curve's last key: keys at 0 and 2 give a two-second ramp,
            // after which the weight is set to 1 whatever the curve's end value.
            var duration = _grayscaleFadeIn.keys[^1].time;
            while (t < duration)
            {
                _grayscaleVolume.weight = _grayscaleFadeIn.Evaluate(t);
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _grayscaleVolume.weight = 1;
        }
        
        private void ContinueButtonOnOnClick(CommonButton obj, int clickCount)
        {
            // _hiding makes repeated clicks raise ResumeGame only once; OnEnable resets it.
            if (_hiding)
            {
                return;
            }
            _canvasGroup.alpha = 1;
            StopAllCoroutines();
            _hiding = true;
            ResumeGame();
        }

        private void CompactedCombatLogViewOnClicked()
        {
            UI.Chain<CombatLogView>()
                .Invoke(v=>v.Configure(disableDepthFilter: false, compactedCombatLogView: true, FullCombatLogViewClicked))
                .Show()
                .SetBackgroundColor(Colors.Transparent)
                .AttachToGroup<DeathInRaidScreen>();
            
            // Re-anchors the log to the bottom centre, keeping its vertical offset and zeroing the
            // horizontal one.
            var rt = UI.Get<CombatLogView>().transform as RectTransform;
            rt.anchorMin = new Vector2(0.5f, 0);
            rt.anchorMax = new Vector2(0.5f, 0);
            rt.pivot = new Vector2(0.5f, 0);
            rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
        }

        private void FullCombatLogViewClicked()
        {
            UI.Hide<CombatLogView>();
        }
    }
}
