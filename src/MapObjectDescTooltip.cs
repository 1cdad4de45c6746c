/*
 * Shows a tooltip for a map obstacle that is a heal station or a station scanner, filling captions
 * and text from localization and showing only the action buttons the player can use right now.
 * Configure must set the obstacle before the object is enabled, since OnEnable reads it to pick
 * the content, rebuild the layout and place the tooltip at the obstacle's screen position. A heal
 * station wins if the obstacle has both components. Each button handler acts on the obstacle's
 * component and ends the player's turn; use and heal close the tooltip, while the recharge
 * handlers re-run the init so it redraws in place.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class MapObjectDescTooltip : BaseTooltip, IProcessable
    {
        [SerializeField] private TextMeshProUGUI _captionHeader;
        [SerializeField] private TextMeshProUGUI _captionDesc;
        [SerializeField] private TextMeshProUGUI _desc;
        [SerializeField] private LayoutElement _contextMenuLayoutElement;

        [SerializeField] private HealStationContent _healStationContent;
        [SerializeField] private StationScanerContent _stationScanerContent;

        [SerializeField] private RectTransform _buttonsRoot;
        [SerializeField] private CommonButton _useAutodocButton;
        [SerializeField] private CommonButton _rechargeScannerButton;
        [SerializeField] private CommonButton _rechargeAutodocButton;
        [SerializeField] private CommonButton _useScanerButton;
        [SerializeField] private CommonButton _healAllWoundsButton;

        [Inject] private readonly GameCamera _gameCamera;
        [Inject] private readonly Creatures _creatures;

        private MapObstacle _mapObstacle;

        private void InitHealStation(HealStation healStation)
        {            
            string head = Localization.Get("ui.mapobject.healstation.caption");
            // Wraps only the first character in a colour tag, so the caption needs at least one
            // character or Insert(1) throws; for example Autodoc becomes the opening tag, A, the
            // closing tag, then utodoc.
            head = head.Insert(1, "</color>");
            head = head.Insert(0, "<color=#FFFEC1>");
            _captionHeader.text = head;
            Localization.ActualizeFontAndSize(_captionHeader, TextContext.TooltipCaption);

            _captionDesc.text = Localization.Get("ui.mapobject.mechanizm");
            Localization.ActualizeFontAndSize(_captionDesc, TextContext.None);
            
            _desc.text = Localization.Get("ui.mapobject.healstation.desc");
            Localization.ActualizeFontAndSize(_desc, TextContext.LongText);

            // Every button is hidden first, then each is shown only when its own condition holds.
            HideButtons();
            Player player = _creatures.Player;
            
            // Using the autodoc needs at least one cell and a player whose health is not full.
            if (healStation.EnergyCellsCount > 0 && !player.CreatureData.Health.IsFull)
            {
                _useAutodocButton.gameObject.SetActive(true);
            }
            
            // With && binding tighter than ||, this reads: cells above zero, and either a wound
            // that is not an amputation or any status effect.
            if (healStation.EnergyCellsCount > 0 && (player.CreatureData.EffectsController.HasAnyEffect<BodyPartWound>() &&
                player.CreatureData.EffectsController.Effects.Any(effect => effect is BodyPartWound wound && !wound.IsAmputation) ||
                player.CreatureData.EffectsController.HasAnyEffect<StatusEffect>()))
            {
                _healAllWoundsButton.gameObject.SetActive(true);
            }
            
            // Recharge is offered only below the cell cap and when the inventory holds
            // RechargeCost of any listed battery ammo.
            if (healStation.EnergyCellsCount < healStation.MaxCellsCount && player.CreatureData.Inventory.ContainsAnyOfSpecificAmmo(healStation.BatteryIds, healStation.RechargeCost))
            {
                _rechargeAutodocButton.gameObject.SetActive(true);
            }

            _healStationContent.gameObject.SetActive(true);
            _healStationContent.Initialize(healStation.EnergyCellsCount, healStation.MaxCellsCount);
        }

        private void RechargeAutodocButtonOnClick(CommonButton arg1, int arg2)
        {
            HealStation healStation = _mapObstacle.GetComponent<HealStation>();
            healStation.AddCellCharge();
            _creatures.Player.CreatureData.Inventory.RemoveAnyOfSpecificAmmo(healStation.BatteryIds,
                (short)healStation.RechargeCost);
            // After the charge is added and paid, the HUD vest is refreshed and InitHealStation
            // redraws the cells and rechecks which buttons apply.
            UI.Get<DungeonHudScreen>().RefreshVest();
            
            InitHealStation(healStation);
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.MapObstacleInteraction);
        }

        private void HealAllWoundsButtonOnClick(CommonButton arg1, int arg2)
        {
            _mapObstacle.GetComponent<HealStation>().HealAllWounds();
            
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.MapObstacleInteraction);
            UI.BackToDefault();
        }

        private void UseAutodocButtonOnClick(CommonButton arg1, int arg2)
        {
            _mapObstacle.GetComponent<HealStation>().DoInteraction();
            
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.MapObstacleInteraction);
            UI.BackToDefault();
        }

        private void InitScanner(StationScanner scanner)
        {
            string head = Localization.Get("ui.mapobject.scaner.caption");
            head = head.Insert(1, "</color>");
            head = head.Insert(0, "<color=#FFFEC1>");
            _captionHeader.text = head;
            _captionDesc.text = Localization.Get("ui.mapobject.mechanizm");
            _desc.text = Localization.Get("ui.mapobject.scaner.desc");
            Localization.ActualizeFontAndSize(_captionHeader, TextContext.TooltipCaption);
            Localization.ActualizeFontAndSize(_captionDesc, TextContext.None);
            Localization.ActualizeFontAndSize(_desc, TextContext.LongText);
            
            HideButtons();
            _useScanerButton.gameObject.SetActive(true);
            
            // The use button is always shown; recharge is offered only while exits, enemies or
            // items is not yet scanned and the player carries the cost in battery ammo.
            if (!scanner.ScanExits || !scanner.ScanEnemies || !scanner.ScanItems)
            {
                if (_creatures.Player.CreatureData.Inventory.ContainsAnyOfSpecificAmmo(scanner.BatteryIds, scanner.RechargeCost))
                {
                    _rechargeScannerButton.gameObject.SetActive(true);
                }
            }

            _stationScanerContent.gameObject.SetActive(true);
            _stationScanerContent.Initialize(scanner.ScanExits, scanner.ScanEnemies, scanner.ScanItems);
        }

        private void UseScanerButtonOnClick(CommonButton arg1, int arg2)
        {
            StationScanner scanner = _mapObstacle.GetComponent<StationScanner>();
            // This handler closes the tooltip before running the interaction, while the autodoc
            // handlers close it after.
            UI.BackToDefault();
            scanner.DoInteraction();

            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.MapObstacleInteraction);
        }

        private void RechargeScannerButtonOnClick(CommonButton arg1, int arg2)
        {
            StationScanner scanner = _mapObstacle.GetComponent<StationScanner>();
            scanner.AddCellCharge();
            _creatures.Player.CreatureData.Inventory.RemoveAnyOfSpecificAmmo(scanner.BatteryIds,
                (short)scanner.RechargeCost);
            UI.Get<DungeonHudScreen>().RefreshVest();
            InitScanner(scanner);
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.MapObstacleInteraction);
        }

        /// <summary>
        /// Hotkeys are handed to the HUD screen, which can set interruptProcessing through the ref.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        public void Configure(MapObstacle mapObstacle)
        {
            _mapObstacle = mapObstacle;
        }

        /// <summary>
        /// Handlers are attached once in Awake and kept for the object's life, so enabling again
        /// does not add them twice.
        /// </summary>
        private void Awake()
        {
            _useAutodocButton.OnClick += UseAutodocButtonOnClick;
            _useScanerButton.OnClick += UseScanerButtonOnClick;
            _healAllWoundsButton.OnClick += HealAllWoundsButtonOnClick;
            _rechargeScannerButton.OnClick += RechargeScannerButtonOnClick;
            _rechargeAutodocButton.OnClick += RechargeAutodocButtonOnClick;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // With neither component present no init runs, and only the layout and positioning
            // steps follow.
            HealStation healStation = _mapObstacle.GetComponent<HealStation>();
            StationScanner scanner = _mapObstacle.GetComponent<StationScanner>();
            if (healStation != null)
            {
                InitHealStation(healStation);
            }
            else if (scanner != null)
            {
                InitScanner(scanner);
            }

            // forcing rebuild
            _contextMenuLayoutElement.ignoreLayout = false;
            _contextMenuLayoutElement.transform.SetAsLastSibling();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_buttonsRoot);

            // recalculate size with unlocked layout
            _additionalHeight = _buttonsRoot.sizeDelta.y;

            // Placement uses the obstacle's world position projected to screen by the game camera,
            // after _additionalHeight holds the rebuilt buttons height.
            RecalculatePosition(_gameCamera.Camera.WorldToScreenPoint(_mapObstacle.transform.position));

            FinalFade();
        }

        private void OnDisable()
        {
            // Both content blocks are hidden here, so the next OnEnable shows only the one its
            // init turns on.
            _healStationContent.gameObject.SetActive(false);
            _stationScanerContent.gameObject.SetActive(false);
        }

        private void HideButtons()
        {
            _useScanerButton.gameObject.SetActive(false);
            _useAutodocButton.gameObject.SetActive(false);
            _healAllWoundsButton.gameObject.SetActive(false);
            _rechargeAutodocButton.gameObject.SetActive(false);
            _rechargeScannerButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs every frame, so the context menu element leaves the layout from the first frame
        /// after OnEnable put it back in.
        /// </summary>
        protected override void Update()
        {
            // unlock and hide layout
            _contextMenuLayoutElement.ignoreLayout = true;
        }
    }
}
