/*
 * Runs the star map screen. OnEnable puts the scene into star map mode: it shows the fake sun or
 * fake black hole, raises the star map camera's priority and enables the sun view's star map mode.
 * It then fills a list of pooled space-object panels and zooms the camera onto the current
 * location's planet. Choosing a panel runs PanelOnSelected, which stores _selectedDestinationId
 * and updates the name, portrait, travel estimate, planet visuals, travel line and camera. The
 * departure, info and trade-shuttle buttons then act on that id. Satellites are resolved to their
 * planet through FindParentPlanet, because orbit users and planet visuals are looked up by planet
 * id. OnDisable undoes the camera and scene changes made on enable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false, false)]
    public class StarmapScreen : MonoBehaviour, IProcessable, IUIFocusBackButtonHandler
    {
        /// <summary>
        /// Panels come from this pool on each enable and go back to it on the next enable, so panel
        /// objects are reused between openings.
        /// </summary>
        [SerializeField] private Pool _panelsPool;

        /// <summary>
        /// Parent of the panel list; OnEnable sets its height by hand after the layout is rebuilt.
        /// </summary>
        [SerializeField] private RectTransform _panelsRoot;

        [SerializeField] private CommonButton _backButton;
        [SerializeField] private CommonButton _departureButton;
        [SerializeField] private CommonButton _infoButton;
        [SerializeField] private CommonButton _tradeShuttleButton;
        [SerializeField] private PortraitView _spaceObjectPortrait;
        /// <summary>
        /// Matched against parent planet ids in PanelOnSelected to mark the start, the selected
        /// destination or neither.
        /// </summary>
        [SerializeField] private UIPlanetVisuals[] _planetVisuals;
        /// <summary>
        /// Searched by planet id in GetUIOrbitUser; their transforms are the anchors for camera
        /// moves and the travel line.
        /// </summary>
        [SerializeField] private UiOrbitUser[] _orbitUsers;
        [SerializeField] private TextMeshProUGUI _spaceObjectName;
        [SerializeField] private TextMeshProUGUI _travelDestText;
        [SerializeField] private TextMeshProUGUI _travelEstimationText;
        [SerializeField] private GameObject _travelInfoBlock;

        [SerializeField] private ResizableVerticalLayoutGroup _spaceObjectsListLayoutGroup;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private UIPlanetTravelLine _travelLine;
        [SerializeField] private UIStarmapCameraOperator _cameraOperator;
        /// <summary>
        /// These panels are switched by Bramfatura state: the time panel shows only outside it, the
        /// counter panel only inside it, and the stations window is hidden inside it.
        /// </summary>
        [SubInject] [SerializeField] private SpacemodeTimePanel _spacemodeTimePanel;
        [SubInject] [SerializeField] private SpacemodeBramfaturaCounterPanel _bramfaturaCounterPanel;
        [SubInject] [SerializeField] private SpaceStationsWindow _spaceStationsWindow;

        /// <summary>
        /// _travelMetadata is read throughout for the current space object and the IsInBramfatura
        /// flag, which changes filtering, text keys, portraits and visible panels.
        /// </summary>
        [Inject] private readonly MagnumProgression _magnumSpaceship;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly Stations _stations;
        [Inject] private readonly News _news;
        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly TravelMetadata _travelMetadata;
        [Inject] private readonly Factions _factions;
        [Inject] private readonly Spaceship _spaceship;
        [Inject] private readonly SpaceObjects _spaceObjects;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly StoryTriggers _storyTriggers;
        /// <summary>
        /// Empty after every OnEnable until a panel is selected; the trade shuttle button passes it
        /// on as is.
        /// </summary>
        public string SelectedDestinationId
        {
            get { return _selectedDestinationId; }
        }


        /// <summary>
        /// Written only by PanelOnSelected and reset to empty in OnEnable; departure, info and the
        /// travel line all read it.
        /// </summary>
        private string _selectedDestinationId;
        /// <summary>
        /// Panels currently shown, in the order they were taken from the pool; cleared and rebuilt
        /// on each enable.
        /// </summary>
        private readonly List<StarmapSpaceObjectPanel> _panels = new List<StarmapSpaceObjectPanel>();
        /// <summary>
        /// OnEnable runs every time the screen shows, so this flag limits
        /// _cameraOperator.Initialize to the first enable.
        /// </summary>
        private bool _isOperatorInitialized;
        public ButtonHighlighter TutorialDepartureHighlighter;
        /// <summary>
        /// Starts the blink on the first panel whose id matches and stops there; if no panel
        /// matches, nothing happens.
        /// </summary>
        public void DoTutorialBlink(string spaceobjectId)
        {
            foreach (var p in _panels)
            {
                if (p.SpaceObjectId.Equals(spaceobjectId))
                {
                    p.TutorialBlink.gameObject.SetActive(true);
                    p.TutorialBlink.Play();
                    break;
                }
            }
        }

        /// <summary>
        /// Every panel, the match included, is unselected first, so exactly the matching panel ends
        /// up selected. If ids repeated, the last match would win. The match is scrolled into view
        /// and given navigation focus.
        /// </summary>
        public void SelectDestination(string spaceObjectId)
        {
            // focus target 
            StarmapSpaceObjectPanel selected = null;
            foreach (StarmapSpaceObjectPanel i in _panels)
            {
                if (i.SpaceObjectId == spaceObjectId)
                {
                    selected = i;
                }

                i.Unselect();
            }

            if (selected != null)
            {
                selected.Select();
                UnityHelper.RefreshScrollRectPositionY(_scrollRect, _scrollRect.content, selected.transform as RectTransform);
                UI.Navigation.Select(selected.Navigable);

                // For the ship's own location, the navigation focus set just above is dropped
                // again.
                if (spaceObjectId == _travelMetadata.CurrentSpaceObject)
                {
                    UI.Navigation.Diselect();
                }
            }
        }

        public void FocusBackButton()
        {
            UI.Navigation.Select(_backButton);
        }

        /// <summary>
        /// Acts only in keyboard-and-mouse mode. The Starmap hotkey returns the UI to its default
        /// state, and interruptProcessing is set to true so the caller can stop handing input on.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            var inputController = InputController.Instance;
            if (inputController.Mode == InputController.InputMode.KeyboardAndMouse)
            {
                if (inputController.IsKeyDown("Starmap", "Hotkeys", true))
                {
                    UI.BackToDefault();
                    interruptProcessing = true;
                }
            }
        }

        private void OnEnable()
        {
            // The black hole stands in for the sun inside Bramfatura. The chosen object becomes
            // the camera operator's centre below.
            GameObject spaceObject = _travelMetadata.IsInBramfatura ? SpacemapContainer.Instance.FakeBlackHole : SpacemapContainer.Instance.FakeSun;
            BlackHolePass.ShowHole = false;
            spaceObject.SetActive(true);
            // The camera operator is set up with the orbit users only once; later enables just
            // reconfigure its sun.
            if (!_isOperatorInitialized)
            {
                _cameraOperator.Initialize(_orbitUsers);
                _isOperatorInitialized = true;
            }

            _cameraOperator.ConfigureFakeSun(spaceObject.transform);
            // portrait and text
            var currentSpaceObject = _travelMetadata.CurrentSpaceObject;
            // Portrait ids follow the object id, for example current object "earth" gives
            // "spaceobject_earth", or "spaceobject_earth_bramfatura" inside Bramfatura.
            var id = _travelMetadata.IsInBramfatura ? $"spaceobject_{currentSpaceObject}_bramfatura" : $"spaceobject_{currentSpaceObject}";
            PortraitDescriptor portrait = Data.Portraits.GetRecord(id).ContentDescriptor as PortraitDescriptor;
            // The current object is shrunk while the map is open; OnDisable restores it with
            // SetScaleFull.
            _spaceObjects.Get(currentSpaceObject).SetScaleInactive();
            _spaceObjectPortrait.SetPortrait(portrait);

            Transform camera = SpacemapContainer.Instance.StarmapCamera;
            var camComp = camera.GetComponent<CinemachineVirtualCamera>();
            // Cinemachine makes the highest-priority active virtual camera live. Raising this
            // camera to 11 lets it take over from cameras below that; OnDisable drops it to 9.
            camComp.Priority = 11;

            SpacemapContainer.Instance.SunView.EnableStarmapMode();

            // Unsubscribing before returning a panel to the pool keeps a reused panel from calling
            // PanelOnSelected twice after it is subscribed again below.
            foreach (var p in _panels)
            {
                p.OnSelected -= PanelOnSelected;
                _panelsPool.Put(p.gameObject, false);
            }

            _panels.Clear();

            // One panel per space object record. Inside Bramfatura, records without
            // ExistInBramfatura are skipped.
            foreach (var record in Data.SpaceObjects.Records)
            {
                if (_travelMetadata.IsInBramfatura && !record.ExistInBramfatura)
                {
                    continue;
                }

                StarmapSpaceObjectPanel panelView = _panelsPool.Take().GetComponent<StarmapSpaceObjectPanel>();
                panelView.transform.SetParent(_panelsRoot.transform, false);
                panelView.transform.SetAsLastSibling();
                int stationCount = 0;
                bool desiredStationsExists = false;
                // Counts the missions whose station sits on this record's space object, so two
                // missions at one station give 2. Stations with no space object id are skipped.
                // desiredStationsExists becomes true if any counted mission names a subscribed
                // faction as beneficiary or victim.
                foreach (Mission m in _missions.Values)
                {
                    Station station = _stations.Get(m.StationId);
                    if (string.IsNullOrEmpty(station.SpaceObjectId))
                    {
                        continue;
                    }

                    if (!station.SpaceObjectId.Equals(record.Id))
                    {
                        continue;
                    }

                    if (_factions.SubscribedFactions.IndexOf(m.BeneficiaryFactionId) != -1 ||
                        _factions.SubscribedFactions.IndexOf(m.VictimFactionId) != -1)
                    {
                        desiredStationsExists = true;
                    }


                    stationCount++;
                }

                SpaceObject panelSpaceObject = _spaceObjects.Get(record.Id);
                SpaceObjectRecord spaceObjectRecord = null;
                // The parent record is passed only for objects with a ParentId, for example a
                // moon; planets get null.
                if (!string.IsNullOrEmpty(record.ParentId))
                {
                    spaceObjectRecord = Data.SpaceObjects.GetRecord(record.ParentId);
                }

                panelView.Initialize(panelSpaceObject, record, stationCount, desiredStationsExists, _travelMetadata.IsInBramfatura, spaceObjectRecord);
                panelView.OnSelected += PanelOnSelected;
                _panels.Add(panelView);
            }

            // Rebuilds the layout at once so the new children are placed. The root's height is
            // then set from the layout group's own calculation, so the scroll content matches the
            // list.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_panelsRoot);

            _panelsRoot.sizeDelta = new Vector2(_panelsRoot.sizeDelta.x, _spaceObjectsListLayoutGroup.ManualCalculateContentSize());

            // No destination is chosen yet, so the departure button stays hidden until
            // PanelOnSelected shows it.
            _selectedDestinationId = string.Empty;
            _departureButton.gameObject.SetActive(false);
            var tradeShuttleDepartment = _magnumSpaceship.GetDepartment<TradeShuttleDepartment>();
            if (tradeShuttleDepartment.IsActiveDepartment() && tradeShuttleDepartment.CanTrade)
            {
                TutorialSystem.ShowTutorialMessage(_missions,
                    _raidMetadata, _storyTriggers, "tutorial.starmap_with_tradeshuttle", null, "ui.triggerdialog.jane");
            }

            // The shuttle button needs this screen to be showing, the department to be active and
            // able to trade, and the ship to be outside Bramfatura.
            var isActiveShuttle = UI.IsShowing<StarmapScreen>() && tradeShuttleDepartment.IsActiveDepartment() && tradeShuttleDepartment.CanTrade && !_travelMetadata.IsInBramfatura;
            _tradeShuttleButton.gameObject.SetActive(isActiveShuttle);
            // Orbit users are repositioned before the instant zoom, so the camera targets their
            // updated transforms.
            UpdateOrbitUsers();
            InstantCameraZoom(currentSpaceObject);

            // The star map tutorial scenario is started on every opening until its story trigger
            // counts as passed.
            if (!_storyTriggers.IsPassed("Tutorial_StarMap"))
            {
                SpaceGameMode.Instance.RunScenarioByStoryId("Tutorial_StarMap");
            }

            // Applies the entry state for Bramfatura; outside it the call returns at once.
            SetInsideBramfatura(false, _travelMetadata.IsInBramfatura);
            if (_travelMetadata.IsInBramfatura)
            {
                _spaceStationsWindow.Hide();
            }

            // Only one of the two panels is active: time outside Bramfatura, the counter inside
            // it.
            _spacemodeTimePanel.Initialize();
            _spacemodeTimePanel.gameObject.SetActive(!_travelMetadata.IsInBramfatura);
            _bramfaturaCounterPanel.gameObject.SetActive(_travelMetadata.IsInBramfatura);
        }

        private void Awake()
        {
            _backButton.OnClick += BackButtonOnClick;
            _departureButton.OnClick += DepartureButtonOnClick;
            _infoButton.OnClick += InfoButtonOnOnClick;
            _tradeShuttleButton.OnClick += TradeShuttleButtonOnClick;
        }

        /// <summary>
        /// The time panel is driven only while active, which OnEnable ties to being outside
        /// Bramfatura.
        /// </summary>
        private void Update()
        {
            if (_spacemodeTimePanel.gameObject.activeSelf)
            {
                _spacemodeTimePanel.ProcessUpdate();
            }
        }


        /// <summary>
        /// Reverses OnEnable. Both fake objects are hidden, whichever was shown. The camera
        /// priority drops to 9, the ship camera settings and rotation are restored, star map mode
        /// and the travel line are cleared, the Bramfatura exit state is applied and the current
        /// object is set back to full scale.
        /// </summary>
        private void OnDisable()
        {
            SpacemapContainer spacemapContainer = SpacemapContainer.Instance;
            spacemapContainer.FakeSun.SetActive(false);
            spacemapContainer.FakeBlackHole.SetActive(false);

            Transform camera = spacemapContainer.StarmapCamera;
            var camComp = camera.GetComponent<CinemachineVirtualCamera>();
            camComp.Priority = 9;


            _spaceship.CameraManager.RefreshCameraSettings();
            _spaceship.SetDefaultCameraRotation();
            spacemapContainer.SunView.DisableStarmapMode();
            _travelLine.Reset();
            SetInsideBramfatura(true, _travelMetadata.IsInBramfatura);
            _spaceObjects.Get(_travelMetadata.CurrentSpaceObject).SetScaleFull();
        }

        /// <summary>
        /// Returns at once when not in Bramfatura. With exit true (from OnDisable) the hole is
        /// shown and the ship camera stops clearing; with exit false (from OnEnable) the hole is
        /// hidden and the camera clears to the skybox. Both branches refresh environment lighting
        /// after setting the skybox.
        /// </summary>
        private void SetInsideBramfatura(bool exit, bool insideBramfatura)
        {
            if (!insideBramfatura)
            {
                return;
            }

            if (exit)
            {
                BlackHolePass.ShowHole = true;
                RenderSettings.skybox = SpacemapContainer.Instance.BramfaturaSkybox;
                _spaceship.Camera.clearFlags = CameraClearFlags.Nothing;
                DynamicGI.UpdateEnvironment();
            }
            else
            {
                BlackHolePass.ShowHole = false;
                _spaceship.Camera.clearFlags = CameraClearFlags.Skybox;
                RenderSettings.skybox = SpacemapContainer.Instance.BramfaturaSkybox;
                DynamicGI.UpdateEnvironment();
            }
        }

        /// <summary>
        /// Opens the trade shuttle screen for the selected destination after hiding all other
        /// views, with StarmapScreen given to Fallback.
        /// </summary>
        private void TradeShuttleButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<TradeShuttleScreen>()
                .Invoke(v => v.Configure(SelectedDestinationId))
                .HideAll().Show().Fallback<StarmapScreen>();
        }

        /// <summary>
        /// Opens the description window for the record of the selected destination.
        /// </summary>
        private void InfoButtonOnOnClick(CommonButton arg1, int arg2)
        {
            UI.Chain<SpaceObjectDescriptionWindow>()
                .Invoke(v => v.Configure(Data.SpaceObjects.GetRecord(_selectedDestinationId)))
                .Show();
        }

        /// <summary>
        /// Zooms without animation onto the planet of the current location; a moon resolves to its
        /// planet's orbit user.
        /// </summary>
        private void InstantCameraZoom(string currentSpaceObject)
        {
            SpaceObjectRecord record = Data.SpaceObjects.GetRecord(currentSpaceObject);
            SpaceObjectRecord parentRecord = FindParentPlanet(record);
            UiOrbitUser uiOrbitUser = GetUIOrbitUser(parentRecord.Id);
            _cameraOperator.InstantZoomOnPlanet(uiOrbitUser.UserTransform);
        }

        /// <summary>
        /// Each orbit user places itself from the live space object data.
        /// </summary>
        private void UpdateOrbitUsers()
        {
            foreach (var user in _orbitUsers)
            {
                user.UpdatePosition(_spaceObjects);
            }
        }

        /// <summary>
        /// Handles a panel selection: it stores the id, unselects every other panel and sets the
        /// buttons and travel info. It then updates the name, stations window, portrait and planet
        /// visuals, redraws the travel line, moves the camera and focuses the departure button.
        /// </summary>
        private void PanelOnSelected(StarmapSpaceObjectPanel obj)
        {
            _selectedDestinationId = obj.SpaceObjectId;
            SpaceObjectRecord selectedRecord = Data.SpaceObjects.GetRecord(obj.SpaceObjectId);
            foreach (var i in _panels)
            {
                if (i != obj)
                {
                    i.Unselect();
                }
            }

            // Choosing the current location hides departure and travel info and disables the
            // shuttle button, since there is nowhere to travel.
            if (obj.SpaceObjectId.Equals(_travelMetadata.CurrentSpaceObject))
            {
                _departureButton.gameObject.SetActive(false);
                _travelInfoBlock.gameObject.SetActive(false);
                _tradeShuttleButton.SetInteractable(false, true);
            }
            else
            {
                _departureButton.gameObject.SetActive(true);
                // Departure stays available inside Bramfatura, but the travel info block is shown
                // only outside it.
                _travelInfoBlock.gameObject.SetActive(!_travelMetadata.IsInBramfatura);
                _travelDestText.text = FormatHelper.SafeFormat(Localization.Get("ui.starmap.travelinfo"),
                    Localization.Get($"spaceobject.{_travelMetadata.CurrentSpaceObject}.name"),
                    Localization.Get($"spaceobject.{obj.SpaceObjectId}.name"));
                var travelmetadata = _travelMetadata;
                // The estimate is a number of hours between the current object and the chosen one,
                // which FormatHelper turns into localized days and hours.
                double travelHour = TravelSystem.GetTravelHoursBetweenPoints(travelmetadata, _spaceObjects, travelmetadata.CurrentSpaceObject, obj.SpaceObjectId);
                _travelEstimationText.text = FormatHelper.ToLocalizedDaysAndHours(travelHour);
                Localization.ActualizeFontAndSize(_travelEstimationText, TextContext.None);
                Localization.ActualizeFontAndSize(_travelDestText, TextContext.None);
                _tradeShuttleButton.SetInteractable(true, true);
            }

            // Inside Bramfatura the name comes from the ".bramfatura.name" key. The first letter
            // is coloured and the whole result is uppercased.
            _spaceObjectName.text = FormatHelper.ColorFirstLetter(Localization.Get(_travelMetadata.IsInBramfatura ? $"spaceobject.{obj.SpaceObjectId}.bramfatura.name" : $"spaceobject.{obj.SpaceObjectId}.name"), Colors.White).ToUpper();
            Localization.ActualizeFontAndSize(_spaceObjectName, TextContext.None);
            if (_travelMetadata.IsInBramfatura)
            {
                _spaceStationsWindow.Hide();
            }
            else
            {
                _spaceStationsWindow.Initialize(obj.SpaceObjectId, false);
                _spaceStationsWindow.Show();
            }


            // portrait and text
            SpaceObjectRecord selectedParentRecord = FindParentPlanet(selectedRecord);
            var currentRecord = Data.SpaceObjects.GetRecord(_travelMetadata.CurrentSpaceObject);
            SpaceObjectRecord currentParentRecord = FindParentPlanet(currentRecord);

            PortraitDescriptor portrait            = null;
            var                id = _travelMetadata.IsInBramfatura ? $"spaceobject_{selectedRecord.Id}_bramfatura" : $"spaceobject_{selectedRecord.Id}";
            // With no portrait record for the id, a warning is logged and the "spaceobject_earth"
            // portrait is used instead.
            if (Data.Portraits.GetRecord(id) == null)
            {
                Debug.LogWarning($"Couldn't find portait for {selectedRecord.Id}");
                portrait = Data.Portraits.GetRecord("spaceobject_earth").ContentDescriptor as PortraitDescriptor;
            }
            else
            {
                portrait = Data.Portraits.GetRecord(id).ContentDescriptor as PortraitDescriptor;
            }

            _spaceObjectPortrait.SetPortrait(portrait);

            // Visuals are compared by parent planet. The destination planet is marked active only
            // if it isn't the current planet, which is marked as the start. For example, picking
            // another moon of the planet the ship orbits marks that planet as start and none as
            // active.
            foreach (var visual in _planetVisuals)
            {
                if (visual.SpaceObjectId.Equals(selectedParentRecord.Id) && !visual.SpaceObjectId.Equals(currentParentRecord.Id))
                {
                    // selected 
                    visual.SetAsActive();
                }
                else if (visual.SpaceObjectId.Equals(currentParentRecord.Id))
                {
                    // current 
                    visual.SetAsStart();
                }
                else
                {
                    // else
                    visual.SetAsInactive();
                }

                visual.SetBramfaturaMode(_travelMetadata.IsInBramfatura);
            }

            // Order here: the line and camera follow the new selection, then focus moves to the
            // departure button.
            UpdateTravelLine();
            ZoomOnPlanet(selectedRecord);
            UI.Navigation.Select(_departureButton);

            // The star travel tutorial starts the first time "mars" is chosen while its trigger
            // has not yet passed.
            if (!_storyTriggers.IsPassed("Tutorial_StarTravel") && _selectedDestinationId == "mars")
            {
                SpaceGameMode.Instance.RunScenarioByStoryId("Tutorial_StarTravel");
            }
        }


        /// <summary>
        /// Compares the parent planets of the current object and the destination. If they are the
        /// same, for example a moon and its planet, the line is cleared; otherwise it is drawn
        /// between the two planets' orbit users.
        /// </summary>
        private void UpdateTravelLine()
        {
            var currentSpaceObject = _travelMetadata.CurrentSpaceObject;

            SpaceObjectRecord currentSpaceObjectRecord = Data.SpaceObjects.GetRecord(currentSpaceObject);
            SpaceObjectRecord selectedRecord = Data.SpaceObjects.GetRecord(_selectedDestinationId);
            string currentParentId = FindParentPlanet(currentSpaceObjectRecord).Id;
            string selectedParentId = FindParentPlanet(selectedRecord).Id;

            if (currentParentId == selectedParentId)
            {
                _travelLine.Reset();
                return;
            }

            RectTransform from = GetUIOrbitUser(currentParentId).UserTransform;
            RectTransform to = GetUIOrbitUser(selectedParentId).UserTransform;
            _travelLine.Draw(from, to);
        }

        /// <summary>
        /// The coroutine waits one frame before reading orbit transforms. Within one planet the
        /// camera moves to that planet alone; otherwise it moves from the current planet to the
        /// requested one.
        /// </summary>
        private void ZoomOnPlanet(SpaceObjectRecord desiredRecord)
        {
            IEnumerator Animate()
            {
                yield return null;

                var currentSpaceObject = _travelMetadata.CurrentSpaceObject;

                SpaceObjectRecord record = Data.SpaceObjects.GetRecord(currentSpaceObject);
                string u = FindParentPlanet(record).Id;
                RectTransform current = GetUIOrbitUser(u).UserTransform;

                UiOrbitUser uiOrbitUser = GetUIOrbitUser(FindParentPlanet(desiredRecord).Id);
                RectTransform requested = uiOrbitUser.UserTransform;

                if (current == requested)
                {
                    _cameraOperator.Move(requested);
                }
                else
                {
                    _cameraOperator.Move(current, requested);
                }
            }

            StartCoroutine(Animate());
        }

        /// <summary>
        /// A planet returns itself and a satellite climbs through ParentId recursively, so a
        /// satellite of a satellite still reaches its planet. None returns null, and any other type
        /// logs an error and returns null.
        /// </summary>
        private SpaceObjectRecord FindParentPlanet(SpaceObjectRecord record)
        {
            switch (record.SpaceObjectType)
            {
                case SpaceObjectType.None:
                    return null;
                case SpaceObjectType.Planet:
                    return record;
                case SpaceObjectType.Satelite:
                    return FindParentPlanet(Data.SpaceObjects.GetRecord(record.ParentId));
            }

            Debug.LogError("Unimplemented SpaceObjectType!");
            return null;
        }

        /// <summary>
        /// Linear search over _orbitUsers; returns null when no user has that id.
        /// </summary>
        private UiOrbitUser GetUIOrbitUser(string spaceObjectId)
        {
            foreach (var record in _orbitUsers)
            {
                if (record.SpaceObjectId == spaceObjectId)
                {
                    return record;
                }
            }

            return null;
        }


        /// <summary>
        /// Does nothing until a destination is chosen. Otherwise it returns the UI to default and
        /// then starts travel to the selected id.
        /// </summary>
        private void DepartureButtonOnClick(CommonButton obj, int clickCount)
        {
            if (!string.IsNullOrEmpty(_selectedDestinationId))
            {
                UI.BackToDefault();
                TravelSystem.StartSpaceshipTravel(_news, _spaceTime, _spaceship, _spaceObjects, _travelMetadata, _selectedDestinationId);
            }
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back(false);
        }
    }
}
