/*
 * Lets the player pick a class for one mercenary. Configure must run before each enable: OnEnable
 * reads the mercenary to lay out a pooled panel per unlocked class, mark its current class and
 * fill the class block, and OnDisable clears it and returns the panels to the pool. Choosing a
 * panel previews that class's icon and perks and enables the select button only for a class other
 * than the current one. Confirming applies the class through MercenarySystem, asking first when a
 * class is already set, and then goes back.
 */
#define UNITY_ASSERTIONS
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Events;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class SelectClassScreen : MonoBehaviour
    {
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private Image _classBgIcon;
        [SerializeField] private PerkSlot[] _perkSlots;
        [SerializeField] private Transform _panelsRoot;
        [SerializeField] private Pool _panelsPool;
        [SerializeField] private CommonButton _selectClassButton;

        [Inject] private readonly MagnumProjects _magnumProjects;
        [Inject] private readonly Mercenaries _mercenaries;
        [Inject] private readonly PerkFactory _perkFactory;

        private List<MercenaryClassPanel> _panels = new List<MercenaryClassPanel>();
        private Mercenary _merc;
        /// <summary>
        /// Holds the class chosen in a panel; Configure resets it to empty.
        /// </summary>
        private string _selectedClassId;
        
        public void Configure(Mercenary merc)
        {
            _merc = merc;
            _selectedClassId = string.Empty;
        }
        
        private void Awake()
        {
            _selectClassButton.OnClick += SelectClassButtonOnClick;
            _backButton.OnClick += BackButtonOnClick;
        }

        private void OnEnable()
        {
            // Panels follow the order of Data.MercenaryClasses, skipping classes missing from the
            // unlocked list.
            foreach (var classRecord in Data.MercenaryClasses.Records)
            {
                if (_mercenaries.UnlockedClasses.IndexOf(classRecord.Id) == -1) continue;

                var panelInstance = _panelsPool.Take().GetComponent<MercenaryClassPanel>();
                panelInstance.transform.SetParent(_panelsRoot, false);
                panelInstance.transform.SetAsLastSibling();
                _panels.Add(panelInstance);
                panelInstance.Initialize(classRecord);
                // Only the panel of the current class starts highlighted, and none does when no
                // class is set.
                panelInstance.Select(!string.IsNullOrEmpty(_merc.MercClassId) && _merc.MercClassId.Equals(classRecord.Id));
                panelInstance.SelectClass += PanelOnSelectClass;
                panelInstance.ForceSelectClass += PanelOnForceSelectClass;
            }

            // The icon and perk slots stay hidden unless RefreshClassBlock fills them, which
            // happens here only for a mercenary that already has a class.
            _classBgIcon.gameObject.SetActive(false);
            foreach (var slot in _perkSlots)
            {
                slot.gameObject.SetActive(false);
            }
            
            if (!string.IsNullOrEmpty(_merc.MercClassId))
            {
                RefreshClassBlock(_merc.CreatureData.Perks, Data.MercenaryClasses.GetRecord(_merc.MercClassId));
                
                // The button is disabled in both branches until a panel selection enables it. With
                // no class set, it is also made visible and labelled for a first choice.
                _selectClassButton.ChangeLabel("ui.label.changeclass");
                _selectClassButton.SetInteractable(false, true);
            }
            else
            {
                _selectClassButton.gameObject.SetActive(true);
                _selectClassButton.ChangeLabel("ui.label.selectclass");
                _selectClassButton.SetInteractable(false, true);
            }

            if (_panels.Count > 0)
            {
                foreach (var panel in _panels)
                {
                    // Panels join UI navigation, and the first one takes focus.
                    UI.Navigation.RegisterElement(panel);
                }
                UI.Navigation.Select(_panels[0]);
            }
        }

        private void OnDisable()
        {
            // Clearing the mercenary means the screen must be configured again before its next
            // enable.
            _merc = null;
            FreePanels();
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back();
        }

        /// <summary>
        /// With a class already set, the change waits on ConfirmChangeClassDialog. Otherwise the
        /// selected class is applied at once and the screen goes back with UI.Back(false).
        /// </summary>
        private void SelectClassButtonOnClick(CommonButton obj, int clickCount)
        {
            if (!string.IsNullOrEmpty(_merc.MercClassId))
            {
                UI.Chain<ConfirmDialogWindow>().Invoke(v =>
                {
                    v.Configure(ConfirmChangeClassDialog, "ui.dialog.switch_class_warning");
                }).Show();
            }
            else
            {
                MercenarySystem.ApplyClassForMercenary(_magnumProjects, _merc, _selectedClassId, _perkFactory);
                UI.Back(false);
            }
        }

        private void FreePanels()
        {
            foreach (var panel in _panels)
            {
                panel.SelectClass -= PanelOnSelectClass;
                panel.ForceSelectClass -= PanelOnForceSelectClass;
                _panelsPool.Put(panel.gameObject, false);
            }
            _panels.Clear();
        }

        private void ConfirmChangeClassDialog(ConfirmDialogWindow.Option obj)
        {
            if (obj == ConfirmDialogWindow.Option.Yes)
            {
                MercenarySystem.ApplyClassForMercenary(_magnumProjects, _merc, _selectedClassId, _perkFactory);
                UI.Back(false);
            }
        }

        /// <summary>
        /// Reselecting the current class previews the mercenary's own perks; another class previews
        /// its record's perk list. Only the sending panel stays highlighted, and the button is
        /// enabled only when the selection differs from the current class.
        /// </summary>
        private void PanelOnSelectClass(MercenaryClassPanel arg1, string arg2)
        {
            _selectedClassId = arg2;
            if (arg2.Equals(_merc.MercClassId))
            {
                RefreshClassBlock(_merc.CreatureData.Perks, Data.MercenaryClasses.GetRecord(_merc.MercClassId));
            }
            else
            {
                RefreshClassBlock(null, Data.MercenaryClasses.GetRecord(arg2));
            }

            foreach (var panel in _panels)
            {
                panel.Select(panel == arg1);
            }

            if (string.IsNullOrEmpty(_merc.MercClassId) || !_merc.MercClassId.Equals(_selectedClassId))
            {
                _selectClassButton.SetInteractable(true, true);
            }
            else
            {
                _selectClassButton.SetInteractable(false, true);
            }
        }
        
        /// <summary>
        /// Sets the selection without refreshing the preview or highlights, then runs the select
        /// button path directly. A mercenary that already has a class still gets the confirmation
        /// dialog.
        /// </summary>
        private void PanelOnForceSelectClass(MercenaryClassPanel arg1, string arg2)
        {
            _selectedClassId = arg2;
            if (string.IsNullOrEmpty(_merc.MercClassId) || !_merc.MercClassId.Equals(_selectedClassId))
            {
                _selectClassButton.SetInteractable(true, true);
            }
            else
            {
                _selectClassButton.SetInteractable(false, true);
            }
            
            SelectClassButtonOnClick(null, 1);
        }

        /// <summary>
        /// Slot 0 always shows the mercenary's first perk. Later slots take, in order, the perks
        /// that are not Talent, Ultimate or Rank, either from the given list or, when it is null,
        /// from the class record's perk ids. _perkSlots needs one more entry than the perks kept.
        /// Example: a list of Talent, A, Rank, B fills slot 1 with A and slot 2 with B.
        /// </summary>
        private void RefreshClassBlock(List<Perk> perks, MercenaryClassRecord record)
        {
            var classDescriptor = record.ContentDescriptor as MercenaryClassDescriptor;
            
            _classBgIcon.sprite = classDescriptor.Icon;
            _classBgIcon.SetNativeSizeX100();
            _classBgIcon.gameObject.SetActive(true);

            foreach (var slot in _perkSlots)
            {
                slot.gameObject.SetActive(true);
            }
            
            _perkSlots[0].Initialize(_merc, _merc.CreatureData.Perks[0], Data.Perks.GetRecord(_merc.CreatureData.Perks[0].PerkId), 0);

            if (perks != null)
            {
                var i = 1;
                foreach (var perk in perks)
                {
                    if (perk.PerkType == PerkType.Talent || perk.PerkType == PerkType.Ultimate || perk.PerkType == PerkType.Rank)
                    {
                        continue;
                    }
                    
                    _perkSlots[i].Initialize(_merc, perk, Data.Perks.GetRecord(perk.PerkId), 0);
                    i++;
                }
            }
            else
            {
                var i = 1;
                // A magnum project stored under the class id supplies its own record, whose perk
                // ids replace those of the base record.
                var magnumProject = _magnumProjects.Get(record.Id);
                if (magnumProject != null)
                {
                    record = magnumProject.CustomRecord as MercenaryClassRecord;
                }
                foreach (var perkId in record.PerkIds)
                {
                    var perkRecord = Data.Perks.GetRecord(perkId);
                    if (perkRecord.PerkType == PerkType.Talent || perkRecord.PerkType == PerkType.Ultimate || perkRecord.PerkType == PerkType.Rank)
                    {
                        continue;
                    }
            
                    _perkSlots[i].Initialize(_merc, null, perkRecord, 0);
                    i++;
                }
            }
        }

    }
}
