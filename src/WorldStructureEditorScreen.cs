/*
 * Editor screen that shows one world's locations as slot panels and lets the user add, duplicate,
 * remove, edit and pick the start location, saving the whole world structure after each change.
 * Show loads the world from the descriptor's asset, hands it to the joint controller, rebuilds the
 * panels from the world's locations and defers drawing connection lines to the end of the frame.
 * Panels raise events back into this screen, and the selected panel, kept in _selectedSlotPanel,
 * decides each frame which action buttons are visible. Changing the transition dropdown or the
 * start location rebuilds every panel.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using System.Collections.Generic;

namespace MELLAFEN;

public class WorldStructureEditorScreen : MonoBehaviour, IWorldStructureEditor
{
    [SerializeField] private Text _caption = null!;
    [SerializeField] private Button _closeButton = null!;
    [SerializeField] private Button _addLocationButton = null!;
    [SerializeField] private Button _duplicateLocationButton = null!;
    [SerializeField] private Button _removeLocationButton = null!;
    [SerializeField] private Button _makeStartLocationButton = null!;
    [SerializeField] private LocationSlotPanel _locationSlotPanelPrefab = null!;
    [SerializeField] private Transform _panelsRoot = null!;
    [SerializeField] private JointConnectionController _jointController = null!;
    [SerializeField] private LocationsGrid _locationsGrid = null!;
    [SerializeField] private Dropdown _transitionsDropdown = null!;

    /// <summary>
    /// The dropdown index is cast straight to TransitionType, so the dropdown's option order must
    /// match the enum's values.
    /// </summary>
    public TransitionType ShowTransitionType => (TransitionType)_transitionsDropdown.value;

    private readonly List<LocationSlotPanel> _panels = new();
    private DescriptorsCollection _worlds;
    /// <summary>
    /// Null when nothing is selected; Update hides the duplicate, remove and make-start buttons in
    /// that case.
    /// </summary>
    private LocationSlotPanel? _selectedSlotPanel;
    private GameWorldStructure _world;

    public void Show(DescriptorsCollection worlds, string worldId)
    {
        _worlds = worlds;
        GameEditorUI.Instance.GameControlPanel.gameObject.SetActive(false);
        _worlds.TryGetDescriptor(worldId, out var worldDescriptor);
        // The world keeps its asset's path, where each edit below saves it.
        _world = GameWorldStructure.LoadWorldStructure(UnityEditor.AssetDatabase.GetAssetPath(worldDescriptor), worldDescriptor as TextAsset);
        _caption.text = worldId;
        _jointController.Initialize(_world, this);
        _jointController.CurrentTransition = ShowTransitionType;
        _locationsGrid.ResetPosition();
        RefreshAllPanels();
        gameObject.SetActive(true);
        // Line drawing waits until the end of the frame, after the panels created by
        // RefreshAllPanels have been through a frame.
        StartCoroutine(ProcessRefreshLinesNextFrame());
    }

    private IEnumerator ProcessRefreshLinesNextFrame()
    {
        yield return new WaitForEndOfFrame();
        _jointController.RefreshConnectionLines();
    }

    /// <summary>
    /// Clears the selection without calling Diselect on the panel, so reopening starts with nothing
    /// selected.
    /// </summary>
    public void Hide()
    {
        GameEditorUI.Instance.GameControlPanel.gameObject.SetActive(true);
        gameObject.SetActive(false);
        _selectedSlotPanel = null;
    }

    /// <summary>
    /// Listeners are attached once, when Unity first runs Start; Show may be called many times
    /// without adding them again.
    /// </summary>
    private void Start()
    {
        _closeButton.onClick.AddListener(OnCloseButtonClicked);
        _addLocationButton.onClick.AddListener(OnAddLocationButtonClicked);
        _duplicateLocationButton.onClick.AddListener(OnDuplicateLocationButtonClicked);
        _jointController.DataChanged += JointControllerOnDataChanged;
        _transitionsDropdown.onValueChanged.AddListener(OnTransitionsDropdownChanged);
        _removeLocationButton.onClick.AddListener(OnRemoveLocationButtonClicked);
        _makeStartLocationButton.onClick.AddListener(OnMakeStartLocationButtonClicked);
    }

    private void Update()
    {
        _duplicateLocationButton.gameObject.SetActive(_selectedSlotPanel != null);
        // The start location can be neither removed nor made start again, so both buttons are
        // hidden when it is selected.
        _removeLocationButton.gameObject.SetActive(_selectedSlotPanel != null && _selectedSlotPanel.Location != _world.StartLocation);
        _makeStartLocationButton.gameObject.SetActive(_selectedSlotPanel != null && _selectedSlotPanel.Location != _world.StartLocation);
    }

    private void OnCloseButtonClicked()
    {
        GameEditorUI.Instance.WorldListScreen.Show();
        Hide();
    }

    private void OnAddLocationButtonClicked()
    {
        var locationNew = new GameLocation(Vector2.zero, LocationType.Static, 1, 1);
        _world.AddLocation(locationNew);
        // The graph position is set before the panel is built with setPosition true, so the new
        // panel appears at (0, 150).
        locationNew.PositionInGraph = new UnityEngine.Vector2(0f, 150);
        AddLocationPanel(locationNew, setPosition: true);
        _world.SaveWorldStructure();
    }

    private void OnDuplicateLocationButtonClicked()
    {
        if (_selectedSlotPanel == null)
        {
            return;
        }
        // The copy is registered in the world first so it has its own UniqueInternalID, which
        // DuplicatePlan uses as the target for the source location's map plan.
        var locationNew = new GameLocation(Vector2.zero, _selectedSlotPanel.Location.Type, 1, 1);
        _world.AddLocation(locationNew);
        
        locationNew.Clone(_selectedSlotPanel.Location, false);
        GameEditorUI.Instance.MapPlanEditorScreen.DuplicatePlan(_selectedSlotPanel.Location.UniqueInternalID,  locationNew.UniqueInternalID);
        
        
        // With setPosition false the panel keeps the prefab's local position; only the stored
        // graph position is offset, e.g. a source at (100, 40) gives (105, 40).
        AddLocationPanel(locationNew, setPosition: false);
        locationNew.PositionInGraph = new Vector2(_selectedSlotPanel.Location.PositionInGraph.x + 5, _selectedSlotPanel.Location.PositionInGraph.y);
        _world.SaveWorldStructure();
        // Selection is dropped after duplicating, so the action buttons disappear until the user
        // selects again.
        _selectedSlotPanel.Diselect();
        _selectedSlotPanel = null;
    }

    private void OnRemoveLocationButtonClicked()
    {
        if (_selectedSlotPanel == null)
        {
            return;
        }
        PanelOnExecuteRemoveSlot(_selectedSlotPanel);
    }

    private void OnMakeStartLocationButtonClicked()
    {
        if (_selectedSlotPanel == null)
        {
            return;
        }
        _world.StartLocation = _selectedSlotPanel.Location;
        _world.SaveWorldStructure();
        // isStartLocation is only passed at panel initialization, so all panels are rebuilt to
        // move the start marker.
        RefreshAllPanels();
    }

    private void RefreshAllPanels()
    {
        // Handlers are detached before each panel is destroyed so that old panels no longer call
        // into this screen.
        foreach (var panel in _panels)
        {
            panel.DataChanged -= LocationPanelOnDataChanged;
            panel.ExecuteEditLocation -= PanelOnExecuteEditLocation;
            panel.ExecuteSelectSlot -= PanelOnExecuteSelectSlot;
            Destroy(panel.gameObject);
        }
        _panels.Clear();
        // One panel per location, in the order of _world.Locations.
        foreach (var locationSlot in _world.Locations)
        {
            AddLocationPanel(locationSlot, setPosition: true);
        }
        RefreshConnections();
    }

    /// <summary>
    /// Linear search by UniqueInternalID; returns null when no panel has that ID.
    /// </summary>
    public LocationSlotPanel GetPanel(string locationId)
    {
        foreach (var panel in _panels)
        {
            if (panel.Location.UniqueInternalID.Equals(locationId))
            {
                return panel;
            }
        }

        return null;
    }

    private void RefreshConnections()
    {
        // A transition type not listed here leaves the joint controller's current connections
        // unchanged.
        switch (ShowTransitionType)
        {
            case TransitionType.Lifts:
                _jointController.RefreshConnections(_world.GetConnectionsMap(TransitionType.Lifts).Connections);
                break;
            case TransitionType.Horizontal:
                _jointController.RefreshConnections(_world.GetConnectionsMap(TransitionType.Horizontal).Connections);
                break;
            case TransitionType.Ladders:
                _jointController.RefreshConnections(_world.GetConnectionsMap(TransitionType.Ladders).Connections);
                break;
            case TransitionType.Spaceships:
                _jointController.RefreshConnections(_world.GetConnectionsMap(TransitionType.Spaceships).Connections);
                break;
        }
    }

    private void AddLocationPanel(GameLocation location, bool setPosition)
    {
        var newPanel = Instantiate(_locationSlotPanelPrefab, _panelsRoot, false);
        if (setPosition)
        {
            newPanel.transform.localPosition = new Vector3(location.PositionInGraph.x, location.PositionInGraph.y);
        }

        // A static location shows a warning when the map plan editor reports no binary id (-1) for
        // it.
        if (location.Type == LocationType.Static)
        {
            int binaryId = GameEditorUI.Instance.MapPlanEditorScreen.GetStaticLocationBinaryId(location.UniqueInternalID);
            newPanel.ShowNoLocationWarning(binaryId == -1);
        }
        else
        {
            newPanel.ShowNoLocationWarning(false);
        }

        newPanel.Initialize(_jointController, location, isStartLocation: location == _world.StartLocation);
        // Joints are drawn only for the transition type selected in the dropdown.
        newPanel.RefreshJoints(ShowTransitionType, _world.GetConnectionsMap(ShowTransitionType));
        newPanel.DataChanged += LocationPanelOnDataChanged;
        newPanel.ExecuteEditLocation += PanelOnExecuteEditLocation;
        newPanel.ExecuteSelectSlot += PanelOnExecuteSelectSlot;
        _panels.Add(newPanel);
    }

    /// <summary>
    /// Joint changes and panel changes both persist the whole world structure immediately.
    /// </summary>
    private void JointControllerOnDataChanged()
    {
        _world.SaveWorldStructure();
    }

    private void LocationPanelOnDataChanged()
    {
        _world.SaveWorldStructure();
    }

    private void OnTransitionsDropdownChanged(int arg0)
    {
        // The argument is ignored; the type is read back through ShowTransitionType.
        _jointController.CurrentTransition = ShowTransitionType;
        RefreshAllPanels();
        StartCoroutine(ProcessRefreshLinesNextFrame());
    }

    private void PanelOnExecuteRemoveSlot(LocationSlotPanel obj)
    {
        // Selection is cleared first so Update never reads a destroyed panel.
        if (obj == _selectedSlotPanel)
        {
            _selectedSlotPanel = null;
        }
        // The world is changed and saved before the panel is destroyed, then the remaining
        // connections are redrawn.
        _world.RemoveLocation(obj.Location.UniqueInternalID);
        _world.SaveWorldStructure();
        Destroy(obj.gameObject);
        _panels.Remove(obj);
        RefreshConnections();
    }

    private void PanelOnExecuteEditLocation(LocationSlotPanel obj)
    {
        if (obj.Location.Type == LocationType.Static)
        {
            int binaryId = GameEditorUI.Instance.MapPlanEditorScreen.GetStaticLocationBinaryId(obj.Location.UniqueInternalID);
            // Static locations are edited by choosing a preset; the callback below runs once a
            // preset is picked.
            GameEditorUI.Instance.PresetsGridScreen.Show(PresetGridRoomTypeFilter.All, null, false,
                (selectedPreset, type) =>
                {
                    GameEditorUI.Instance.MapPlanEditorScreen.RefreshStaticLocationPlan(obj.Location.UniqueInternalID, selectedPreset);
                    var header = PresetLoader.LoadPreset(selectedPreset);
                    // Joint counts never drop below one, e.g. a preset with zero exits and three
                    // entries gives one exit joint and three entry joints.
                    int entriesCount = Mathf.Max(1, header.mapMetadata.LevelEntries.Count);
                    int exitsCount = Mathf.Max(1, header.mapMetadata.LevelExits.Count);
                    obj.Location.EntryJointsCount = entriesCount;
                    obj.Location.ExitJointsCount = exitsCount;
                    // Only the Lifts connections of this location are removed, whatever transition
                    // type is currently shown.
                    _world.GetConnectionsMap(TransitionType.Lifts).RemoveConnections(obj.Location.UniqueInternalID);
                    _world.SaveWorldStructure();
                    obj.RefreshJoints(ShowTransitionType, _world.GetConnectionsMap(ShowTransitionType));
                    // A preset has just been assigned, so the missing-plan warning is cleared
                    // without asking the map plan editor again.
                    obj.ShowNoLocationWarning(false);
                    RefreshConnections();
                    StartCoroutine(ProcessRefreshLinesNextFrame());
                }, null);
            // Preselects the location's current preset after the grid is shown; binaryId may be -1
            // when none is assigned.
            GameEditorUI.Instance.PresetsGridScreen.Select(binaryId);
        }
        else
        {
            // Non-static locations are edited in the map plan editor with this world.
            GameEditorUI.Instance.MapPlanEditorScreen.Show(obj.Location.UniqueInternalID, _world);
        }
    }

    private void PanelOnExecuteSelectSlot(LocationSlotPanel obj)
    {
        // The clicked panel is not reselected here; only the other panels are told to deselect.
        _selectedSlotPanel = obj;
        foreach (var panel in _panels)
        {
            if (!panel.Equals(obj))
            {
                panel.Diselect();
            }
        }
    }
}
