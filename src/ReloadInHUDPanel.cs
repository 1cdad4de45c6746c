/*
 * Shows the weapon's ammo count on a button that queues a reload when clicked. Initialize switches
 * the button between normal and red sprite sets. It colors the count yellow when the weapon is
 * broken, light red when it has no ammo, and white otherwise, and it hides the hotkey hint for
 * broken weapons.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class ReloadInHudPanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private CommonButton _button;
        [SerializeField] private GameObject _hotkey;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _hoverBgSprite;
        [SerializeField] private Sprite _pressedBgSprite;
        [SerializeField] private Sprite _redBgSprite;
        [SerializeField] private Sprite _redHoverBgSprite;
        [SerializeField] private Sprite _redPressedBgSprite;

        private PlayerCommandQueue _playerCommandQueue;

        private void Awake()
        {
            // Subscribed once for the component's lifetime; Initialize must have supplied the
            // command queue before the first click.
            _button.OnClick += ButtonOnClick;
        }

        public void Initialize(PlayerCommandQueue playerCommandQueue, int currentAmmoCount, bool isBroken)
        {
            _playerCommandQueue = playerCommandQueue;
            _text.text = currentAmmoCount.ToString();
            _hotkey.gameObject.SetActive(!isBroken);
            // Either no ammo or a broken weapon selects the red sprite set; a broken weapon takes
            // the yellow text color even when it also has no ammo.
            if (currentAmmoCount == 0 | isBroken)
            {
                _button.normalBgSprite = _redBgSprite;
                _button.hoverBgSprite = _redHoverBgSprite;
                _button.pressedBgSprite = _redPressedBgSprite;
                _button.RefreshNormalBackground(_button.normalBgSprite);
                _text.color = isBroken ? Colors.Yellow : Colors.LightRed;
            }
            else
            {
                _button.normalBgSprite = _normalBgSprite;
                _button.hoverBgSprite = _hoverBgSprite;
                _button.pressedBgSprite = _pressedBgSprite;
                _button.RefreshNormalBackground(_button.normalBgSprite);
                _text.color = Colors.White;
            }
        }

        private void ButtonOnClick(CommonButton obj, int clickCount)
        {
            // A reload is only queued when no player command is pending, so repeated clicks don't
            // stack reloads.
            if (!_playerCommandQueue.Empty)
            {
                return;
            }

            _playerCommandQueue.Add(new ReloadWeaponCommand());
        }
    }
}
