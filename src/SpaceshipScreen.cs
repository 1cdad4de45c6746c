/*
 * Runs the spaceship hub screen: while enabled, it shows clickable module points anchored to the
 * ship model, per-module perk shortcut groups, and Arsenal and Mercenaries buttons, and routes
 * input to a side module window and to the project, training and production popups. Unity calls
 * Awake to wire the buttons, Start to subscribe to the popup events, and OnEnable to rebuild the
 * pooled points and groups. After that, Update hides or shows the overlays each frame, depending
 * on whether another window is open. Shared state links the parts: the current module index drives
 * left/right switching, and a saved focus position lets OnEnable restore the selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// The UI system registers this screen as a view of the Space loop group; the windows it opens
    /// are closed through UI.HideAll and UI.IsAnyShowing keyed on this type.
    /// </summary>
    [UIView(GameLoopGroup.Space, false, false)]
    public class SpaceshipScreen : MonoBehaviour, IProcessable, IUIFocusBackButtonHandler
    {
        /// <summary>
        /// The back button has two click handlers: BackButtonOnClick steps the UI back, and
        /// BackButtonOnClick2 then puts navigation focus on the button itself.
        /// </summary>
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private CommonButton _arsenalButton;
        [SerializeField] private CommonButton _mercenariesButton;
        [SerializeField] private Transform _fastAccessGroupsRoot;
        [SerializeField] private Transform _magnumPointsRoot;
        /// <summary>
        /// Pools for the module point and shortcut group objects; both lists below are refilled
        /// from these pools, and their members are returned to them on each rebuild.
        /// </summary>
        [SerializeField] private Pool _magnumPointsPool;
        [SerializeField] private Pool _fastAccessGroupsPool;
        /// <summary>
        /// The alpha of this canvas group is faded in along _modulePointsShowCurve by
        /// ProcessShowPoints.
        /// </summary>
        [SerializeField] private CanvasGroup _modulePointsCanvasGroup;
        [SerializeField] private AnimationCurve _modulePointsShowCurve;

        [SubInject] [SerializeField] private MagnumModuleWindow _moduleWindow;

        [Inject] private readonly MagnumProgression _magnumSpaceship;
        [Inject] private readonly MagnumProjects _magnumProjects;
        [Inject] private readonly MagnumCargo _magnumCargo;
        [Inject] private readonly Mercenaries _mercenaries;
        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly Spaceship _spaceship;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly StoryTriggers _storyTriggers;
        [Inject] private readonly Difficulty _difficulty;
        [Inject] private readonly PerkFactory _perkFactory;

        /// <summary>
        /// Live pooled instances, one per module id; they must be handed back to their pools before
        /// the lists are cleared, or the objects would leak out of the pools.
        /// </summary>
        private readonly List<MagnumModulePoint> _modulePoints = new();
        private readonly List<MagnumPerkFastAccessGroup> _fastAccessGroups = new();
        private readonly Timer _switchModuleTimer = new Timer();

        /// <summary>
        /// Index into _spaceship.ModuleIds for the module shown in the side window; left/right
        /// navigation wraps it around the list.
        /// </summary>
        private int _currentModuleIndex;

        /// <summary>
        /// Handle to the running fade-in so that a new fade can stop the old one instead of running
        /// both at once.
        /// </summary>
        private Coroutine _showModulePointsCoroutine;

        /// <summary>
        /// World position of the control that had focus when StoreFocus ran; OnEnable reselects by
        /// position because the object itself may have been returned to a pool.
        /// </summary>
        private Vector3 _lastFocusPosition;
        private bool _restoreFocusOnShow;

        /// <summary>
        /// Records the current selection so that the next OnEnable can restore it; with nothing
        /// selected, the restore flag is cleared and OnEnable falls back to the Mercenaries button.
        /// </summary>
        public void StoreFocus()
        {
            if (UI.Navigation.Selected != null)
            {
                _lastFocusPosition = UI.Navigation.Selected.transform.position;
                _restoreFocusOnShow = true;
            }
            else
            {
                _restoreFocusOnShow = false;
            }
        }

        /// <summary>
        /// Forces the next OnEnable to focus the Mercenaries button rather than any stored
        /// position.
        /// </summary>
        public void ResetFocus()
        {
            _restoreFocusOnShow = false;
        }

        public void FocusBackButton()
        {
            UI.Navigation.Select(_backButton);
        }
        
        /// <summary>
        /// Handles per-frame input in priority order: Back first, then the left/right slide keys,
        /// then the keyboard-only hotkeys. Each handled key sets interruptProcessing and returns at
        /// once, so a frame acts on at most one key.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;

            var input = SingletonMonoBehaviour<InputController>.Instance;
            // Back closes the tech tree window first when it is open, and only otherwise closes
            // the module window. If neither is open, Back is not consumed here.
            if (input.IsKeyDown("Back", "UI", false))
            {
                if (UI.IsShowing<MagnumModuleTechTreeWindow>())
                {
                    UI.Hide<MagnumModuleTechTreeWindow>();
                    interruptProcessing = true;
                    return;
                }
                else if (_moduleWindow.gameObject.activeSelf)
                {
                    BackButtonOnClick(null, 1);
                    interruptProcessing = true;
                    return;
                }
            }
            
            // The slide keys switch modules even when the side window is closed, because
            // ModuleWindowSwitch opens it. The window's nav buttons are passed along so that focus
            // lands on the matching button.
            if (input.IsKeyDown("SlideLeft", "UI", false))
            {
                ModuleWindowLeftNavButtonClicked(_moduleWindow.LeftNavButton);
                interruptProcessing = true;
                return;
            }
            else if (input.IsKeyDown("SlideRight", "UI", false))
            {
                ModuleWindowRightNavButtonClicked(_moduleWindow.RightNavButton);
                interruptProcessing = true;
                return;
            }
            
            // Hotkeys are read only in keyboard-and-mouse mode; with a gamepad, only Back and the
            // slide keys above apply.
            if (input.Mode == InputController.InputMode.KeyboardAndMouse)
            {
                if (input.IsKeyDown("Spaceship", "Hotkeys", true))
                {
                    HideAllWindows();
                    UI.BackToDefault();
                    interruptProcessing = true;
                    return;
                }

                // The Mercs and Arsenal hotkeys are ignored while any window under this screen or
                // the module window is open, which matches the condition Update uses to hide those
                // two buttons.
                bool blockProcessing = UI.IsAnyShowing(typeof(SpaceshipScreen)) || _moduleWindow.gameObject.activeSelf;
                if (!blockProcessing && input.IsKeyDown("Spaceship_Mercs", "Hotkeys", true))
                {
                    MercenariesButtonOnClick(null, 1);
                    interruptProcessing = true;
                    return;
                }

                if (!blockProcessing && input.IsKeyDown("Spaceship_Arsenal", "Hotkeys", true))
                {
                    ArsenalButtonOnClick(null, 1);
                    interruptProcessing = true;
                    return;
                }
                
            }
        }

        /// <summary>
        /// Closes the other windows but leaves the module side window open, then shows the
        /// production window.
        /// </summary>
        public void ShowProductionWindow()
        {
            HideAllWindows(false);
            UI.Chain<MagnumProductionWindow>().Show();
        }

        /// <summary>
        /// With forceSelectNew, this opens the mercenary picker filtered to training targets, and
        /// it falls back to the training list if backed out. Otherwise it opens the training list,
        /// which falls back to this screen. The training-center tutorial message is requested in
        /// both cases.
        /// </summary>
        public void SelectMercenaryForTraining(bool forceSelectNew = false)
        {
            HideAllWindows(false);

            int trainingMercenariesCount = 0;
            foreach (var mercenary in _mercenaries.Values)
            {
                if (mercenary.State == MercenaryState.Training)
                {
                    trainingMercenariesCount++;
                }
            }

            if (forceSelectNew)
            {
                UI.Chain<SelectMercenaryScreen>().Invoke((v) =>
                {
                    v.Configure(SelectMercenaryScreen.Filter.SelectTrainingTarget, MercenarySelectedForTraining);
                })
                .Show()
                .Fallback<MagnumTrainingMercenariesWindow>();
            }
            else
            {
                UI.Chain<MagnumTrainingMercenariesWindow>().Show()
                    .Fallback<SpaceshipScreen>();
            }

            TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.trainingcenter", null, "ui.triggerdialog.jane");
        }

        /// <summary>
        /// Folds specific item types into their station group before picking the project cap. For
        /// example, Helmet becomes Armors, and the cap is then ArmorStationMoreArmors. Types
        /// outside the four switch cases keep maxProjects at 0.
        /// </summary>
        public void ShowActiveDevelopmentWindow(MagnumProjectType projectType)
        {
            HideAllWindows(false);
            if (projectType == MagnumProjectType.RangeWeapon || projectType == MagnumProjectType.MeleeWeapon)
                projectType = MagnumProjectType.Weapons;
            if (projectType == MagnumProjectType.Armor || projectType == MagnumProjectType.Helmet ||
                projectType == MagnumProjectType.Leggings || projectType == MagnumProjectType.Boots)
                projectType = MagnumProjectType.Armors;

            int maxProjects = 0;
            switch (projectType)
            {
                case MagnumProjectType.Armors: maxProjects = _magnumSpaceship.ArmorStationMoreArmors; break;
                case MagnumProjectType.Weapons: maxProjects = _magnumSpaceship.WeaponStationMoreWeapon; break;
                case MagnumProjectType.Mercenary:
                    maxProjects = _magnumSpaceship.GenomeEditorOperatorsToUpgrade;
                    break;
                case MagnumProjectType.MercenaryClass:
                    maxProjects = _magnumSpaceship.MemoryDefragClassesToUpgrade;
                    break;
            }

            UI.Chain<MagnumProjectsWindow>().Invoke((v) =>
            {
                v.Configure(projectType, maxProjects);
            }).Show();
        }

        /// <summary>
        /// Button and side window events are wired once for the object's lifetime, so they stay
        /// attached across enable and disable cycles.
        /// </summary>
        private void Awake()
        {
            _backButton.OnClick += BackButtonOnClick;
            _backButton.OnClick += BackButtonOnClick2;
            _arsenalButton.OnClick += ArsenalButtonOnClick;
            _mercenariesButton.OnClick += MercenariesButtonOnClick;
            _moduleWindow.UpgradeModuleClicked += ModuleWindowOnUpgradeModuleClicked;
            _moduleWindow.LeftNavButtonClicked += ModuleWindowLeftNavButtonClicked;
            _moduleWindow.RightNavButtonClicked += ModuleWindowRightNavButtonClicked;
        }

        /// <summary>
        /// The popup windows are reached through UI.Get here rather than in Awake; each event
        /// routes back into one of the handlers in the regions below.
        /// </summary>
        private void Start()
        {
            // Subscribe on popups
            UI.Get<MagnumSelectProjectWindow>().ProjectSelected += SelectProjectWindowOnProjectSelected;
            UI.Get<MagnumProjectsWindow>().StartNewProject += ProjectsWindowOnStartNewProject;
            UI.Get<MagnumProjectsWindow>().ModifyExistProject += ProjectsWindowOnModifyExistProject;
            UI.Get<MagnumProjectsWindow>().CancelProject += ProjectsWindowOnCancelProject;
            UI.Get<MagnumCreateProjectWindow>().ProjectCreated += CreateProjectWindowOnProjectCreated;
            UI.Get<MagnumCreateProjectWindow>().OnReCloneRequested += HandleReCloneRequest;
            UI.Get<MagnumTrainingMercenariesWindow>().SelectNewMercenaryForTraining +=
                TrainingMercsWindowOnSelectNewMercenaryForTraining;
            UI.Get<MagnumTrainingMercenariesWindow>().CancelTraining += TrainingMercsWindowOnCancelTraining;
            UI.Get<MagnumProductionWindow>().SelectItemToProduce += ProductionOnSelectItemToProduce;
            UI.Get<MagnumProductionWindow>().CancelProduction += ProductionOnCancelProduction;
            UI.Get<MagnumProductionWindow>().CancelQueuedProduction += ProductionOnCancelQueuedProduction;
            UI.Get<MagnumSelectItemToProduceWindow>().ItemSelectedToProduce += SelectItemToProduceOnItemSelectedToProduce;
        }

        /// <summary>
        /// Each time the screen is shown, it switches to the ship camera and rebuilds the points
        /// and groups from current data. InitModulePoints leaves the points root inactive, so the
        /// next Update starts the fade-in.
        /// </summary>
        private void OnEnable()
        {
            _spaceship.EnableShipScreenCamera();
            InitModulePoints();
            InitFastAccessGroups();

            // The groups root is activated here, right after InitFastAccessGroups, so that Update
            // does not see it inactive and rebuild the groups a second time.
            _fastAccessGroupsRoot.gameObject.SetActive(true);
            _switchModuleTimer.Start();

            if (_restoreFocusOnShow)
            {
                UI.Navigation.Select(_lastFocusPosition);
            }
            else
            {
                UI.Navigation.Select(_mercenariesButton);
            }
        }

        /// <summary>
        /// Leaving the screen closes the side window and returns every ship camera to its default,
        /// so the next OnEnable starts from the overview camera.
        /// </summary>
        private void OnDisable()
        {
            _moduleWindow.Hide();
            _spaceship.DisableModuleCameras();
            _spaceship.DisableShipScreenCamera();
            _spaceship.SetDefaultCameraRotation();
        }

        /// <summary>
        /// Each frame, the blocking state decides visibility: if any window under this screen or
        /// the side window is open, the buttons, points and shortcut groups are hidden.
        /// </summary>
        private void Update()
        {
            TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.magnumspaceship", null, "ui.triggerdialog.jane");
            bool uiBlockingMode = UI.IsAnyShowing(typeof(SpaceshipScreen)) || _moduleWindow.gameObject.activeSelf;
            bool needShowMagnumPoints = !uiBlockingMode;

            var showMagnumPoints = _magnumPointsRoot.gameObject.activeSelf;
            _mercenariesButton.gameObject.SetActive(!uiBlockingMode);
            _arsenalButton.gameObject.SetActive(!uiBlockingMode);

            // The fade-in is started only on the transition from hidden to visible, because
            // showModulePoints is the root's current state. Calling it every frame would restart
            // the coroutine and keep the alpha at 0.
            if (needShowMagnumPoints && showMagnumPoints != needShowMagnumPoints)
            {
                ShowModulePoints();
            }
            else if (!needShowMagnumPoints)
            {
                _magnumPointsRoot.gameObject.SetActive(false);
            }

            // --- Fast access support ---
            bool needShowFastAccessGroups = !uiBlockingMode;

            // As with the points, the groups are rebuilt only when the root goes from inactive to
            // visible, so their contents refresh after each window closes.
            var isActiveGroups = _fastAccessGroupsRoot.gameObject.activeSelf;
            if (needShowFastAccessGroups && isActiveGroups != needShowFastAccessGroups)
            {
                _fastAccessGroupsRoot.gameObject.SetActive(true);
                InitFastAccessGroups();
            }
            else if (!needShowFastAccessGroups)
            {
                _fastAccessGroupsRoot.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Passing false keeps the module side window open while the popups are closed, which is
        /// used when opening a window over a selected module.
        /// </summary>
        private void HideAllWindows(bool hideSideWindow = true)
        {
            if (hideSideWindow)
            {
                _moduleWindow.Hide();
            }

            UI.HideAll(typeof(SpaceshipScreen));
        }

        /// <summary>
        /// Back has three levels: from the item picker, it returns to the production window; with
        /// any window open, it closes the windows and refocuses the module point that was open;
        /// otherwise, it leaves the spaceship screen.
        /// </summary>
        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            // If we looking at producer window - return to module selector
            if (UI.IsShowing<MagnumSelectItemToProduceWindow>())
            {
                UI.Hide<MagnumSelectItemToProduceWindow>();
                UI.Chain<MagnumProductionWindow>().Show();
                return;
            }

            // If we looking at other submodule - close it
            _spaceship.DisableModuleCameras();
            _spaceship.EnableShipScreenCamera();

            bool isWindowOpen = UI.IsAnyShowing(typeof(SpaceshipScreen)) || _moduleWindow.gameObject.activeSelf;
            if (isWindowOpen)
            {
                // The module id is captured before HideAllWindows closes the side window; it is
                // left empty when only a popup was open, and then no point is refocused.
                var curModuleId = _moduleWindow.gameObject.activeSelf ? _moduleWindow.ModuleId : string.Empty;
                HideAllWindows();

                if (!string.IsNullOrEmpty(curModuleId))
                {
                    // The points root is activated directly here, without the fade, so the module
                    // point can be selected in the same frame. Because the root is then already
                    // active, Update does not run ShowModulePoints for this transition.
                    _magnumPointsRoot.gameObject.SetActive(true);
                    foreach (var magnumPoint in _modulePoints)
                    {
                        if (magnumPoint.ModuleId == curModuleId)
                        {
                            UI.Navigation.Select(magnumPoint);
                        }
                    }
                    RefreshModulePointsNotifications();
                }

                return;
            }

            // Or just fly back from spaceship screen
            HideAllWindows();
            UI.BackToDefault();
        }

        private void BackButtonOnClick2(CommonButton obj, int clickCount)
        {
            FocusBackButton();
        }

        private void ArsenalButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<ArsenalScreen>().Invoke((v) => { v.Configure(null, false); }).Show();
        }

        private void MercenariesButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<MercenariesScreen>().Show();
        }

        /// <summary>
        /// A null mercenary starts no training, but UI.Back still runs, so cancelling the picker
        /// also returns the player to the previous view.
        /// </summary>
        private void MercenarySelectedForTraining(Mercenary mercenary)
        {
            if (mercenary != null)
            {
                MercenarySystem.TrainMercenary(_spaceTime, mercenary);
                SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>
                    .Instance.TrainingCenterOpen);
                _moduleWindow.RefreshVisual();
            }

            UI.Back(false);
        }

        /// <summary>
        /// Acts as a toggle: a second click while the tech tree is open closes it. Otherwise, the
        /// tree opens for this module and joins this screen's group, so HideAllWindows and the
        /// blocking checks include it.
        /// </summary>
        private void ModuleWindowOnUpgradeModuleClicked(string moduleId)
        {
            if (UI.IsShowing<MagnumModuleTechTreeWindow>())
            {
                UI.Hide<MagnumModuleTechTreeWindow>();
                return;
            }

            HideAllWindows(false);
            UI.Chain<MagnumModuleTechTreeWindow>().Invoke((v) => { v.Configure(moduleId); })
                .Show()
                .AttachToGroup<SpaceshipScreen>();
        }

        /// <summary>
        /// Returns every current group to its pool and then takes one group per module id, in
        /// ModuleIds order; SetAsLastSibling keeps the layout order the same as that list.
        /// </summary>
        private void InitFastAccessGroups()
        {
            foreach (var group in _fastAccessGroups)
            {
                _fastAccessGroupsPool.Put(group.gameObject, true);
            }

            _fastAccessGroups.Clear();

            foreach (var moduleId in _spaceship.ModuleIds)
            {
                var group = _fastAccessGroupsPool.Take().GetComponent<MagnumPerkFastAccessGroup>();
                group.transform.SetParent(_fastAccessGroupsRoot, false);
                group.transform.SetAsLastSibling();
                group.Initialize(_magnumSpaceship, moduleId);
                _fastAccessGroups.Add(group);
            }
        }

        #region [Module points]
        /// <summary>
        /// Builds one point per distinct module id among the perk records, in first-seen order, so
        /// three perks sharing a module produce one point.
        /// </summary>
        private void InitModulePoints()
        {
            _magnumPointsRoot.gameObject.SetActive(false);
            
            // Clear old points
            foreach (var modulePoint in _modulePoints)
            {
                // The click handler is removed before the point goes back to the pool; otherwise,
                // a reused point would call ModulePointClicked twice.
                modulePoint.OnClicked -= ModulePointClicked;
                _magnumPointsPool.Put(modulePoint.gameObject, false);
            }

            _modulePoints.Clear();

            var tempModuleIds = new List<string>();
            foreach (var perk in Data.MagnumPerks.Records)
            {
                if (!tempModuleIds.Contains(perk.ModuleId))
                {
                    tempModuleIds.Add(perk.ModuleId);
                }
            }

            // Create new points
            foreach (string moduleId in tempModuleIds)
            {
                var modulePoint = _magnumPointsPool.Take().GetComponent<MagnumModulePoint>();
                modulePoint.transform.SetParent(_magnumPointsRoot, false);
                modulePoint.OnClicked += ModulePointClicked;
                // Each point follows the module's UI anchor through the ship camera.
                var uiTransform = _spaceship.UiAnchors[moduleId];
                modulePoint.Initialize(moduleId, _spaceship.Camera, uiTransform);
                _modulePoints.Add(modulePoint);
            }
        }

        /// <summary>
        /// A point gets the upgrade marker if at least one enabled perk of its module can be
        /// upgraded; the inner loop stops at the first such perk.
        /// </summary>
        private void RefreshModulePointsNotifications()
        {
            foreach (var modulePoint in _modulePoints)
            {
                bool hasUpgrades = false;

                foreach (var perk in Data.MagnumPerks.Records)
                {
                    if (!perk.Enabled || perk.ModuleId != modulePoint.ModuleId)
                    {
                        continue;
                    }

                    if (_magnumSpaceship.CanUpgradePerk(perk.Id))
                    {
                        hasUpgrades = true;
                        break;
                    }
                }

                modulePoint.ConfigureUpgradesNotification(hasUpgrades);
            }
        }

        /// <summary>
        /// Restarting the fade stops any fade still running, so two coroutines never write the
        /// alpha at once.
        /// </summary>
        private void ShowModulePoints()
        {
            if (_showModulePointsCoroutine != null)
            {
                StopCoroutine(_showModulePointsCoroutine);
            }

            _showModulePointsCoroutine = StartCoroutine(ProcessShowPoints());
        }

        /// <summary>
        /// The points root is activated at zero alpha and held there while the Cinemachine camera
        /// blend runs; then the alpha follows the curve over its duration. For example, with a
        /// duration of 0.5, time/duration runs from 0 to about 1, and the loop ends once time
        /// passes 0.5.
        /// </summary>
        private IEnumerator ProcessShowPoints()
        {
            float duration = UnityHelper.GetDuration(_modulePointsShowCurve);
            float time = 0f;

            _magnumPointsRoot.gameObject.SetActive(true);
            RefreshModulePointsNotifications();
            _modulePointsCanvasGroup.alpha = 0f;

            while (_spaceship.CinemachineBrain.IsBlending)
            {
                yield return null;
            }

            while (time <= duration)
            {
                _modulePointsCanvasGroup.alpha = _modulePointsShowCurve.Evaluate(time / duration);

                // The frame's delta is added after waiting for the end of the frame, so the first
                // evaluation is always at t = 0.
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }
        }
        #endregion [Module points]

        #region [Projects management]
        /// <summary>
        /// Moves from choosing a project to configuring it; backing out of the create window
        /// returns to the project list.
        /// </summary>
        private void SelectProjectWindowOnProjectSelected(MagnumProjectType projectType, string developId)
        {
            UI.Hide<MagnumSelectProjectWindow>();
            UI.Chain<MagnumCreateProjectWindow>().Invoke((v) =>
                {
                    v.Configure(projectType, developId);
                })
                .Show()
                .Fallback<MagnumProjectsWindow>();
        }

        /// <summary>
        /// Applies the same grouping of item types into Weapons or Armors as
        /// ShowActiveDevelopmentWindow before opening the selector.
        /// </summary>
        private void ProjectsWindowOnStartNewProject(MagnumProjectType projectType)
        {
            UI.Hide<MagnumProjectsWindow>();

            if (projectType == MagnumProjectType.RangeWeapon || projectType == MagnumProjectType.MeleeWeapon)
                projectType = MagnumProjectType.Weapons;
            if (projectType == MagnumProjectType.Armor || projectType == MagnumProjectType.Helmet ||
                projectType == MagnumProjectType.Leggings || projectType == MagnumProjectType.Boots)
                projectType = MagnumProjectType.Armors;

            UI.Chain<MagnumSelectProjectWindow>().Invoke((v) =>
                {
                    v.Configure(projectType, 1);
                })
                .Show()
                .Fallback<MagnumProjectsWindow>();
        }

        private void ProjectsWindowOnModifyExistProject(string developId)
        {
            UI.Hide<MagnumProjectsWindow>();

            // The null-forgiving operator only silences the compiler warning; the lookup result is
            // used directly, so an id with no project fails when the lambda runs.
            var project = _magnumProjects.Get(developId)!;
            UI.Chain<MagnumCreateProjectWindow>().Invoke((v) =>
                {
                    v.Configure(project.ProjectType, developId);
                })
                .Show()
                .Fallback<MagnumProjectsWindow>();
        }

        /// <summary>
        /// After cancelling, the project list for the same station is reopened;
        /// ShowActiveDevelopmentWindow maps the project's own type to its group.
        /// </summary>
        private void ProjectsWindowOnCancelProject(MagnumProject project)
        {
            UI.Hide<MagnumProjectsWindow>();
            MagnumDevelopmentSystem.CancelProject(_spaceTime, _magnumProjects, _magnumCargo, project);
            _moduleWindow.RefreshVisual();
            ShowActiveDevelopmentWindow(project.ProjectType);
        }

        private void CreateProjectWindowOnProjectCreated(
            MagnumProject project,
            Dictionary<string, string> modifications,
            int positiveSteps,
            int negativeSteps
        )
        {
            // The create window is hidden first; then development starts with the chosen
            // modifications and step counts, and then a start sound is played for the specific
            // project type.
            UI.Hide<MagnumCreateProjectWindow>();

            MagnumDevelopmentSystem.StartDevelopment(
                _magnumSpaceship,
                _magnumCargo,
                _mercenaries,
                _magnumProjects,
                _spaceTime,
                project,
                modifications,
                positiveSteps,
                negativeSteps
            );

            // Only the specific item types and the two mercenary types have a sound; the grouped
            // Weapons and Armors types play none.
            switch (project.ProjectType)
            {
                case MagnumProjectType.Armor:
                case MagnumProjectType.Helmet:
                case MagnumProjectType.Boots:
                case MagnumProjectType.Leggings:
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<
                        SoundsStorage>.Instance.MagnumStartArmorProject);
                    break;
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.MeleeWeapon:
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<
                        SoundsStorage>.Instance.MagnumStartWeaponProject);
                    break;
                case MagnumProjectType.MercenaryClass:
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<
                        SoundsStorage>.Instance.MagnumStartClassProject);
                    break;
                case MagnumProjectType.Mercenary:
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<
                        SoundsStorage>.Instance.MagnumStartMercProject);
                    break;
            }

            ShowActiveDevelopmentWindow(project.ProjectType);
            _moduleWindow.RefreshVisual();
        }

        #endregion

        #region [Mercs training]
        /// <summary>
        /// The training list asked for a new trainee, so the picker is forced open instead of the
        /// list.
        /// </summary>
        private void TrainingMercsWindowOnSelectNewMercenaryForTraining()
        {
            SelectMercenaryForTraining(true);
        }

        private void TrainingMercsWindowOnCancelTraining(Mercenary mercenary)
        {
            // After cancelling, the training list is re-enabled so it redraws without the
            // mercenary, and the side window is refreshed.
            MercenarySystem.CancelTraining(mercenary);
            UI.Chain<MagnumTrainingMercenariesWindow>().ReEnable();
            _moduleWindow.RefreshVisual();
        }
        #endregion [Mercs training]

        #region [Production]
        /// <summary>
        /// The production window is replaced by the item picker for the chosen line; the picker
        /// falls back to production, which is also what BackButtonOnClick does.
        /// </summary>
        private void ProductionOnSelectItemToProduce(int lineIndex)
        {
            UI.Hide<MagnumProductionWindow>();
            UI.Chain<MagnumSelectItemToProduceWindow>().Invoke((v) => { v.Configure(lineIndex); })
                .Show()
                .Fallback<MagnumProductionWindow>();
            _moduleWindow.RefreshVisual();
        }

        private void SelectItemToProduceOnItemSelectedToProduce()
        {
            _moduleWindow.RefreshVisual();
        }

        private void ProductionOnCancelProduction(int lineIndex)
        {
            _moduleWindow.RefreshVisual();
        }

        private void ProductionOnCancelQueuedProduction(int lineIndex, ProduceOrder order)
        {
            _moduleWindow.RefreshVisual();
        }

        #endregion

        #region [Module window]
        /// <summary>
        /// Whether the tech tree was open is read before HideAllWindows closes it, so the tree can
        /// be reopened for the new module. The side window, the module camera and the nav labels
        /// then follow the index.
        /// </summary>
        private void ModuleWindowSwitch(int index)
        {
            var moduleTechTreeOpened = UI.IsShowing<MagnumModuleTechTreeWindow>();
            HideAllWindows(false);

            var moduleId = _spaceship.ModuleIds[index];
            _moduleWindow.Show(moduleId);
            if (moduleTechTreeOpened)
            {
                UI.Chain<MagnumModuleTechTreeWindow>().Invoke((v) => { v.Configure(moduleId); })
                .Show()
                .AttachToGroup<SpaceshipScreen>();
            }
            _spaceship.SetActiveModuleCamera(moduleId);
            _switchModuleTimer.Start();
            ModuleWindowUpdateNavButtonLabels();
        }

        /// <summary>
        /// The labels name the wrapped neighbours, and the list must not be empty. For example,
        /// with 5 modules at index 0, the previous index is (0-1+5)%5 = 4 and the next is 1.
        /// </summary>
        private void ModuleWindowUpdateNavButtonLabels()
        {
            List<string> moduleIds = _spaceship.ModuleIds;
            var prevIndex = (_currentModuleIndex - 1 + moduleIds.Count) % moduleIds.Count;
            var nextIndex = (_currentModuleIndex + 1) % moduleIds.Count;
            
            _moduleWindow.ChangeNavButtonLabels(moduleIds[prevIndex], moduleIds[nextIndex]);
        }

        /// <summary>
        /// The index wraps forward: with 5 modules, index 4 goes to (4+1)%5 = 0.
        /// </summary>
        private void ModuleWindowRightNavButtonClicked(CommonButton focusButton)
        {
            _currentModuleIndex = (_currentModuleIndex + 1) % _spaceship.ModuleIds.Count;
            ModuleWindowSwitch(_currentModuleIndex);
            if (focusButton != null) UI.Navigation.Select(focusButton);
        }

        private void ModuleWindowLeftNavButtonClicked(CommonButton focusButton)
        {
            // Count is added before the modulo so that index 0 goes to the last module instead of
            // becoming -1.
            _currentModuleIndex = (_currentModuleIndex - 1 + _spaceship.ModuleIds.Count) % _spaceship.ModuleIds.Count;
            ModuleWindowSwitch(_currentModuleIndex);
            if (focusButton != null) UI.Navigation.Select(focusButton);
        }
        
        #endregion [Module window]

        #region [Module points processing]
        /// <summary>
        /// Opens the side window from a ship point and syncs _currentModuleIndex with ModuleIds, so
        /// the slide keys continue from this module.
        /// </summary>
        private void ModulePointClicked(string moduleId)
        {
            _moduleWindow.Show(moduleId);
            _spaceship.SetActiveModuleCamera(moduleId);
            _currentModuleIndex = _spaceship.ModuleIds.IndexOf(moduleId);
            ModuleWindowUpdateNavButtonLabels();
        }
        #endregion [Module points processing]

        #region [Reclone dead mercenary]
        private void HandleReCloneRequest(string profileId)
        {
            // A mercenary is looked up by its profile id first and then by the id with the
            // "_custom" suffix; missing, already cloning, or not-dirty mercenaries are ignored.
            var merc = _mercenaries.Get(profileId) ?? _mercenaries.Get(profileId + "_custom");
            if (merc == null || merc.State == MercenaryState.Cloning || !merc.IsDirty)
                return;
            
            var noPenalty = _difficulty.Preset.RevivePenalty == RevivePenalty.NoPenalty;
            
            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.GenomeDepartmentForceClone);
            // Augmentations go into the first ship cargo and equipment into the cargo before
            // CloneMercenary runs, so the mercenary is stripped before it is cloned. The
            // difficulty preset decides whether the clone skips the revive penalty.
            AugmentationSystem.RemoveAllAugmentations(merc, _magnumCargo.ShipCargo[0]);
            MercenarySystem.DropAllEquipToCargo(merc, _magnumCargo, _spaceTime);
            MercenarySystem.CloneMercenary(_spaceTime, _magnumProjects ,_mercenaries, profileId, noPenalty, _difficulty, _perkFactory, true);
        }
        #endregion
    }
}
