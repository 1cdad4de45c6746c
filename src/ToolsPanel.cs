/*
 * The editor toolbar that tracks which brush is active and which palette or options panel goes
 * with it. Every selection path follows the same order: deselect all icons and hide all panels,
 * select one icon, raise OnBrushModeChanged, then show the matching panel. The active mode is read
 * back from whichever icon in _allBrushIcons is selected. The panels report picks through events
 * wired in Awake, and those handlers update the current monster, obstacle or item id and refresh
 * the icon that shows it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ToolsPanel : MonoBehaviour, IMonsterPaletteIconListener, IObstaclePaletteIconListener,
        IItemPaletteIconListener, IBrushSelectedListener, ISimpleBrushSelectedListener
    {
        [SerializeField] private EraseBrushPanel _eraseBrushPanel;
        [SerializeField] private LevelSpawnBrushPanel _levelSpawnBrushPanel;
        [SerializeField] private LevelExitBrushPanel _levelExitBrushPanel;
        
        [SerializeField] private TilePalettePanel _tilePalettePanel;
        [SerializeField] private MonsterPalettePanel _monsterPalettePanel;
        [SerializeField] private ObstaclePalettePanel _obstaclePalettePanel;
        [SerializeField] private ItemPalettePanel _itemPalettePanel;
        
        [SerializeField] private TileBrushIcon _surfaceBrushIcon;
        [SerializeField] private TileBrushIcon _cornerWallBrushIcon;
        [SerializeField] private TileBrushIcon _facadeWallBrushIcon;
        [SerializeField] private TileBrushIcon _randomFacadeWallBrushIcon;
        [SerializeField] private TileBrushIcon _bloodBrushIcon;
        
        [SerializeField] private MonsterPaletteIcon _currentMonsterIcon;
        [SerializeField] private ObstaclePaletteIcon currentObstacleIcon;
        [SerializeField] private ItemPaletteIcon _currentItemIcon;

        [SerializeField] private SimpleBrushIcon _eraseBrushIcon;
        [SerializeField] private SimpleBrushIcon _playerSpawnBrushIcon;
        [SerializeField] private SimpleBrushIcon _levelExitBrushIcon;
        [SerializeField] private SimpleBrushIcon _environmentBrushIcon;

        /// <summary>
        /// Only icons in this list count toward BrushMode and are cleared by DiselectAndHideAll, so
        /// every selectable icon must be added to it in the inspector.
        /// </summary>
        [SerializeField] private List<SelectableBrushIcon> _allBrushIcons;
        
        [Inject] private readonly Brushes _brushes;
        
        /// <summary>
        /// It starts with an empty handler, so raising the event never hits a null delegate even
        /// with no subscribers.
        /// </summary>
        public event Action<TileBrushMode> OnBrushModeChanged = a => { }; 
        public ClearBrushType CurrentClearBrush => _eraseBrushPanel.CurrentClearBrush;
        public LevelSpawnBrushType CurrentSpawnBrush => _levelSpawnBrushPanel.CurrentBrush;
        public LevelExitBrushType CurrentExitBrush => _levelExitBrushPanel.CurrentBrush;
        public string CurrentMonsterId { get; private set; }
        public string CurrentObjectId { get; private set; }
        public string CurrentItemId { get; private set; }
        /// <summary>
        /// Returns the mode of the first selected icon in list order, or Surface when none is
        /// selected.
        /// </summary>
        public TileBrushMode BrushMode => GetSelectedIcon()?.BrushMode ?? TileBrushMode.Surface;
        public string ObjectPaletteWorkMode => _obstaclePalettePanel.CurrentDirectory;

        /// <summary>
        /// Must run after injection and after Data and MapObstacleFactory are ready, since it reads
        /// their first ids and records. It ends by selecting the surface brush, so the toolbar
        /// always starts in Surface mode.
        /// </summary>
        public void Initialize()
        {
            _itemPalettePanel.Initialize(Data.Items);
            _monsterPalettePanel.Initialize(Data.MobClasses);
            _obstaclePalettePanel.Initialize();
            
            // Subscribed here rather than in Awake, so events raised before Initialize do not
            // deactivate the palette panels.
            OnBrushModeChanged += BrushModeChanged;
            
            CurrentMonsterId = Data.MobClasses.FirstId;
            CurrentObjectId = SingletonMonoBehaviour<MapObstacleFactory>.Instance.FirstObstacleId;
            CurrentItemId = Data.Items.FirstId;

            _surfaceBrushIcon.Initialize(this, _brushes.SurfaceBrush, TileBrushMode.Surface);
           _cornerWallBrushIcon.Initialize(this, _brushes.CornerWallBrush, TileBrushMode.CornerWall);
            _facadeWallBrushIcon.Initialize(this, _brushes.FacadeWallBrush, TileBrushMode.FacadeWall);
            _randomFacadeWallBrushIcon.Initialize(this, _brushes.RandomFacadeWallBrush, TileBrushMode.RandomFacadeWall);
            _bloodBrushIcon.Initialize(this, _brushes.BloodBrush, TileBrushMode.Blood);
            
            _currentMonsterIcon.Initialize(Data.MobClasses.GetRecord(CurrentMonsterId), this);
            _currentItemIcon.Initialize(Data.Items.GetRecord(CurrentItemId), this);
            currentObstacleIcon.Initialize(CurrentObjectId, this, SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstaclePrefab(CurrentObjectId), TileBrushMode.Object);
            
            _eraseBrushIcon.Initialize(this, TileBrushMode.Erase);
            _playerSpawnBrushIcon.Initialize(this, TileBrushMode.SysPlayerSpawn);
            _levelExitBrushIcon.Initialize(this, TileBrushMode.SysLevelExit);
            _environmentBrushIcon.Initialize(this, TileBrushMode.EnvironmentBasic);
            
            TileBrushSelected(_surfaceBrushIcon);
        }

        private void Awake()
        {
            _tilePalettePanel.OnTileSelected += TilePalettePanelOnTileSelected;
            _monsterPalettePanel.OnMonsterSelected += MonsterPalettePanelOnMonsterSelected;
            _obstaclePalettePanel.OnObjectSelected += ObstaclePalettePanelOnObstacleSelected;
            _itemPalettePanel.OnItemSelected += ItemPalettePanelOnItemSelected;
        }

        /// <summary>
        /// Deactivates the four palette panels whatever the new mode is. Each selection method
        /// raises the event before calling Show on its panel.
        /// </summary>
        private void BrushModeChanged(TileBrushMode obj)
        {
            _itemPalettePanel.gameObject.SetActive(false);
            _monsterPalettePanel.gameObject.SetActive(false);
            _obstaclePalettePanel.gameObject.SetActive(false);
            _tilePalettePanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Both event arguments are ignored. The handler only re-runs Initialize on the five tile
        /// brush icons with the current brush objects.
        /// </summary>
        private void TilePalettePanelOnTileSelected(int arg1, BaseTileset arg2)
        {
            _surfaceBrushIcon.Initialize(this, _brushes.SurfaceBrush, TileBrushMode.Surface);
            _cornerWallBrushIcon.Initialize(this, _brushes.CornerWallBrush, TileBrushMode.CornerWall);
            _facadeWallBrushIcon.Initialize(this, _brushes.FacadeWallBrush, TileBrushMode.FacadeWall);
            _randomFacadeWallBrushIcon.Initialize(this, _brushes.RandomFacadeWallBrush, TileBrushMode.RandomFacadeWall);
            _bloodBrushIcon.Initialize(this, _brushes.BloodBrush, TileBrushMode.Blood);
        }

        /// <summary>
        /// The icon and id parameters are not used; the single current-obstacle icon is always the
        /// one selected. MonsterSelected and ItemSelected follow the same pattern.
        /// </summary>
        public void ObjectSelected(ObstaclePaletteIcon icon, string id)
        {
            DiselectAndHideAll();
            currentObstacleIcon.Select(true);
            OnBrushModeChanged(BrushMode);
            _obstaclePalettePanel.Show();
        }

        public void ItemSelected(string id)
        {
            DiselectAndHideAll();
            _currentItemIcon.Select(true);
            OnBrushModeChanged(BrushMode);
            _itemPalettePanel.Show();
        }

        public void MonsterSelected(MonsterPaletteIcon icon, string id)
        {
            DiselectAndHideAll();
            _currentMonsterIcon.Select(true);
            OnBrushModeChanged(BrushMode);
            _monsterPalettePanel.Show();
        }

        /// <summary>
        /// The brush mode is raised before the palette is shown. The random facade brush reuses the
        /// facade tileset type but shows only the default tileset. An icon matching none of the
        /// five fields shows no palette.
        /// </summary>
        public void TileBrushSelected(TileBrushIcon tileBrushIcon)
        {
            DiselectAndHideAll();
            tileBrushIcon.Select(true);
            OnBrushModeChanged(BrushMode);

            if (tileBrushIcon == _surfaceBrushIcon)
            {
                _tilePalettePanel.ShowPalette<SurfaceTileset>(_brushes.SurfaceBrush);
            }
            else if (tileBrushIcon == _cornerWallBrushIcon)
            {
                _tilePalettePanel.ShowPalette<CornerWallTileset>(_brushes.CornerWallBrush);
            }
            else if (tileBrushIcon == _facadeWallBrushIcon)
            {
                _tilePalettePanel.ShowPalette<FacadeWallTileset>(_brushes.FacadeWallBrush);
            }
            else if (tileBrushIcon == _bloodBrushIcon)
            {
                _tilePalettePanel.ShowPalette<BloodTileset>(_brushes.BloodBrush);
            }
            else if (tileBrushIcon == _randomFacadeWallBrushIcon)
            {
                _tilePalettePanel.ShowPalette<FacadeWallTileset>(_brushes.RandomFacadeWallBrush, TilePalettePanel.TilesetShowMode.OnlyDefault);
            }
        }

        private void MonsterPalettePanelOnMonsterSelected(string obj)
        {
            CurrentMonsterId = obj;
            _currentMonsterIcon.Initialize(Data.MobClasses.GetRecord(CurrentMonsterId), this);
        }

        /// <summary>
        /// Unlike the monster and item handlers, this one also raises OnBrushModeChanged, which
        /// deactivates the four palette panels, including the obstacle panel.
        /// </summary>
        private void ObstaclePalettePanelOnObstacleSelected(string obj)
        {
            CurrentObjectId = obj;
            OnBrushModeChanged(BrushMode);
            
            var obstaclePrefab = SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstaclePrefab(CurrentObjectId);
            currentObstacleIcon.Initialize(CurrentObjectId, this, obstaclePrefab, TileBrushMode.Object);
        }

        private void ItemPalettePanelOnItemSelected(string obj)
        {
            CurrentItemId = obj;
            _currentItemIcon.Initialize(Data.Items.GetRecord(CurrentItemId), this);
        }

        /// <summary>
        /// Erase, spawn and exit brushes each open their own options panel. The environment brush
        /// opens none, so it is left with every panel hidden.
        /// </summary>
        public void SimpleBrushSelected(SimpleBrushIcon brushIcon)
        {
            DiselectAndHideAll();
            brushIcon.Select(true);
            OnBrushModeChanged(BrushMode);

            if (brushIcon == _eraseBrushIcon)
            {
                _eraseBrushPanel.Show();
            }

            if (brushIcon == _playerSpawnBrushIcon)
            {
                _levelSpawnBrushPanel.Show();
            }

            if (brushIcon == _levelExitBrushIcon)
            {
                _levelExitBrushPanel.Show();
            }
        }

        private SelectableBrushIcon GetSelectedIcon()
        {
            foreach (var icon in _allBrushIcons)
            {
                if (icon.IsSelected)
                {
                    return icon;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the selection on every listed icon and hides all seven panels, so the caller
        /// starts from a blank state before selecting one icon.
        /// </summary>
        private void DiselectAndHideAll()
        {
            foreach (var selectableBrushIcon in _allBrushIcons)
            {
                selectableBrushIcon.Select(false);
            }

            _monsterPalettePanel.Hide();
            _tilePalettePanel.Hide();
            _obstaclePalettePanel.Hide();
            _itemPalettePanel.Hide();
            _eraseBrushPanel.Hide();
            _levelSpawnBrushPanel.Hide();
            _levelExitBrushPanel.Hide();
        }
    }
}
