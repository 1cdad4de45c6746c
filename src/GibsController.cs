/*
 * Keeps one runtime texture spanning the whole map grid at 28 texels per cell, shows it through a
 * sprite renderer's material, and stamps gibs, sprites and clear operations into it. Callers never
 * touch pixels directly. SpawnGibs launches a pooled FlyingGibs, BakeAndReleaseGibs pools a landed
 * one and queues its shadow and body, BakeSprite queues any sprite, and the two Clear methods
 * queue erasures. ProcessQueue drains every queued order in LateUpdate and uploads the texture
 * once. Initialize must run first, because ProcessQueue skips while the texture is null and
 * Release destroys it. Saving flushes the queue and writes the texture as a PNG file keyed by slot
 * and location, and loading copies that file back in.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class GibsController : MonoBehaviour, IBeforeSave, IAfterLoad, IWrapTypeOnSave
    {
        /// <summary>
        /// Displays the baked texture through the material's "_BakedGibs" property; Awake swaps its
        /// material for a private copy so SetTexture calls never touch the shared asset.
        /// </summary>
        [SerializeField] private SpriteRenderer _bakedGibsRenderer;
        [SerializeField] private Material _gibsMat;
        /// <summary>
        /// Source of FlyingGibs objects; BakeAndReleaseGibs puts them back.
        /// </summary>
        [SerializeField] private Pool _gibsPool;

        [SerializeField] private GibsDescriptor _debugGibs;
        [SerializeField] private bool _isDebugCmdsEnabled;

        [Inject] private readonly MapRenderer _mapRenderer;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly LocationMetadata _locationMetadata;
        [Inject] private SavedGameMetadata _savedGameMetadata;

        /// <summary>
        /// MaxWidth*28 by MaxHeight*28 texels, so a 20x15 grid gives 560x420; null before
        /// Initialize and after Release.
        /// </summary>
        private Texture2D _mapTexture;
        /// <summary>
        /// Pending bake and clear orders, fully drained each LateUpdate and before a save.
        /// </summary>
        private PriorityQueue<BakeOrder> _ordersQueue = new PriorityQueue<BakeOrder>(16);
        /// <summary>
        /// Gibs currently in flight: added in SpawnGibs, removed when they are baked.
        /// </summary>
        private System.Collections.Generic.List<FlyingGibs> _activeGibs = new System.Collections.Generic.List<FlyingGibs>();

        public bool IsDebugCmdEnabled
        {
            get => _isDebugCmdsEnabled;
            set => _isDebugCmdsEnabled = value;
        }

        protected void Awake()
        {
            // important! we hack Unity shared material creating to avoid app crash
            _bakedGibsRenderer.sharedMaterial = Instantiate(_gibsMat);
        }

        /// <summary>
        /// Builds the bake target and enables the renderer; the texture uses point filtering so
        /// stamped pixels stay sharp.
        /// </summary>
        public void Initialize()
        {
            // creating a map texture to bake!
            _mapTexture = new Texture2D(_mapGrid.MaxWidth * 28, _mapGrid.MaxHeight * 28, TextureFormat.RGBA32, false);
            _mapTexture.filterMode = FilterMode.Point;
            // Writes go into the CPU-side pixel data and only reach the GPU on Apply below.
            var pixels = _mapTexture.GetPixelData<Color32>(0);
            for (var x = 0; x < _mapTexture.width; x++)
            {
                for (var y = 0; y < _mapTexture.height; y++)
                {
                    // A default Color32 is fully transparent, so the map starts with no decals.
                    TextureHelper.SetColor(ref pixels, _mapTexture, x, y, new Color32());
                }
            }

            _mapTexture.Apply();
            
            _bakedGibsRenderer.sharedMaterial.SetTexture("_BakedGibs", _mapTexture);
            // The quad is scaled by grid size times this factor on both axes, so it grows with the
            // map's cell count.
            var scaleX = 1.1666666f;
            var scaleY = 1.1666666f;
            _bakedGibsRenderer.transform.position = new Vector3(0, 0, 5);
            _bakedGibsRenderer.transform.localScale = new Vector3(_mapGrid.MaxWidth * scaleX,
                _mapGrid.MaxHeight * scaleY, 1);

            _bakedGibsRenderer.enabled = true;
        }

        public void Release()
        {
            _bakedGibsRenderer.sharedMaterial.SetTexture("_BakedGibs", null);
            _bakedGibsRenderer.enabled = false;
            // The texture is created at runtime, so it has to be destroyed by hand. ProcessQueue
            // does nothing once the field is null.
            Destroy(_mapTexture);
            _mapTexture = null;
        }

        /// <summary>
        /// Returns before taking from the pool when the landing cell is off the map or decals are
        /// turned off, so no pooled object is wasted.
        /// </summary>
        public void SpawnGibs(CellPosition start, CellPosition end, GibsDescriptor desc)
        {
            // do nothing for out of map
            if (_mapGrid.GetCell(end) == null) return;
            
            if (!GameSettings.Instance.ShowDecals) return;
            
            var gibsGo = _gibsPool.Take();
            var gibs = gibsGo.GetComponent<FlyingGibs>();
            // Detaches from the pool's hierarchy so the gibs moves in world space.
            gibs.transform.SetParent(null, false);

            _activeGibs.Add(gibs);
            
            var startPos = _mapRenderer.CoordsToPositionCenterPivot(start);
            var endPos = _mapRenderer.CoordsToPositionCenterPivot(end);
            // Lowers both ends by half the first normal sprite's pixel height at 0.01 units per
            // pixel, so a 32-pixel sprite drops 0.16; NormalSprites must hold at least one sprite.
            var offsetY = desc.NormalSprites[0].rect.height / 2f * 0.01f;
            startPos.y -= offsetY;
            endPos.y -= offsetY;

            // Up to 0.15 units of random jitter in each axis stops repeated gibs landing on the
            // same spot.
            endPos.x += UnityEngine.Random.Range(-.15f, .15f);
            endPos.y += UnityEngine.Random.Range(-.15f, .15f);

            Direction dir = start.CalcDirection(end);
            // Center means start and end are the same cell, so a direction is taken from the
            // jittered world positions in hundredths instead; both points use endPos.y, so only
            // the horizontal jitter shapes the result.
            if (dir == Direction.Center)
            {
                var cStart = new CellPosition(Mathf.RoundToInt(startPos.x * 100), Mathf.RoundToInt(endPos.y * 100));
                var cEnd = new CellPosition(Mathf.RoundToInt(endPos.x * 100), Mathf.RoundToInt(endPos.y * 100));
                dir = cStart.CalcDirection(cEnd);
            }
            
            
            gibs.Initialize(this, startPos, endPos, dir, _mapRenderer.WorldTileSize.y, desc);
        }

        /// <summary>
        /// Pools the landed gibs and queues its shadow and then its body at the landing texel, both
        /// sharing one placement.
        /// </summary>
        public void BakeAndReleaseGibs(FlyingGibs gibs)
        {
            // Without a map renderer the gibs is neither removed from the active list nor pooled.
            if (_mapRenderer == null) return;
            // Gives the cell plus the texel offset inside it, which are combined below into a
            // map-texture coordinate.
            _mapRenderer.ConvertWorldPosToCell(gibs.FinalPosition, out CellPosition cell, out CellPosition pos);

            // bake physics sprite
            // math: find the bottom left corner of the sprite AABB. 
            // its a middle of the cell minus half sprite's size
            var physSprite = gibs.FlyingPartRenderer.sprite;
            var physTexture = physSprite.texture;
            var rect = physSprite.rect;

            // bake shadow sprite
            var shadowSprite = gibs.ShadowRenderer.sprite;
            var shadowRect = shadowSprite.rect;
            var shadowTexture = shadowSprite.texture;

            // For example, cell (3,2) with offset (10,5) gives texel (94,61).
            var texCoordX = cell.X * 28 + pos.X;
            var texCoordY = cell.Y * 28 + pos.Y;

            // Only X is centred: a 16-wide sprite moves from 94 to 86, while Y keeps the sprite's
            // bottom row on the landing point.
            texCoordX -= (int) rect.width / 2;

            // Happens before the size check, so even a gibs whose sizes do not match goes back to
            // the pool.
            _activeGibs.Remove(gibs);
            _gibsPool.Put(gibs.gameObject);

            // Shadow and body are stamped with identical coordinates and rects, so differing sizes
            // would misalign them; the bake is dropped instead.
            if (rect.width != shadowRect.width || rect.height != shadowRect.height)
            {
                Debug.LogError(
                    $"Failed bake gibs {physTexture.name} with! Shadow size mismatch!");
                return;
            }

            // add bake shadow orders
            _ordersQueue.Enqueue(new BakeOrder
            {
                cmd = BakeOrderCmd.Bake,
                texture = shadowTexture,
                texCoordX = texCoordX,
                texCoordY = texCoordY,
                texRect = shadowRect
            }, 1);


            // add bake physics sprite orders
            _ordersQueue.Enqueue(new BakeOrder
            {
                cmd = BakeOrderCmd.Bake,
                texture = physTexture,
                texCoordX = texCoordX,
                texCoordY = texCoordY,
                texRect = rect
            }, 1);
        }

        /// <summary>
        /// Anchors the sprite by its own pivot.
        /// </summary>
        public void BakeSprite(Sprite sprite, Vector3 worldPos, bool ignoreGameSettings = false)
        {
            BakeSprite(sprite, worldPos, sprite.pivot, ignoreGameSettings);
        }
        
        /// <summary>
        /// Places the sprite so its pivot texel lands on worldPos; ignoreGameSettings lets a caller
        /// bake even when decals are turned off.
        /// </summary>
        public void BakeSprite(Sprite sprite, Vector3 worldPos, Vector2 spritePivot, bool ignoreGameSettings = false)
        {
            if (!GameSettings.Instance.ShowDecals && !ignoreGameSettings) return;
            
            _mapRenderer.ConvertWorldPosToCell(worldPos, out CellPosition cell, out CellPosition pos);

            var tex = sprite.texture;
            var rect = sprite.rect;
            
            var texCoordX = cell.X * 28 + pos.X;
            var texCoordY = cell.Y * 28 + pos.Y;
            // Pivots are truncated to whole texels: pivot (8,0) moves texel (94,61) to (86,61).
            texCoordX -= (int) spritePivot.x;
            texCoordY -= (int) spritePivot.y;

            _ordersQueue.Enqueue(new BakeOrder()
            {
                cmd = BakeOrderCmd.Bake,
                texture = tex,
                texCoordX = texCoordX,
                texCoordY = texCoordY,
                texRect = rect
            }, 1);
        }

        /// <summary>
        /// Erases a disc around the cell's centre texel, offset 14 of 28. The radius, in texels,
        /// travels in texRect.width: cell (3,2) with radius 20 clears within 20 texels of (98,70).
        /// </summary>
        public void ClearInRadius(CellPosition cell, int radius)
        {
            CellPosition pos = new CellPosition(14, 14);
            var texCoordX = cell.X * 28 + pos.X;
            var texCoordY = cell.Y * 28 + pos.Y;
            _ordersQueue.Enqueue(new BakeOrder()
            {
                cmd = BakeOrderCmd.ClearInRadius,
                texCoordX = texCoordX,
                texCoordY = texCoordY,
                texRect = new Rect(Vector2.zero, new Vector2(radius, radius))
            }, 2);
        }

        /// <summary>
        /// Erases a 36x36 texel square centred on the cell, its half-size 18 carried in
        /// texRect.width. Because a cell is only 28 wide, the square reaches 4 texels into each
        /// neighbour: cell (3,2) clears x 80..115.
        /// </summary>
        public void ClearInCell(CellPosition cell)
        {
            CellPosition pos = new CellPosition(14, 14);
            var texCoordX = cell.X * 28 + pos.X;
            var texCoordY = cell.Y * 28 + pos.Y;
            _ordersQueue.Enqueue(new BakeOrder()
            {
                cmd = BakeOrderCmd.ClearInCell,
                texCoordX = texCoordX,
                texCoordY = texCoordY,
                texRect = new Rect(Vector2.zero, new Vector2(18, 18))
            }, 2);
        }

        /// <summary>
        /// Flushes pending orders first so stamps queued this frame are included in the saved PNG.
        /// </summary>
        public void OnBeforeSave()
        {
            // flush all pending orders!
            ProcessQueue();
            // A report save takes precedence over the autosave prefix; a normal save has no
            // prefix.
            var reportPrefix = _savedGameMetadata.IsReportSave ? "report_" : _savedGameMetadata.IsAutoSave ? "autosave_" : "";
            FileManager.Instance.SaveFile($"{reportPrefix}slot_{_savedGameMetadata.Slot}_dung_{_locationMetadata.LocationUniqueId}_decals.dat",
                _mapTexture.EncodeToPNG());
        }

        /// <summary>
        /// Only the autosave prefix is checked here, so a report_ file is never looked up;
        /// _mapTexture must already exist from Initialize.
        /// </summary>
        public void OnAfterLoad()
        {
            var prefix = _savedGameMetadata.IsAutoSave ? "autosave_" : "";
            var decalsData = FileManager.Instance.LoadFile($"{prefix}slot_{_savedGameMetadata.Slot}_dung_{_locationMetadata.LocationUniqueId}_decals.dat");

            if (decalsData != null)
            {
                // LoadImage resizes this placeholder to the stored image, which must match the map
                // texture's size for SetPixels to accept it; without a file the current decals
                // stay as they are.
                var tempTexture = new Texture2D(2, 2);
                tempTexture.LoadImage(decalsData);
                _mapTexture.SetPixels(tempTexture.GetPixels());
                _mapTexture.Apply();
                Destroy(tempTexture);
            }
        }

        /// <summary>
        /// Runs after every Update, so orders queued during a frame appear in that same frame.
        /// </summary>
        private void LateUpdate()
        {
            ProcessQueue();
        }

        /// <summary>
        /// Applies every queued order with no per-frame cap and uploads once at the end, so a large
        /// backlog costs a single frame.
        /// </summary>
        private void ProcessQueue()
        {
            if (_mapTexture == null || _ordersQueue == null) return;
            if (_ordersQueue.Count == 0) return;

            var pixels = _mapTexture.GetPixelData<Color32>(0);
            // itterate over entire order queue
            // process all stuff without any limit
            var w = _mapTexture.width;
            var h = _mapTexture.height;

            do
            {
                var order = _ordersQueue.Dequeue();
                if (order.cmd == BakeOrderCmd.Bake)
                {
                    // Reading raw pixel data requires the source texture to be CPU-readable.
                    var gibsTexturePixels = order.texture.GetPixelData<Color32>(0);
                    for (var x = 0; x < order.texRect.width; x++)
                    {
                        for (var y = 0; y < order.texRect.height; y++)
                        {
                            // t - gibsTexture
                            // m - mapTexture
                            var tx = x + (int) order.texRect.x;
                            var ty = y + (int) order.texRect.y;
                            var mx = order.texCoordX + x;
                            var my = order.texCoordY + y;

                            // check for our texture overlow. skip processing in this case
                            if (mx < 0 || mx >= w || my < 0 || my >= h) continue;

                            var gibsColor = TextureHelper.GetColor(ref gibsTexturePixels, order.texture, tx, ty);
                            // Texels with any alpha replace the map pixel outright without
                            // blending; fully transparent ones leave earlier decals visible.
                            if (gibsColor.a > 0)
                            {
                                TextureHelper.SetColor(ref pixels, _mapTexture, mx, my, gibsColor);
                            }
                        }
                    }
                }
                else if (order.cmd == BakeOrderCmd.ClearInRadius)
                {
                    // clear radius
                    var radius = Mathf.RoundToInt(order.texRect.width);
                    var tpos = new Vector2(order.texCoordX, order.texCoordY);
                    // The loop covers the square from centre minus radius up to, but not
                    // including, centre plus radius, and the distance test below trims it to a
                    // disc.
                    for (var x = order.texCoordX - radius; x < order.texCoordX + radius; x++)
                    {
                        for (var y = order.texCoordY - radius; y < order.texCoordY + radius; y++)
                        {
                            if (x < 0 || x >= w || y < 0 || y >= h) continue;
                            if (Vector2.Distance(tpos, new Vector2(x, y)) > radius) continue;
                                
                            TextureHelper.SetColor(ref pixels, _mapTexture, x, y, Color.clear);
                        }
                    }
                }
                else if (order.cmd == BakeOrderCmd.ClearInCell)
                {
                    // clear radius 1 cell radius
                    var radius = Mathf.RoundToInt(order.texRect.width);
                    // Same square bounds as the radius clear, but with no distance test, so the
                    // whole square is cut.
                    for (var x = order.texCoordX - radius; x < order.texCoordX + radius; x++)
                    {
                        for (var y = order.texCoordY - radius; y < order.texCoordY + radius; y++)
                        {
                            if (x < 0 || x >= w || y < 0 || y >= h) continue;
                                
                            // cut a rect
                            TextureHelper.SetColor(ref pixels, _mapTexture, x, y, Color.clear);
                        }
                    }
                }
            } while (_ordersQueue.Count > 0);

            _mapTexture.Apply();
        }

        /// <summary>
        /// One queued operation. For Bake, texRect is the source rect in texture; for the clears
        /// only texRect.width is used, as radius or half-size.
        /// </summary>
        private struct BakeOrder
        {
            public BakeOrderCmd cmd;
            public Texture2D texture;
            public GibsDescriptor descriptor;
            public Rect texRect;
            public int texCoordX;
            public int texCoordY;
        }

        private enum BakeOrderCmd
        {
            Bake,
            ClearInRadius,
            ClearInCell,
        }
    }
}
