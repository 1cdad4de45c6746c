using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    /// <summary>
    /// The raid's combat log, newest entry last. The HUD keeps a compacted copy of it that expands
    /// and collapses on click; the same view also opens as a screen of its own. A click anywhere on
    /// it calls the action given to Configure. Global, since the game-over screen opens it too.
    /// </summary>
    [UIView(GameLoopGroup.None)]
    public class CombatLogView : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI _text;
        /// <summary>
        /// How many of the latest entries show while the depth filter is on; a compacted view
        /// shows only the last one.
        /// </summary>
        [SerializeField] private int _depth = 30;

        [Inject(false)] private readonly CombatLog _combatLog;

        private readonly StringBuilder _builder = new StringBuilder();
        private bool _disableDepthFilter;
        private Action _clicked = () => { };
        private int _shownCount = -1;

        public bool IsCompactedMode { get; private set; }
        public bool IsPointerOver { get; private set; }

        public void Configure(bool disableDepthFilter, bool compactedCombatLogView, Action clicked)
        {
            _disableDepthFilter = disableDepthFilter;
            IsCompactedMode = compactedCombatLogView;
            _clicked = clicked;
            Refresh();
        }

        public void Expand()
        {
            IsCompactedMode = false;
            Refresh();
        }

        public void Collapse()
        {
            IsCompactedMode = true;
            Refresh();
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDisable()
        {
            IsPointerOver = false;
        }

        private void Update()
        {
            if (_combatLog != null && _combatLog.Values.Count != _shownCount)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            if (_combatLog == null)
            {
                return;
            }

            var entries = _combatLog.Values;
            _shownCount = entries.Count;
            var count = IsCompactedMode ? 1 : _disableDepthFilter ? entries.Count : _depth;
            _builder.Clear();
            for (var i = Math.Max(0, entries.Count - count); i < entries.Count; i++)
            {
                if (_builder.Length > 0)
                {
                    _builder.Append(Environment.NewLine);
                }
                _builder.Append(entries[i].GetFormattedOutput());
            }
            _text.text = _builder.ToString();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _clicked();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsPointerOver = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsPointerOver = false;
        }
    }
}
