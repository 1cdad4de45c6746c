/*
 * Displays a scrollable message with an optional typewriter effect. Show sets the text, resets the
 * scroll to the top and hides the scrollbar. It then either starts ProcessMessage, which reveals
 * characters one by one, or reveals everything at once through ForceShow. The scrollbar comes back
 * once the text is fully visible, either when the coroutine ends or through ForceShow. On the
 * instant path, a flag defers the content resize to LateUpdate.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TextBlob : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _messageBody;
        [SerializeField] private ScrollRect _scroll;
        [SerializeField] private ContentSizeFitter _contentSizeFitter;
        [SerializeField] private RectTransform _contentTransform;
        [SerializeField] private CommonScrollBar _commonScrollBar;

        private readonly Timer _keyThresholdTimer = new Timer();

        private Coroutine _processMsgCoroutine;
        private bool _deferredUpdateSize;
        
        /// <summary>
        /// True while the reveal coroutine runs; ProcessMessage and ForceShow both set the handle
        /// back to null.
        /// </summary>
        public bool ShowInProgress => _processMsgCoroutine != null;

        public void Show(string text, bool animated = true)
        {
            // (0, 1) is the top-left of the scroll area.
            _scroll.normalizedPosition = new Vector2(0, 1);    
            _commonScrollBar.gameObject.SetActive(false);
            _contentSizeFitter.SetLayoutVertical();
            
            _messageBody.text = FormatHelper.ConvertBrToNewLine(text);
            Localization.ActualizeFontAndSize(_messageBody, TextContext.LongText);

            // A second Show during a reveal stops the earlier coroutine, so two reveals never
            // advance the same text.
            if (_processMsgCoroutine != null)
            {
                StopCoroutine(_processMsgCoroutine);
            }
            
            // The global AnimatedText setting turns the animation off even when animated is true.
            if (animated && SingletonMonoBehaviour<GameSettings>.Instance.AnimatedText)
            {
                _processMsgCoroutine = StartCoroutine(ProcessMessage());

            }
            else
            {
                ForceShow();
                _deferredUpdateSize = true;
            }

        }

        public void ForceShow()
        {
            if (_processMsgCoroutine != null)
            {
                StopCoroutine(_processMsgCoroutine);
                _processMsgCoroutine = null;
            }
            
            // A count far above any message length makes every character visible.
            _messageBody.maxVisibleCharacters = 999999;
            _commonScrollBar.gameObject.SetActive(true);
        }
        
        public void AdjustForHotkeys()
        {
            InputHelper.AdjustTextForHotkeys(_messageBody);
        }
        
        private void Awake()
        {
            _keyThresholdTimer.Start();
        }

        private void LateUpdate()
        {
            // that is the only way to fix "can't scroll to the bottom to the end of the text" problem
            // because doing that immediately on set text doesn't work :(
            if (_deferredUpdateSize)
            {
                _contentTransform.sizeDelta = new Vector2(_contentTransform.sizeDelta.x, _messageBody.rectTransform.sizeDelta.y);
                _deferredUpdateSize = false;
                // Jumping to the bottom and back to the top makes the ScrollRect recompute its
                // position against the new content height.
                _scroll.verticalNormalizedPosition = 0;
                _scroll.verticalNormalizedPosition = 1;
            }
        }
        
        private IEnumerator ProcessMessage()
        {
            _messageBody.maxVisibleCharacters = 0;

            // Brief pause with nothing shown, then one more character every 0.03 s, so a
            // 100-character text takes roughly 3 seconds.
            yield return new WaitForSeconds(0.15f);

            while (_messageBody.maxVisibleCharacters <= _messageBody.textInfo.characterCount)
            {
                ++_messageBody.maxVisibleCharacters;
                
                yield return new WaitForSeconds(0.03f);
            }

            _processMsgCoroutine = null;
            
            _commonScrollBar.gameObject.SetActive(true);
        }
    }
}
