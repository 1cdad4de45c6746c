/*
 * Drives the dialog shown when the player interacts with a shuttle map obstacle during a dungeon
 * run. Configure decides which of three buttons appear: mission exit, ship cargo and shuttle
 * cargo. That depends on whether the raid is a station visit, on the evacuation state and on
 * whether the shuttle cargo department is active. The cargo buttons hide the dialog, tag the
 * shuttle with the cargo to open and show the inventory screen for this obstacle. Mission exit,
 * after an optional confirmation, hides the dialog and raises SpaceshipUsed.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class ShuttleWindow : BaseMapObstacleWindow
    {
        [Inject] private MagnumProgression _magnumSpaceship;
        [SerializeField] private CommonButton _missionExitButton;
        [SerializeField] private CommonButton _shipCargoButton;
        [SerializeField] private CommonButton _shuttleCargoButton;
        [SerializeField] private LocalizableLabel _evactuationButtonCaption;

        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly QmorphosController _qmorphosController;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly Difficulty _difficulty;

        private MapObstacle _mapObstacle;
        private Shuttle _shuttle;

        public event Action SpaceshipUsed = () => { };

        public void Configure(MapObstacle mapObstacle)
        {
            _mapObstacle = mapObstacle;
            // The Shuttle component is cached here because the cargo handlers write its inventory
            // type later. Configure must therefore run before any button is clicked.
            _shuttle = _mapObstacle.GetComponent<Shuttle>();

            AddInformationPage(mapObstacle);
            OnOpenPage("main");
            // On a station visit the exit button is relabelled, and both it and the ship cargo
            // button are always offered.
            if (_raidMetadata.StationVisit)
            {
                _evactuationButtonCaption.ChangeLabel("ui.label.exit");
                _missionExitButton.transform.SetAsLastSibling();
                _missionExitButton.gameObject.SetActive(true);

                _shipCargoButton.transform.SetAsLastSibling();
                _shipCargoButton.gameObject.SetActive(true);
            }
            else
            {
                // The win condition's item checks are rerun against the player's current inventory
                // before its evacuation flags are read below.
                _raidMetadata.WinCondition.RecheckItemConditions(_raidMetadata, _magnumSpaceship,
                    _creatures.Player.CreatureData.Inventory, _difficulty);

                // Any one of four states blocks the exit: evacuation not yet in progress,
                // evacuation explicitly blocked, a mutated quasimorph player, or the baron phase.
                // For example, evacuation in progress with none of the others set gives false, so
                // the exit button is shown.
                var evacuationBlocked = !_raidMetadata.WinCondition.EvacuationInProgress ||
                                        _raidMetadata.WinCondition.EvacuationBlocked ||
                                        _creatures.Player.MutatedQuasimorph ||
                                        _qmorphosController.Now.BaronPhase;
                _missionExitButton.transform.SetAsLastSibling();
                _missionExitButton.gameObject.SetActive(!evacuationBlocked);

                _shipCargoButton.gameObject.SetActive(false);
            }

            var shuttleCargoDepartment = _magnumSpaceship.GetDepartment<ShuttleCargoDepartment>();
            // Each button is moved to the end as it is handled, which fixes their order as exit,
            // ship cargo, then shuttle cargo.
            _shuttleCargoButton.transform.SetAsLastSibling();
            // A missing department hides the shuttle cargo button just as an inactive one does.
            _shuttleCargoButton.gameObject.SetActive(shuttleCargoDepartment != null &&
                                                     shuttleCargoDepartment.IsActiveDepartment());
        }

        protected override void Awake()
        {
            base.Awake();
            _missionExitButton.OnClick += MissionExitButtonOnClick;
            _shipCargoButton.OnClick += ShipCargoButtonOnClick;
            _shuttleCargoButton.OnClick += ShuttleCargoButtonClick;
        }

        private void ShipCargoButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Hide<ShuttleWindow>();
            // The inventory type is set before the inventory screen is shown and its tabs are
            // configured for this obstacle.
            _shuttle.InteractionInventoryType = EShuttleInteractionInventoryType.ShipCargo;
            UI.Chain<InventoryScreen>()
                .Show(true)
                .Invoke(v => { v.ConfigureTabs(_mapObstacle); })
                .SetBackOnBackgroundClick(true);
        }

        private void ShuttleCargoButtonClick(CommonButton obj, int clickCount)
        {
            UI.Hide<ShuttleWindow>();
            _shuttle.InteractionInventoryType = EShuttleInteractionInventoryType.ShuttleCargo;
            UI.Chain<InventoryScreen>()
                .Show(true)
                .Invoke(v => { v.ConfigureTabs(_mapObstacle); })
                .SetBackOnBackgroundClick(true);
        }

        private void MissionExitButtonOnClick(CommonButton obj, int clickCount)
        {
            if (_raidMetadata.StationVisit)
            {
                // With nothing left on the floor the station is left at once. Otherwise a
                // confirmation dialog is shown, and only its Yes option exits.
                if (!_itemsOnFloor.HasAnyItemOnFloor())
                {
                    MissionExit();
                    return;
                }

                UI.Chain<ConfirmDialogWindow>().Invoke(v =>
                {
                    v.Configure(option =>
                    {
                        if (option == ConfirmDialogWindow.Option.Yes)
                        {
                            MissionExit();
                        }
                    }, "ui.dialog.station_leave_confirm", true);
                }).Show(true);
            }
            else
            {
                MissionExit();
            }
        }

        private void MissionExit()
        {
            UI.Hide<ShuttleWindow>();
            SpaceshipUsed();
        }
    }
}
