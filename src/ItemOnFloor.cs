/*
 * Shows the pile of items stored on one map cell and keeps its sprite, shadow, outline and
 * animations in step with the pile's contents and the cell's fog state. A new pile is set up with
 * Initialize and a loaded one with OnAfterLoad; both subscribe to the storage events. Each storage
 * event reruns RefreshVisual and then RefreshVisibility. RefreshVisual chooses what to draw.
 * RefreshVisibility turns renderers on or off from the cell's explored and seen flags. Update
 * marks the pile explored on first sight, pauses animations out of view and ends a pending show
 * delay.
 */
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public class ItemOnFloor : MonoBehaviour, IHighlighted, IAfterLoad
    {
        /// <summary>
        /// Cell the pile sits on. ItemsOnFloor also uses this value as its lookup key.
        /// </summary>
        [Save] public CellPosition pos;
        /// <summary>
        /// Saved contents of the pile. Once subscribed, its add, remove and switch events each
        /// trigger a redraw.
        /// </summary>
        [Save] public ItemStorage Storage = new ItemStorage(ItemStorageSource.Floor, 8, 4);
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private SpriteRenderer _itemShadowRenderer;
        [SerializeField] private Sprite _multipleItemSp;
        [SerializeField] private Sprite _multipleItemShadowSp;
        [SerializeField] private SpriteOutline _spriteOutline;
        [SerializeField] private Color _normalColor;
        [SerializeField] private Color _highlightedColor;
        [SerializeField] private Color _highlightedBorderColor;
        [SerializeField] private ItemWhiteFader _itemFader;
        [SerializeField] private FrameAnimator _itemFrameAnimator;
        [SerializeField] private FrameAnimator _shadowFrameAnimator;
        /// <summary>
        /// Set when the cell is first seen or ManualExplore runs. While false, RefreshVisual
        /// switches both renderers and both animators off.
        /// </summary>
        [Save] private bool _wasExplored = false;
        /// <summary>
        /// Vertical offset passed to ConvertPosToWorld when placing the pile in world space.
        /// </summary>
        [SerializeField] private float _defaultOffsetY = -0.06f;
        /// <summary>
        /// Whether the current look has a shadow. RefreshVisibility shows the shadow only when this
        /// is set and the item sprite is on.
        /// </summary>
        [Save] private bool _showShadow = false;
        /// <summary>
        /// How long the pile stays hidden after Initialize or HideForAWhile. Update compares it
        /// with the timer's elapsed time.
        /// </summary>
        [Save] private float _showDelay;
        /// <summary>
        /// While this timer is started, RefreshVisual and RefreshVisibility return at once, so the
        /// pile stays hidden until Update pauses the timer.
        /// </summary>
        [Save] private Timer _delayTimer = new Timer();

        [Inject(false)]
        private readonly MapRenderer _mapRenderer;
        /// <summary>
        /// Provides the explored and seen flags of the pile's cell to RefreshVisibility and Update.
        /// </summary>
        [Inject(false)]
        private readonly MapGrid _mapGrid;

        public bool WasExplored => _wasExplored;

        /// <summary>
        /// Sets up a new pile at (x, y). A positive showDelay starts the hide timer and turns both
        /// renderers off. Zero or less shows the item sprite at once and pauses the timer. Each
        /// call adds another set of storage handlers.
        /// </summary>
        public void Initialize(int x, int y, float showDelay)
        {
            _showDelay = showDelay;
            pos = new CellPosition(x, y);
            if (_showDelay > 0)
            {
                _delayTimer.Start();
                _spriteRenderer.enabled = false;
                _itemShadowRenderer.enabled = false;
            }
            else
            {
                _spriteRenderer.enabled = true;
                _delayTimer.Pause();
            }
            // With a delay running this returns early, so the real drawing waits until Update ends
            // the delay.
            RefreshVisual();
            Highlight(false, false);
            Storage.OnItemAdded += StorageOnOnItemAdded;
            Storage.OnItemRemoved += StorageOnOnItemRemoved;
            Storage.OnItemSwitched += StorageOnOnItemSwitched;
        }
        /// <summary>
        /// Load-time counterpart of Initialize. It redraws from the saved fields and subscribes to
        /// the storage events. The saved timer is left as loaded, so a pile that was still waiting
        /// keeps waiting.
        /// </summary>
        public void OnAfterLoad()
        {
            RefreshVisual();
            Storage.OnItemAdded += StorageOnOnItemAdded;
            Storage.OnItemRemoved += StorageOnOnItemRemoved;
            Storage.OnItemSwitched += StorageOnOnItemSwitched;
        }

        /// <summary>
        /// An empty pile never gets an outline, whatever value is asked for.
        /// </summary>
        public void Highlight(bool val, bool destroyable = false)
        {
            if (Storage.Empty)
            {
                val = false;
            }
            _spriteOutline.color = val ? Colors.Outline.ItemOnFloor : Color.clear;
            _spriteOutline.enabled = val;
        }

        /// <summary>
        /// Restarts the hide timer with a new delay and turns both renderers off. Update shows the
        /// pile again once the timer reaches the delay.
        /// </summary>
        public void HideForAWhile(float delay)
        {
            _showDelay = delay;
            _delayTimer.Start();
            _spriteRenderer.enabled = false;
            _itemShadowRenderer.enabled = false;
        }

        /// <summary>
        /// The sprite is shown only for a non-empty pile on a cell that is explored or seen. The
        /// shadow also needs _showShadow, and the white fader runs only while the cell is seen.
        /// Example: on an explored cell out of sight, the sprite is on and the fader off.
        /// </summary>
        public void RefreshVisibility()
        {
            if (_delayTimer.Started)
            {
                return;
            }
            var cell = _mapGrid.GetCell(pos, true);
            _spriteRenderer.enabled = !Storage.Empty && (cell.IsExplored || cell.isSeen);
            _itemShadowRenderer.enabled = _spriteRenderer.enabled && _showShadow;
            _itemFader.enabled = cell.isSeen && _spriteRenderer.enabled;
        }
        
        /// <summary>
        /// Marks the pile explored without waiting for sight and cancels any pending delay, so both
        /// refreshes take effect at once.
        /// </summary>
        public void ManualExplore()
        {
            _wasExplored = true;
            _delayTimer.Pause();
            RefreshVisual();
            RefreshVisibility();
        }
        
        /// <summary>
        /// Chooses sprite, shadow and animation from the contents. A skull wins over the multi-item
        /// sprite. Three items with one skull among them show the skull; three items without a
        /// skull show _multipleItemSp; a single item shows its own icon or animation.
        /// </summary>
        private void RefreshVisual()
        {
            if (_delayTimer.Started)
            {
                return;
            }
            // The position is recomputed from pos on every refresh.
            transform.position = RefreshPosition(pos.X, pos.Y);
            var skull = Storage.Items.FirstOrDefault(i => i.Is<SkullRecord>());
            // Reset here so that only the multi-item, animated and shadowed single-icon branches
            // turn it back on.
            _showShadow = false;
            if (!_wasExplored)
            {
                _itemFrameAnimator.enabled = false;
                _shadowFrameAnimator.enabled = false;
                _spriteRenderer.enabled = false;
                _itemShadowRenderer.enabled = false;
            }
            else if (Storage.Items.Count > 1 && skull == null)
            {
                _itemFrameAnimator.enabled = false;
                _shadowFrameAnimator.enabled = false;
                _spriteRenderer.sprite = _multipleItemSp;
                _itemShadowRenderer.sprite = _multipleItemShadowSp;
                _itemShadowRenderer.enabled = true;
                _showShadow = true;
            }
            else
            {
                // With no skull and at most one item, Storage.First is that single item, or null
                // for an empty pile.
                var item = skull == null ? Storage.First : skull;
                if (item != null)
                {
                    var contentDescriptor = item.View<ItemContentDescriptor>();
                    // Animated descriptors drive both animators with their icon and shadow frame
                    // lists at one shared frame rate, and always show a shadow.
                    if (contentDescriptor is IAnimatedItemDescriptor anim)
                    {
                        _itemFrameAnimator.enabled = true;
                        _shadowFrameAnimator.enabled = true;
                        _itemShadowRenderer.enabled = true;
                        _showShadow = true;
                        _itemFrameAnimator.SetSprites(anim.icons);
                        _itemFrameAnimator.SetFramerate(anim.FrameRate);
                        _itemFrameAnimator.Play();
                        _shadowFrameAnimator.SetSprites(anim.shadows);
                        _shadowFrameAnimator.SetFramerate(anim.FrameRate);
                        _shadowFrameAnimator.Play();
                    }
                    else
                    {
                        // A static icon comes from the item factory. The shadow appears only if
                        // the descriptor supplies a floor shadow sprite.
                        _itemFrameAnimator.enabled = false;
                        _shadowFrameAnimator.enabled = false;
                        _spriteRenderer.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveSmallIcon(contentDescriptor);
                        _itemShadowRenderer.sprite = contentDescriptor.ShadowOnFloor;
                        _itemShadowRenderer.enabled = contentDescriptor.ShadowOnFloor != null;
                        _showShadow = _itemShadowRenderer.enabled;
                    }
                }
                else
                {
                    // Empty pile: the animators and shadow go off. The item sprite is left as it
                    // is, and RefreshVisibility hides it because the storage is empty.
                    _itemFrameAnimator.enabled = false;
                    _shadowFrameAnimator.enabled = false;
                    _itemShadowRenderer.enabled = false;
                    _showShadow = false;
                }
            }
        }

        /// <summary>
        /// Order matters: RefreshVisibility reads the _showShadow value that RefreshVisual has just
        /// set.
        /// </summary>
        private void StorageOnOnItemSwitched(BasePickupItem arg1, BasePickupItem arg2)
        {
            RefreshVisual();
            RefreshVisibility();
        }

        private void StorageOnOnItemRemoved(BasePickupItem obj)
        {
            RefreshVisual();
            RefreshVisibility();
        }

        private void StorageOnOnItemAdded(BasePickupItem obj)
        {
            RefreshVisual();
            RefreshVisibility();
        }

        /// <summary>
        /// Runs every frame. The first sight of the cell marks the pile explored and redraws it.
        /// Each animator that has frames and is enabled plays only while the cell is seen. A
        /// finished show delay reveals the pile.
        /// </summary>
        private void Update()
        {
            var isSeen = _mapGrid.GetCell(pos, true).isSeen;
            if (!_wasExplored && isSeen)
            {
                _wasExplored = true;
                RefreshVisual();
            }
            
            if (_itemFrameAnimator.Sprites.Count > 0 && _itemFrameAnimator.enabled)
            {
                if (_itemFrameAnimator.IsPlaying && !isSeen)
                {
                    _itemFrameAnimator.Stop();
                }
                if (!_itemFrameAnimator.IsPlaying && isSeen)
                {
                    _itemFrameAnimator.Play();
                }
            }
            
            if (_shadowFrameAnimator.Sprites.Count > 0 && _shadowFrameAnimator.enabled)
            {
                if (_shadowFrameAnimator.IsPlaying && !isSeen)
                {
                    _shadowFrameAnimator.Stop();
                }
                if (!_shadowFrameAnimator.IsPlaying && isSeen)
                {
                    _shadowFrameAnimator.Play();
                }
            }

            // The timer must be paused before refreshing, because both refresh methods return
            // early while it is started.
            if (_delayTimer.Started && _delayTimer.Time >= _showDelay)
            {
                _delayTimer.Pause();
                RefreshVisual();
                RefreshVisibility();
            }
            
        }
        
        private Vector3 RefreshPosition(int x, int y)
        {
            return _mapRenderer.ConvertPosToWorld(new CellPosition(x, y), 
                new Vector2(0, _defaultOffsetY));
        }
    }
}
