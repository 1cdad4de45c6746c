/*
 * Shows one module of the injected progression: the caption and short description come from
 * localization keys built from the module id, and one department panel is built for each
 * department whose record names that module. Clicks on the upgrade and navigation buttons are
 * passed on as events carrying the module id or the clicked button, so the owner of the window
 * decides what happens. Show sets the module id that later upgrade clicks report. Each frame,
 * Update compares the tech tree window's visibility with a cached flag and switches the upgrade
 * label between upgrade and close.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class MagnumModuleWindow : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private TextMeshProUGUI _subCaption;
        [SerializeField] private CommonButton _upgradeButton;
        [SerializeField] private CommonButton _leftNavButton;
        [SerializeField] private CommonButton _rightNavButton;
        [SerializeField] private Transform _departmentsBlock;
        [SerializeField] private MagnumModuleDepartmentPanel _magnumModuleDepartmentPanelPrefab;
        [SerializeField] private List<MagnumModuleDepartmentPanel> _departmentPanels;

        [Inject] private readonly MagnumProgression _magnumSpaceship;

        /// <summary>
        /// Each event starts with an empty handler, so Invoke works even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<string> UpgradeModuleClicked = a => { };
        public event Action<CommonButton> LeftNavButtonClicked = a => { };
        public event Action<CommonButton> RightNavButtonClicked = a => { };

        public CommonButton LeftNavButton { get { return _leftNavButton; } }
        public CommonButton RightNavButton { get { return _rightNavButton; } }

        /// <summary>
        /// Cached visibility of the tech tree window; Update relabels the upgrade button only when
        /// this goes out of step.
        /// </summary>
        bool _techTreeIsOpenedFlag;

        public string ModuleId => _moduleId;
        string _moduleId;

        public void Show(string moduleId)
        {
            _moduleId = moduleId;
            _caption.text = FormatHelper.ColorFirstLetter(Localization.Get($"ui.magnum.module.{moduleId}.name"), Colors.White);
            _subCaption.text = Localization.Get($"ui.magnum.module.{moduleId}.shortdesc");
            Localization.ActualizeFontAndSize(_caption, TextContext.IgnoreSize);
            Localization.ActualizeFontAndSize(_subCaption, TextContext.IgnoreSize);
            // DestroyImmediate removes the previous module's panels at once, so the block holds
            // only the new ones in this same frame.
            foreach (var panel in _departmentPanels)
                DestroyImmediate(panel.gameObject);
            _departmentPanels.Clear();
            // Panels follow the order of Departments, keeping only those whose record matches this
            // module.
            foreach (var department in _magnumSpaceship.Departments)
                if (department.Record.ModuleId == _moduleId)
                {
                    MagnumModuleDepartmentPanel panel = Instantiate(_magnumModuleDepartmentPanelPrefab, _departmentsBlock, false);
                    panel.Initialize(_magnumSpaceship, department);
                    _departmentPanels.Add(panel);
                }
            // If the tech tree is still open, the next Update sees a mismatch and sets the label
            // back to close.
            _techTreeIsOpenedFlag = false;
            _upgradeButton.ChangeLabel("ui.label.upgrade");
            gameObject.SetActive(true);
            UI.Navigation.Select(_upgradeButton);
        }

        public void ChangeNavButtonLabels(string prev, string next)
        {
            // prev and next are module ids and are turned into name keys here.
            _leftNavButton.ChangeLabel($"ui.magnum.module.{prev}.name");
            _rightNavButton.ChangeLabel($"ui.magnum.module.{next}.name");
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void RefreshVisual()
        {
            // activeSelf checks only this object's own active flag, not its parents'.
            if (!gameObject.activeSelf)
                return;
            foreach (var panel in _departmentPanels)
                panel.RefreshVisual();
        }

        private void Awake()
        {
            _upgradeButton.OnClick += UpgradeButtonOnClick;
            _leftNavButton.OnClick += LeftNavButtonOnClick;
            _rightNavButton.OnClick += RightNavButtonOnClick;
        }

        private void UpgradeButtonOnClick(CommonButton obj, int clickCount)
        {
            UpgradeModuleClicked.Invoke(_moduleId);
        }

        private void LeftNavButtonOnClick(CommonButton obj, int clickCount)
        {
            LeftNavButtonClicked.Invoke(obj);
        }

        private void RightNavButtonOnClick(CommonButton obj, int clickCount)
        {
            RightNavButtonClicked.Invoke(obj);
        }

        private void Update()
        {
            // Example: the tech tree opens while the flag is false, so the flag becomes true and
            // the label becomes ui.label.close; nothing changes while both stay equal.
            if (_techTreeIsOpenedFlag != UI.IsShowing<MagnumModuleTechTreeWindow>())
            {
                _techTreeIsOpenedFlag = UI.IsShowing<MagnumModuleTechTreeWindow>();
                _upgradeButton.ChangeLabel(_techTreeIsOpenedFlag ? "ui.label.close" : "ui.label.upgrade");
            }
        }
    }
}
