/*
 * A clickable thumbnail tile for one preset. It shows the preset's thumbnail, its binary id and a
 * hint listing the worlds that use it. It toggles a selection overlay and passes each click on to
 * a listener, marking whether it was a double-click.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public interface IPresetSelectedListener
    {
        public void PresetSelected(PresetIcon icon, bool doubleClick);
    }

    public class PresetIcon : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _selected;
        [SerializeField] private TextMeshProUGUI _hint;
        [SerializeField] private TextMeshProUGUI _binaryIdText;
        
        private IPresetSelectedListener _listener;
        
        public PresetHeader Header { get; private set; }

        /// <summary>
        /// The hint is left empty when usedWorldsIds is null or has no entries. Otherwise it puts
        /// one world id on each line, for example ids "w1" and "w2" become "w1", a newline, then
        /// "w2".
        /// </summary>
        public void Initialize(PresetHeader preset, IPresetSelectedListener listener, List<string> usedWorldsIds)
        {
            Header = preset;
            _listener = listener;
            _icon.sprite = PresetScreenshotMaker.LoadThumbnail(preset);
            _binaryIdText.text = preset.binaryId.ToString();
			
            if (usedWorldsIds == null)
            {
                _hint.text = string.Empty;
                return;
            }

            if (usedWorldsIds.Count == 0)
            {
                _hint.text = string.Empty;
                return;
            }
			
            var usersIdsOutput = string.Empty;
            var first = true;
            foreach (var worldId in usedWorldsIds)
            {
                usersIdsOutput += first
                    ? worldId
                    : Environment.NewLine + worldId;
                first = false;
            }

            _hint.text = usersIdsOutput;
        }

        /// <summary>
        /// Select and Diselect only show or hide the overlay object; this class keeps no selection
        /// state of its own.
        /// </summary>
        public void Diselect()
        {
            _selected.gameObject.SetActive(false);
        }

        public void Select()
        {
            _selected.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Clicks before Initialize are ignored. A click count of exactly 2 is reported as a
        /// double-click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_listener == null)
            {
                return;
            }
            _listener.PresetSelected(this, eventData.clickCount == 2);
        }
    }
}
