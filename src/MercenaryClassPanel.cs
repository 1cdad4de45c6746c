/*
 * Shows one selectable class entry with its small icon and localized name. A button click raises
 * SelectClass on a single click, or ForceSelectClass on a repeated click. Navigation is forwarded
 * to the inner button. Select(bool) only toggles the selected border and is separate from the
 * navigation Select().
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MercenaryClassPanel : Navigable
    {
        public event Action<MercenaryClassPanel, string> SelectClass = (a, b) => { };
        public event Action<MercenaryClassPanel, string> ForceSelectClass = (a, b) => { };
        
        [SerializeField] private CommonButton _button;
        [SerializeField] private Image _innerBorder;
        [SerializeField] private Image _classIcon;

        [SerializeField] private TextMeshProUGUI _mercClassCaption;
        [SerializeField] private Image _selectedBorder;
        
        private string _mercClassId;

        public override void Select()
        {
            _button.Select();
        }

        public override void Diselect()
        {
            _button.Diselect();
        }

        public override void EvaluateConfirm()
        {
            _button.EvaluateConfirm();
        }

        public override Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            return _button.GetPointOnRectEdge(rect, dir);
        }

        public void Initialize(MercenaryClassRecord record)
        {
            _mercClassId = record.Id;
            var descriptor = (MercenaryClassDescriptor) record.ContentDescriptor;
            _classIcon.sprite = descriptor.SmallIcon;
            UIHelper.SetNativeSizeX100(_classIcon);
            _mercClassCaption.text = Localization.Get("class." + record.Id + ".name");
            Localization.ActualizeFontAndSize(_mercClassCaption);
        }
        
        /// <summary>
        /// Shows or hides the selected border, apart from the hover or navigation state.
        /// </summary>
        public void Select(bool val)
        {
            _selectedBorder.gameObject.SetActive(val);
        }
        
        private void Awake()
        {
            _button.OnClick += ButtonOnClick;
        }

        private void LateUpdate()
        {
            // Copies the button's background sprite every frame, so the inner border follows the
            // button's normal, hover and pressed looks.
            _innerBorder.sprite = _button.background.sprite;
        }
        
        private void ButtonOnClick(CommonButton obj, int clickCount)
        {
            // A click count of 2 or more raises ForceSelectClass; a count of 1 raises SelectClass.
            if (clickCount > 1)
            {
                ForceSelectClass(this,  _mercClassId);
            }
            else
            {
                SelectClass(this, _mercClassId);
            }
        }
    }
}
