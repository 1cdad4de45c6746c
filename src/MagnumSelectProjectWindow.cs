/*
 * Offers the items, mercenaries or classes for which a new project can be started, and reports the
 * pick through ProjectSelected. Configure returns the old template panels to the pool and sets the
 * caption for the category. It then adds one template panel per unlocked candidate that has no
 * project yet, and shows a placeholder when none qualify. OnEnable registers the panels with
 * navigation and selects the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class MagnumSelectProjectWindow : MagnumBaseProjectsListWindow
    {
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private GameObject _noProjectsAvailablePanel;

        [SerializeField] private Pool _templateProjectPanelsPool;

        /// <summary>
        /// Carries the concrete project type of the clicked panel (for example MeleeWeapon rather
        /// than Weapons) and its develop id.
        /// </summary>
        public event Action<MagnumProjectType, string> ProjectSelected = (a, b) => { };

        private List<MagnumProjectTemplatePanel> _panels = new List<MagnumProjectTemplatePanel>();


        public override void Configure(MagnumProjectType projectType, int maxProjects)
        {
            FreePanels();

            // Project types not handled here get no caption change and, in the switch below, no
            // panels.
            switch (projectType)
            {
                case MagnumProjectType.Weapons:
                case MagnumProjectType.Armors:
                    ConfigureCaption(Localization.Get("ui.magnum.project.selectitem"));
                    break;
                case MagnumProjectType.Mercenary:
                    ConfigureCaption(Localization.Get("ui.magnum.project.selectoperator"));
                    break;
                case MagnumProjectType.MercenaryClass:
                    ConfigureCaption(Localization.Get("ui.magnum.project.selectclass"));
                    break;
            }

            switch (projectType)
            {
                case MagnumProjectType.Weapons:
                    foreach (var dataId in _magnumCargo.UnlockedProductionItems)
                    {
                        // A weapon candidate needs a produce receipt, must not be an augmentation,
                        // and must have a weapon record.
                        if (Data.ProduceReceipts.Get(dataId) == null || Data.Items.GetSimpleRecord<AugmentationRecord>(dataId) != null)
                            continue;
                        var weaponRecord = Data.Items.GetSimpleRecord<WeaponRecord>(dataId);
                        if (weaponRecord == null)
                            continue;
                        // Items that already have a project are left out, so proj is always null
                        // when it is passed on.
                        var proj = _magnumProjects.Get(weaponRecord.Id);
                        if (proj == null)
                        {
                            var panel = AddPanel();
                            panel.Initialize(weaponRecord);
                            // The concrete type is chosen from IsMelee, because the list itself is
                            // for the Weapons group.
                            panel.ConfigureProject(_mercenaries, proj, weaponRecord.IsMelee ? MagnumProjectType.MeleeWeapon : MagnumProjectType.RangeWeapon);
                        }
                    }
                    break;

                case MagnumProjectType.Armors:
                    foreach (var dataId in _magnumCargo.UnlockedProductionItems)
                    {
                        if (Data.ProduceReceipts.Get(dataId) == null)
                            continue;
                        // The checks form an else-if chain, so an item with several wearable
                        // records is listed once, as the first match in the order armor, helmet,
                        // leggings, boots.
                        if (Data.Items.GetSimpleRecord<ArmorRecord>(dataId) is { } armor)
                        {
                            var proj = _magnumProjects.Get(dataId);
                            if (proj == null)
                            {
                                var panel = AddPanel();
                                panel.Initialize(armor);
                                panel.ConfigureProject(_mercenaries, proj, MagnumProjectType.Armor);
                            }
                        }
                        else if (Data.Items.GetSimpleRecord<HelmetRecord>(dataId) is { } helmet)
                        {
                            var proj = _magnumProjects.Get(dataId);
                            if (proj == null)
                            {
                                var panel = AddPanel();
                                panel.Initialize(helmet);
                                panel.ConfigureProject(_mercenaries, proj, MagnumProjectType.Helmet);
                            }
                        }
                        else if (Data.Items.GetSimpleRecord<LeggingsRecord>(dataId) is { } leggings)
                        {
                            var proj = _magnumProjects.Get(dataId);
                            if (proj == null)
                            {
                                var panel = AddPanel();
                                panel.Initialize(leggings);
                                panel.ConfigureProject(_mercenaries, proj, MagnumProjectType.Leggings);
                            }
                        }
                        else if (Data.Items.GetSimpleRecord<BootsRecord>(dataId) is { } boots)
                        {
                            var proj = _magnumProjects.Get(dataId);
                            if (proj == null)
                            {
                                var panel = AddPanel();
                                panel.Initialize(boots);
                                panel.ConfigureProject(_mercenaries, proj, MagnumProjectType.Boots);
                            }
                        }
                    }
                    break;

                case MagnumProjectType.Mercenary:
                    // Unlike items, mercenary candidates need no produce receipt; they only need
                    // to be unlocked.
                    foreach (var mercenaryId in _mercenaries.UnlockedMercenaries)
                    {
                        var proj = _magnumProjects.Get(mercenaryId);
                        if (proj == null)
                        {
                            var prof = Data.MercenaryProfiles.GetRecord(mercenaryId);
                            var panel = AddPanel();
                            panel.Initialize(prof);
                            panel.ConfigureProject(_mercenaries, proj, projectType);
                        }
                    }
                    break;

                case MagnumProjectType.MercenaryClass:
                    // Iterates the class table and filters by the unlocked set, so panels follow
                    // table order rather than unlock order.
                    foreach (var cls in Data.MercenaryClasses.Records)
                    {
                        if (_mercenaries.UnlockedClasses.Contains(cls.Id))
                        {
                            var proj = _magnumProjects.Get(cls.Id);
                            if (proj == null)
                            {
                                var panel = AddPanel();
                                panel.Initialize(cls);
                                panel.ConfigureProject(_mercenaries, proj, projectType);
                            }
                        }
                    }
                    break;
            }

            // Shown exactly when no candidate was added, which includes project types that are not
            // handled.
            _noProjectsAvailablePanel.gameObject.SetActive(_panels.Count == 0);

            base.Configure(projectType, maxProjects);
        }

        private void Awake()
        {
            _backButton.OnClick += BackButtonOnClick;
        }

        private void OnEnable()
        {
            if (_panels.Count > 0)
            {
                foreach (var panel in _panels)
                {
                    UI.Navigation.RegisterElement(panel);
                }
                UI.Navigation.Select(_panels[0]);
            }
        }

        private void BackButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.Back();
        }

        private void FreePanels()
        {
            foreach (var panel in _panels)
            {
                // Handlers are removed before pooling because AddPanel subscribes again on reuse;
                // otherwise one click would raise ProjectSelected twice.
                panel.Clicked -= OnTemplateProjectPanelClicked;
                _templateProjectPanelsPool.Put(panel.gameObject);
            }

            _panels.Clear();
        }

        private MagnumProjectTemplatePanel AddPanel()
        {
            var panel = _templateProjectPanelsPool.Take().GetComponent<MagnumProjectTemplatePanel>();
            panel.transform.SetParent(_panelsRoot, false);
            // Appending each panel last makes the panel order match the order in which candidates
            // were found.
            panel.transform.SetAsLastSibling();
            panel.Clicked += OnTemplateProjectPanelClicked;
            _panels.Add(panel);
            return panel;
        }

        private void OnTemplateProjectPanelClicked(MagnumProjectType projectType, string developId)
        {
            ProjectSelected(projectType, developId);
        }
    }
}
