/*
 * Drives the look of a ship model: part meshes per tier, light colours and materials for a
 * standard or supporter skin, and which of six particle trails plays. There are three trail sets
 * (standard, supporter, and one used while _isInBramfatura is set), each with a travelling and an
 * orbiting variant. RefreshSkin activates the travelling trail object of the chosen set, and
 * ChangeTrail plays the travelling or orbiting variant of that set and stops the rest. RefreshSkin
 * runs on Start (optionally at the end of the first frame), whenever GameSettings raises
 * OnShowSkinChanged, and from SetIsInBramfatura. Each frame, Update sets the orbiting trails'
 * emission rate from the distance moved since the previous frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class SpaceshipSkin : MonoBehaviour
    {
        [SerializeField] 
        private Spaceship _spaceship;
        
        [SerializeField] 
        private ParticleSystem _stdTrail = null;
        
        [SerializeField] 
        private ParticleSystem _premiumTrail = null;
        
        [SerializeField] 
        private ParticleSystem _bramfaturaTrail = null;
        
        [SerializeField] 
        private ParticleSystem _stdOrbitingTrail = null;
        
        [SerializeField] 
        private ParticleSystem _premiumOrbitingTrail = null;
        
        [SerializeField] 
        private ParticleSystem _bramfaturaOrbitingTrail = null;
        
        /// <summary>
        /// Every system listed here is switched to the custom simulation space in Start.
        /// </summary>
        [SerializeField] 
        private ParticleSystem[] _allParticleSystems = null;

        [Header("Trail settings")] 
        [SerializeField]
        private float _particleLifeTime;
        
        /// <summary>
        /// Orbiting-trail particles per world unit moved; SetEmissionOverTime multiplies it by the
        /// distance covered in one frame.
        /// </summary>
        [SerializeField] 
        private float _densityParticlesPerUnit;

        [SerializeField] 
        private float _orbitingTrailEmissionMultiplier;
        
        [Header("Magnum parts")] 
        
        [SerializeField]
        private GameObject _cargoT1;
        
        [SerializeField]
        private GameObject _cargoT2;
        
        [SerializeField]
        private GameObject _engineT1;
        
        [SerializeField]
        private GameObject _engineT2;
        
        [SerializeField]
        private GameObject _engineeringT1;
        
        [SerializeField]
        private GameObject _engineeringT2;
        
        [SerializeField]
        private GameObject _hqT1;
        
        [SerializeField]
        private GameObject _hqT2;
        
        [SerializeField]
        private GameObject _navigationT1;
        
        [SerializeField]
        private GameObject _navigationT2;
        
        [SerializeField]
        private GameObject _scienceT1;
        
        [SerializeField]
        private GameObject _scienceT2;

        [Header("Colors for light")] 
        [SerializeField]
        private UnityEngine.Color _stdBackLight;
        
        [SerializeField]
        private UnityEngine.Color _premiumBackLight;
        
        [SerializeField]
        private UnityEngine.Color _bramfaturaBackLight;
        
        [SerializeField]
        private UnityEngine.Color _stdAdditionalLight;
        
        [SerializeField]
        private UnityEngine.Color _premiumAdditionalLight;
        
        [SerializeField]
        private UnityEngine.Color _bramfaturaAdditionalLight;
        
        [Header("Materials")]
        [SerializeField]
        private Material _detailsStdMat;
        
        [SerializeField]
        private Material _detailsPremiumMat;
        
        [SerializeField]
        private Material _shipStdMat;
        
        [SerializeField]
        private Material _shipPremiumMat;
        
        [SerializeField] 
        private MeshRenderer[] _detailsRenderers;
        
        [SerializeField] 
        private MeshRenderer[] _shipRenderers;
        
        [SerializeField] 
        private Light _backLight;
        
        [SerializeField] 
        private Light[] _additionalLights;

        [Header("Steam settings")] 
        [SerializeField] 
        private bool _awaitSteamInit; 

        /// <summary>
        /// Chooses travelling versus orbiting trails in ChangeTrail. It starts false, so orbiting
        /// trails are chosen until ResetOrbitingPlanet is called.
        /// </summary>
        private bool _isTravelling;
        /// <summary>
        /// Overrides the skin choice for lights and trails, but not for materials.
        /// </summary>
        private bool _isInBramfatura;
        /// <summary>
        /// -1 means no orbit progress has been recorded; ChangeTrail resets it to this value.
        /// </summary>
        private double _previousProgress = -1;
        /// <summary>
        /// Position at the end of the last Update; the emission rate is based on the distance from
        /// it.
        /// </summary>
        private Vector3 _previousPosition;

        /// <summary>
        /// Switches to the orbiting trail variant and reapplies the trail selection.
        /// </summary>
        public void SetOrbitingPlanet(Transform planetTransform)
        {
            _isTravelling = false;
            ChangeTrail();
        }

        public void SetIsInBramfatura(bool isInBramfatura)
        {
            _isInBramfatura = isInBramfatura;
            RefreshSkin();
        }
        
        public void ResetOrbitingPlanet()
        {
            _isTravelling = true;
            ChangeTrail();
        }

        /// <summary>
        /// Only tiers 1 and 2 are handled; any other value leaves both part objects as they were.
        /// The other Set methods for ship parts below follow the same pattern.
        /// </summary>
        public void SetCargo(int tier)
        {
            switch (tier)
            {
                case 1:
                    _cargoT1.SetActive(true);
                    _cargoT2.SetActive(false);
                    break;
                case 2:
                    _cargoT1.SetActive(false);
                    _cargoT2.SetActive(true);
                    break;
            }
        }
        
        public void SetEngine(int tier)
        {
            switch (tier)
            {
                case 1:
                    _engineT1.SetActive(true);
                    _engineT2.SetActive(false);
                    break;
                case 2:
                    _engineT1.SetActive(false);
                    _engineT2.SetActive(true);
                    break;
            }
        }
        
        public void SetEngineering(int tier)
        {
            switch (tier)
            {
                case 1:
                    _engineeringT1.SetActive(true);
                    _engineeringT2.SetActive(false);
                    break;
                case 2:
                    _engineeringT1.SetActive(false);
                    _engineeringT2.SetActive(true);
                    break;
            }
        }
        
        public void SetHQ(int tier)
        {
            switch (tier)
            {
                case 1:
                    _hqT1.SetActive(true);
                    _hqT2.SetActive(false);
                    break;
                case 2:
                    _hqT1.SetActive(false);
                    _hqT2.SetActive(true);
                    break;
            }
        }
        
        public void SetNavigation(int tier)
        {
            switch (tier)
            {
                case 1:
                    _navigationT1.SetActive(true);
                    _navigationT2.SetActive(false);
                    break;
                case 2:
                    _navigationT1.SetActive(false);
                    _navigationT2.SetActive(true);
                    break;
            }
        }
        
        public void SetScience(int tier)
        {
            switch (tier)
            {
                case 1:
                    _scienceT1.SetActive(true);
                    _scienceT2.SetActive(false);
                    break;
                case 2:
                    _scienceT1.SetActive(false);
                    _scienceT2.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Re-seeds the previous position so the next Update measures distance from the start point
        /// instead of an older one.
        /// </summary>
        public void TravelStarted()
        {
            _previousPosition = transform.position;
        }
        
        /// <summary>
        /// Toggles the objects of all six trails together, without the skin and Bramfatura
        /// selection that RefreshSkin applies.
        /// </summary>
        public void SetTrail(bool isOn)
        {
            _stdOrbitingTrail.gameObject.SetActive(isOn);
            _premiumOrbitingTrail.gameObject.SetActive(isOn);
            _bramfaturaOrbitingTrail.gameObject.SetActive(isOn);
            _stdTrail.gameObject.SetActive(isOn);
            _premiumTrail.gameObject.SetActive(isOn);
            _bramfaturaTrail.gameObject.SetActive(isOn);

            if (isOn)
            {
                _stdOrbitingTrail.Stop();
                _premiumOrbitingTrail.Stop();
                _bramfaturaOrbitingTrail.Stop();
                _stdTrail.Stop();
                _premiumTrail.Stop();
                _bramfaturaTrail.Stop();
            }
            else
            {
                _stdOrbitingTrail.Play();
                _premiumOrbitingTrail.Play();
                _bramfaturaOrbitingTrail.Play();
                _stdTrail.Play();
                _premiumTrail.Play();
                _bramfaturaTrail.Play();
            }
        }
        
        /// <summary>
        /// Subscribes to skin changes for the lifetime of this object, and OnDestroy removes the
        /// handler. Seeding _previousPosition makes the first frame's distance zero.
        /// </summary>
        private void Awake()
        {
            SingletonMonoBehaviour<GameSettings>.Instance.OnShowSkinChanged += OnShowSkinChanged;
            _previousPosition = transform.position;
        }

        /// <summary>
        /// Orbiting-trail emission is recalculated every frame before _previousPosition is
        /// overwritten; swapping the order would always measure a distance of zero.
        /// </summary>
        private void Update()
        {
            if (_stdOrbitingTrail != null)
            {
                ConfigureTrail(_stdOrbitingTrail, _particleLifeTime, _densityParticlesPerUnit);
            }
            if (_premiumOrbitingTrail != null)
            {
                ConfigureTrail(_premiumOrbitingTrail, _particleLifeTime, _densityParticlesPerUnit);
            }
            if (_bramfaturaOrbitingTrail != null)
            {
                ConfigureTrail(_bramfaturaOrbitingTrail, _particleLifeTime, _densityParticlesPerUnit);
            }

            _previousPosition = transform.position;
        }

        private void ChangeRateOverTime()
        {
            float rateOverTime = 0;
            if (_previousProgress >= 0)
            {
                double progress = _spaceship.Progress - _previousProgress;
                if (_spaceship.Progress < _previousProgress) 
                {
                    progress = 1 - _previousProgress + _spaceship.Progress;
                }
                rateOverTime = _orbitingTrailEmissionMultiplier * (float)progress;
            }

            if (_premiumOrbitingTrail != null)
            {
                var emission = _premiumOrbitingTrail.emission;
                emission.rateOverTime = rateOverTime;
            }

            if (_stdOrbitingTrail != null)
            {
                var emission = _stdOrbitingTrail.emission;
                emission.rateOverTime = rateOverTime;
            }

            if (_bramfaturaOrbitingTrail != null)
            {
                var emission = _bramfaturaOrbitingTrail.emission;
                emission.rateOverTime = rateOverTime;
            }

            _previousProgress = _spaceship != null ? _spaceship.Progress : -1;
        }

        /// <summary>
        /// Sets the particle lifetime, then the emission rate for this frame.
        /// </summary>
        private void ConfigureTrail(ParticleSystem particleSystem, float particleLifeTime, float densityParticlesPerUnit)
        {
            var main = particleSystem.main;
            main.startLifetime = particleLifeTime;
            
            SetEmissionOverTime(particleSystem);
        }

        /// <summary>
        /// The rate is the distance moved this frame times particles per unit. For example, 0.2
        /// units at 50 per unit gives 10 per second, and a stationary ship emits nothing.
        /// </summary>
        private void SetEmissionOverTime(ParticleSystem particleSystem)
        {
            var distance = Vector3.Distance(_previousPosition, transform.position);
            var emission = particleSystem.emission;
            emission.rateOverTime = distance * _densityParticlesPerUnit;
        }

        /// <summary>
        /// The null check covers teardown in which the GameSettings instance no longer exists.
        /// </summary>
        private void OnDestroy()
        {
            if (SingletonMonoBehaviour<GameSettings>.Instance != null)
            {
                SingletonMonoBehaviour<GameSettings>.Instance.OnShowSkinChanged -= OnShowSkinChanged;
            }
        }

        /// <summary>
        /// With _awaitSteamInit set, the first skin refresh is deferred to the end of the frame
        /// through ProcessWaitSteam; otherwise it runs immediately.
        /// </summary>
        private void Start()
        {
            if (_awaitSteamInit)
            {
                StartCoroutine(ProcessWaitSteam());
            }
            else
            {
                RefreshSkin();
            }

            // With WorldRoot as the simulation space, emitted particles move with that transform
            // rather than with the ship.
            if (_allParticleSystems != null && SingletonMonoBehaviour<SpacemapContainer>.Instance != null)
            {
                foreach (var particleSystem in _allParticleSystems)
                {
                    var main = particleSystem.main;
                    main.simulationSpace = ParticleSystemSimulationSpace.Custom;
                    main.customSimulationSpace = SingletonMonoBehaviour<SpacemapContainer>.Instance.WorldRoot;
                }
            }
        }

        private void OnShowSkinChanged()
        {
            RefreshSkin();
        }

        private IEnumerator ProcessWaitSteam()
        {
            yield return new WaitForEndOfFrame();
            RefreshSkin();
        }
        
        /// <summary>
        /// The premium skin needs both the supporter pack flag and the player's show-skin setting.
        /// Bramfatura overrides both light colours after they are set, but the materials ignore it.
        /// </summary>
        private void RefreshSkin()
        {
            bool showPremiumSkin = SteamWrapper.SUPPORTER_PACK_AVAILABLE && SingletonMonoBehaviour<GameSettings>.Instance.ShowSupporterPackSkin;
            _backLight.color = showPremiumSkin ? _premiumBackLight : _stdBackLight;
            if (_isInBramfatura)
            {
                _backLight.color = _bramfaturaBackLight;
            }

            foreach (var light in _additionalLights)
            {
                light.color = showPremiumSkin ? _premiumAdditionalLight : _stdAdditionalLight;
                
                if (_isInBramfatura)
                {
                    light.color = _bramfaturaAdditionalLight;
                }
            }
            
            // At most one of the three travelling trail objects stays active; ChangeTrail then
            // decides which trails actually play.
            _stdTrail.gameObject.SetActive(!showPremiumSkin && !_isInBramfatura);
            _premiumTrail.gameObject.SetActive(showPremiumSkin && !_isInBramfatura);
            _bramfaturaTrail.gameObject.SetActive(_isInBramfatura);                
            ChangeTrail();

            // Assigning sharedMaterial swaps the renderer's material without creating a
            // per-renderer copy.
            foreach (var detailsRenderer in _detailsRenderers)
            {
                detailsRenderer.sharedMaterial = showPremiumSkin 
                    ? _detailsPremiumMat
                    : _detailsStdMat;
            }
            
            foreach (var shipRenderer in _shipRenderers)
            {
                shipRenderer.sharedMaterial = showPremiumSkin 
                    ? _shipPremiumMat
                    : _shipStdMat;
            }
        }

        /// <summary>
        /// In Bramfatura, only the Bramfatura trail or its orbiting variant plays, chosen by
        /// _isTravelling, and all others stop. Outside it, the premium flag picks the set and
        /// _isTravelling picks the variant; for example, premium while orbiting plays only
        /// _premiumOrbitingTrail.
        /// </summary>
        private void ChangeTrail()
        {
            bool showPremiumSkin = SteamWrapper.SUPPORTER_PACK_AVAILABLE && SingletonMonoBehaviour<GameSettings>.Instance.ShowSupporterPackSkin;
            
            // Reset orbit progress
            _previousProgress = -1;

            if (_isInBramfatura)
            {
                if (_isTravelling)
                {
                    _bramfaturaTrail.Play();
                    _bramfaturaOrbitingTrail.Stop();
                }
                else
                {
                    _bramfaturaTrail.Stop();
                    _bramfaturaOrbitingTrail.Play();
                }
                _stdTrail.Stop();
                _stdOrbitingTrail.Stop();
                _premiumTrail.Stop();
                _premiumOrbitingTrail.Stop();
            }
            else
            {
                _bramfaturaTrail.Stop();
                _bramfaturaOrbitingTrail.Stop();
            
                if (_stdTrail != null)
                {
                    if (!showPremiumSkin && _isTravelling)
                    {
                        _stdTrail.Play();
                    }
                    else
                    {
                        _stdTrail.Stop();
                    }
                }
                
                if (_stdOrbitingTrail != null)
                {
                    if (!showPremiumSkin && !_isTravelling)
                    {
                        _stdOrbitingTrail.Play();
                    }
                    else
                        _stdOrbitingTrail.Stop();
                }

                if (_premiumTrail != null)
                {
                    if (showPremiumSkin && _isTravelling)
                    {
                        _premiumTrail.Play();
                    }
                    else
                    {
                        _premiumTrail.Stop();
                    }
                }
                
                if (_premiumOrbitingTrail != null)
                {
                    if (showPremiumSkin && !_isTravelling)
                    {
                        _premiumOrbitingTrail.Play();
                    }
                    else
                    {
                        _premiumOrbitingTrail.Stop();
                    }
                }
            }
        }
    }
}
