/*
 * Keeps two per-cell fog overlay textures and a minimap texture in step with the map grid.
 * Initialize sizes every texture from the grid, binds each fog texture and its previous-state copy
 * to per-renderer material copies, and paints the fog from the current cell state. EnlightTile and
 * ExploreTile write pixels and set UnapplyedChangesExist, and ApplyChanges uploads them. SavePrev
 * snapshots the fog and resets the shader blend, and FadeFromPrevToNext starts a timer that Update
 * uses to drive the blend. RefreshMinimap repaints a texture with 4 pixels per cell by layering
 * tiles, markers and darkness in a fixed order.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;
using Timer = MELLAFEN.Timer;

namespace MELLAFEN
{
    [RegisterInState]
    public class FogOfWar : MonoBehaviour
    {
        [SerializeField]
        private BaseTileset _minimapFloorTileset;
        [SerializeField]
        private BaseTileset _minimapDeepTileset;
        [SerializeField]
        private BaseTileset _minimapLowGroundTileset;
        [SerializeField]
        private BaseTileset _minimapCornerWallTileset;
        [SerializeField]
        private BaseTileset _minimapFacadeWallTileset;
        [SerializeField]
        private Sprite _minimapVertDoorClosedSprite;
        [SerializeField]
        private Sprite _minimapVertDoorOpenSprite;
        [SerializeField]
        private Sprite _minimapHorDoorClosedSprite;
        [SerializeField]
        private Sprite _minimapHorDoorOpenSprite;
        [SerializeField]
        private Sprite _minimapEnemySprite;
        [SerializeField]
        private Sprite _minimapItemSprite;
        [SerializeField]
        private Sprite _minimapCorpseSprite;
        [SerializeField]
        private Sprite _minimapContainerSprite;
        [SerializeField]
        private Sprite _minimapElevatorDownSprite;
        [SerializeField]
        private Sprite _minimapElevatorUpSprite;
        [SerializeField]
        private Sprite _minimapLadderUpSprite;
        [SerializeField]
        private Sprite _minimapLadderDownSprite;
        [SerializeField]
        private Sprite _minimapAutonomCapsuleSprite;
        [SerializeField]
        private Sprite _minimapMissionObjectiveSprite;
        [SerializeField]
        private Sprite _minimapInteractiveObjectSprite;
        [SerializeField]
        private Sprite _minimapShuttleSprite;

        /// <summary>
        /// Renderer for the explored layer, which dims cells that were explored but are not
        /// currently seen.
        /// </summary>
        public SpriteRenderer spRenderer;
        /// <summary>
        /// Renderer for the unexplored layer, which covers cells that are neither seen nor
        /// explored.
        /// </summary>
        public SpriteRenderer unexploredSpRenderer;
        public Material fogSpMat;
        /// <summary>
        /// Evaluated in Update with the timer's elapsed time, so its time axis uses the same units
        /// as fadeDuration.
        /// </summary>
        public AnimationCurve fadeCurve;
        public float fadeDuration;

        public Texture2D MapTexture => _mapTexture;
        /// <summary>
        /// Set by every fog pixel write and cleared only by ApplyChanges. It tells callers whether
        /// an upload is pending.
        /// </summary>
        public bool UnapplyedChangesExist { get; private set; }

        [Inject(false)]
        private readonly MapGrid _mapGrid;
        [Inject(false)]
        private readonly Creatures _creatures;
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;
        [Inject(false)]
        private readonly MapObstacles _mapObstacles;
        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;
        /// <summary>
        /// Shader property id of the blend value between the previous and current fog textures,
        /// cached once for all instances.
        /// </summary>
        private static readonly int _lerpValId = Shader.PropertyToID("_LerpVal");

        /// <summary>
        /// One pixel per grid cell. Pixel (x, y) holds the fog state of cell (x, y).
        /// </summary>
        private Texture2D _unexploredTexture;
        private Texture2D _exploredTexture;

        private Texture2D _prevExploredTex;
        private Texture2D _prevUnexploredTex;
        public Color unexploredColor = new Color(0f, 0f, 0f, 1);
        public Color exploredColor = new Color(0f, 0f, 0, 0.533f); //136
        /// <summary>
        /// Minimap texture with 4x4 pixels per grid cell, exposed through MapTexture.
        /// </summary>
        private Texture2D _mapTexture;

        private int _textureHeight;
        private int _textureWidth;
        private void Awake()
        {
            // Each renderer gets its own material copy, so setting textures and blend values does
            // not touch the shared fogSpMat asset or the other renderer. Release destroys these
            // copies.
            spRenderer.sharedMaterial = Instantiate(fogSpMat);
            unexploredSpRenderer.sharedMaterial = Instantiate(fogSpMat);
        }

        public void Release()
        {
            Destroy(spRenderer.sharedMaterial);
            Destroy(unexploredSpRenderer.sharedMaterial);
            Destroy(_mapTexture);
            Destroy(_unexploredTexture);
            Destroy(_exploredTexture);
            Destroy(_prevExploredTex);
            Destroy(_prevUnexploredTex);
        }

        public void Initialize()
        {
            // For a 50x40 grid this gives a 200x160 minimap, while the four fog textures below are
            // 50x40.
            _mapTexture = new Texture2D(_mapGrid.MaxWidth * 4, _mapGrid.MaxHeight * 4, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point
            };
            
            _exploredTexture = new Texture2D(_mapGrid.MaxWidth, _mapGrid.MaxHeight, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Trilinear
            };

            _prevExploredTex = new Texture2D(_mapGrid.MaxWidth, _mapGrid.MaxHeight, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Trilinear
            };

            _prevUnexploredTex = new Texture2D(_mapGrid.MaxWidth, _mapGrid.MaxHeight, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Trilinear
            };

            _unexploredTexture = new Texture2D(_mapGrid.MaxWidth, _mapGrid.MaxHeight, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Trilinear
            };

            spRenderer.sharedMaterial.SetTexture("_FogOfWar", _exploredTexture);
            spRenderer.sharedMaterial.SetTexture("_PrevTex", _prevExploredTex);
            unexploredSpRenderer.sharedMaterial.SetTexture("_FogOfWar", _unexploredTexture);
            unexploredSpRenderer.sharedMaterial.SetTexture("_PrevTex", _prevUnexploredTex);

            // Each cell spans 7/6 world units on the overlay, so a grid 60 cells wide gives an x
            // scale of 70.
            var spriteScaleX = 7f/6;
            var spriteScaleY = 7f/6;
            spRenderer.transform.position = Vector3.zero;
            spRenderer.transform.localScale = new Vector3(_mapGrid.MaxWidth * spriteScaleX, _mapGrid.MaxHeight * spriteScaleY, 1);
            
            unexploredSpRenderer.transform.position = Vector3.zero;
            unexploredSpRenderer.transform.localScale = new Vector3(_mapGrid.MaxWidth * spriteScaleX, _mapGrid.MaxHeight * spriteScaleY, 1);

            // These equal the grid's MaxWidth and MaxHeight and bound the loops that walk every
            // cell.
            _textureHeight = _exploredTexture.height;
            _textureWidth = _exploredTexture.width;

            // Fills the minimap with opaque black so that nothing shows until RefreshMinimap draws
            // the cells.
            var data = _mapTexture.GetPixelData<Color32>(0);
            for (int x = 0; x < _mapTexture.width; x++)
                for (int y = 0; y < _mapTexture.height; y++)
                    TextureHelper.SetColor(ref data, _mapTexture, x, y, new Color32(0, 0, 0, 255));
            _mapTexture.Apply();
            RefreshFog();
        }

        /// <summary>
        /// Rebuilds every fog pixel from the grid's seen and explored flags, then uploads right
        /// away.
        /// </summary>
        private void RefreshFog()
        {
            for (int y = 0; y < _textureHeight; y++)
            {
                for (int x = 0; x < _textureWidth; x++)
                {
                    MapCell cell = _mapGrid.GetCell(x, y);
                    EnlightTile(x, y, cell.isSeen, cell.IsExplored);
                }
            }
            ApplyChanges();
        }

        /// <summary>
        /// The force flags reveal monsters, items and containers, or exits, without regard to
        /// exploration. Drawing order matters, because each bake paints over what is already there.
        /// Tiles, doors and stations come first, then the darkening pass, then items, containers,
        /// exits, monsters and objectives, so everything drawn after the darkening stays at full
        /// brightness.
        /// </summary>
        public void RefreshMinimap(bool forceShowMonsters = false, bool forceShowItems = false, bool forceShowExits = false)
        {
            for (int y = 0; y < _textureHeight; y++)
            {
                for (int x = 0; x < _textureWidth; x++)
                {
                    MapCell cell = _mapGrid.GetCell(x, y);
                    
                    Sprite sprite = null;
                    // Cells whose layer-1 index is 255 are skipped here and in the darkening pass
                    // below.
                    var tileIndex = cell.GetTileIndex(1);
                    if (tileIndex == 255)
                        continue;
                    // The tile index picks the variant inside the tileset for the cell's type.
                    // Facade walls always use the tileset's first tile, and any other type draws
                    // nothing.
                    switch (cell.Type)
                    {
                        case MapCellType.Floor:
                            sprite = (_minimapFloorTileset.GetTile(tileIndex) as Tile).sprite;
                            break;
                        case MapCellType.Deep:
                            sprite = (_minimapDeepTileset.GetTile(tileIndex) as Tile).sprite;
                            break;
                        case MapCellType.LowGround:
                            sprite = (_minimapLowGroundTileset.GetTile(tileIndex) as Tile).sprite;
                            break;
                        case MapCellType.FacadeWall:
                            sprite = (_minimapFacadeWallTileset.GetTile(0) as Tile).sprite;
                            break;
                        case MapCellType.Wall:
                            sprite = (_minimapCornerWallTileset.GetTile(tileIndex) as Tile).sprite;
                            break;
                        default:
                            continue;
                    }
                    if (sprite == null)
                        continue;
                    // Cell (3, 2) maps to the 4x4 block that starts at pixel (12, 8).
                    var pos = new CellPosition(x * 4,
                                               y * 4);
                    // Cells that are neither explored nor seen are not baked here, and the
                    // darkening pass paints them black.
                    if (!cell.IsExplored && !cell.isSeen)
                        continue;

                    TextureHelper.BakeSprite24To32(_mapTexture, sprite, pos);
                }
            }

            // Doors are drawn without an exploration check. A door on a never-explored cell is
            // then painted black by the darkening pass, unless that cell's index is 255.
            foreach (Door obj in _mapObstacles.Doors)
            {
                var cellPosX = obj.MapObstacle.Position.X;
                var cellPosY = obj.MapObstacle.Position.Y;
                if (obj.State == Door.DoorState.Remains) // skip for "remain" doors
                    continue;
                // Vertical door sprites are shifted one pixel down and horizontal ones one pixel
                // left of the cell's block.
                if (obj.DoorOrientation == Door.Orientation.Vertical)
                {
                    TextureHelper.BakeSprite32To32(_mapTexture, obj.State == Door.DoorState.Opened ? _minimapVertDoorOpenSprite : _minimapVertDoorClosedSprite,
                                                   new CellPosition(cellPosX * 4, cellPosY * 4 - 1));
                }
                else
                {
                    TextureHelper.BakeSprite32To32(_mapTexture, obj.State == Door.DoorState.Opened ? _minimapHorDoorOpenSprite : _minimapHorDoorClosedSprite,
                                                   new CellPosition(cellPosX * 4 - 1, cellPosY * 4));

                }
            }
            // Only the first occupied cell anchors an obstacle's icon. The shuttle icon is shifted
            // 8 pixels left and 1 down.
            foreach (var obstacle in _mapObstacles.Obstacles)
            {
                if (obstacle.OccupiedCells.Count == 0)
                    continue;
                if (!obstacle.WasExplored && !forceShowItems)
                    continue;
                CellPosition pos = obstacle.OccupiedCells[0];
                if (obstacle.HasComponent<HealStation>() ||
                    obstacle.HasComponent<StationScanner>() ||
                    obstacle.HasComponent<Workbench>())
                    TextureHelper.BakeSprite32To32(_mapTexture, _minimapInteractiveObjectSprite,
                                                   new CellPosition(pos.X * 4, pos.Y * 4));
                if (obstacle.HasComponent<Shuttle>())
                    TextureHelper.BakeSprite32To32(_mapTexture, _minimapShuttleSprite,
                                                   new CellPosition(pos.X * 4 - 8, pos.Y * 4 - 1));

            }

            // Cells never explored or seen get opaque black with Rewrite. Explored but not
            // currently seen cells get alpha 156 with RewriteAlpha, so they show dimmed.
            for (int y = 0; y < _textureHeight; y++)
            {
                for (int x = 0; x < _textureWidth; x++)
                {
                    MapCell cell = _mapGrid.GetCell(x, y);
                    if (cell.GetTileIndex(1) == 255)
                        continue;
                    var pos = new CellPosition(x * 4,
                                               y * 4);
                    if (!cell.IsExplored && !cell.isSeen)
                        TextureHelper.FillWithColorTo32(TextureHelper.FillMode.Rewrite, _mapTexture, new Color32(0, 0, 0, 255), pos, 4, 4);
                    else if (cell.IsExplored && !cell.isSeen)
                        TextureHelper.FillWithColorTo32(TextureHelper.FillMode.RewriteAlpha, _mapTexture, new Color32(0, 0, 0, 156), pos, 4, 4);
                }
            }

            // Only non-empty piles are drawn. A pile holding any quest item gets the objective
            // icon and is shown even when its cell is unseen.
            foreach (ItemOnFloor item in _itemsOnFloor.Values)
            {
                int fx = item.pos.X * 4;
                int fy = item.pos.Y * 4;
                bool isQuestItem = false;
                if (!item.Storage.Empty)
                {
                    foreach (BasePickupItem maskItem in item.Storage.Items)
                    {
                        if (MissionSystem.IsQuestItem(_raidMetadata, maskItem.Id))
                        {
                            isQuestItem = true;
                            break;
                        }
                    }
                    if (forceShowItems || _mapGrid.GetCell(item.pos).isSeen || isQuestItem)
                        {
                            if (isQuestItem)
                            {
                                TextureHelper.BakeSprite32To32(_mapTexture, _minimapMissionObjectiveSprite, new CellPosition(fx, fy));
                            }
                            else
                            {
                                TextureHelper.BakeSprite32To32(_mapTexture, _minimapItemSprite, new CellPosition(fx, fy));
                            }
                    }
                }
            }
            // Containers, corpses and exits are drawn before monsters, so monster icons land on
            // top of them.
            RefreshMinimapContainersAndCorpses(forceShowItems);

            RefreshMinimapExits(forceShowExits);
            foreach (Creature creature in _creatures.Monsters)
            {
                int fx = creature.CreatureData.Position.X * 4;
                int fy = creature.CreatureData.Position.Y * 4;
                // Quest monsters are always drawn with the objective icon. Other monsters are
                // drawn when seen or forced, except on a cell whose pile holds a quest item, where
                // the pile's objective icon is left visible.
                bool questMonster = MissionSystem.IsQuestMonster(_raidMetadata, creature as Monster);
                if (forceShowMonsters || creature.IsSeenByPlayer || questMonster)
                {
                    bool hasQuestItem = false;
                    ItemOnFloor itemOnMonsterCell = _itemsOnFloor.Get(creature.CreatureData.Position);
                    if (itemOnMonsterCell != null && !itemOnMonsterCell.Storage.Empty)
                    {
                        foreach (BasePickupItem item in itemOnMonsterCell.Storage.Items)
                        {
                            if (MissionSystem.IsQuestItem(_raidMetadata, item.Id))
                            {
                                hasQuestItem = true;
                                break;
                            }
                        }
                    }
                    if (questMonster)
                    {
                        TextureHelper.BakeSprite32To32(_mapTexture, _minimapMissionObjectiveSprite, new CellPosition(fx, fy));
                    }
                    else if (!hasQuestItem)
                    {
                        TextureHelper.BakeSprite32To32(_mapTexture, _minimapEnemySprite, new CellPosition(fx, fy));
                    }
                }
            }

            // Objective markers are drawn last, on top of everything else. An obstacle with no
            // health component counts as alive, and one whose health is 0 or less is left out.
            foreach (var obstacle in _mapObstacles.Obstacles)
            {
                if (obstacle.HasComponent<ObjectiveObstacle>() ||
                    obstacle.HasComponent<StationStash>() ||
                    (obstacle.HasComponent<TriggerCell>() && obstacle.GetComponent<TriggerCell>().showMark))
                {
                    if (obstacle.ObstacleHealth == null || obstacle.ObstacleHealth.Health > 0)
                    {
                        var fx = obstacle.Position.X;
                        var fy = obstacle.Position.Y;
                        TextureHelper.BakeSprite32To32(_mapTexture, _minimapMissionObjectiveSprite,
                                                       new CellPosition(fx * 4, fy * 4));
                    }
                }
            }
            // Uploads all the bakes of this refresh at once.
            _mapTexture.Apply();
        }

        /// <summary>
        /// Only obstacles with a store or corpse storage are considered, and only when explored or
        /// forced. The icon comes from the anchor cell, the first occupied cell.
        /// </summary>
        private void RefreshMinimapContainersAndCorpses(bool forceShowItems)
        {
            foreach (var obstacle in _mapObstacles.Obstacles)
            {
                if (obstacle.Store == null && obstacle.CorpseStorage == null)
                    continue;

                if (obstacle.OccupiedCells.Count == 0)
                    continue;
                if (!obstacle.WasExplored && !forceShowItems)
                    continue;
                var pos = obstacle.OccupiedCells[0];
                var fx = pos.X * 4;
                var fy = pos.Y * 4;

                // Autonomous and airdrop capsules get their own icon and skip the container and
                // corpse checks.
                if (obstacle.Store != null && (obstacle.Store is AutonomousCapsuleStore || obstacle.HasComponent<AirdropCapsuleCnA>()) && obstacle.ObstacleHealth.Health > 0)
                {
                    TextureHelper.BakeSprite32To32(_mapTexture, _minimapAutonomCapsuleSprite, new CellPosition(fx, fy));
                    continue;
                }

                if (obstacle.Store != null && obstacle.ObstacleHealth.Health > 0)
                {
                    // A plain container needs an explored anchor cell or forceShowItems. A corpse
                    // needs an explored cell even when forced.
                    if(forceShowItems || _mapGrid.GetCell(pos).IsExplored)
                        TextureHelper.BakeSprite32To32(_mapTexture, _minimapContainerSprite, new CellPosition(fx, fy));
                }
                else if (obstacle.CorpseStorage != null && obstacle.ObstacleHealth.Health > 0 && _mapGrid.GetCell(pos).IsExplored)
                {
                    TextureHelper.BakeSprite32To32(_mapTexture, _minimapCorpseSprite, new CellPosition(fx, fy));
                }
            }
        }

        /// <summary>
        /// Draws ladder and elevator icons on explored cells, or on every cell when forceShowExits
        /// is set. It anchors on Position rather than the first occupied cell.
        /// </summary>
        private void RefreshMinimapExits(bool forceShowExits)
        {
            foreach (var obstacle in _mapObstacles.Obstacles)
            {
                if (obstacle.Ladder == null && obstacle.Elevator == null)
                    continue;
                var pos = obstacle.Position;
                var fx = pos.X * 4;
                var fy = pos.Y * 4;
                if (!forceShowExits && !_mapGrid.GetCell(pos).IsExplored)
                    continue;
                if (obstacle.Ladder != null)
                {
                    // The ladder sprite is chosen from IsFromBottomToUp. Offsets are (-2, -3) for
                    // one sprite and (-2, -1) for the other, relative to the cell's block.
                    if (obstacle.Ladder.IsFromBottomToUp)
                    {
                        TextureHelper.BakeSprite32To32(_mapTexture, _minimapLadderDownSprite, new CellPosition(fx - 2, fy - 3));
                    }
                    else
                    {
                        TextureHelper.BakeSprite32To32(_mapTexture, _minimapLadderUpSprite, new CellPosition(fx - 2, fy - 1));
                    }
                }
                else if (obstacle.Elevator != null)
                {
                    // Elevator icons are offset by (-5, +2) pixels, with the sprite chosen from
                    // the elevator's direction.
                    TextureHelper.BakeSprite32To32(_mapTexture, obstacle.Elevator.IsElevatorGoesDown() ? _minimapElevatorDownSprite : _minimapElevatorUpSprite, new CellPosition(fx - 5, fy + 2));
                }
            }
        }

        /// <summary>
        /// Gives the same result as the explored branch of EnlightTile, and is likewise not visible
        /// until ApplyChanges.
        /// </summary>
        public void ExploreTile(int x, int y)
        {
            _exploredTexture.SetPixel(x, y, exploredColor);
            _unexploredTexture.SetPixel(x, y, Color.clear);
            UnapplyedChangesExist = true;
        }

        /// <summary>
        /// Seen cells clear both layers. Explored cells get the dim color on the explored layer and
        /// clear the unexplored one. Any other cell is covered on both layers. Pixels stay on the
        /// CPU until ApplyChanges.
        /// </summary>
        public void EnlightTile(int x, int y, bool isSeen, bool isExplored)
        {
            if ( isSeen )
            {
                _exploredTexture.SetPixel(x, y, Color.clear);
                _unexploredTexture.SetPixel(x, y, Color.clear);
                UnapplyedChangesExist = true;
                return;
            }
            if ( isExplored )
            {
                _exploredTexture.SetPixel(x, y, exploredColor);
                _unexploredTexture.SetPixel(x, y, Color.clear);
                UnapplyedChangesExist = true;
                return;
            }
            _exploredTexture.SetPixel(x, y, exploredColor);
            _unexploredTexture.SetPixel(x, y, unexploredColor);
            UnapplyedChangesExist = true;
        }

        /// <summary>
        /// Copies the current fog into the previous-state textures and sets the blend to 0 on both
        /// materials. Call it before writing new fog, then call FadeFromPrevToNext.
        /// </summary>
        public void SavePrev()
        {
            Graphics.CopyTexture(_exploredTexture, _prevExploredTex);
            _prevExploredTex.Apply();
            spRenderer.sharedMaterial.SetFloat(_lerpValId, 0);

            Graphics.CopyTexture(_unexploredTexture, _prevUnexploredTex);
            _prevUnexploredTex.Apply();
            unexploredSpRenderer.sharedMaterial.SetFloat(_lerpValId, 0);
        }

        /// <summary>
        /// Uploads the pixel writes of both fog textures and clears the pending flag.
        /// </summary>
        public void ApplyChanges()
        {
            UnapplyedChangesExist = false;
            _exploredTexture.Apply();
            _unexploredTexture.Apply();
        }

        /// <summary>
        /// Measures the running fade. Update reads it every frame.
        /// </summary>
        private readonly Timer _fadeTimer = new Timer();

        public void FadeFromPrevToNext()
        {
            _fadeTimer.Start();
        }

        /// <summary>
        /// While the timer runs, the blend comes from fadeCurve at the elapsed time. With
        /// fadeDuration 0.5, the value at 0.3 s is fadeCurve(0.3). At 0.6 s the timer is paused and
        /// the value is pinned to 1.
        /// </summary>
        private void Update()
        {
            if (!_fadeTimer.Started)
                return;
            
            float value = 0;
            
            if (_fadeTimer.Time > fadeDuration)
            {
                _fadeTimer.Pause();
                value = 1f;
            }
            else
            {
                value = fadeCurve.Evaluate(_fadeTimer.Time);
            }
            spRenderer.sharedMaterial.SetFloat(_lerpValId, value);
            unexploredSpRenderer.sharedMaterial.SetFloat(_lerpValId, value);
        }
    }
}
