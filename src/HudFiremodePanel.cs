/*
 * Shows one firemode button in the current-weapon HUD slot. HudCurrentWeaponPanel calls Initialize
 * with the firemode record, the weapon record and the selected and broken flags, which choose the
 * background sprites and icon tint. Clicking queues a ChangeFiremodeCommand for that firemode when
 * the player command queue is empty. Hovering builds a firemode tooltip, which exit or disable
 * hides again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class HudFiremodePanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private CommonButton _button;
        [SerializeField] private Image _icon;
        [SerializeField] private Color _selectedIconColor;
        [SerializeField] private Color _inactiveIconColor;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _hoverBgSprite;
        [SerializeField] private Sprite _pressedBgSprite;
        [SerializeField] private Sprite _inactiveBgSprite;
        [SerializeField] private Sprite _inactiveHoverBgSprite;
        [SerializeField] private Sprite _inactivePressedBgSprite;
        
        [SerializeField] private Sprite _redBgSprite;
        [SerializeField] private Sprite _redHoverBgSprite;
        [SerializeField] private Sprite _redPressedBgSprite;

        private Player _player;
        private PlayerCommandQueue _playerCommandQueue;
        /// <summary>
        /// Set by Initialize and cleared in OnDisable. Click and hover read these, so the panel
        /// must be initialized before it gets input.
        /// </summary>
        private FireModeRecord _firemode;
        private WeaponRecord _weaponRecord;
        private bool _createdTooltip;

        private void Awake()
        {
            _button.OnClick += ButtonOnClick;
        }

        private void OnDisable()
        {
            // The records are dropped on disable; HudCurrentWeaponPanel hides every panel and
            // re-initializes each one it shows again.
            _firemode = null;
            _weaponRecord = null;
            if (_createdTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
            _createdTooltip = false;
        }

        public void Initialize(Player player, PlayerCommandQueue playerCommandQueue, bool selected, bool isBroken,
            FireModeRecord record, WeaponRecord weaponRecord)
        {
            _player = player;
            _playerCommandQueue = playerCommandQueue;
            _firemode = record;
            _weaponRecord = weaponRecord;
            _icon.sprite = record.FireModeView.Icon;

            // Broken wins over selection: a broken weapon shows every firemode with red
            // backgrounds and a red icon at 60% alpha. Otherwise unselected modes get the inactive
            // sprites and colour, and the current mode gets the normal ones.
            if (isBroken)
            {
                _button.normalBgSprite = _redBgSprite;
                _button.hoverBgSprite = _redHoverBgSprite;
                _button.pressedBgSprite = _redPressedBgSprite;
                _button.RefreshNormalBackground(_button.normalBgSprite);
                
                _icon.color = new Color(1f, 0f, 0f, 0.6f);
            }
            else if (!selected)
            {
                _button.normalBgSprite = _inactiveBgSprite;
                _button.hoverBgSprite = _inactiveHoverBgSprite;
                _button.pressedBgSprite = _inactivePressedBgSprite;
                _button.RefreshNormalBackground(_button.normalBgSprite);
                
                _icon.color = _inactiveIconColor;
            }
            else
            {
                _button.normalBgSprite = _normalBgSprite;
                _button.hoverBgSprite = _hoverBgSprite;
                _button.pressedBgSprite = _pressedBgSprite;
                _button.RefreshNormalBackground(_button.normalBgSprite);
                
                _icon.color = _selectedIconColor;
            }
        }

        private void ButtonOnClick(CommonButton obj, int clickCount)
        {
            // Clicks are dropped while any command is still queued.
            if (!_playerCommandQueue.Empty)
            {
                return;
            }

            _playerCommandQueue.Add(new ChangeFiremodeCommand(_firemode.Id));
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The flag is set before the build, so a later exit or disable pairs this tooltip with
            // HideTooltip.
            _createdTooltip = true;
            SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFiremodeTooltip(_firemode, _weaponRecord.IsMelee, _player);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
            _createdTooltip = false;
        }
    }
}
