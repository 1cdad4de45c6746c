/*
 * Fills the dungeon elevator window. It shows floor panels for the locations linked to this
 * elevator, a portrait, caption and description, the elevator's health and armor, and an optional
 * mission exit button. Configure stores the elevator, returns old panels to the pool and rebuilds
 * everything, so it must run before any button is used. A chosen panel moves the player through
 * the stored elevator, and the exit button starts evacuation; both then return the UI to its
 * default state. OnDisable drops the stored elevator.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System.Linq;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false)]
    public class ElevatorWindow : MonoBehaviour, IProcessable
    {
        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private CommonButton _missionExitButton;
        [SerializeField] private PortraitView _animatedPortraitView;
        [SerializeField] private GameObject _panelsParent;
        [SerializeField] private Pool _panelsPool;

        [SerializeField] private LocalizableLabel _windowCaption;
        [SerializeField] private TextMeshProUGUI _elevatorHealth;
        [SerializeField] private TextMeshProUGUI _elevatorArmor;
        [SerializeField] private LocalizableLabel _elevatorDesc;

        [SerializeField] private ScrollRect _scrollRect;

        [SerializeField] private string _portraitId;
        [SerializeField] private string _portalPortraitId;
        [SerializeField] private string _bramfaturaGatesPortraitId;

        [SerializeField] private string _captionTag;
        [SerializeField] private string _descTag;

        [SerializeField] private string _portalCaptionTag;
        [SerializeField] private string _portalDescTag;

        [SerializeField] private string _bramfaturaGatesCaptionTag;
        [SerializeField] private string _bramfaturaGatesDescTag;

        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly LocationMetadata _locationMetadata;
        [Inject] private readonly QmorphosController _qmorphosController;
        [Inject] private readonly Difficulty _difficulty;

        private InteractElevator _elevator;

        /// <summary>
        /// Maps "stage1" through "stage7" to floor numbers. Any other custom ID keeps the default
        /// floor of 1.
        /// </summary>
        private static readonly Dictionary<string, int> _stageToFloor = new Dictionary<string, int>()
        {
            { "stage1", 1 },
            { "stage2", 2 },
            { "stage3", 3 },
            { "stage4", 4 },
            { "stage5", 5 },
            { "stage6", 6 },
            { "stage7", 7 },
        };

        private List<ElevatorFloorPanel> _panels = new List<ElevatorFloorPanel>();

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }


        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
            _missionExitButton.OnClick += MissionExitButtonOnClick;
        }

        private void OnDisable()
        {
            _elevator = null;
        }

        /// <summary>
        /// Each panel is unsubscribed before it goes back to the pool, so a reused panel does not
        /// call PanelGoToLocation twice.
        /// </summary>
        private void FreePanels()
        {
            foreach (var item in _panels)
            {
                item.GoToLocation -= PanelGoToLocation;
                _panelsPool.Put(item.gameObject);
            }

            _panels.Clear();
        }

        public void Configure(InteractElevator elevator, ObstacleHealth obstacleHealth)
        {
            _elevator = elevator;
            FreePanels();

            // Chains
            var mission = _missions.Get(_raidMetadata);
            // Panels are built only when the raid has a world; without one, the list stays empty.
            if (_raidMetadata.World != null)
            {
                var locations = _raidMetadata.World.GetLocationsChain(TransitionType.Lifts, elevator.ElevatorIndex);

                var locationUid = _locationMetadata.LocationUniqueId;
                var currentLocationId = _raidMetadata.World.GetLocation(locationUid).CustomID;

                // The current stage number comes from the current location's custom ID with
                // "stage" removed, so "stage12" gives 12.
                var bramfaturaCurrentStage = ParseHelper.ParseInt(_locationMetadata.LocationCustomId.Replace("stage", string.Empty));

                for (int i = 0; i < locations.Count; i++)
                {
                    var custom = locations[i].CustomID;
                    var floor = 1;
                    var locationKey = "mission." + mission.StagesNameId + "." + custom + ".name";
                    if (_stageToFloor.TryGetValue(custom, out var floorNumber))
                    {
                        floor = floorNumber;
                    }

                    // For a Bramfatura invasion the floor is parsed from the custom ID. The name
                    // key uses the floor modulo 10 when the floor is above 10: "stage13" gives
                    // floor 13 and the key for stage3. Floors below the current stage are skipped,
                    // so only the current and later stages are listed.
                    if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
                    {
                        floor = ParseHelper.ParseInt(custom.Replace("stage", string.Empty));
                        var _floor = floor;
                        if (_floor > 10) _floor %= 10;
                        locationKey = $"mission.{mission.StagesNameId}.stage{_floor}.name";
                        if (floor < bramfaturaCurrentStage)
                            continue;
                    }

                    var panel = _panelsPool.Take().GetComponent<ElevatorFloorPanel>();
                    panel.GoToLocation += PanelGoToLocation;
                    panel.gameObject.transform.SetParent(_panelsParent.transform, false);
                    // The last argument marks the panel for the location the player is on now.
                    panel.Initialize(floor, locationKey, locations[i], custom.Equals(currentLocationId));
                    _panels.Add(panel);
                }
            }

            // Portrait priority: Bramfatura invasion first, then portal elevators, then the
            // regular elevator.
            PortraitDescriptor portrait = null;
            if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
            {
                portrait = (Data.Portraits.GetRecord(_bramfaturaGatesPortraitId).ContentDescriptor as
    PortraitDescriptor);
            }
            else if (_elevator.IsPortal)
            {
                portrait = (Data.Portraits.GetRecord(_portalPortraitId).ContentDescriptor as PortraitDescriptor);
            }
            else
            {
                portrait = (Data.Portraits.GetRecord(_portraitId).ContentDescriptor as PortraitDescriptor);
            }

            _animatedPortraitView.SetPortrait(portrait);


            // Obstacle Health
            _elevatorHealth.text = $"{obstacleHealth.Health}/{obstacleHealth.MaxHealth}";
            _elevatorArmor.text = obstacleHealth.Armor.ToString();

            // Exit
            _raidMetadata.WinCondition.RecheckItemConditions(_raidMetadata,
                SingletonMonoBehaviour<DungeonGameMode>.Instance.MagnumSpaceship,
                       _creatures.Player.CreatureData.Inventory, _difficulty);
            // The exit needs all of these: evacuation in progress, evacuation not blocked, the
            // player not a mutated quasimorph, no baron phase, and a mission that is not a
            // Bramfatura invasion.
            var canMissionExit = _raidMetadata.WinCondition.EvacuationInProgress &&
                                 !_raidMetadata.WinCondition.EvacuationBlocked &&
                                 !_creatures.Player.MutatedQuasimorph && !_qmorphosController.Now.BaronPhase &&
                                 (mission == null || mission.ProcMissionType != ProceduralMissionType.BramfaturaInvasion);
            // The exit button is moved last among its siblings before the navigation order is
            // rebuilt from the scroll content's children.
            _missionExitButton.transform.SetAsLastSibling();
            _missionExitButton.gameObject.SetActive(canMissionExit);

            RefreshNavigationTransitions();

            // Initial focus goes to the exit button when it is shown, otherwise to the first
            // panel, and to nothing when neither exists.
            if (canMissionExit)
            {
                UI.Navigation.Select(_missionExitButton);
            }
            else if (_panels.Count > 0)
            {
                UI.Navigation.Select(_panels[0].GetComponent<Navigable>());
            }

            if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
            {
                _windowCaption.ChangeLabel(_bramfaturaGatesCaptionTag);
                _elevatorDesc.ChangeLabel(_bramfaturaGatesDescTag);
            }
            else
            {
                _windowCaption.ChangeLabel(elevator.IsPortal ? _portalCaptionTag : _captionTag);
                _elevatorDesc.ChangeLabel(elevator.IsPortal ? _portalDescTag : _descTag);
            }
        }

        /// <summary>
        /// Chains the navigables in the order GetComponentsInChildren returns them: Down leads to
        /// the next one, Up to the previous one. The first has no Up link and the last has no Down
        /// link. Inactive objects, such as a hidden exit button, are not returned, so they are left
        /// out.
        /// </summary>
        private void RefreshNavigationTransitions()
        {
            var navigables = _scrollRect.content.GetComponentsInChildren<Navigable>();
            for (int i = 0; i < navigables.Length; i++)
            {
                var naviAt = navigables[i];

                naviAt.ClearCustomTransitions();
                if (i < navigables.Length - 1)
                {
                    naviAt.AddCustomTransition(Direction.Down, navigables[i + 1]);
                }

                if (i > 0)
                {
                    naviAt.AddCustomTransition(Direction.Up, navigables[i - 1]);
                }
            }
        }

        private void MissionExitButtonOnClick(CommonButton obj, int clickCount)
        {
            _elevator.DoPlayerInEvacuation();
            UI.BackToDefault();
        }

        private void PanelGoToLocation(string obj)
        {
            // In the story mission "CommunityAndAnarchy", every panel sends the player to the
            // location with custom ID "stage4", whichever panel was chosen.
            if (_raidMetadata.RaidType == RaidType.StoryMission &&
                _missions.Get(_raidMetadata).StoryId == "CommunityAndAnarchy")
            {
                var lastLocation = _raidMetadata.World.GetLocationByCustomID("stage4");
                _elevator.DoPlayerIn(lastLocation.UniqueInternalID);
            }
            else
            {
                _elevator.DoPlayerIn(obj);
            }

            UI.BackToDefault();
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.BackToDefault();
        }
    }
}
