// Stands in for the engine's UnityEngine.UI selectables: Selectable, Button, Toggle, Slider and Scrollbar. They hold their values and raise their events; a slider follows a press and a drag along it.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField] private bool _interactable = true;

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        // A CanvasGroup above the object can switch interaction off for everything under it.
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            // This stub checks every ancestor's CanvasGroup, while Unity stops climbing at a group
            // that ignores its parent groups.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any mouse button selects in this stub; Unity's Selectable reacts only to the left
            // button.
            if (IsActive() && IsInteractable())
            {
                Select();
            }
        }
    }

    /// <summary>
    /// Only a left click fires onClick in this stub; Unity's Button also fires on a submit event
    /// while it is selected.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick;
            set => _onClick = value;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                _onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                _onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            _isOn = value;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                Set(_value, true);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value, true);
            }
        }

        public bool wholeNumbers
        {
            get => _wholeNumbers;
            set
            {
                _wholeNumbers = value;
                Set(_value, true);
            }
        }

        public float value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        // A press or a drag sets the value from where the pointer lies along the slider's rectangle, left to right.
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            SetFromPointer(eventData.position);
        }

        public void OnDrag(PointerEventData eventData)
        {
            SetFromPointer(eventData.position);
        }

        /// <summary>
        /// The value follows the pointer's x across the whole object's screen rectangle, left to
        /// right, whereas Unity measures along the handle's travel area in the slider's set
        /// direction.
        /// </summary>
        private void SetFromPointer(Vector2 position)
        {
            Rect rect = HostInput.ScreenRect(gameObject);
            if (IsInteractable() && rect.width > 0f)
            {
                Set(_minValue + (_maxValue - _minValue) * Math.Clamp((position.x - rect.xMin) / rect.width, 0f, 1f), true);
            }
        }

        private void Set(float input, bool notify)
        {
            float clamped = input < _minValue ? _minValue : (input > _maxValue ? _maxValue : input);
            if (_wholeNumbers)
            {
                clamped = MathF.Round(clamped);
            }
            if (clamped == _value)
            {
                return;
            }
            _value = clamped;
            if (notify)
            {
                _onValueChanged.Invoke(clamped);
            }
        }
    }

    /// <summary>
    /// This stub's Scrollbar is empty: it has none of the value, size or onValueChanged that
    /// Unity's Scrollbar has.
    /// </summary>
    public class Scrollbar : Selectable
    {
    }
}
