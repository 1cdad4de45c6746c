/*
 * Builds a hint tooltip. Initialize fills the description text, fits the panel width around it,
 * picks normal or yellow styling and clears earlier action rows. AddAction then appends rows taken
 * from a pool under a shared root. The private list tracks those rows so RemoveAllActions can hand
 * each one back to the pool. Because Initialize calls RemoveAllActions itself, a reused panel
 * starts with no stale rows before new actions are added.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class HintPanel : BaseTooltip
    {
        [SerializeField] private Image _tooltipBg;        
        [SerializeField] private Transform _panelsRoot;
        [SerializeField] private Pool _actionsPool;
        [SerializeField] private Sprite _normalBg;
        [SerializeField] private Sprite _yellowBg;
        [SerializeField] private Color _normalTextColor;
        [SerializeField] private Color _yellowTextColor;
        public RectTransform tooltipTransform;
        public TextMeshProUGUI description;
        public ContentSizeFitter descContentSizeFitter;
        /// <summary>
        /// Rows currently taken from the pool; only rows listed here are returned by
        /// RemoveAllActions.
        /// </summary>
        private readonly List<IngameHighlightActionPanel> _panels = new List<IngameHighlightActionPanel>();

        public void Initialize(string desc, bool yellow = false) {
            ResetFade();
            RemoveAllActions();
            description.text = desc.FirstLetterToUpperCase();
            Localization.ActualizeFontAndSize(description, TextContext.ButtonCaption);
            // The horizontal fit is applied at once so the description width read on the next line
            // matches the new text.
            descContentSizeFitter.SetLayoutHorizontal();
            // The panel is 16 units wider than the text; for example, text 100 wide gives a panel
            // 116 wide.
            tooltipTransform.sizeDelta = new Vector2(description.rectTransform.sizeDelta.x+16, tooltipTransform.sizeDelta.y);
            // The x offset is minus half the panel width, -58 in that example, while the y offset
            // is kept.
            _tooltipOffset = new Vector2(-tooltipTransform.sizeDelta.x / 2, _tooltipOffset.y);
            if (yellow)
            {
                _tooltipBg.sprite = _yellowBg;
                description.color = _yellowTextColor;
            }
            else
            {
                _tooltipBg.sprite = _normalBg;
                description.color = _normalTextColor;
            }
        }

        public void AddAction(string keyId, string textTag) {
            var panelGo = _actionsPool.Take();
            var panel = panelGo.GetComponent<IngameHighlightActionPanel>();
            panel.transform.SetParent(_panelsRoot, false);
            // Moved to last sibling so each new row follows the rows added before it.
            panel.transform.SetAsLastSibling();
            _panels.Add(panel);
            panel.Initialize(keyId, textTag);
        }

        public void RemoveAllActions() {
            foreach (var panel in _panels) {
                _actionsPool.Put(panel.gameObject);
            }
            _panels.Clear();
        }

    }
}
