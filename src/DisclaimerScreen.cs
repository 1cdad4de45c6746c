/*
 * A main-menu dialog with an OK button and a close button; each button just hides the dialog, and
 * both handlers are hooked up once in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.MainMenu, false, false)]
    public class DisclaimerScreen : MonoBehaviour
    {
        [SerializeField] private CommonButton _okButton;
        [SerializeField] private CommonButton _closeButton;
  
        private void Awake()
        {
            _okButton.OnClick += OkButtonOnClick;
            _closeButton.OnClick += CloseButtonOnClick;
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.Hide<DisclaimerScreen>();
        }

        private void OkButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Hide<DisclaimerScreen>();
        }
    }
}
