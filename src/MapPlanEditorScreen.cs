/*
 * Drives the editor screen for a location's map generation plan. Show loads or creates the plan
 * through _mapGenPlanManager, fills unset tile slots with defaults, and builds the icons, the
 * parameter fields and one PresetRulePanel per rule. Every later edit writes straight into
 * _mapGenPlanManager.CurrentPlan, so Show or another LoadOrCreate call must come first. Picking a
 * tile or obstacle takes two steps: the icon callback records which icon was clicked and opens a
 * palette, then the palette's selection event writes into that icon's slot. Changes stay in memory
 * until Save runs, from the save button, Show or RefreshStaticLocationPlan.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Receives icon clicks through the two listener interfaces. InitializeGenData passes this
    /// object to every palette icon, and TileSelected and ObjectSelected are the callbacks those
    /// icons call.
    /// </summary>
    public class MapPlanEditorScreen : MonoBehaviour, ITilePaletteIconListener, IObstaclePaletteIconListener
    {
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _addRuleButton;
        [SerializeField] private Button _generateButton;
        [SerializeField] private Button _editDropButton;
        [SerializeField] private Button _editTilesButton;
        [SerializeField] private Button _saveButton;
        [SerializeField] private PresetRulePanel _presetRulePanelPrefab;
        [SerializeField] private Transform _presetsParent;
        /// <summary>
        /// Hidden on every Show and toggled by the edit-tiles button.
        /// </summary>
        [SerializeField] private GameObject _tilesBlock;
        
        /// <summary>
        /// Each of these three lists is indexed in step with the plan's tile-id array of the same
        /// kind. Each must hold at least six icons, because Show and InitializeGenData walk indices
        /// 0 to 5.
        /// </summary>
        [SerializeField] private List<TilePaletteIcon> _surfaceIcons;
        [SerializeField] private List<TilePaletteIcon> _cornerWallIcons;
        [SerializeField] private List<TilePaletteIcon> _facadeWallIcons;
        /// <summary>
        /// Indexed in step with the plan's HorDoorIds and VertDoorIds; InitializeGenData reads four
        /// entries from each list.
        /// </summary>
        [SerializeField] private List<ObstaclePaletteIcon> _horizontDoorIcons;
        [SerializeField] private List<ObstaclePaletteIcon> _verticalDoorIcons;
        [SerializeField] private ObstaclePaletteIcon _interfloorLadderIcon;

        [SerializeField] private TilePalettePanel _tilePalettePanel;
        [SerializeField] private ObstaclePalettePanel _obstaclePalettePanel;

        [SerializeField] private InputField _mapWidthInputField;
        [SerializeField] private InputField _mapHeightInputField;

        [SerializeField] private DropPropertiesWindow _dropPropertiesWindow;
        [SerializeField] private GlobalLightEditPanel _globalLightEditPanel;
     
        /// <summary>
        /// Paired by index: name field i and value field i form one custom parameter, so both lists
        /// need the same length.
        /// </summary>
        [SerializeField] private List<InputField> _parameterNameInputFields;
        [SerializeField] private List<InputField> _parameterValueInputFields;

        /// <summary>
        /// Запуск полноценной гонки с генерацией, как она запускается в игре
        /// </summary>
        public event Action<string, GameWorldStructure> RunGameTestGeneration = (a, b) => { };
        
        /// <summary>
        /// LoadOrCreate selects the plan that CurrentPlan returns, and every handler below edits
        /// that plan.
        /// </summary>
        private readonly MapGenPlanManager _mapGenPlanManager = new MapGenPlanManager();
        private readonly List<PresetRulePanel> _presetPanels = new List<PresetRulePanel>();
        /// <summary>
        /// Set when an icon is clicked and cleared after the palette's pick is written, which ties
        /// each palette selection to the slot that opened it.
        /// </summary>
        private TilePaletteIcon _currentTilePaletteIcon;
        private ObstaclePaletteIcon _currentObstaclePaletteIcon;

        [Inject(false)]
        private readonly PresetLoader _presetLoader;
        /// <summary>
        /// The world handed to Show; it is forwarded with RunGameTestGeneration and cleared in
        /// OnDisable.
        /// </summary>
        private GameWorldStructure _world;

        
        public void Initialize()
        {
            _obstaclePalettePanel.Initialize();
        }

        /// <summary>
        /// Returns the first preset binary id of the plan's StaticLocation rule. Returns -1 when
        /// Load finds no plan for locationId or the plan has no such rule.
        /// </summary>
        public int GetStaticLocationBinaryId(string locationId)
        {
            var plan = _mapGenPlanManager.Load(locationId);
            if (plan == null)
            {
                return -1;
            }

            var staticLocationRule = plan.GetRule(PresetRuleType.StaticLocation);
            if (staticLocationRule != null)
            {
                return staticLocationRule.PresetBinaryIds[0];
            }

            return -1;
        }
        
        /// <summary>
        /// Replaces every rule of the location's plan with one StaticLocation rule holding only
        /// binaryId, then saves. GetStaticLocationBinaryId reads that id back as element 0.
        /// </summary>
        public void RefreshStaticLocationPlan(string locationId, int binaryId)
        {
            _mapGenPlanManager.LoadOrCreate(locationId);
            var plan = _mapGenPlanManager.CurrentPlan;
            plan.Rules.Clear();
            var rule = plan.AddRule();
            rule.RuleType = PresetRuleType.StaticLocation;
            // Cleared before adding, so the rule ends up with exactly one id whatever AddRule
            // placed in it.
            rule.PresetBinaryIds.Clear();
            rule.PresetBinaryIds.Add(binaryId);
            _mapGenPlanManager.Save();
        }
        
        public void Show(string locationId, GameWorldStructure world)
        {
            _world = world;
            gameObject.SetActive(true);
            _tilesBlock.SetActive(false);
            _mapGenPlanManager.LoadOrCreate(locationId);
            var dungeonPlan = _mapGenPlanManager.CurrentPlan;
            var needSave = false;
            // For each of the six slots per tile kind, a tileset id of "none" marks an unset slot.
            // That slot is replaced by the default tile of the matching tileset type, and needSave
            // records that something changed.
            for (var i = 0; i < 6; i++)
            {
                if (dungeonPlan.SurfaceTileIds[i].tilesetId.Equals("none"))
                {
                    Data.Tilesets.GetDefaultTile<SurfaceTileset>(out var tileIndex, out var ts);
                    dungeonPlan.SurfaceTileIds[i] = new TileId { tilesetId = ts.Id, index = tileIndex };
                    needSave = true;
                }

                if (dungeonPlan.CornerWallTileIds[i].tilesetId.Equals("none"))
                {
                    Data.Tilesets.GetDefaultTile<CornerWallTileset>(out var tileIndex, out var ts);
                    dungeonPlan.CornerWallTileIds[i] = new TileId { tilesetId = ts.Id, index = tileIndex };
                    needSave = true;
                }

                if (dungeonPlan.FacadeWallTileIds[i].tilesetId.Equals("none"))
                {
                    Data.Tilesets.GetDefaultTile<FacadeWallTileset>(out var tileIndex, out var ts);
                    dungeonPlan.FacadeWallTileIds[i] = new TileId { tilesetId = ts.Id, index = tileIndex };
                    needSave = true;
                }
            }

            _globalLightEditPanel.Initialize(dungeonPlan.GlobalLightIntensity, dungeonPlan.GlobalLightColor);
            
            // Save runs only when defaults were filled in, so opening an already complete plan
            // writes nothing.
            if (needSave)
            {
                _mapGenPlanManager.Save();
            }

            // SetTextWithoutNotify keeps the width and height handlers from firing and writing the
            // same values back.
            _mapWidthInputField.SetTextWithoutNotify(dungeonPlan.MapGridWidth.ToString());
            _mapHeightInputField.SetTextWithoutNotify(dungeonPlan.MapGridHeight.ToString());
            // Icons and parameters are built before the rule panels; all of them read CurrentPlan,
            // which LoadOrCreate set above.
            InitializeGenData();
            RefreshAllPanels();
            _tilePalettePanel.Hide();
            _obstaclePalettePanel.Hide();
        }

        public void DuplicatePlan(string origLocationId, string targetLocationId)
        {
            _mapGenPlanManager.LoadOrCreate(origLocationId);
            var dungeonPlan = _mapGenPlanManager.CurrentPlan;
            _mapGenPlanManager.CreateDuplicated(dungeonPlan, targetLocationId);
        }
        
        /// <summary>
        /// Start runs once per object, so these listeners are attached a single time however often
        /// Show reactivates the screen.
        /// </summary>
        private void Start()
        {
            //Кнопки верхней палитры
            _closeButton.onClick.AddListener(OnCloseButtonClicked);
            _addRuleButton.onClick.AddListener(OnAddRuleButtonClicked);
            _generateButton.onClick.AddListener(OnGenerateButtonClicked);
            _editDropButton.onClick.AddListener(OnEditDropButtonClicked);
            _editTilesButton.onClick.AddListener(OnEditTilesButtonClicked);
            _saveButton.onClick.AddListener(OnSaveButtonClicked);

            _mapWidthInputField.onValueChanged.AddListener(OnMapWidthValueChanged);
            _mapHeightInputField.onValueChanged.AddListener(OnMapHeightValueChanged);
            
            _tilePalettePanel.OnTileSelected += TilePalettePanelOnOnTileSelected;
            _obstaclePalettePanel.OnObjectSelected += ObstaclePalettePanelOnOnObstacleSelected;
            _globalLightEditPanel.OnValueChanged += GlobalLightEditPanelOnValueChanged;
            
            //Параметры плана генерации
            foreach (var inputField in _parameterNameInputFields)
            {
                // Name and value fields share one handler, because any edit rebuilds the whole
                // parameter dictionary.
                inputField.onValueChanged.AddListener(OnParameterChanged);
            }

            foreach (var inputField in _parameterValueInputFields)
            {
                inputField.onValueChanged.AddListener(OnParameterChanged);
            }
        }

        /// <summary>
        /// Drops the world reference when the screen is closed; Show supplies it again.
        /// </summary>
        private void OnDisable()
        {
            _world = null;
        }

        private void OnMapWidthValueChanged(string arg0)
        {
            // Convert.ToInt32 throws on empty or non-numeric text, so the plan changes only while
            // the field holds a whole number.
            _mapGenPlanManager.CurrentPlan.MapGridWidth = Convert.ToInt32(arg0);
        }

        private void OnMapHeightValueChanged(string arg0)
        {
            _mapGenPlanManager.CurrentPlan.MapGridHeight = Convert.ToInt32(arg0);
        }

        private void OnCloseButtonClicked()
        {
            gameObject.SetActive(false);
        }
        
        private void OnAddRuleButtonClicked()
        {
            // The new rule's panel is built from the rule that AddRule returns and placed last
            // under _presetsParent.
            var presetRule = _mapGenPlanManager.CurrentPlan.AddRule();
            AddPresetPanel(presetRule);
            _tilePalettePanel.Hide();
            _obstaclePalettePanel.Hide();
        }

        private void OnGenerateButtonClicked()
        {
            // Kept in a local and restored after the event. Any clearing of _world during the
            // handlers therefore does not lose the world; for example, OnDisable sets it to null
            // if a subscriber deactivates this screen.
            var world = _world;
            // The event starts as an empty lambda, so raising it with no subscribers does nothing.
            RunGameTestGeneration(_mapGenPlanManager.CurrentLocation, _world);
            _world = world;
            _tilePalettePanel.Hide();
            _obstaclePalettePanel.Hide();
        }

        /// <summary>
        /// Copies both light values from the panel into the plan on any change.
        /// </summary>
        private void GlobalLightEditPanelOnValueChanged()
        {
            _mapGenPlanManager.CurrentPlan.GlobalLightIntensity = _globalLightEditPanel.GlobalIntencity;
            _mapGenPlanManager.CurrentPlan.GlobalLightColor = _globalLightEditPanel.GlobalColor;            
        }

        private void OnEditDropButtonClicked()
        {
            _dropPropertiesWindow.Show(_mapGenPlanManager.CurrentPlan);
            _tilePalettePanel.Hide();
            _obstaclePalettePanel.Hide();
        }

        private void OnEditTilesButtonClicked()
        {
            _tilesBlock.SetActive(!_tilesBlock.activeSelf);
        }
        
        private void OnSaveButtonClicked()
        {
            _mapGenPlanManager.Save();
        }

        /// <summary>
        /// Rebuilds CustomParameters from all name fields, skipping empty names and keeping only
        /// the first of duplicate names. Example: names a, empty and a with values 1, 2 and 3 give
        /// {a: 1}. InitializeParameters then rewrites the fields so slot 0 shows a and 1, and the
        /// other slots are cleared.
        /// </summary>
        private void OnParameterChanged(string arg0)
        {
            var plan = _mapGenPlanManager.CurrentPlan;
            plan.CustomParameters.Clear();
            for (var i = 0; i < _parameterNameInputFields.Count; i++)
            {
                var key = _parameterNameInputFields[i].text;
                if (!string.IsNullOrEmpty(key) && !plan.CustomParameters.ContainsKey(key))
                {
                    plan.CustomParameters.Add(key, _parameterValueInputFields[i].text);
                }
            }
            InitializeParameters();
        }
        
        /// <summary>
        /// Tears down all panels and builds one per rule in Rules order. Panel sibling order then
        /// matches rule order, which PanelOn_onChangePanelOrder relies on.
        /// </summary>
        private void RefreshAllPanels()
        {
            foreach (var presetPanel in _presetPanels)
            {
                // Handlers are removed before Destroy because Unity destroys the object only at
                // the end of the frame, and the panel could still raise events until then.
                presetPanel.OnRemovePanel -= PanelOn_onRemovePanel;
                presetPanel.OnChangePanelOrder -= PanelOn_onChangePanelOrder;
                presetPanel.OnClonePanel -= PanelOn_onClonePanel;
                presetPanel.OnEditDropPanel -= PanelOn_onEditDropPanel;
                Destroy(presetPanel.gameObject);
            }
            _presetPanels.Clear();

            foreach (var presetRule in _mapGenPlanManager.CurrentPlan.Rules)
            {
                AddPresetPanel(presetRule);
            }
        }

        /// <summary>
        /// Creates a panel for an existing rule. The panel edits that PresetRule object directly,
        /// so nothing needs copying back into the plan.
        /// </summary>
        private void AddPresetPanel(PresetRule presetRule)
        {
            var presetPanel = Instantiate(_presetRulePanelPrefab);
            // worldPositionStays false keeps the prefab's local layout under the new parent.
            presetPanel.transform.SetParent(_presetsParent, false);
            presetPanel.OnRemovePanel += PanelOn_onRemovePanel;
            presetPanel.OnChangePanelOrder += PanelOn_onChangePanelOrder;
            presetPanel.OnClonePanel += PanelOn_onClonePanel;
            presetPanel.OnEditDropPanel += PanelOn_onEditDropPanel;
            presetPanel.Initialize(_presetLoader, presetRule);
            _presetPanels.Add(presetPanel);
        }

        /// <summary>
        /// Removes the rule from the plan and removes the panel from both the list and the scene,
        /// unhooking its events first.
        /// </summary>
        private void PanelOn_onRemovePanel(PresetRulePanel panel)
        {
            _mapGenPlanManager.CurrentPlan.RemoveRule(panel.PresetRule);
            _presetPanels.Remove(panel);
            panel.OnRemovePanel -= PanelOn_onRemovePanel;
            panel.OnChangePanelOrder -= PanelOn_onChangePanelOrder;
            panel.OnClonePanel -= PanelOn_onClonePanel;
            panel.OnEditDropPanel -= PanelOn_onEditDropPanel;
            Destroy(panel.gameObject);
        }

        /// <summary>
        /// Adds a new rule to the plan, copies the clicked rule's data into it and shows it in a
        /// new panel at the end of the list.
        /// </summary>
        private void PanelOn_onClonePanel(PresetRulePanel obj)
        {
            var copyRule = _mapGenPlanManager.CurrentPlan.AddRule();
            copyRule.Copy(obj.PresetRule);
            AddPresetPanel(copyRule);
        }

        /// <summary>
        /// arg2 is +1 for move up and -1 for move down. The rule moves one step in Rules and its
        /// panel moves one step among its siblings. Example: with Rules A, B, C, moving B up (index
        /// 1) gives B, A, C. Moving the first rule up or the last rule down does nothing.
        /// </summary>
        private void PanelOn_onChangePanelOrder(PresetRulePanel arg1, int arg2)
        {
            // Sibling index and rule index are read separately and both shift by one, which keeps
            // the two orders matched as RefreshAllPanels laid them out.
            var siblingIndex = arg1.transform.GetSiblingIndex();
            var ruleList = _mapGenPlanManager.CurrentPlan.Rules;
            var index = ruleList.IndexOf(arg1.PresetRule);
            if (arg2 > 0 && index != 0)
            {
                arg1.transform.SetSiblingIndex(siblingIndex - 1);
                ruleList.RemoveAt(index);
                ruleList.Insert(index - 1, arg1.PresetRule);
            }
            else if (arg2 < 0 && index != ruleList.Count - 1)
            {
                arg1.transform.SetSiblingIndex(siblingIndex + 1);
                ruleList.RemoveAt(index);
                ruleList.Insert(index + 1, arg1.PresetRule);
            }
        }

        /// <summary>
        /// Opens the drop window for this one rule rather than for the whole plan, after closing
        /// both palettes.
        /// </summary>
        private void PanelOn_onEditDropPanel(PresetRulePanel obj)
        {
            _tilePalettePanel.Hide();
            _obstaclePalettePanel.Hide();
            _dropPropertiesWindow.Show(obj.PresetRule); 
        }

        /// <summary>
        /// Rebuilds every tile, door and ladder icon from the plan's current ids. It runs on Show
        /// and after each palette pick, so the icons show the new choice.
        /// </summary>
        private void InitializeGenData()
        {
            var dungeonPlan = _mapGenPlanManager.CurrentPlan;
            for (var i = 0; i < 6; i++)
            {
                var tileset = Data.Tilesets.GetById(dungeonPlan.SurfaceTileIds[i].tilesetId);
                // The tile is cast with as, so a tile that is not a Tilemaps.Tile reaches the icon
                // as null.
                _surfaceIcons[i].Initialize(dungeonPlan.SurfaceTileIds[i].index, tileset, this, tileset.GetTile(dungeonPlan.SurfaceTileIds[i].index) as UnityEngine.Tilemaps.Tile);
                
                var wallTileset = Data.Tilesets.GetById(dungeonPlan.CornerWallTileIds[i].tilesetId);
                _cornerWallIcons[i].Initialize(dungeonPlan.CornerWallTileIds[i].index, wallTileset, this, wallTileset.GetTile(dungeonPlan.CornerWallTileIds[i].index) as UnityEngine.Tilemaps.Tile);
                
                var facTileset = Data.Tilesets.GetById(dungeonPlan.FacadeWallTileIds[i].tilesetId);
                _facadeWallIcons[i].Initialize(dungeonPlan.FacadeWallTileIds[i].index, facTileset, this, facTileset.GetTile(dungeonPlan.FacadeWallTileIds[i].index) as UnityEngine.Tilemaps.Tile);
            }

            for (var i = 0; i < 4; i++)
            {
                // Each obstacle icon gets its id, this screen as listener, the prefab that
                // MapObstacleFactory returns for that id, and Object brush mode.
                _horizontDoorIcons[i].Initialize(dungeonPlan.HorDoorIds[i], this, SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstaclePrefab(dungeonPlan.HorDoorIds[i]), TileBrushMode.Object);
                _verticalDoorIcons[i].Initialize(dungeonPlan.VertDoorIds[i], this, SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstaclePrefab(dungeonPlan.VertDoorIds[i]), TileBrushMode.Object);
            }
            
            _interfloorLadderIcon.Initialize(dungeonPlan.InterfloorLadderId, this, SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstaclePrefab(dungeonPlan.InterfloorLadderId), TileBrushMode.Object);
            InitializeParameters();
        }

        /// <summary>
        /// Writes the parameters into field pairs in the dictionary's enumeration order and blanks
        /// the remaining pairs. SetTextWithoutNotify keeps OnParameterChanged from firing in a
        /// loop.
        /// </summary>
        private void InitializeParameters()
        {
            var dungeonPlan = _mapGenPlanManager.CurrentPlan;
            var index = 0;
            foreach (var pair in dungeonPlan.CustomParameters)
            {
                _parameterNameInputFields[index].SetTextWithoutNotify(pair.Key);
                _parameterValueInputFields[index].SetTextWithoutNotify(pair.Value);
                index++;
            }

            for (var i = index; i < _parameterNameInputFields.Count; i++)
            {
                _parameterNameInputFields[i].SetTextWithoutNotify(string.Empty);
                _parameterValueInputFields[i].SetTextWithoutNotify(string.Empty);
            }
        }
        
        /// <summary>
        /// First step of a tile pick: records the clicked icon and opens the palette for the
        /// tileset type of the list that holds it. The palette's OnTileSelected then reaches
        /// TilePalettePanelOnOnTileSelected.
        /// </summary>
        public void TileSelected(TilePaletteIcon icon, int tileIndex, BaseTileset tileset)
        {
            _currentTilePaletteIcon = icon;
            foreach (var tileIcon in _surfaceIcons)
            {
                if (tileIcon == icon)
                {
                    _tilePalettePanel.ShowPalette<SurfaceTileset>();
                    _obstaclePalettePanel.Hide();
                }
            }

            foreach (var tileIcon in _facadeWallIcons)
            {
                if (tileIcon == icon)
                {
                    _tilePalettePanel.ShowPalette<FacadeWallTileset>();
                    _obstaclePalettePanel.Hide();
                }
            }

            foreach (var tileIcon in _cornerWallIcons)
            {
                if (tileIcon == icon)
                {
                    _tilePalettePanel.ShowPalette<CornerWallTileset>();
                    _obstaclePalettePanel.Hide();
                }
            }
        }
        
        /// <summary>
        /// Second step: writes tile arg1 of tileset arg2 into the slot of the recorded icon, using
        /// that icon's position in its list as the slot index. Example: clicking
        /// _cornerWallIcons[2] and then picking tile 7 sets CornerWallTileIds[2] to index 7 in
        /// arg2's tileset.
        /// </summary>
        private void TilePalettePanelOnOnTileSelected(int arg1, BaseTileset arg2)
        {
            var dungeonPlan = _mapGenPlanManager.CurrentPlan;
            foreach (var tileIcon in _surfaceIcons)
            {
                if (tileIcon == _currentTilePaletteIcon)
                {
                    var index = _surfaceIcons.IndexOf(tileIcon);
                    dungeonPlan.SurfaceTileIds[index] = new TileId { index = arg1, tilesetId = arg2.Id };
                }
            }
            
            foreach (var tileIcon in _cornerWallIcons)
            {
                if (tileIcon == _currentTilePaletteIcon)
                {
                    var index = _cornerWallIcons.IndexOf(tileIcon);
                    dungeonPlan.CornerWallTileIds[index] = new TileId { index = arg1, tilesetId = arg2.Id };
                }
            }
            
            foreach (var tileIcon in _facadeWallIcons)
            {
                if (tileIcon == _currentTilePaletteIcon)
                {
                    var index = _facadeWallIcons.IndexOf(tileIcon);
                    dungeonPlan.FacadeWallTileIds[index] = new TileId { index = arg1, tilesetId = arg2.Id };
                }
            }

            // Clears the recorded icon, so a later palette event without a new click matches no
            // slot.
            _currentTilePaletteIcon = null;
            InitializeGenData();
            _tilePalettePanel.Hide();
            _obstaclePalettePanel.Hide();
        }

        /// <summary>
        /// Obstacle counterpart: stores id obj into the vertical door, horizontal door or ladder
        /// slot that matches the recorded icon.
        /// </summary>
        private void ObstaclePalettePanelOnOnObstacleSelected(string obj)
        {
            var dungeonPlan = _mapGenPlanManager.CurrentPlan;
            foreach (var iconChooted in _verticalDoorIcons)
            {
                if (_currentObstaclePaletteIcon == iconChooted)
                {
                    var index = _verticalDoorIcons.IndexOf(_currentObstaclePaletteIcon);
                    dungeonPlan.VertDoorIds[index] = obj;
                }
            }
            
            foreach (var iconChooted in _horizontDoorIcons)
            {
                if (_currentObstaclePaletteIcon == iconChooted)
                {
                    var index = _horizontDoorIcons.IndexOf(_currentObstaclePaletteIcon);
                    dungeonPlan.HorDoorIds[index] = obj;
                }
            }

            if (_currentObstaclePaletteIcon == _interfloorLadderIcon)
            {
                dungeonPlan.InterfloorLadderId = obj;
            }
            
            _currentObstaclePaletteIcon = null;
            InitializeGenData();
            _tilePalettePanel.Hide();
            _obstaclePalettePanel.Hide();
        }
        
        /// <summary>
        /// Records which obstacle icon opened the palette. Door and ladder slots share the same
        /// obstacle palette, and the slot is resolved when the pick arrives.
        /// </summary>
        public void ObjectSelected(ObstaclePaletteIcon icon, string id)
        {
            _currentObstaclePaletteIcon = icon;
            _obstaclePalettePanel.Show();
        }
    }
}
