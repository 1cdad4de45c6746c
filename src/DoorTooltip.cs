/*
 * Shows a door's localized caption and description next to the door on the map, with buttons to
 * open, block or attack it. Configure must run before the tooltip is used. It stores the door,
 * fills the text and chooses which buttons are visible. It then rebuilds the button layout so that
 * height counts in the fit check, places the tooltip from the door's screen point and shows it at
 * full opacity. Open and Block act and return the UI to its default state, while an attack keeps
 * the tooltip up and refreshes the buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class DoorTooltip : BaseTooltip, IProcessable
    {
        //text
        [SerializeField] private TextMeshProUGUI _captionHeader;
        [SerializeField] private TextMeshProUGUI _captionDesc;
        [SerializeField] private TextMeshProUGUI _desc;

        //holder
        [SerializeField] private RectTransform _buttonsRoot;


        [SerializeField] private CommonButton _openButton;
        [SerializeField] private CommonButton _blockButton;
        [SerializeField] private CommonButton _meleeAttackButton;


        //dependency
        [Inject] private readonly GameCamera _gameCamera;
        [Inject] private readonly MapRenderer _mapRenderer;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly Scenarios _scenarios;
        [Inject] private readonly TurnMetadata _turnMetadata;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly MapEntities _mapEntities;
        [Inject] private readonly MapObstacles _mapObstacles;
        
        private Door _door;

        public void Process(out bool interruptProcessing)
        {
            // Starts false; the dungeon HUD's hotkey handling may set it to stop further
            // processing.
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        public void Configure(Door door)
        {
            _door = door;

            var key = door.LocalizationKey;
            {
                string derivedKeyText = Localization.Get("ui.door." + key + ".caption");
                // Wraps only the first character in a color tag, so "Door" becomes
                // "<color=#FFFEC1>D</color>oor". The caption needs at least one character, or
                // Insert at index 1 throws.
                derivedKeyText = derivedKeyText.Insert(1, "</color>");
                _captionHeader.text = derivedKeyText.Insert(0, "<color=#FFFEC1>");
                _captionDesc.text = Localization.Get("ui.mapobject.mechanizm");

                Localization.ActualizeFontAndSize(_captionHeader, TextContext.TooltipCaption);
                Localization.ActualizeFontAndSize(_captionDesc, TextContext.None);
            }

            {
                _desc.text = Localization.Get("ui.door." + key + ".desc");
                Localization.ActualizeFontAndSize(_desc, TextContext.LongText);
            }

            RefreshCmds();


            // The door's map position becomes a world point here and a screen point via the game
            // camera below.
            var worldPos = _mapRenderer.ConvertPosToWorld(door.MapObstacle.Position, Vector2.zero);


            // The rebuild comes first so the button holder's height reflects the buttons
            // RefreshCmds just showed or hid.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_buttonsRoot);
            _additionalHeight = _buttonsRoot.sizeDelta.y;

            RecalculatePosition(_gameCamera.Camera.WorldToScreenPoint(worldPos));


            // Shows the tooltip at full opacity with no fade-in.
            FinalFade();
        }

        private void Awake()
        {
            _openButton.OnClick += OpenButtonOnClick;
            _blockButton.OnClick += BlockButtonOnClick;
            _meleeAttackButton.OnClick += MeleeAttackButtonOnClick;
        }

        private void RefreshCmds()
        {
            // Blocked or shattered doors can be neither opened nor blocked, and blocking also
            // needs the door to allow it.
            var isDisabled = _door.State == Door.DoorState.Blocked || _door.State == Door.DoorState.Shattered;
            _openButton.gameObject.SetActive(!isDisabled);
            _blockButton.gameObject.SetActive(!isDisabled && _door.AllowBlock);
            _meleeAttackButton.gameObject.SetActive(_raidMetadata.StationVisit == false); //do not show attack option in decoding stations
        }

        /// <summary>
        /// Left empty so the base fade curve is never sampled; the tooltip depends on FinalFade to
        /// become visible.
        /// </summary>
        protected override void Update()
        {
        }

        private void OpenButtonOnClick(CommonButton arg1, int arg2)
        {
            PlayerInteractionSystem.OpenTheDoor(_creatures, _scenarios, _turnMetadata, _door);
            UI.BackToDefault();
        }

        private void BlockButtonOnClick(CommonButton arg1, int arg2)
        {
            PlayerInteractionSystem.BlockTheDoor(_creatures, _turnMetadata, _door);
            UI.BackToDefault();
        }

        private void MeleeAttackButtonOnClick(CommonButton arg1, int arg2)
        {
            PlayerInteractionSystem.MeleeAttackTheDoor(_creatures, _door);
            // The tooltip stays open after an attack, so the buttons are refreshed in case the
            // door's state changed.
            RefreshCmds();
        }
    }
}
