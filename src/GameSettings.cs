/*
 * Holds the player's options in one component, keeps them in Unity PlayerPrefs and pushes some of
 * them onto the engine. Awake loads every value from its SettingsManager key, using the field
 * initializers as first-run defaults, then applies resolution, cursor confinement and vsync. A
 * setter given an unchanged value skips saving and events; otherwise it stores the field, applies
 * it to the engine where needed, rewrites all keys through SaveSettings and raises a change event
 * for the options that have one. ApplyResolution, ApplyCursorLock and ApplyVSync read the
 * properties rather than parameters, so setters must assign the field before calling them. The
 * animation-speed helpers turn the CreatureAnimationSpeed choice into time-scale factors.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Resolution = UnityEngine.Resolution;

namespace MELLAFEN
{
    /// <summary>
    /// All state lives in private fields, and the property setters are the only way other code
    /// changes them. So every change from outside goes through the same compare, apply and save
    /// path.
    /// </summary>
    public class GameSettings : SingletonMonoBehaviour<GameSettings>
    {
        /// <summary>
        /// False is only the first-run value; Awake passes it as the PlayerPrefs fallback and
        /// replaces it with any stored value.
        /// </summary>
        private bool _vsync;
        private bool _largeText = false;
        private bool _skipArrivalCutscenes = false;
        private bool _lockCamera = false;
        /// <summary>
        /// Records whether a resolution has been chosen. Awake parses the stored Resolution key
        /// only when this is set, and SaveSettings writes that key only when this is set.
        /// </summary>
        private bool _resolutionInited;
        private Resolution _resolution;
        private bool _lockCursor;
        private bool _fastToss = false;
        /// <summary>
        /// This field, _timeFormat and _keyIconStyle have no initializer, so their first-run
        /// default is the enum's zero value.
        /// </summary>
        private CreatureAnimationSpeed _creatureAnimationSpeed;
        /// <summary>
        /// Has no initializer; Awake gives it DefaultDateFormat when no DateFormat key is stored
        /// yet.
        /// </summary>
        private string _dateFormat;
        private TimeFormatType _timeFormat;
        private InputController.ControllerFamily _keyIconStyle;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check. Only the
        /// options with a declared event notify anyone; the rest must be read again by their users.
        /// </summary>
        public event Action OnResolutionChanged = () => { };

        public event Action OnBrightnessChanged = () => { };

        public event Action OnHDRChanged = () => { };

        public event Action OnChromaticAberrationChanged = () => { };

        public event Action OnLargeTextChanged = () => { };

        public event Action OnShowSkinChanged = () => { };

        public event Action OnMobHudHealthChanged = () => { };
        
        /// <summary>
        /// Float comparison uses Mathf.Epsilon. A larger change saves and raises
        /// OnBrightnessChanged. A smaller one still stores the value but neither saves nor
        /// notifies, so PlayerPrefs can lag the field by up to epsilon.
        /// </summary>
        public float Brightness
        {
            get
            {
                return _brightnessVolume;
            }
            set
            {
                if (Mathf.Abs(_brightnessVolume - value) > Mathf.Epsilon)
                {
                    _brightnessVolume = value;
                    SaveSettings();
                    OnBrightnessChanged();
                }
                else
                {
                    _brightnessVolume = value;
                }
            }
        }

        /// <summary>
        /// ApplyVSync reads the Vsync property, so the field is assigned before it runs; the engine
        /// is updated first and the save follows.
        /// </summary>
        public bool Vsync
        {
            get
            {
                return _vsync;
            }
            set
            {
                if (_vsync == value)
                    return;
                _vsync = value;
                ApplyVSync();
                SaveSettings();
            }
        }
        /// <summary>
        /// Initializers from here down are first-run defaults: Awake passes each current field
        /// value as the fallback for a missing key.
        /// </summary>
        private float _brightnessVolume = 0.5f;
        private bool _hdr = true;
        private bool _chromaticAberration = true;
        private bool _shadows = true;
        private bool _showHintsOnMap = true;
        private FullScreenMode _screenMode = FullScreenMode.FullScreenWindow;
        private bool _showSupporterPackSkin = true;
        private bool _tutorialHints = true;
        private bool _monsterNotifyIcons = true;
        private bool _magnumTravelDialogs = true;
        private bool _muteSoundOnFocusLost = true;
        private bool _animatedText = true;
        private bool _fastTrade = true;
        private bool _enchantedTooltip = true;
        private bool _shakeCamera = true;
        private bool _centerCameraOnMove = true;
        private bool _showDecals = true;
        private bool _mobHudFlyingText = true;
        private CreatureHealthBarHint.GameSetting _mobHudHealth = CreatureHealthBarHint.GameSetting.On;
        private bool _showHitChances = true;
        private bool _autoControlsMode = true;
        private InputController.InputMode _controlsMode = InputController.InputMode.KeyboardAndMouse;
        private bool _autoKeyIconStyle = true;
        private bool _showCompactedCombatLog = true;
        /// <summary>
        /// The setter stores and saves any int it is given, including zero or negative values.
        /// </summary>
        private int _combatLogMaxSize = 100;

        /// <summary>
        /// Saves before raising OnHDRChanged, so handlers run when PlayerPrefs already holds the
        /// new value.
        /// </summary>
        public bool HDR
        {
            get
            {
                return _hdr;
            }
            set
            {
                if (_hdr == value)
                    return;
                _hdr = value;
                SaveSettings();
                OnHDRChanged();
            }
        }

        /// <summary>
        /// Same order as HDR: save first, then OnChromaticAberrationChanged.
        /// </summary>
        public bool ChromaticAberration
        {
            get
            {
                return _chromaticAberration;
            }
            set
            {
                if (_chromaticAberration == value)
                    return;
                _chromaticAberration = value;
                SaveSettings();
                OnChromaticAberrationChanged();
            }
        }

        /// <summary>
        /// No event and no engine call here: whatever uses Shadows has to read the property again
        /// to see a change. Most boolean options below follow this same pattern.
        /// </summary>
        public bool Shadows
        {
            get
            {
                return _shadows;
            }
            set
            {
                if (_shadows == value)
                    return;
                _shadows = value;
                SaveSettings();
            }
        }

        public bool ShowHintsOnMap
        {
            get
            {
                return _showHintsOnMap;
            }
            set
            {
                if (_showHintsOnMap == value)
                    return;
                _showHintsOnMap = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// The property and field name say Monsters/monster, and the PlayerPrefs key used in Awake
        /// and SaveSettings is MonsterNotifyIcons.
        /// </summary>
        public bool MonstersNotifyIcons
        {
            get
            {
                return _monsterNotifyIcons;
            }
            set
            {
                if (_monsterNotifyIcons == value)
                    return;
                _monsterNotifyIcons = value;
                SaveSettings();
            }
        }

        public bool MagnumTravelDialogs
        {
            get
            {
                return _magnumTravelDialogs;
            }
            set
            {
                if (_magnumTravelDialogs == value)
                    return;
                _magnumTravelDialogs = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// Raises OnLargeTextChanged before SaveSettings, the reverse of HDR. Handlers see the new
        /// property value while PlayerPrefs still holds the old one.
        /// </summary>
        public bool LargeText
        {
            get
            {
                return _largeText;
            }
            set
            {
                if (_largeText == value)
                    return;
                _largeText = value;
                OnLargeTextChanged();
                SaveSettings();
            }
        }

        public bool SkipArrivalCutscenes
        {
            get
            {
                return _skipArrivalCutscenes;
            }
            set
            {
                if (_skipArrivalCutscenes == value)
                    return;
                _skipArrivalCutscenes = value;
                SaveSettings();
            }
        }

        public bool LockCamera
        {
            get
            {
                return _lockCamera;
            }
            set
            {
                if (_lockCamera == value)
                    return;
                _lockCamera = value;
                SaveSettings();
            }
        }

        public bool CenterCameraOnMove
        {
            get
            {
                return _centerCameraOnMove;
            }
            set
            {
                if (_centerCameraOnMove == value)
                    return;
                _centerCameraOnMove = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// ApplyResolution reads ScreenMode, so the field is assigned first. The else branch stores
        /// an equal value and changes nothing.
        /// </summary>
        public FullScreenMode ScreenMode
        {
            get
            {
                return _screenMode;
            }
            set
            {
                if (_screenMode != value)
                {
                    _screenMode = value;
                    ApplyResolution();
                    SaveSettings();
                }
                else
                {
                    _screenMode = value;
                }
            }
        }

        /// <summary>
        /// A differing value triggers apply, OnResolutionChanged and save, in that order, so
        /// handlers run after Screen.SetResolution has been called. Any assignment, even an equal
        /// one, marks _resolutionInited. In the equal case that flag reaches PlayerPrefs only on a
        /// later save.
        /// </summary>
        public Resolution Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {
                _resolutionInited = true;
                if (!_resolution.Equals(value))
                {
                    _resolution = value;
                    ApplyResolution();
                    OnResolutionChanged();
                    SaveSettings();
                }
                else
                {
                    _resolution = value;
                }
            }
        }

        /// <summary>
        /// ApplyCursorLock reads LockCursor, hence the assignment before the call.
        /// </summary>
        public bool LockCursor
        {
            get
            {
                return _lockCursor;
            }
            set
            {
                if (_lockCursor == value)
                    return;
                _lockCursor = value;
                ApplyCursorLock();
                SaveSettings();
            }
        }

        /// <summary>
        /// Raises OnShowSkinChanged before saving, the same order as LargeText.
        /// </summary>
        public bool ShowSupporterPackSkin
        {
            get
            {
                return _showSupporterPackSkin;
            }
            set
            {
                if (_showSupporterPackSkin == value)
                    return;
                _showSupporterPackSkin = value;
                OnShowSkinChanged();
                SaveSettings();
            }
        }

        public bool TutorialHints
        {
            get
            {
                return _tutorialHints;
            }
            set
            {
                if (_tutorialHints == value)
                    return;
                _tutorialHints = value;
                SaveSettings();
            }
        }

        public bool AnimatedText
        {
            get
            {
                return _animatedText;
            }
            set
            {
                if (_animatedText == value)
                    return;
                _animatedText = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// Uses a positive test instead of an early return; the outcome matches the other boolean
        /// setters.
        /// </summary>
        public bool MuteSoundOnFocusLost
        {
            get
            {
                return _muteSoundOnFocusLost;
            }
            set
            {
                if (_muteSoundOnFocusLost != value)
                {
                    _muteSoundOnFocusLost = value;
                    SaveSettings();
                }
            }
        }

        public bool FastTrade
        {
            get
            {
                return _fastTrade;
            }
            set
            {
                if (_fastTrade == value)
                    return;
                _fastTrade = value;
                SaveSettings();
            }
        }

        public bool EnchantedTooltip
        {
            get
            {
                return _enchantedTooltip;
            }
            set
            {
                if (_enchantedTooltip == value)
                    return;
                _enchantedTooltip = value;
                SaveSettings();
            }
        }

        public bool ShakeCamera
        {
            get
            {
                return _shakeCamera;
            }
            set
            {
                if (_shakeCamera == value)
                    return;
                _shakeCamera = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// No event is raised. Callers see the new speed the next time they call the
        /// AnimationsGlobalTimeScale helpers.
        /// </summary>
        public CreatureAnimationSpeed CreatureAnimationSpeed
        {
            get
            {
                return _creatureAnimationSpeed;
            }
            set
            {
                if (_creatureAnimationSpeed == value)
                    return;
                _creatureAnimationSpeed = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// String == compares by value, so assigning an equal string does not save. Null is not
        /// rejected here.
        /// </summary>
        public string DateFormat
        {
            get
            {
                return _dateFormat;
            }
            set
            {
                if (_dateFormat == value)
                    return;
                _dateFormat = value;
                SaveSettings();
            }
        }

        public TimeFormatType TimeFormat
        {
            get
            {
                return _timeFormat;
            }
            set
            {
                if (_timeFormat == value)
                    return;
                _timeFormat = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// The auto flag and ControlsMode are stored independently; setting one never changes the
        /// other.
        /// </summary>
        public bool AutoDetectControlsMode
        {
            get
            {
                return _autoControlsMode;
            }
            set
            {
                if (_autoControlsMode == value)
                    return;
                _autoControlsMode = value;
                SaveSettings();
            }
        }

        public InputController.InputMode ControlsMode
        {
            get
            {
                return _controlsMode;
            }
            set
            {
                if (_controlsMode == value)
                    return;
                _controlsMode = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// As with controls mode, the auto flag and KeyIconStyle are kept separately and neither
        /// setter touches the other.
        /// </summary>
        public bool AutoKeyIconStyleMode
        {
            get
            {
                return _autoKeyIconStyle;
            }
            set
            {
                if (_autoKeyIconStyle == value)
                    return;
                _autoKeyIconStyle = value;
                SaveSettings();
            }
        }

        public InputController.ControllerFamily KeyIconStyle
        {
            get
            {
                return _keyIconStyle;
            }
            set
            {
                if (_keyIconStyle == value)
                    return;
                _keyIconStyle = value;
                SaveSettings();
            }
        }

        public bool ShowCompactedCombatLog
        {
            get
            {
                return _showCompactedCombatLog;
            }
            set
            {
                if (_showCompactedCombatLog == value)
                    return;
                _showCompactedCombatLog = value;
                SaveSettings();
            }
        }

        public int CombatLogMaxSize
        {
            get
            {
                return _combatLogMaxSize;
            }
            set
            {
                if (_combatLogMaxSize == value)
                    return;
                _combatLogMaxSize = value;
                SaveSettings();
            }
        }

        public bool ShowDecals
        {
            get
            {
                return _showDecals;
            }
            set
            {
                if (_showDecals == value)
                    return;
                _showDecals = value;
                SaveSettings();
            }
        }

        public bool FastToss
        {
            get
            {
                return _fastToss;
            }
            set
            {
                if (_fastToss == value)
                    return;
                _fastToss = value;
                SaveSettings();
            }
        }

        public bool MobHudFlyingText
        {
            get
            {
                return _mobHudFlyingText;
            }
            set
            {
                if (_mobHudFlyingText == value)
                    return;
                _mobHudFlyingText = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// Raises OnMobHudHealthChanged before saving, the same order as LargeText.
        /// </summary>
        public CreatureHealthBarHint.GameSetting MobHudHealth
        {
            get
            {
                return _mobHudHealth;
            }
            set
            {
                if (_mobHudHealth == value)
                    return;
                _mobHudHealth = value;
                OnMobHudHealthChanged();
                SaveSettings();
            }
        }

        public bool ShowHitChances
        {
            get
            {
                return _showHitChances;
            }
            set
            {
                if (_showHitChances == value)
                    return;
                _showHitChances = value;
                SaveSettings();
            }
        }

        /// <summary>
        /// Returns the first entry of Data.Global.DateFormats. With an empty list it falls back to
        /// "dd.MM.yyyy".
        /// </summary>
        public string DefaultDateFormat
        {
            get
            {
                if (Data.Global.DateFormats.Count == 0)
                    return "dd.MM.yyyy";
                return Data.Global.DateFormats[0];
            }
        }

        /// <summary>
        /// Gives the reciprocal of AnimationsGlobalTimeScale for the same speed. For example, X4
        /// gives 4 there and 0.25 here, so the two always multiply to 1. Any other value, including
        /// the enum's default, gives 1.
        /// </summary>
        public float AnimationsGlobalTimeScaleMult()
        {
            switch (CreatureAnimationSpeed)
            {
                case CreatureAnimationSpeed.X2:
                    return 0.5f;
                case CreatureAnimationSpeed.X4:
                    return 0.25f;
                case CreatureAnimationSpeed.X8:
                    return 0.125f;
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// Any speed-up choice (X2, X4 or X8) gives 0.5 rather than the full reciprocal. So at X8
        /// bullets get 0.5 while other animations get 0.125.
        /// </summary>
        public float AnimationsBulletGlobalTimeScaleMult()
        {
            switch (CreatureAnimationSpeed)
            {
                case CreatureAnimationSpeed.X2:
                case CreatureAnimationSpeed.X4:
                case CreatureAnimationSpeed.X8:
                    return 0.5f;
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// X2, X4 and X8 map to 2, 4 and 8; every other value maps to 1.
        /// </summary>
        public float AnimationsGlobalTimeScale()
        {
            switch (CreatureAnimationSpeed)
            {
                case CreatureAnimationSpeed.X2:
                    return 2f;
                case CreatureAnimationSpeed.X4:
                    return 4f;
                case CreatureAnimationSpeed.X8:
                    return 8f;
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// Unlike Brightness, a change within Mathf.Epsilon is discarded entirely, so the field
        /// keeps its old value and nothing is saved.
        /// </summary>
        public float KeyThreshold
        {
            get
            {
                return _keyThreshold;
            }
            set
            {
                if (Mathf.Abs(_keyThreshold - value) > Mathf.Epsilon)
                {
                    _keyThreshold = value;
                    SaveSettings();
                }
            }
        }
        /// <summary>
        /// 0.25 is the first-run default and serves as the fallback in Awake.
        /// </summary>
        private float _keyThreshold = 0.25f;

        /// <summary>
        /// Loads every option with the current field value as fallback, so a missing key keeps the
        /// initializer default. Booleans are stored as 1 or 0 and read back as true for any value
        /// above 0. Enums round-trip as their int value. Fields are written directly, bypassing the
        /// setters, so no events fire and nothing is saved during loading.
        /// </summary>
        protected override void Awake()
        {
            // The base Awake runs before any option is loaded.
            base.Awake();
            _brightnessVolume = PlayerPrefs.GetFloat("SettingsManager.Brightness", _brightnessVolume);
            _vsync = PlayerPrefs.GetInt("SettingsManager.Vsync", _vsync ? 1 : 0) > 0;
            _hdr = PlayerPrefs.GetInt("SettingsManager.HDR", _hdr ? 1 : 0) > 0;
            _chromaticAberration = PlayerPrefs.GetInt("SettingsManager.ChromaticAberration", _chromaticAberration ? 1 : 0) > 0;
            _shadows = PlayerPrefs.GetInt("SettingsManager.Shadows", _shadows ? 1 : 0) > 0;
            _largeText = PlayerPrefs.GetInt("SettingsManager.LargeText", _largeText ? 1 : 0) > 0;
            _showHintsOnMap = PlayerPrefs.GetInt("SettingsManager.ShowHintsOnMap", _showHintsOnMap ? 1 : 0) > 0;
            _skipArrivalCutscenes = PlayerPrefs.GetInt("SettingsManager.SkipArrivalCutscenes", _skipArrivalCutscenes ? 1 : 0) > 0;
            _lockCamera = PlayerPrefs.GetInt("SettingsManager.LockCamera", _lockCamera ? 1 : 0) > 0;
            _screenMode = (FullScreenMode)PlayerPrefs.GetInt("SettingsManager.ScreenMode", (int)_screenMode);
            _resolutionInited = PlayerPrefs.GetInt("SettingsManager.ResolutionInited", 0) > 0;
            _lockCursor = PlayerPrefs.GetInt("SettingsManager.LockCursor", _lockCursor ? 1 : 0) > 0;
            _showSupporterPackSkin = PlayerPrefs.GetInt("SettingsManager.ShowSupporterPackSkin", _showSupporterPackSkin ? 1 : 0) > 0;
            _tutorialHints = PlayerPrefs.GetInt("SettingsManager.TutorialHints", _tutorialHints ? 1 : 0) > 0;
            _monsterNotifyIcons = PlayerPrefs.GetInt("SettingsManager.MonsterNotifyIcons", _monsterNotifyIcons ? 1 : 0) > 0;
            _magnumTravelDialogs = PlayerPrefs.GetInt("SettingsManager.MagnumTravelDialogs", _magnumTravelDialogs ? 1 : 0) > 0;
            _animatedText = PlayerPrefs.GetInt("SettingsManager.AnimatedText", _animatedText ? 1 : 0) > 0;
            _muteSoundOnFocusLost = PlayerPrefs.GetInt("SettingsManager.MuteSoundOnFocusLost", _muteSoundOnFocusLost ? 1 : 0) > 0;
            _fastTrade = PlayerPrefs.GetInt("SettingsManager.FastTrade", _fastTrade ? 1 : 0) > 0;
            _enchantedTooltip = PlayerPrefs.GetInt("SettingsManager.EnchantedTooltip", _enchantedTooltip ? 1 : 0) > 0;
            _shakeCamera = PlayerPrefs.GetInt("SettingsManager.ShakeCamera", _shakeCamera ? 1 : 0) > 0;
            _centerCameraOnMove = PlayerPrefs.GetInt("SettingsManager.CenterCameraOnMove", _centerCameraOnMove ? 1 : 0) > 0;
            _creatureAnimationSpeed = (CreatureAnimationSpeed)PlayerPrefs.GetInt("SettingsManager.CreatureAnimationSpeed", (int)_creatureAnimationSpeed);
            _timeFormat = (TimeFormatType)PlayerPrefs.GetInt("SettingsManager.TimeFormat", (int)_timeFormat);
            // DefaultDateFormat is evaluated even when the key exists, so Data.Global.DateFormats
            // must be reachable by this point.
            _dateFormat = PlayerPrefs.GetString("SettingsManager.DateFormat", DefaultDateFormat);
            _autoControlsMode = PlayerPrefs.GetInt("SettingsManager.AutoControlsMode", _autoControlsMode ? 1 : 0) > 0;
            _controlsMode = (InputController.InputMode)PlayerPrefs.GetInt("SettingsManager.ControlsMode", (int)_controlsMode);
            _autoKeyIconStyle = PlayerPrefs.GetInt("SettingsManager.AutoKeyIconStyle", _autoKeyIconStyle ? 1 : 0) > 0;
            _keyIconStyle = (InputController.ControllerFamily)PlayerPrefs.GetInt("SettingsManager.KeyIconStyle", (int)_keyIconStyle);
            _showCompactedCombatLog = PlayerPrefs.GetInt("SettingsManager.ShowCompactedCombatLog", _showCompactedCombatLog ? 1 : 0) > 0;
            _combatLogMaxSize = PlayerPrefs.GetInt("SettingsManager.CombatLogMaxSize", _combatLogMaxSize);
            _showDecals = PlayerPrefs.GetInt("SettingsManager.ShowDecals", _showDecals ? 1 : 0) > 0;
            _fastToss = PlayerPrefs.GetInt("SettingsManager.FastToss", _fastToss ? 1 : 0) > 0;
            _mobHudFlyingText = PlayerPrefs.GetInt("SettingsManager.MobHudFlyingText", _mobHudFlyingText ? 1 : 0) > 0;
            _mobHudHealth = (CreatureHealthBarHint.GameSetting)PlayerPrefs.GetInt("SettingsManager.MobHudHealth", (int)_mobHudHealth);
            _showHitChances = PlayerPrefs.GetInt("SettingsManager.ShowHitChances", _showHitChances ? 1 : 0) > 0;
            _keyThreshold = PlayerPrefs.GetFloat("SettingsManager.KeyThreshold", _keyThreshold);
            // With the flag stored, the saved string is parsed. Its fallback "1920;1080;60" is
            // used only if the flag is stored but the Resolution key is missing.
            if (_resolutionInited)
            {
                string[] strArray = PlayerPrefs.GetString("SettingsManager.Resolution", "1920;1080;60").Split(';');
                // Three parts means width, height and refresh in whole hertz. Four parts means
                // width, height, denominator and numerator, as SaveSettings writes them. Any other
                // count leaves _resolution at its default value, and a non-numeric part makes
                // Convert throw.
                switch (strArray.Length)
                {
                    case 3:
                    _resolution = new Resolution
                    {
                        width = Convert.ToInt32(strArray[0]),
                        height = Convert.ToInt32(strArray[1]),
                        refreshRate = Convert.ToInt32(strArray[2])
                    };
                    break;
                    case 4:
                    // Example: "1920;1080;1001;60000" gives denominator 1001 and numerator 60000,
                    // a 1920 by 1080 mode at about 59.94 Hz.
                    var refreshRate = new RefreshRate
                    {
                        denominator = Convert.ToUInt32(strArray[2]),
                        numerator = Convert.ToUInt32(strArray[3])
                    };
                    _resolution = new Resolution
                    {
                        width = Convert.ToInt32(strArray[0]),
                        height = Convert.ToInt32(strArray[1]),
                        refreshRateRatio = refreshRate
                    };
                    break;
                }
            }
            else
            {
                // With no saved choice, the display's current resolution is adopted. The flag is
                // set only in memory here and is persisted with the next SaveSettings call.
                _resolution = Screen.currentResolution;
                _resolutionInited = true;
            }
            // Brings the engine into line with the loaded values; each Apply method reads the
            // properties, which now return the loaded fields.
            ApplyResolution();
            ApplyCursorLock();
            ApplyVSync();
        }

        /// <summary>
        /// Rewrites every key, not just the changed one, then calls PlayerPrefs.Save to flush to
        /// storage, so each setter change costs a full write. Keys must match those read in Awake;
        /// renaming one on only one side would lose that setting.
        /// </summary>
        private void SaveSettings()
        {
            PlayerPrefs.SetFloat("SettingsManager.Brightness", _brightnessVolume);
            PlayerPrefs.SetInt("SettingsManager.Vsync", _vsync ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.HDR", _hdr ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.ChromaticAberration", _chromaticAberration ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.Shadows", _shadows ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.LargeText", _largeText ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.ShowHintsOnMap", _showHintsOnMap ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.SkipArrivalCutscenes", _skipArrivalCutscenes ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.LockCamera", _lockCamera ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.ScreenMode", (int)_screenMode);
            PlayerPrefs.SetInt("SettingsManager.ResolutionInited", _resolutionInited ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.LockCursor", _lockCursor ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.ShowSupporterPackSkin", _showSupporterPackSkin ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.TutorialHints", _tutorialHints ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.MonsterNotifyIcons", _monsterNotifyIcons ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.MagnumTravelDialogs", _magnumTravelDialogs ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.AnimatedText", _animatedText ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.MuteSoundOnFocusLost", _muteSoundOnFocusLost ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.FastTrade", _fastTrade ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.EnchantedTooltip", _enchantedTooltip ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.ShakeCamera", _shakeCamera ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.CenterCameraOnMove", _centerCameraOnMove ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.CreatureAnimationSpeed", (int)_creatureAnimationSpeed);
            PlayerPrefs.SetInt("SettingsManager.TimeFormat", (int)_timeFormat);
            PlayerPrefs.SetString("SettingsManager.DateFormat", _dateFormat);
            PlayerPrefs.SetInt("SettingsManager.AutoControlsMode", _autoControlsMode ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.ControlsMode", (int)_controlsMode);
            PlayerPrefs.SetInt("SettingsManager.AutoKeyIconStyle", _autoKeyIconStyle ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.KeyIconStyle", (int)_keyIconStyle);
            PlayerPrefs.SetInt("SettingsManager.ShowCompactedCombatLog", _showCompactedCombatLog ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.CombatLogMaxSize", _combatLogMaxSize);
            PlayerPrefs.SetInt("SettingsManager.ShowDecals", _showDecals ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.FastToss", _fastToss ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.MobHudFlyingText", _mobHudFlyingText ? 1 : 0);
            PlayerPrefs.SetInt("SettingsManager.MobHudHealth", (int)_mobHudHealth);
            PlayerPrefs.SetInt("SettingsManager.ShowHitChances", _showHitChances ? 1 : 0);
            PlayerPrefs.SetFloat("SettingsManager.KeyThreshold", _keyThreshold);
            // The resolution key is skipped until a resolution has been chosen, so Awake's
            // uninitialized path can still fall back to the current screen.
            if (_resolutionInited)
            {
                // Always saved in four parts: width, height, then the refresh ratio's denominator
                // and numerator. For example, 2560 by 1440 at 144/1 gives "2560;1440;1;144".
                // Awake's four-part case reads the third part as denominator, so the two orders
                // must stay matched.
                var str = string.Format("{0};{1};{2};{3}", _resolution.width, _resolution.height, _resolution.refreshRateRatio.denominator, (_resolution.refreshRateRatio.numerator));
                PlayerPrefs.SetString("SettingsManager.Resolution", str);
            }
            PlayerPrefs.Save();
        }

        private void ApplyCursorLock()
        {
            // Confined keeps the cursor inside the game window without hiding it; when the option
            // is off the cursor is released with None.
            Cursor.lockState = LockCursor ? CursorLockMode.Confined : CursorLockMode.None;
        }

        private void ApplyResolution()
        {
            // Reads the Resolution and ScreenMode properties at call time. It is called from Awake
            // and from both the ScreenMode and Resolution setters.
            Screen.SetResolution(Resolution.width, Resolution.height, ScreenMode, Resolution.refreshRateRatio);
        }

        private void ApplyVSync()
        {
            // With vsync on, vSyncCount 1 ties frames to the display refresh and targetFrameRate
            // -1 leaves the platform default, since Unity ignores the target while vSyncCount is
            // nonzero. With vsync off, frames are capped at 60 per second instead.
            Application.targetFrameRate = Vsync ? -1 : 60;
            QualitySettings.vSyncCount = Vsync ? 1 : 0;
        }
    }
}
