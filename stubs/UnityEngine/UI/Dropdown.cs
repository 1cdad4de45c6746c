// Stands in for the engine's UnityEngine.UI.Dropdown (and the list part shared with TMPro.TMP_Dropdown): options, value, caption and a clickable item list while shown.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class DropdownField<TOption> : Selectable, IPointerClickHandler where TOption : class
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<TOption> _options = new List<TOption>();
        [SerializeField] private int _value;
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();
        private GameObject _list;

        public List<TOption> options
        {
            get => _options;
            set
            {
                _options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public int value
        {
            get => _value;
            set => Set(value, true);
        }

        public bool IsExpanded => _list != null;

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        public void AddOptions(List<TOption> added)
        {
            _options.AddRange(added);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            TOption shown = _value >= 0 && _value < _options.Count ? _options[_value] : null;
            ShowCaption(shown);
        }

        protected abstract void ShowCaption(TOption option);

        protected abstract string GetText(TOption option);

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                Show();
            }
        }

        // The shown list is a last child holding a ScrollRect whose content has an inactive item template first,
        // then one item with a Toggle per option, named "Item <index>: <text>"; clicking an item picks it.
        public void Show()
        {
            // Unlike the engine's Show, no blocker is laid over the rest of the screen, so a click
            // elsewhere does not hide the list; it stays until an item is picked or Hide is
            // called.
            if (_list != null || !IsActive() || !IsInteractable())
            {
                return;
            }
            _list = new GameObject("Dropdown List", typeof(RectTransform));
            _list.transform.SetParent(transform, false);
            GameObject content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(_list.transform, false);
            _list.AddComponent<ScrollRect>().content = content.GetComponent<RectTransform>();
            GameObject template = new GameObject("Item", typeof(RectTransform));
            template.transform.SetParent(content.transform, false);
            template.SetActive(false);
            for (int i = 0; i < _options.Count; i++)
            {
                int index = i;
                GameObject item = new GameObject($"Item {i}: {GetText(_options[i])}", typeof(RectTransform));
                item.transform.SetParent(content.transform, false);
                Toggle toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == _value);
                toggle.onValueChanged.AddListener(_ =>
                {
                    value = index;
                    Hide();
                });
            }
        }

        public void Hide()
        {
            if (_list == null)
            {
                return;
            }
            // The engine fades the list out and destroys it after a short delay; here it is
            // destroyed with no fade.
            Destroy(_list);
            _list = null;
        }

        private void Set(int input, bool notify)
        {
            int clamped = Math.Clamp(input, 0, Math.Max(0, _options.Count - 1));
            if (clamped == _value)
            {
                return;
            }
            _value = clamped;
            RefreshShownValue();
            if (notify)
            {
                _onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Dropdown : DropdownField<Dropdown.OptionData>
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [SerializeField] private Text _captionText;

        protected override void ShowCaption(OptionData option)
        {
            if (_captionText != null)
            {
                _captionText.text = option?.text ?? string.Empty;
            }
        }

        protected override string GetText(OptionData option)
        {
            return option.text;
        }
    }
}
