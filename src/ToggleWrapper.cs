/*
 * Lets keyboard or gamepad navigation drive a Unity Toggle: confirm flips isOn, and an optional
 * border marks selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ToggleWrapper : Navigable
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _border;

        /// <summary>
        /// The border is optional; without one, selection shows no highlight.
        /// </summary>
        public override void Select()
        {
            if (_border != null)
            {
                _border.gameObject.SetActive(true);
            }
        }

        public override void Diselect()
        {
            if (_border != null)
            {
                _border.gameObject.SetActive(false);
            }
        }

        public override void EvaluateConfirm()
        {
            _toggle.isOn = !_toggle.isOn;
        }
    }
}
