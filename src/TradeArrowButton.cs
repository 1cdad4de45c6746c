/*
 * Wraps a HoldButton for navigation, forwarding select, deselect and confirm to it while showing
 * its own selection border.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TradeArrowButton : Navigable
    {
        [SerializeField] private HoldButton _holdButton;
        [SerializeField] private Image _selectionBorder;

        public override void Select()
        {
            _holdButton.Select();
            _selectionBorder.gameObject.SetActive(true);
        }

        public override void Diselect()
        {
            _holdButton.Diselect();
            _selectionBorder.gameObject.SetActive(false);
        }

        public override void EvaluateConfirm()
        {
            _holdButton.EvaluateConfirm();
        }
    }
}
