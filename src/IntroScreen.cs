/*
 * Runs the main-menu intro cutscene: a coroutine starts the animation and music, then steps
 * through seven localized speech bubbles, each paired with a voice clip. A bubble advances only
 * after the previous clip stops playing and its refresh has finished. The sequence ends after
 * bubble seven, on a skip from the button, or when the global skip-intro flag is set, and then
 * raises OnIntroFinished.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.MainMenu)]
    public class IntroScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private AudioSource _introVoice = null;
        [SerializeField] private TextMeshProUGUI _introBubble = null;
        [SerializeField] private CanvasGroup _introBubbleCanvasGroup = null;
        [SerializeField] private SkipCutsceneButton _skipCutsceneButton = null;

        private bool _forceEndIntro;
        /// <summary>
        /// Counts bubbles shown; ProcessIntro resets it to 0, and the value 8 marks the end of the
        /// sequence.
        /// </summary>
        private int _introBubbleCounter = 1;
        /// <summary>
        /// True only after a bubble's text and voice have been set, which keeps the loop from
        /// advancing while a refresh is still pending.
        /// </summary>
        private bool _introWaitAudioEnd;
        private Tweener _bubbleTweener;

        public event System.Action OnIntroFinished = () => { };

        /// <summary>
        /// Always reports an interrupt while this screen is processed.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
        }

        private void Awake()
        {
            _skipCutsceneButton.OnSkip += UiSkipperViewOnLongSkip;
        }

        private void OnEnable()
        {
            StartCoroutine(ProcessIntro());
        }

        private IEnumerator ProcessIntro()
        {
            IntroAnimationSingleton.Instance.PlayIntroAnimation();

            _introBubbleCounter = 0;
            SingletonMonoBehaviour<MusicPlayer>.Instance.Play(MusicPlayer.Track.Intro, 0.25f);
            SingletonMonoBehaviour<MusicPlayer>.Instance.DoFadeOut(1f);

            _introBubbleCanvasGroup.alpha = 0;
            _introBubbleCanvasGroup.DOFade(1, 0.5f).SetDelay(1f);

            _forceEndIntro = false;

            // The skip button appears only when the intro is not already flagged to be skipped,
            // and it fades in over the same one-second delay as the bubble.
            if (!Data.Global.SkipIntro)
            {
                _skipCutsceneButton.Show(true);
                UI.Navigation.Select(_skipCutsceneButton);
                _skipCutsceneButton.CanvasGroup.alpha = 0;
                _skipCutsceneButton.CanvasGroup.DOFade(1, 0.5f).SetDelay(1f);
                yield return new WaitForSeconds(1f);
            }

            ShowNextBubble();

            do
            {
                yield return null;

                // Advances once the voice clip is done; the counter check stops advancing after
                // bubble seven.
                if (!_introVoice.isPlaying && _introBubbleCounter <= 7 && _introWaitAudioEnd)
                {
                    _introWaitAudioEnd = false;
                    ShowNextBubble();
                }

                if (Data.Global.SkipIntro)
                {
                    _skipCutsceneButton.Hide();
                    _forceEndIntro = true;
                    break;
                }
            } while (!_forceEndIntro);
            
            if (!_forceEndIntro)
            {
                yield return new WaitForSeconds(1);
            }

            OnIntroFinished.Invoke();
        }

        private void UiSkipperViewOnLongSkip()
        {
            _forceEndIntro = true;
            _skipCutsceneButton.Hide();
        }

        /// <summary>
        /// Raises the counter first, so with a start of 0 bubbles 1 to 7 are shown and the eighth
        /// call ends the intro instead.
        /// </summary>
        private void ShowNextBubble()
        {
            _introBubbleCounter++;
            if (_introBubbleCounter == 8)
            {
                _forceEndIntro = true;

                _skipCutsceneButton.Hide();
                return;
            }

            if (_bubbleTweener != null && _bubbleTweener.IsPlaying())
            {
                _bubbleTweener.Kill();
                _bubbleTweener = null;
            }

            StopCoroutine(RefreshBubble());
            StartCoroutine(RefreshBubble());
            // Fades the bubble out over 0.2 s and back in over 0.2 s, a yoyo of two loops.
            _bubbleTweener = _introBubbleCanvasGroup.DOFade(0, 0.2f).SetLoops(2, LoopType.Yoyo);
        }

        private IEnumerator RefreshBubble()
        {
            _introWaitAudioEnd = false;
            // Waits out the 0.2 s fade-out, so the text changes while the bubble is invisible.
            yield return new WaitForSeconds(0.2f);

            _introBubble.text = Localization.Get("ui.intro.bubble" + _introBubbleCounter);
            Localization.ActualizeFontAndSize(_introBubble, TextContext.None);

            // Voice lines are zero-based: bubble 1 plays voice index 0.
            PlayVoiceBubble(_introBubbleCounter - 1);

            _introWaitAudioEnd = true;
        }

        private void PlayVoiceBubble(int index)
        {
            var clip = SingletonMonoBehaviour<SoundsStorage>.Instance.GetVoiceLine(index, Singleton<Localization>.Instance.CurrentLang);
            _introVoice.clip = clip;
            // The voice volume is copied from the master volume at the moment each line starts.
            _introVoice.volume = SingletonMonoBehaviour<SoundController>.Instance.MasterVolume;
            _introVoice.Play();
        }
    }
}
