/*
 * Renders one creature as a skinned 3D mesh, with equipped items, hair, shadow, selection signal,
 * notification icons and shader effects, and routes movement, attack, shake and throwback playback
 * through a shared animator. Init must run first: it builds the body material, applies the
 * animator preset's timings, sets up the shadow, collider and visual-state components, and starts
 * idle unless the creature is a corpse. ConfigureInventory must come before RefreshItemsRender or
 * ConfigureForCorpse, which read the inventory to spawn item prefabs and attach them to animator
 * bones. Every material created here is kept in one list, so outline, flash, dissolve and status
 * keywords reach the body and all items together. Update advances the damage flash and the death
 * dissolve each frame unless animate is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace MELLAFEN
{
    public class Creature3dView : MonoBehaviour
    {
        /// <summary>
        /// Added to the mesh renderer's world position by Init only when firstInit is true.
        /// </summary>
        [SerializeField] private Vector3 _meshOffset;
        [SerializeField] private MeshFilter _meshFilter;
        [SerializeField] private MeshRenderer _meshRenderer;
        [SerializeField] private CreatureAnimator _creatureAnimator;
        [SerializeField] private Creature3dAnimatorController _animatorController;
        [SerializeField] private FrameAnimator _visualEffectAnimator;
        [SerializeField] private FrameAnimator _overlayEffectAnimator;
        [SerializeField] private MoveToPositionAnimation _moveToPosAnimation;
        [SerializeField] private MeleeAttackAnimation _meleeAttackAnimation;
        [SerializeField] private InjureShakeAnimation _injureShakeAnimation;
        [SerializeField] private ThrowBackAnimation _throwBackAnimation;
        [SerializeField] private RangeAttackAnimation _rangeAttackAnimation;
        [SerializeField] private WaitAnimation _waitAnimation;
        [SerializeField] private GameObject _invulnerabilityEffectView;
        [SerializeField] private GameObject _ultimateCastEffectView;
        [SerializeField] private ParticleSystemRenderer _invulnerabilityParticleSystemRenderer;
        [SerializeField] private ParticleSystemRenderer _ultimateParticleSystemRenderer;
        [SerializeField] private SpriteRenderer _shadow;
        [SerializeField] private SpriteRenderer _signal;
        [SerializeField] private Sprite _enemySignalSprite;
        [SerializeField] private Sprite _allySignalSprite;
        [SerializeField] private Sprite _normalShadowSprite;
        [SerializeField] private Sprite _bigShadowSprite;
        [SerializeField] private BoxCollider2D _boxCollider;
        [SerializeField] private AnimationCurve _fadeCurve;
        [SerializeField] private float _fadeDuration;
        [SerializeField] private float _deathDissolveMaxDuration;
        [SerializeField] private float _notificationIconXOffset = 0.1f;
        [SerializeField] private Shader _mixedPixelizedShader;
        [SerializeField] private Shader _uiShader;
        
        [Header("AI Notifications")]
        [SerializeField] private CreatureNotificationView _investigateNotificationView;
        [SerializeField] private CreatureNotificationView _alertNotificationView;
        [SerializeField] private CreatureNotificationView _suppressedNotificationView;
        [SerializeField] private CreatureNotificationView _seekGiftNotificationView;
        [SerializeField] private CreatureNotificationView _panicNotificationView;
        [SerializeField] private CreatureNotificationView _surrenderNotificationView;
        
        [SerializeField] private CreatureNotificationView _handNotificationView;
        [SerializeField] private CreatureNotificationView _implantUsageNotificationView;

        /// <summary>
        /// When false, Update skips both the damage flash and the death dissolve, so those effects
        /// hold their last values.
        /// </summary>
        public bool animate = true;
        
        /// <summary>
        /// The state whose component is currently shown; None when nothing is shown.
        /// </summary>
        private CreatureVisualState _currentVisualState;
        private CreatureVisualState _currentOverlayState;
        /// <summary>
        /// States in the order they were first added. RemoveVisualState falls back to the last
        /// entry when the shown state is removed.
        /// </summary>
        private readonly List<CreatureVisualState> _activeStates = new List<CreatureVisualState>();
        /// <summary>
        /// Built by InitVisualStates from the BaseCreatureVisualState components on this
        /// GameObject, one per state key.
        /// </summary>
        private readonly Dictionary<CreatureVisualState, BaseCreatureVisualState> _visualStates = new Dictionary<CreatureVisualState, BaseCreatureVisualState>();
        private ActorDescriptor _descriptor;
        private float _deathDisolveT;
        private float _deathDissolveDuration;
        private Inventory _inventory;
        /// <summary>
        /// Last outline id set by Highlight or HighlightAsCorpse. UpdateFade writes it back to the
        /// materials once a damage flash ends.
        /// </summary>
        private float _currentOutlineId;
        private Direction _currentDirection;
        private PackedActorMesh _packedActorMesh;

        /// <summary>
        /// Mesh renderers under attached item bones. EnableAllRenderers toggles them with the body.
        /// </summary>
        private List<MeshRenderer> _dynamicRenderers = new List<MeshRenderer>();
        private List<GameObject> _equippedItems = new List<GameObject>();
        /// <summary>
        /// The body material plus one material per equipped instance. Every material-wide effect
        /// loops over this list, and OnDestroy destroys whatever is left in it.
        /// </summary>
        private List<Material> _materials = new List<Material>();
        private bool _isCorpse;
        private Timer _fadeTimer = new Timer();
        private Timer _deathDissolveTimer = new Timer();
        /// <summary>
        /// Set from useUiShader in Init. Chooses the UI shader over the pixelized shader for the
        /// body and for every item material.
        /// </summary>
        private bool _isSpaceMode;
        /// <summary>
        /// Set by SetMuzzle when a weapon has a Muzzle bone; GetMuzzleRoot returns it ahead of any
        /// bone lookup.
        /// </summary>
        private Transform _muzzleTransform;
        private string _hairType;
        /// <summary>
        /// Stays white unless Init is given a hair type and a colour string that parses as an HTML
        /// colour.
        /// </summary>
        private Color _hairColor = Color.white;

        private static readonly int WHITED_INTENSITY_PROPERTY = Shader.PropertyToID("_WhitedIntensity");
        private static readonly int DEATH_DISSOLVE_PROPERTY = Shader.PropertyToID("_DeathDessolveT");
        private static readonly int DEATH_DISSOLVE_RND_PROPERTY = Shader.PropertyToID("_DeathDessolveRnd");
        /// <summary>
        /// Resolves the same "_ID" property as _highlightId, so both names write the same outline
        /// value.
        /// </summary>
        private static readonly int PIXELIZER_ID_PROPERTY = Shader.PropertyToID("_ID");
        private static readonly int _albedo = Shader.PropertyToID("_Albedo");
        private static readonly int _diffuse = Shader.PropertyToID("_MainTex");
        private static readonly int _highlightId = Shader.PropertyToID("_ID");

        public bool AnimationInProgress => _creatureAnimator.IsAnimationInProgress();

        public bool IsAssetsLoaded => true;

        public bool RefreshItemsInProcess => false;

        public float NotificationIconXOffset => _notificationIconXOffset;

        public Creature3dAnimatorController AnimatorController => _animatorController;

        public FrameAnimator VisualEffectAnimator => _visualEffectAnimator;

        public FrameAnimator OverlayEffectAnimator => _overlayEffectAnimator;

        public ActorDescriptor Descriptor => _descriptor;

        public Direction Direction => _currentDirection;

        public event Action VisualRefreshed = () => { };
        public GameObject InvulnerabilityEffectView => _invulnerabilityEffectView;

        public GameObject UltimateCastEffectView => _ultimateCastEffectView;

        public CreatureNotificationView AlertNotificationView => _alertNotificationView;

        public CreatureNotificationView InvestigateNotificationView => _investigateNotificationView;

        public CreatureNotificationView SeekGiftNotificationView => _seekGiftNotificationView;

        public CreatureNotificationView SuppressedNotificationView => _suppressedNotificationView;

        public CreatureNotificationView PanicNotificationView => _panicNotificationView;

        public CreatureNotificationView SurrenderNotificationView => _surrenderNotificationView;

        public CreatureNotificationView HandNotificationView => _handNotificationView;

        public CreatureNotificationView ImplantUsageNotificationView => _implantUsageNotificationView;

        public MoveToPositionAnimation MoveToPositionAnimation => _moveToPosAnimation;

        public MeleeAttackAnimation MeleeAttackAnimation => _meleeAttackAnimation;
        public ThrowBackAnimation ThrowBackAnimation => _throwBackAnimation;

        public RangeAttackAnimation RangeAttackAnimation => _rangeAttackAnimation;

        public bool ThrowBackInProgress => _creatureAnimator.IsPlaying(_throwBackAnimation);

        public bool MoveToPosInProgress => _creatureAnimator.IsPlaying(_moveToPosAnimation);

        public bool InjureShakeInProgress => _creatureAnimator.IsPlaying(_injureShakeAnimation);

        /// <summary>
        /// Fields are assigned before the material is built, because the shader choice and skin
        /// texture depend on them.
        /// </summary>
        public void Init(ActorDescriptor descriptor, int skinIndex, string hairType, string hairColor,
            bool isCorpse = false, bool useUiShader = false, bool firstInit = true)
        {
            _descriptor = descriptor;
            _isSpaceMode = useUiShader;
            _hairType = hairType;
            // The colour is parsed only when a hair type is given; if parsing fails, the previous
            // colour is kept.
            if (!string.IsNullOrEmpty(hairType) && ColorUtility.TryParseHtmlString(hairColor, out var colorResult))
            {
                _hairColor = colorResult;
            }

            // Each call creates a new body material and appends it to _materials. The outline id
            // starts at 0, meaning no outline.
            var mat = new Material(_isSpaceMode ? _uiShader : _mixedPixelizedShader);
            mat.SetTexture(_diffuse, _descriptor.Skin[skinIndex]);
            mat.SetFloat(_highlightId, 0);
            _meshRenderer.sharedMaterial = mat;
            _materials.Add(mat);
            
            var preset = _animatorController.Preset;

            _packedActorMesh = descriptor.LoadedMesh;

            // The animator is initialised with the descriptor's packed mesh. The preset values are
            // then copied into each animation component, so later Play calls use these timings.
            _animatorController.Initialize(_packedActorMesh);
            _meleeAttackAnimation.SetDuration(preset.meleeAttackDuration);
            _meleeAttackAnimation.SetHitTime(preset.meleeAttackHitTime);
            _meleeAttackAnimation.SetMaxT(preset.meleeAttackMaxT);
            _meleeAttackAnimation.SetDelay(preset.meleeAttackMoveDelay);

            _moveToPosAnimation.SetDelay(preset.afterMoveDelay);
            _moveToPosAnimation.SetDuration(preset.moveDuration);
            _injureShakeAnimation.SetAnimParams(preset.hittedThrowbackDuration, preset.hittedMaxT,
                preset.hittedMaxPosTime);

            _throwBackAnimation.SetDuration(preset.throwbackDuration);
            
            // ApplyMeshRendererOffset adds to the position. Calling Init again with firstInit true
            // would shift the mesh by the offset a second time.
            if (firstInit)
            {
                ApplyMeshRendererOffset(_meshOffset);
            }

            InitShadow();
            Init2dCollider();
            InitVisualStates();


            // Corpses keep _isCorpse set and skip the idle animation. RefreshWeapon passes the
            // flag to SetGrip, and ConfigureForCorpse poses the final frame.
            if (isCorpse)
            {
                _isCorpse = true;
                return;
            }

            _animatorController.Play(AnimationType.Idle);
        }

        public void ApplyMeshRendererOffset(Vector3 offset)
        {
            _meshRenderer.transform.position += offset;
        }

        /// <summary>
        /// For the player's own creature, movement and melee animations drive the camera and the
        /// click collider is disabled.
        /// </summary>
        public void ConfigureForPlayer()
        {
            _moveToPosAnimation.ControlsCamera = true;
            _meleeAttackAnimation.ControlsCamera = true;
            _boxCollider.enabled = false;
        }

        public void ConfigureInventory(Inventory inventory)
        {
            _inventory = inventory;
        }


        /// <summary>
        /// Requires ConfigureInventory first. When the current weapon views as a WeaponDescriptor,
        /// its grip is set before the animator jumps to the corpse frame.
        /// </summary>
        public void ConfigureForCorpse()
        {
            _shadow.gameObject.SetActive(false);

            if (_inventory.CurrentWeapon?.View<ItemContentDescriptor>() is WeaponDescriptor wpn)
            {
                _animatorController.SetGrip(wpn.Grip, true);
            }

            _animatorController.CorpseFrame();
        }

        public void HideShadow()
        {
            _shadow.gameObject.SetActive(false);
        }

        public override string ToString()
        {
            return "CreatureView, " +
                   Environment.NewLine +
                   _creatureAnimator +
                   $"Current visual state: {_currentVisualState}" +
                   Environment.NewLine;
        }

        /// <summary>
        /// Turns off every state component and the effect animator, re-enables the animator
        /// controller, and clears the grayscale and frozen keywords. Burning is then switched back
        /// on if it is still in the active list. _currentVisualState and _activeStates are left
        /// unchanged.
        /// </summary>
        public void HideVisualState()
        {
            foreach (var state in _visualStates)
            {
                state.Value.enabled = false;
            }

            _visualEffectAnimator.gameObject.SetActive(false);
            _animatorController.enabled = true;
            _signal.gameObject.SetActive(false);
            SetGrayscale(false);
            SetFrozen(false);
            if (_activeStates.Contains(CreatureVisualState.Burning))
            {
                SetBurning(true);
            }
        }

        /// <summary>
        /// Only one state is shown at a time. The new one hides the previous one, and it is
        /// appended to the active list only if absent. Example: adding Frozen and then Burning
        /// shows Burning with the list [Frozen, Burning]. Adding Frozen again shows Frozen, but the
        /// list order stays the same. A state with no matching component throws from the
        /// dictionary.
        /// </summary>
        public void AddVisualState(CreatureVisualState visualState)
        {
            if (visualState == CreatureVisualState.None)
            {
                return;
            }

            if (_currentVisualState != CreatureVisualState.None)
            {
                _visualStates[_currentVisualState].Hide();
            }

            _visualStates[visualState].Show();
            _currentVisualState = visualState;
            if (!_activeStates.Contains(visualState))
            {
                _activeStates.Add(visualState);
            }
        }

        /// <summary>
        /// Removing a state that is not shown only drops it from the list. Removing the shown one
        /// hides it and shows the last remaining entry. Example: with [Frozen, Burning] showing
        /// Burning, removing Burning shows Frozen; removing Frozen then leaves None.
        /// </summary>
        public void RemoveVisualState(CreatureVisualState visualState)
        {
            if (visualState == CreatureVisualState.None)
            {
                return;
            }

            _activeStates.Remove(visualState);
            if (_currentVisualState == visualState)
            {
                _visualStates[visualState].Hide();
                if (_activeStates.Count > 0)
                {
                    _currentVisualState = _activeStates[_activeStates.Count - 1];
                    _visualStates[_currentVisualState].Show();
                }
                else
                {
                    _currentVisualState = CreatureVisualState.None;
                }
            }
        }

        /// <summary>
        /// Affects only materials that exist now. Materials created later by RefreshItemsRender
        /// start without the keyword.
        /// </summary>
        public void SetGrayscale(bool isOn)
        {
            foreach (var mat in _materials)
            {
                if (isOn)
                {
                    mat.EnableKeyword("VISUAL_STUN");
                }
                else
                {
                    mat.DisableKeyword("VISUAL_STUN");
                }
            }
        }

        /// <summary>
        /// Turning it on restarts the timer and picks a random seed in 0..1 for the shader. It also
        /// scales the duration by 0.9 to 1.05: a max of 2 gives a duration between 1.8 and 2.1
        /// seconds. Turning it off pauses the timer and removes the keyword.
        /// </summary>
        public void SetDeathDissolve(bool val)
        {
            if (val)
            {
                _deathDissolveTimer.Start();
                _deathDisolveT = UnityEngine.Random.Range(0f, 1f);
                _deathDissolveDuration = _deathDissolveMaxDuration * UnityEngine.Random.Range(0.9f, 1.05f);
            }
            else
            {
                _deathDissolveTimer.Pause();
            }

            foreach (var mat in _materials)
            {
                if (val)
                {
                    mat.EnableKeyword("DEATH_DISSOLVE");
                    mat.SetFloat(DEATH_DISSOLVE_RND_PROPERTY, _deathDisolveT);
                }
                else
                {
                    mat.DisableKeyword("DEATH_DISSOLVE");
                }
            }
        }

        public void SetFrozen(bool isFrozen)
        {
            SetMaterialKeyword("VISUAL_FROZEN", isFrozen);
        }

        public void SetBurning(bool isBurning)
        {
            SetMaterialKeyword("VISUAL_BURNING", isBurning);
        }

        public void SetPoisoned(bool isActive)
        {
            SetMaterialKeyword("VISUAL_POISONED", isActive);
        }

        public void SetPhantom(bool isActive)
        {
            SetMaterialKeyword("VISUAL_PHANTOM", isActive);
        }

        public void SetMatrix(bool isActive)
        {
            SetMaterialKeyword("VISUAL_MATRIX", isActive);
        }

        /// <summary>
        /// Toggles the shadow, body, both effect animators, item renderers, particles and every
        /// notification's graphics together. The ultimate particle renderer is touched only while
        /// its effect view is active.
        /// </summary>
        public void EnableAllRenderers(bool enable)
        {
            _shadow.enabled = enable;
            _meshRenderer.enabled = enable;
            _visualEffectAnimator.Renderer.enabled = enable;
            _overlayEffectAnimator.Renderer.enabled = enable;

            foreach (var dynamicRenderer in _dynamicRenderers)
            {
                dynamicRenderer.enabled = enable;
            }

            _invulnerabilityParticleSystemRenderer.enabled = enable;

            if (_ultimateCastEffectView.activeSelf)
            {
                _ultimateParticleSystemRenderer.enabled = enable;
            }

            _alertNotificationView.SetGraphicsEnabled(enable);
            _investigateNotificationView.SetGraphicsEnabled(enable);
            _suppressedNotificationView.SetGraphicsEnabled(enable);
            _seekGiftNotificationView.SetGraphicsEnabled(enable);
            _handNotificationView.SetGraphicsEnabled(enable);
            _surrenderNotificationView.SetGraphicsEnabled(enable);
            _panicNotificationView.SetGraphicsEnabled(enable);
            _implantUsageNotificationView.SetGraphicsEnabled(enable);
        }

        /// <summary>
        /// A silent update records the direction without rotating the mesh.
        /// AnimatorControllerOnAnimationStart applies the recorded direction when the next
        /// animation starts.
        /// </summary>
        public void UpdateDirection(Direction direction, bool silent = false)
        {
            if (!silent)
            {
                var newRotation = DirectionToRotation(direction);
                _meshRenderer.transform.rotation = Quaternion.Euler(newRotation);
            }

            _currentDirection = direction;
        }

        /// <summary>
        /// Requires ConfigureInventory. Every spawned item and its material is destroyed, then
        /// rebuilt in a fixed order: armor, leggings, helmet, hair, boots, weapon.
        /// </summary>
        public void RefreshItemsRender(bool forceBareHands = false)
        {

            ClearEquippedItems();

            var armor = _inventory.ArmorSlot.First;
            if (armor != null)
            {
                if (armor.View<ItemContentDescriptor>() is ArmorDescriptor armorDesc)
                {
                    EquipItem(armorDesc.Parts, armor.Id);    
                }
            }

            var legs = _inventory.LeggingsSlot.First;
            if (legs != null)
            {
                if (legs.View<ItemContentDescriptor>() is LeggingsDescriptor leggingsDesc)
                {
                    EquipItem(leggingsDesc.Parts, legs.Id);    
                }
            }
            var helmet = _inventory.HelmetSlot.First;
            var hideHair = false;
            if (helmet != null)
            {
                if (helmet.View<ItemContentDescriptor>() is HelmetDescriptor helmetDesc)
                {
                    // A helmet whose record sets HideHair stops EquipHair below. Hair is also
                    // skipped when no hair type was given to Init.
                    hideHair = helmet.Record<HelmetRecord>().HideHair;
                    EquipItem(helmetDesc.Parts, helmet.Id);    
                }
            }

            if (!hideHair && !string.IsNullOrEmpty(_hairType))
            {
                EquipHair(_hairType, _hairColor);
            }
                    
            var boots = _inventory.BootsSlot.First;
            if (boots != null)
            {
                if (boots.View<ItemContentDescriptor>() is BootsDescriptor bootsDesc)
                {
                    EquipItem(bootsDesc.Parts, boots.Id);    
                }
            }

            var wpn = _inventory.CurrentWeapon;
            if (wpn != null)
            {
                // forceBareHands, or a weapon whose view is not a WeaponDescriptor, gives the
                // bare-hands grip and spawns no weapon.
                if (wpn.View<ItemContentDescriptor>() is WeaponDescriptor wpnDesc && !forceBareHands)
                {
                    RefreshWeapon(wpnDesc, wpn.Id, wpn.IsImplicit);
                }
                else
                {
                    RefreshWeapon();
                }
            }
            else
            {
                RefreshWeapon();
            }


            // After the rebuild, every state component is hidden and the current one is shown
            // again. Frozen's component is left alone when Frozen is current, so it is not hidden
            // before Show.
            if (_currentVisualState != CreatureVisualState.None)
            {
                if (_visualStates.TryGetValue(_currentVisualState, out var state))
                {
                    foreach (var visState in _visualStates)
                    {
                        if (_currentVisualState == CreatureVisualState.Frozen &&
                            visState.Key == CreatureVisualState.Frozen)
                        {
                            continue;
                        }
                        visState.Value.Hide();
                    }

                    state.Show();
                }
            }
        }

        public void LoadAssets()
        {
            
        }

        /// <summary>
        /// The sprite is changed only when showing; hiding keeps whatever sprite was last set.
        /// </summary>
        public void RefreshSignalState(bool show, bool isAlly)
        {
            _signal.gameObject.SetActive(show);
            if (show)
            {
                _signal.sprite = isAlly ? _allySignalSprite : _enemySignalSprite;
            }
        }

        public bool CanPlayAnimation(AnimationType animationType)
        {
            return _animatorController.CanPlay(animationType);
        }

        /// <summary>
        /// A Death animation also starts the death dissolve when the descriptor enables that
        /// effect.
        /// </summary>
        public void PlayAnimation(AnimationType animationType, bool force = false)
        {
            _animatorController.Play(animationType);
            if (animationType == AnimationType.Death && _descriptor.DeathDissolveEffect)
            {
                SetDeathDissolve(true);
            }
        }

        /// <summary>
        /// Restarts the flash timer; UpdateFade then drives the whitening from the fade curve.
        /// </summary>
        public void PlayDamageFade()
        {
            _fadeTimer.Start();
        }

        /// <summary>
        /// The fade lasts as long as the preset's Death keyframes take to play: frame count divided
        /// by framerate. Example: 12 frames at 8 fps fade over 1.5 seconds.
        /// </summary>
        public void FadeOutShadow()
        {
            var keyframe = _animatorController.Preset.keyFramesList.Find(ad => ad.AnimationType == AnimationType.Death);
            var totalTimeToPlay = keyframe.Keyframes.Length * (1f / keyframe.Framerate);
            _shadow.DOFade(0f, totalTimeToPlay);
            
        }

        public void Shake(CellPosition creaturePos, int destX, int destY)
        {
            // A shake already playing is not restarted or re-targeted.
            if (_injureShakeAnimation.AnimationInProgress) return;
            _injureShakeAnimation.Initialize(creaturePos, new CellPosition(destX, destY));
            _creatureAnimator.Play(_injureShakeAnimation);
        }

        public void PlayRangeAttackAnimation()
        {
            _creatureAnimator.Play(_rangeAttackAnimation);
        }

        public void PlayWaitAnimation()
        {
            _creatureAnimator.Play(_waitAnimation);
        }

        /// <summary>
        /// Fallback order is the cached weapon muzzle, then the animator's "Weapon" bone, then its
        /// "Muzzle" bone, then this creature's own transform.
        /// </summary>
        public Transform GetMuzzleRoot()
        {
            if (_muzzleTransform != null) return _muzzleTransform;
            if (_animatorController.BoneMap.TryGetValue("Weapon", out var boneTransform))
            {
                return boneTransform;
            }
            if (_animatorController.BoneMap.TryGetValue("Muzzle", out var boneTransform2))
            {
                return boneTransform2;
            }
            return transform;
        }

        public void PlayMoveToPosAnimation(CellPosition cellPosition)
        {
            _moveToPosAnimation.Initialize(cellPosition);
            // The time scale is copied from the animator controller on every play, so changes to
            // it apply to the next move.
            _moveToPosAnimation.TimeScale = _animatorController.MoveTimeScale;
            _creatureAnimator.Play(_moveToPosAnimation);
        }

        public void PlayMeleeAttackAnimation(CellPosition cellPosition)
        {
            _meleeAttackAnimation.Initialize(cellPosition);
            _creatureAnimator.Play(_meleeAttackAnimation);
        }

        public void PlayThrowbackAnimation(CellPosition cellPosition, float delay)
        {
            _throwBackAnimation.Initialize(cellPosition, delay);
            _creatureAnimator.Play(_throwBackAnimation);
        }

        /// <summary>
        /// Outline ids: 0 off, 1 friendly, 2 otherwise. The value is stored so a damage flash can
        /// restore it.
        /// </summary>
        public void Highlight(bool val, bool isFriendly)
        {
            var value = val ? (isFriendly ? 1f : 2f) : 0f;
            _currentOutlineId = value;
            foreach (var mat in _materials)
            {
                mat.SetFloat(PIXELIZER_ID_PROPERTY, value);
            }
        }
        
        /// <summary>
        /// Corpse outline ids: 3 highlighted, 4 looted, 5 empty. Empty wins over looted when both
        /// are true, and 0 is used when not highlighted.
        /// </summary>
        public void HighlightAsCorpse(bool val, bool isEmpty, bool wasLooted)
        {
            var value = 0f;
            if (val)
            {
                value = 3f;
                if (isEmpty)
                {
                    value = 5f;    
                }
                else if (wasLooted)
                {
                    value = 4f;
                }
            }

            _currentOutlineId = value;
            foreach (var mat in _materials)
            {
                mat.SetFloat(PIXELIZER_ID_PROPERTY, value);
            }
        }

        private void Awake()
        {
            // Each animation start re-applies the rotation of the stored direction.
            _animatorController.OnAnimationStart += AnimatorControllerOnAnimationStart;
        }

        /// <summary>
        /// Unsubscribes, detaches the body material, destroys spawned items with their materials,
        /// then destroys every remaining material, including the body's.
        /// </summary>
        private void OnDestroy()
        {
            _animatorController.OnAnimationStart -= AnimatorControllerOnAnimationStart;
            _meshRenderer.sharedMaterial = null;
            ClearEquippedItems();
            foreach (var mat in _materials)
            {
                Destroy(mat);
            }

            _materials.Clear();
        }

        private void Update()
        {
            if (!animate)
            {
                return;
            }

            UpdateFade();
            UpdateDeathDissolve();
        }
        #region PrivateMethods

        /// <summary>
        /// A weapon spawns only when its descriptor, prefab and texture are all present; otherwise
        /// the grip becomes bare hands. The spawned instance gets its own material, bone attachment
        /// and muzzle lookup.
        /// </summary>
        private void RefreshWeapon(WeaponDescriptor desc = null, string id = null, bool isImplicit = false)
        {
            if (desc == null || desc.Prefab == null || desc.Texture == null)
            {
                _animatorController.SetGrip(HandsGrip.BareHands, _isCorpse);
                return;
            }

            _animatorController.SetGrip(desc.Grip, _isCorpse);

            var wpnInstance = Instantiate(desc.Prefab, transform);
            SetupMaterial(wpnInstance, desc.Texture, Color.white);
            AttachToBones(wpnInstance);
            SetMuzzle(wpnInstance);
            _equippedItems.Add(wpnInstance);
        }
        
        /// <summary>
        /// A hair type with no matching prefab logs a warning and spawns nothing. Matched hair uses
        /// the descriptor's hair texture tinted with the given colour.
        /// </summary>
        private void EquipHair(string archType, Color color)
        {
            var hairPrefab = MatchHairPrefab(archType);
            if (hairPrefab == null)
            {
                Debug.LogWarning($"No prefab found for Hair: {archType}");
                return;
            }

            var hairInstance = Instantiate(hairPrefab, transform);
            SetupMaterial(hairInstance, _descriptor.HairTexture, color);
            AttachToBones(hairInstance);
            _equippedItems.Add(hairInstance);
        }
        
        /// <summary>
        /// One prefab is spawned per part that matches the descriptor's archetypes; parts with no
        /// match are skipped silently. The id parameter is not read here.
        /// </summary>
        private void EquipItem(List<ArmorPartInfo> parts, string id)
        {
            if (parts == null || parts.Count == 0)
            {
                Debug.LogWarning("No parts provided for equipping.");
                return;
            }

            foreach (var part in parts)   
            {
                var equipPrefab = MatchPrefab(part);
                if (equipPrefab == null)
                {
                    continue;
                }

                var equipInstance = Instantiate(equipPrefab, transform);
                
                SetupMaterial(equipInstance, part.Texture, Color.white);
                AttachToBones(equipInstance);
                _equippedItems.Add(equipInstance);
            }
        }

        /// <summary>
        /// An archetype whose ArmorType is null counts as no match. Otherwise the part is matched
        /// by prefab name, and the result is null when no name fits.
        /// </summary>
        private GameObject MatchPrefab(ArmorPartInfo part)
        {
            var res = _descriptor.ArmorArchTypes.Find(a => a.ArmorType == part.ArmorType);
            if (res.ArmorType == null)
            {
                return null;
            }
            
            return res.Prefabs.Find(p => p.name == part.ArmorPart);
        }

        /// <summary>
        /// An archetype whose HairType is null counts as no match, which returns null.
        /// </summary>
        private GameObject MatchHairPrefab(string hairArchType)
        {
            var res = _descriptor.HairArchTypes.Find(a => a.HairType == hairArchType);
            if (res.HairType == null)
            {
                return null;
            }

            return res.Prefab;
        }
        
        /// <summary>
        /// Only the first Renderer found in the instance's children gets the new material. Tracking
        /// it in _materials lets outline, flash and dissolve reach the item.
        /// </summary>
        private void SetupMaterial(GameObject instance, Texture texture, Color albedo)
        {
            var renderer = instance.GetComponentInChildren<Renderer>();
            if (renderer == null)
            {
                Debug.LogWarning($"No renderer found on {instance.name}, skipping material setup.");
                return;
            }

            var newMat = new Material(_isSpaceMode ? _uiShader : _mixedPixelizedShader);
            newMat.SetTexture(_diffuse, texture);
            newMat.SetFloat(_highlightId, 0);
            newMat.SetColor(_albedo, albedo);

            renderer.sharedMaterial = newMat;
            _materials.Add(renderer.sharedMaterial);
        }
        
        /// <summary>
        /// Stops at the first bone targeting "Muzzle"; if none is found, _muzzleTransform keeps its
        /// previous value.
        /// </summary>
        private void SetMuzzle(GameObject instance)
        {
            foreach (var bone in instance.GetComponentsInChildren<ItemBone>())
            {
                if (bone.TargetBoneId != "Muzzle") continue;
                _muzzleTransform = bone.transform;
                break;
            }
        }

        /// <summary>
        /// Muzzle bones are skipped here because SetMuzzle handles them. Other bones copy the
        /// body's rotation before attaching to the matching animator bone. Every item renderer
        /// copies the body renderer's enabled flag, so items added while hidden stay hidden, and is
        /// tracked for EnableAllRenderers even when no bone matched.
        /// </summary>
        private void AttachToBones(GameObject instance)
        {
            var items = instance.GetComponentsInChildren<ItemBone>();

            var meshRendEnabled = _meshRenderer.enabled;
            foreach (var item in items)
            {
                if (item.TargetBoneId == "Muzzle") continue;
                if (_animatorController.BoneMap.TryGetValue(item.TargetBoneId, out var boneTransform))
                {
                    item.transform.rotation = _meshRenderer.transform.rotation;
                    item.AttachToBone(boneTransform);
                }

                var dynamicRenderers = item.GetComponentsInChildren<MeshRenderer>();
                foreach (var dynRenderer in dynamicRenderers)
                {
                    dynRenderer.enabled = meshRendEnabled;
                }
                _dynamicRenderers.AddRange(dynamicRenderers);
            }
        }

        /// <summary>
        /// Both lists are cleared after release, so the next RefreshItemsRender starts from an
        /// empty set.
        /// </summary>
        private void ClearEquippedItems()
        {
            foreach (var equipItem in _equippedItems)
            {
                ReleaseItem(equipItem);
            }
            _dynamicRenderers.Clear();
            _equippedItems.Clear();
        }

        /// <summary>
        /// Uses the same first-renderer lookup as SetupMaterial, so it removes and destroys the
        /// material created for that instance.
        /// </summary>
        private void ReleaseItem(GameObject item)
        {
            var renderer = item.GetComponentInChildren<Renderer>();
            if (renderer != null && renderer.sharedMaterial != null)
            {
                _materials.Remove(renderer.sharedMaterial);
                Destroy(renderer.sharedMaterial);
            }

            Destroy(item);
        }

        /// <summary>
        /// While timer time is within _fadeDuration, whitening follows the curve and the outline is
        /// forced to 0. After that, the timer is paused, whitening is set to 0 and the stored
        /// outline id is restored.
        /// </summary>
        private void UpdateFade()
        {
            if (!_fadeTimer.Started)
            {
                return;
            }
            var isFading = _fadeTimer.Time <= _fadeDuration;
            if (!isFading)
            {
                _fadeTimer.Pause();
            }
            var animValue = isFading ? _fadeCurve.Evaluate(_fadeTimer.Time) : 0f;
            foreach (var mat in _materials)
            {
                mat.SetFloat(WHITED_INTENSITY_PROPERTY, animValue);
                mat.SetFloat(PIXELIZER_ID_PROPERTY, isFading ? 0 : _currentOutlineId);
            }
        }

        /// <summary>
        /// Dissolve progress waits a quarter of _fadeDuration and then rises linearly, clamped to
        /// 0..1. Example: fade 0.4, duration 2 and time 1.1 give (1.1 - 0.1) / 2 = 0.5.
        /// </summary>
        private void UpdateDeathDissolve()
        {
            if (!_deathDissolveTimer.Started)
            {
                return;
            }

            var dissolveT = Mathf.Clamp01(Mathf.Max(_deathDissolveTimer.Time - _fadeDuration * 0.25f, 0) /
                                          _deathDissolveDuration);

            foreach (var mat in _materials)
            {
                mat.SetFloat(DEATH_DISSOLVE_PROPERTY, dissolveT);
            }
        }

        /// <summary>
        /// Gives the Euler angles for the mesh's facing. Any direction not listed gets no rotation.
        /// </summary>
        private Vector3 DirectionToRotation(Direction direction)
        {
            switch (direction)
            {
                case MELLAFEN.Direction.Up:
                    return new Vector3(45, -180, 0);
                case MELLAFEN.Direction.Down:
                    return new Vector3(-45, 0, 0);
                case MELLAFEN.Direction.Left:
                    return new Vector3(0, 90, -45);
                case MELLAFEN.Direction.Right:
                    return new Vector3(0, -90, 45);
                case MELLAFEN.Direction.LeftUp:
                    return new Vector3(35, 130, -35);
                case MELLAFEN.Direction.RightUp:
                    return new Vector3(35, -130, 35);
                case MELLAFEN.Direction.LeftDown:
                    return new Vector3(-35, -310, -35);
                case MELLAFEN.Direction.RightDown:
                    return new Vector3(-30, -57, 38);
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Clearing first lets Init run again without duplicate keys. Two components reporting the
        /// same state would make Dictionary.Add throw.
        /// </summary>
        private void InitVisualStates()
        {
            var states = GetComponents<BaseCreatureVisualState>();
            _visualStates.Clear();
            foreach (var state in states)
            {
                _visualStates.Add(state.VisualState, state);
            }
        }

        /// <summary>
        /// Toggles one shader keyword on every tracked material. The frozen, burning, poisoned,
        /// phantom and matrix setters all use it.
        /// </summary>
        public void SetMaterialKeyword(string keyword, bool val)
        {
            foreach (var mat in _materials)
            {
                if (val)
                {
                    mat.EnableKeyword(keyword);
                }
                else
                {
                    mat.DisableKeyword(keyword);
                }
            }
        }

        private void Init2dCollider()
        {
            _boxCollider.size = _descriptor.BoxColliderSize;
            _boxCollider.offset = _descriptor.BoxColliderOffset;
        }

        /// <summary>
        /// The big shadow sprite sits 0.04 lower; both shadow sizes keep the same depth of 2.1.
        /// </summary>
        private void InitShadow()
        {
            _shadow.sprite = _descriptor.BigShadow ? _bigShadowSprite : _normalShadowSprite;
            _shadow.transform.localPosition = _descriptor.BigShadow ? new Vector3(0,-0.04f,2.1f) : new Vector3(0,0,2.1f);;
        }

        #endregion

        private void AnimatorControllerOnAnimationStart(AnimationType obj)
        {
            UpdateDirection(_currentDirection, silent: false);
        }
    }
}
