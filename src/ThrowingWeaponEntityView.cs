/*
 * Animates a thrown weapon as a spinning 3D model that travels from the thrower towards a target
 * cell. Initialize picks the start point (the thrower's Weapon bone, or else the start cell) and
 * an end point lifted above the target cell, then builds the model and a material for it.
 * ProcessStep is a coroutine that moves the object to a given fraction of that path while spinning
 * it. The graphics and material made by one Initialize are destroyed by the next one, and the
 * material is also destroyed when the object is destroyed.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    public class ThrowingWeaponEntityView : BaseEntityView
    {    
        [SerializeField] private float _rotationsInSeconds;
        [SerializeField] private Vector3 _rotationEuler;
        [SerializeField] private Shader _shader;
        [SerializeField] private WeaponDescriptor _defaultWeaponDescriptor;
        [SerializeField] private float _leviation;
        
        private static readonly int _albedo = Shader.PropertyToID("_Albedo");
        private static readonly int _diffuse = Shader.PropertyToID("_MainTex");
        private static readonly int _highlightId = Shader.PropertyToID("_ID");
        
        private Material _material;
        private GameObject _graphics;
        /// <summary>
        /// Degrees per second, signed by the throw direction: 2 rotations per second give 720, or
        /// -720 for a throw to the right.
        /// </summary>
        private float RotationSpeedInSeconds => _rotationMultiplier * _rotationsInSeconds * 360f;
        private Vector3 _start;
        private Vector3 _end;
        private float _stepDuration;
        private bool _isInstantiated;
        private Creature3dView _creature3dView;
        private float _rotationMultiplier = 1f;
        
        public void Initialize(Creature3dView creature3dView, WeaponDescriptor weaponDescriptor, CellPosition startPosition, CellPosition targetPosition)
        {            
            // Drops the graphics and material of an earlier throw so that the same view can be
            // initialized again.
            Destroy(_graphics);
            Destroy(_material);
            
            _creature3dView = creature3dView;
            
            var endPosition = _mapRenderer.CoordsToPositionCenterPivot(targetPosition);            
            float stepTime = weaponDescriptor.VisualReachCellDuration;
                        
            // _start and _end are set before InstantiateGraphics because SetupDirection reads
            // them.
            _start = GetStartPosition(creature3dView, startPosition);            
            _end = endPosition + Vector2.up * _leviation;
            
            transform.position = _start;
            // InstantiateGraphics may then replace this reset rotation with the held weapon's
            // rotation.
            transform.rotation = Quaternion.Euler(0, 0, 0);
            
            InstantiateGraphics(weaponDescriptor, creature3dView);
                        
            _stepDuration = stepTime;
        }
        
        private void OnDestroy()
        {
            Destroy(_material);
        }

        /// <summary>
        /// Each call moves the object from where it stands now to the point at this fraction of the
        /// whole path, over _stepDuration seconds of animation-scaled time. Example: start (0,0),
        /// end (2,1) and progress 0.5 give a target of (1, 0.5). A progress of 0 yields nothing.
        /// </summary>
        public IEnumerator ProcessStep(float progress)
        {
            if (!_isInstantiated)
            {
                Debug.LogWarning("Using Throwing Weapon Entity View without initializing it!");
                InstantiateGraphics(_defaultWeaponDescriptor, _creature3dView);
            }
            
            if (progress == 0)
            {
                yield break;
            }
            
            Vector3 previousPos = transform.position;
            Vector3 targetPos = Vector3.Lerp(_start, _end, progress);
            float ellapsedTime = 0;
            
            while (ellapsedTime < _stepDuration)
            {
                ellapsedTime += Time.deltaTime * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScale();
                float moveProgress = ellapsedTime / _stepDuration;
                moveProgress = Mathf.Clamp01(moveProgress);
                
                var newPos = Vector3.Lerp(previousPos, targetPos, moveProgress);
                transform.position = newPos;
                RotateGraphics();
                
                yield return null;
            }
        }
        
        /// <summary>
        /// Starts at the Weapon bone's world position when the creature's bone map has that bone;
        /// otherwise at the start cell's centre lifted by _leviation.
        /// </summary>
        private Vector3 GetStartPosition(Creature3dView creature3dView, CellPosition startPosition)
        {
            if (creature3dView.AnimatorController.BoneMap.TryGetValue("Weapon", out Transform boneMap))
            {
                return boneMap.position;
            }
            
            return _mapRenderer.CoordsToPositionCenterPivot(startPosition) + Vector2.up * _leviation;
        }
        
        private void RotateGraphics()
        {
            float angle = RotationSpeedInSeconds * Time.deltaTime * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScale();
            // Example: at 720 degrees per second, a 0.016 s frame and a time scale of 1 turn it
            // 11.52 degrees along the normalized _rotationEuler direction.
            transform.Rotate(_rotationEuler.normalized * angle);
        }
        
        private void InstantiateGraphics(WeaponDescriptor weaponDescriptor, Creature3dView creature3dView)
        {
            // A descriptor that lacks its prefab or its texture is replaced as a whole by the
            // default one.
            if (weaponDescriptor.Prefab == null || weaponDescriptor.Texture == null)
            {
                weaponDescriptor = _defaultWeaponDescriptor;
            }
            
            SetupRenderer(weaponDescriptor, creature3dView);
            SetupMaterial(weaponDescriptor);
            SetupDirection();
            
            _isInstantiated = true;
            
            if (!creature3dView.AnimatorController.BoneMap.TryGetValue("Weapon", out Transform boneMap))
            {
                return;
            }
            
            if (boneMap.transform.childCount == 0)
            {
                return;
            }

            // The first child of the bone is taken as the held weapon's graphics, and the thrown
            // copy starts with its rotation.
            Transform weaponGraphicsRoot = boneMap.transform.GetChild(0);
            transform.rotation = weaponGraphicsRoot.transform.rotation;
        }
        
        private void SetupRenderer(WeaponDescriptor weaponDescriptor, Creature3dView creature3dView)
        {
            // The prefab is placed at the world origin to measure how far its renderer's bounds
            // centre lies from its pivot; shifting it back by that offset centres the model on
            // this object, so the spin turns around its visual centre.
            _graphics = Instantiate(weaponDescriptor.Prefab, transform);
            _graphics.transform.position = Vector3.zero;
            Vector3 offset = _graphics.GetComponentInChildren<Renderer>().bounds.center - _graphics.transform.position;
            _graphics.transform.localPosition = -offset;
        }
        
        private void SetupMaterial(WeaponDescriptor weaponDescriptor)
        {
            var rendererComponent = _graphics.GetComponentInChildren<Renderer>();
            if (rendererComponent == null)
            {
                Debug.LogWarning($"No renderer found on {_graphics.name}, skipping material setup.");
                return;
            }
                    
            // A new material is made for each throw and assigned as sharedMaterial, so the
            // renderer uses this instance directly; _ID is set to 0 and _Albedo to white.
            _material = new Material(_shader);
            _material.SetTexture(_diffuse, weaponDescriptor.Texture);
            _material.SetFloat(_highlightId, 0);
            _material.SetColor(_albedo, Color.white);
            rendererComponent.sharedMaterial = _material;
        }
        
        private void SetupDirection()
        {
            // The value is -1 when the throw goes right (start x below end x) and 1 otherwise,
            // which flips the spin direction.
            _rotationMultiplier = _start.x < _end.x ? -1 : 1;
        }
    }
}
