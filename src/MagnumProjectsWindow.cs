/*
 * Shows the projects of one category as a list of panels and turns panel actions into the three
 * public events. Configure first returns the previous panels to their pools. It then builds one
 * panel per matching project: a MagnumProjectPanel (given the space time) for a project in
 * development, and a MagnumProjectTemplatePanel otherwise. After those comes an empty-slot panel,
 * shown while free slots remain. OnEnable registers the built panels with UI navigation, selects
 * the topmost one, and sets the caption and tutorial for the category. Cancelling goes through a
 * confirmation dialog, and the chosen project is held in a field until the answer arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class MagnumProjectsWindow : MagnumBaseProjectsListWindow
    {
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private MagnumEmptyProjectPanel _emptyProjectPanel;
        
        [SerializeField] private Pool _projectPanelsPool;
        [SerializeField] private Pool _projectTemplatePanelsPool;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action<MagnumProjectType> StartNewProject = a => { };
        public event Action<string> ModifyExistProject = a => { };
        public event Action<MagnumProject> CancelProject = a => { };

        /// <summary>
        /// These injected services are used only to show the tutorial message in OnEnable.
        /// </summary>
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly StoryTriggers _storyTriggers;

        /// <summary>
        /// Panels currently taken from the two pools. FreePanels returns them and empties both
        /// lists, so each Configure builds from nothing.
        /// </summary>
        private List<MagnumProjectPanel> _panels = new List<MagnumProjectPanel>();
        private List<MagnumProjectTemplatePanel> _templatePanels = new List<MagnumProjectTemplatePanel>();

        public override void Configure(MagnumProjectType projectType, int maxProjects)
        {
            // Returning the old panels first keeps repeated Configure calls from stacking
            // duplicate panels and leaving their handlers attached.
            FreePanels();
            foreach (var proj in _magnumProjects.Values)
            {
                var isWeapon = proj.ProjectType == MagnumProjectType.MeleeWeapon || proj.ProjectType == MagnumProjectType.RangeWeapon;
                var isArmor = proj.ProjectType == MagnumProjectType.Armor || proj.ProjectType == MagnumProjectType.Helmet || proj.ProjectType == MagnumProjectType.Leggings || proj.ProjectType == MagnumProjectType.Boots;
                // A project is kept when its type matches exactly, when the window shows the
                // Weapons group and the project is melee or ranged, or when it shows Armors and
                // the project is armor, helmet, leggings or boots. Example: with projectType
                // Armors, a Helmet project has isArmor true, so the last clause is false and the
                // project is kept. A Mercenary project under Armors fails all three tests and is
                // skipped.
                if (proj.ProjectType != projectType && !(projectType == MagnumProjectType.Weapons && isWeapon) && !(projectType == MagnumProjectType.Armors && isArmor))continue;
                // Each branch loads the record type that matches the project and builds the same
                // two panel kinds. A type with no case here, such as a group value itself, gets no
                // panel even if it passed the filter.
                switch (proj.ProjectType)
                {
                    case MagnumProjectType.MeleeWeapon:
                    case MagnumProjectType.RangeWeapon:
                        var weapon = Data.Items.GetSimpleRecord<WeaponRecord>(proj.DevelopId);
                        // An in-development project gets a MagnumProjectPanel, whose Canceled
                        // event leads to the confirmation dialog. Any other project gets a
                        // template panel, whose click raises ModifyExistProject with its develop
                        // id.
                        if (proj.IsInDevelopment)
                        {
                            var panel = AddPanel();
                            panel.Initialize(weapon);
                            panel.ConfigureProject(_mercenaries, _spaceTime, proj);
                        }
                        else
                        {
                            var panel = AddTemplatePanel();
                            panel.Initialize(weapon);
                            panel.ConfigureProject(_mercenaries, proj, proj.ProjectType);
                        }
                        break;
                    case MagnumProjectType.Armor:
                        var armor = Data.Items.GetSimpleRecord<ArmorRecord>(proj.DevelopId);
                        if (proj.IsInDevelopment)
                        {
                            var panel = AddPanel();
                            panel.Initialize(armor);
                            panel.ConfigureProject(_mercenaries, _spaceTime, proj);
                        }
                        else
                        {
                            var panel = AddTemplatePanel();
                            panel.Initialize(armor);
                            panel.ConfigureProject(_mercenaries, proj, proj.ProjectType);
                        }
                        break;
                    case MagnumProjectType.Helmet:
                        var helmet = Data.Items.GetSimpleRecord<HelmetRecord>(proj.DevelopId);
                        if (proj.IsInDevelopment)
                        {
                            var panel = AddPanel();
                            panel.Initialize(helmet);
                            panel.ConfigureProject(_mercenaries, _spaceTime, proj);
                        }
                        else
                        {
                            var panel = AddTemplatePanel();
                            panel.Initialize(helmet);
                            panel.ConfigureProject(_mercenaries, proj, proj.ProjectType);
                        }
                        break;
                    case MagnumProjectType.Leggings:
                        var leggings = Data.Items.GetSimpleRecord<LeggingsRecord>(proj.DevelopId);
                        if (proj.IsInDevelopment)
                        {
                            var panel = AddPanel();
                            panel.Initialize(leggings);
                            panel.ConfigureProject(_mercenaries, _spaceTime, proj);
                        }
                        else
                        {
                            var panel = AddTemplatePanel();
                            panel.Initialize(leggings);
                            panel.ConfigureProject(_mercenaries, proj, proj.ProjectType);
                        }
                        break;
                    case MagnumProjectType.Boots:
                        var boots = Data.Items.GetSimpleRecord<BootsRecord>(proj.DevelopId);
                        if (proj.IsInDevelopment)
                        {
                            var panel = AddPanel();
                            panel.Initialize(boots);
                            panel.ConfigureProject(_mercenaries, _spaceTime, proj);
                        }
                        else
                        {
                            var panel = AddTemplatePanel();
                            panel.Initialize(boots);
                            panel.ConfigureProject(_mercenaries, proj, proj.ProjectType);
                        }
                        break;
                    case MagnumProjectType.Mercenary:
                        // Mercenary and class projects look up their develop id in the profile and
                        // class tables instead of the item table.
                        var prof = Data.MercenaryProfiles.GetRecord(proj.DevelopId);
                        if (proj.IsInDevelopment)
                        {
                            var panel = AddPanel();
                            panel.Initialize(prof);
                            panel.ConfigureProject(_mercenaries, _spaceTime, proj);
                        }
                        else
                        {
                            var panel = AddTemplatePanel();
                            panel.Initialize(prof);
                            panel.ConfigureProject(_mercenaries, proj, proj.ProjectType);
                        }
                        break;
                    case MagnumProjectType.MercenaryClass:
                        var cls = Data.MercenaryClasses.GetRecord(proj.DevelopId);
                        if (proj.IsInDevelopment)
                        {
                            var panel = AddPanel();
                            panel.Initialize(cls);
                            panel.ConfigureProject(_mercenaries, _spaceTime, proj);
                        }
                        else
                        {
                            var panel = AddTemplatePanel();
                            panel.Initialize(cls);
                            panel.ConfigureProject(_mercenaries, proj, proj.ProjectType);
                        }
                        break;
                }
            }

            // Puts the empty-slot panel last among its siblings, so it follows any project panels
            // that share its parent.
            _emptyProjectPanel.transform.SetAsLastSibling();

            // The empty slot is offered only while slots are free. Example: maxProjects 3 with two
            // in-development panels and one template panel gives 3 < 3, which is false, so it is
            // hidden; with only two panels it shows.
            _emptyProjectPanel.gameObject.SetActive(_panels.Count + _templatePanels.Count < maxProjects);

            base.Configure(projectType, maxProjects);
        }

        private void Awake()
        {
            // Subscribed once in Awake rather than in OnEnable, so reopening the window does not
            // attach the handlers again.
            _backButton.OnClick += BackButtonOnClick;
            _emptyProjectPanel.ActionSlotClicked += EmptySlotPanelOnActionSlotClicked;
        }

        private void OnEnable()
        {
            // Navigation only learns about panels already in the lists, so Configure must run
            // before the window is enabled for them to be selectable.
            if (_panels.Count > 0 || _templatePanels.Count > 0)
            {
                // The two lists fill in project order, but their panels are mixed together in the
                // hierarchy. The initial selection is therefore the element with the smallest
                // sibling index across both lists, which is the topmost panel.
                int minIndex = int.MaxValue;
                Navigable selected = null;
                foreach (var panel in _panels)
                {
                    int index = panel.transform.GetSiblingIndex();
                    if (index < minIndex)
                    {
                        minIndex = index;
                        selected = panel;
                    }
                    UI.Navigation.RegisterElement(panel);
                }
                foreach (var panel in _templatePanels)
                {
                    int index = panel.transform.GetSiblingIndex();
                    if (index < minIndex)
                    {
                        minIndex = index;
                        selected = panel;
                    }
                    UI.Navigation.RegisterElement(panel);
                }
                if (selected != null)
                {
                    UI.Navigation.Select(selected);
                }
            }
            else if (_emptyProjectPanel.gameObject.activeSelf)
            {
                UI.Navigation.RegisterElement(_emptyProjectPanel);
                UI.Navigation.Select(_emptyProjectPanel);
            }

            // Only the group values and the mercenary types have a caption and tutorial; for any
            // other project type nothing is set here.
            switch (_projectType)
            {
                case MagnumProjectType.Armors:
                    ConfigureCaption(Localization.Get("ui.magnum.project.Armors.devlist"));
                    TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.armorstation", null, "ui.triggerdialog.jane");
                    break;
                case MagnumProjectType.Weapons:
                    ConfigureCaption(Localization.Get("ui.magnum.project.Weapons.devlist"));
                    TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.weaponstation", null, "ui.triggerdialog.jane");
                    break;
                case MagnumProjectType.Mercenary:
                    ConfigureCaption(Localization.Get("ui.magnum.project.Operators.devlist"));
                    TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.genomeeditor", null, "ui.triggerdialog.jane");
                    break;
                case MagnumProjectType.MercenaryClass:
                    ConfigureCaption(Localization.Get("ui.magnum.project.Classes.devlist"));
                    TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.memorydefrag", null, "ui.triggerdialog.jane");
                    break;
            }
        }

        private void BackButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.Back();
        }

        /// <summary>
        /// Each panel is unsubscribed before going back to its pool. AddPanel subscribes a reused
        /// panel again, so skipping this would call the handler twice per event.
        /// </summary>
        private void FreePanels()
        {
            foreach (var panel in _panels)
            {
                panel.Canceled -= OnProjectPanelCanceled;
                _projectPanelsPool.Put(panel.gameObject);
            }
            _panels.Clear();

            foreach (var panel in _templatePanels)
            {
                panel.Clicked -= OnTemplateProjectPanelClicked;
                _projectTemplatePanelsPool.Put(panel.gameObject);
            }
            _templatePanels.Clear();
        }

        private MagnumProjectPanel AddPanel()
        {
            // Passing false to SetParent keeps the panel's local position, rotation and scale
            // relative to the root rather than its world placement.
            var panel = _projectPanelsPool.Take().GetComponent<MagnumProjectPanel>();
            panel.transform.SetParent(_panelsRoot, false);
            panel.Canceled += OnProjectPanelCanceled;
            _panels.Add(panel);
            return panel;
        }

        private MagnumProjectTemplatePanel AddTemplatePanel()
        {
            var panel = _projectTemplatePanelsPool.Take().GetComponent<MagnumProjectTemplatePanel>();
            panel.transform.SetParent(_panelsRoot, false);
            panel.Clicked += OnTemplateProjectPanelClicked;
            _templatePanels.Add(panel);
            return panel;
        }

        private void OnProjectPanelCanceled(MagnumProject proj)
        {
            // The dialog callback receives only the chosen option, so the project to cancel is
            // stored here until the answer comes back.
            _projectToCancel = proj;
            UI.Chain<ConfirmDialogWindow>().Invoke((v) => v.Configure(ConfirmCancelProject, "ui.dialog.confirm_cancelproject", true)).Show();
        }

        private void OnTemplateProjectPanelClicked(MagnumProjectType projectType, string developId)
        {
            ModifyExistProject(developId);
        }

        /// <summary>
        /// Set by OnProjectPanelCanceled and read by ConfirmCancelProject; a second cancel request
        /// before the answer replaces it.
        /// </summary>
        private MagnumProject _projectToCancel;
        private void ConfirmCancelProject(ConfirmDialogWindow.Option obj)
        {
            // Any option other than Yes leaves the project untouched.
            if (obj == ConfirmDialogWindow.Option.Yes)
            {
                CancelProject(_projectToCancel);
            }
        }
        
        private void EmptySlotPanelOnActionSlotClicked()
        {
            // Passes the window's current category, which may be a group value such as Weapons
            // rather than a concrete item type.
            StartNewProject(_projectType);
        }
    }
}
