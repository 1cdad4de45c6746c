/*
 * Lists the production receipts whose output item is unlocked, filtered by a category chosen with
 * the tab buttons, and starts production of the picked receipt on a given line. Configure stores
 * the line index and rebuilds the list from pooled ItemReceiptPanel objects. Clicking a panel's
 * start action opens the shared context menu with a quantity slider; the menu's command event then
 * starts production and closes the window. _receiptToProduce links that panel click to the menu
 * command and is cleared whenever the list is rebuilt. The vertical scroll position is saved on
 * disable and restored by the next Configure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class MagnumSelectItemToProduceWindow : MonoBehaviour
    {
        [SerializeField] private RectTransform _panelsRoot;
        [SerializeField] private Pool _panelsPool;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private CommonButton _backButton;

        [SerializeField] private CommonButton _allReceiptsButton;
        [SerializeField] private CommonButton _rangeWeaponsReceiptsButton;
        [SerializeField] private CommonButton _meleeWeaponsReceiptsButton;
        [SerializeField] private CommonButton _ammoReceiptsButton;
        [SerializeField] private CommonButton _armorsReceiptsButton;
        [SerializeField] private CommonButton _medicineReceiptsButton;
        [SerializeField] private CommonButton _augmentationsButton;
        [SerializeField] private CommonButton _otherReceiptsButton;

        /// <summary>
        /// Raised after production has started, just before the window goes back.
        /// </summary>
        public event Action ItemSelectedToProduce = () => { };

        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly MagnumCargo _magnumCargo;
        /// <summary>
        /// Its HasAugmentationsDepartment flag hides augmentation and implant receipts and disables
        /// the augmentations tab when false.
        /// </summary>
        [Inject] private readonly MagnumProgression _magnumSpaceship;
        [Inject] private readonly MagnumProjects _magnumProjects;
        [Inject] private readonly Difficulty _difficulty;

        private List<ItemReceiptPanel> _receiptPanels = new List<ItemReceiptPanel>();

        /// <summary>
        /// The production line passed to StartMagnumItemProduction; set by Configure.
        /// </summary>
        private int _lineIndex;
        /// <summary>
        /// Normalized vertical scroll position saved in OnDisable. 1 means the top, which is the
        /// value used until the window has been disabled once.
        /// </summary>
        private float _prevScrollY = 1f;

        private enum ReceiptCategory
        {
            All,
            RangeWeapons,
            MeleeWeapons,
            Ammo,
            Armors,
            Medicine,
            Augmentations,
            Other
        }

        /// <summary>
        /// The filter applied by InitPanels. It is not reset by Configure, so reopening the window
        /// keeps the last chosen tab.
        /// </summary>
        private ReceiptCategory _receiptCategory = ReceiptCategory.All;

        public void Configure(int lineIndex)
        {
            _lineIndex = lineIndex;
            // Clears any pending receipt, so a menu command left over from an earlier click cannot
            // start production.
            _receiptToProduce = null;
            InitPanels();
            // Replaces the jump to the top made in InitPanels with the position saved when the
            // window was last disabled.
            _scrollRect.normalizedPosition = new Vector2(0, _prevScrollY);
        }

        private void InitPanels()
        {
            // Panels are unsubscribed before going back to the pool, because a reused panel is
            // subscribed again below.
            foreach (var panel in _receiptPanels)
            {
                panel.OnStartProduction -= ReceiptPanelOnStartProduction;
                _panelsPool.Put(panel.gameObject);
            }

            _receiptPanels.Clear();

            // ItemProduceReceipt
            var augmentations = _magnumSpaceship.HasAugmentationsDepartment;
            foreach (var receipt in Data.ProduceReceipts)
            {
                // Only receipts whose output item is in the unlocked list are shown; all others
                // are skipped in every category.
                if (_magnumCargo.UnlockedProductionItems.IndexOf(receipt.OutputItem) != -1)
                {
                    var record = Data.Items.GetRecord(receipt.OutputItem);
                    // The output record is treated as a composite and queried for component
                    // records; every category test below checks for a component type.
                    var composite = record as CompositeItemRecord;
                    // Without the augmentations department, augmentation and implant receipts are
                    // hidden in every category, including All.
                    if (!augmentations && composite.GetRecord<AugmentationRecord>() != null)
                        continue;
                    if (!augmentations && composite.GetRecord<ImplantRecord>() != null)
                        continue;
                    // An item counts as medicine if it has a fixation medicine record, or if its
                    // item record's class is dressing, pills, syringe or medpack.
                    bool IsMedicine(CompositeItemRecord compRecord)
                    {
                        var isMedicine = compRecord.GetRecord<FixationMedicineRecord>() != null;
                        if (compRecord.GetRecord<ItemRecord>() is { } capabilities &&
                            (capabilities.ItemClass == ItemClass.Dressing ||
                             capabilities.ItemClass == ItemClass.Pills ||
                             capabilities.ItemClass == ItemClass.Syringe ||
                             capabilities.ItemClass == ItemClass.Medpack))
                        {
                            isMedicine = true;
                        }
                        return isMedicine;
                    }
                    // In each case, continue drops the receipt and break keeps it. A ranged item
                    // needs a weapon record with IsMelee false, and a melee item needs IsMelee
                    // true; an item without a weapon record is in neither weapon tab. Other keeps
                    // only items that fit none of the other tabs, so a pills item is dropped there
                    // by the IsMedicine check.
                    switch (_receiptCategory)
                    {
                        case ReceiptCategory.All:
                            break;
                        case ReceiptCategory.RangeWeapons:
                            if (composite.GetRecord<WeaponRecord>() is { } cRangeWeapon)
                            {
                                if (cRangeWeapon.IsMelee)
                                    continue;
                            }
                            else continue;
                            break;
                        case ReceiptCategory.MeleeWeapons:
                            if (composite.GetRecord<WeaponRecord>() is { } cMeleeWeapon)
                            {
                                if (!cMeleeWeapon.IsMelee)
                                    continue;
                            }
                            else continue;
                            break;
                        case ReceiptCategory.Ammo:
                            if (composite.GetRecord<AmmoRecord>() == null)
                                continue;
                            break;
                        case ReceiptCategory.Armors:
                            if (composite.GetRecord<ArmorRecord>() == null 
                                && composite.GetRecord<LeggingsRecord>() == null 
                                && composite.GetRecord<HelmetRecord>() == null 
                                && composite.GetRecord<BootsRecord>() == null)
                                continue;
                            break;
                        case ReceiptCategory.Medicine:
                            if (!IsMedicine(composite)) continue;
                            break;
                        case ReceiptCategory.Augmentations:
                            if (composite.GetRecord<AugmentationRecord>() == null &&
                                composite.GetRecord<ImplantRecord>() == null)
                                continue;
                            break;
                        case ReceiptCategory.Other:
                            if (composite.GetRecord<WeaponRecord>() != null)
                                continue;
                            if (composite.GetRecord<AugmentationRecord>() != null)
                                continue;
                            if (composite.GetRecord<ImplantRecord>() != null)
                                continue;
                            if (composite.GetRecord<AmmoRecord>() != null)
                                continue;
                            if (composite.GetRecord<ArmorRecord>() != null)
                                continue;
                            if (composite.GetRecord<HelmetRecord>() != null)
                                continue;
                            if (composite.GetRecord<LeggingsRecord>() != null)
                                continue;
                            if (composite.GetRecord<BootsRecord>() != null)
                                continue;
                            if (IsMedicine(composite))
                                continue;
                            break;
                    }
                    var panel = _panelsPool.Take().GetComponent<ItemReceiptPanel>();
                    panel.Initialize(_magnumCargo, _magnumSpaceship, _magnumProjects, receipt, _difficulty);
                    panel.OnStartProduction += ReceiptPanelOnStartProduction;
                    panel.transform.SetParent(_panelsRoot, false);
                    // Appending each panel last keeps the panels in receipt data order.
                    panel.transform.SetAsLastSibling();
                    _receiptPanels.Add(panel);
                }
            }

            // A rebuilt list starts scrolled to the top; when called from Configure, this is then
            // replaced by the saved position.
            _scrollRect.normalizedPosition = Vector2.one;
        }

        private void Awake()
        {
            _backButton.OnClick += BackButtonOnClick;

            _allReceiptsButton.OnClick += AllReceiptsButtonOnClick;
            _rangeWeaponsReceiptsButton.OnClick += RangeWeaponsReceiptsButtonOnClick;
            _meleeWeaponsReceiptsButton.OnClick += MeleeWeaponsReceiptsButtonOnClick;
            _ammoReceiptsButton.OnClick += AmmoReceiptsButtonOnClick;
            _armorsReceiptsButton.OnClick += ArmorsReceiptsButtonOnClick;
            _medicineReceiptsButton.OnClick += MedicineReceiptsButtonOnClick;
            _augmentationsButton.OnClick += AugmentationsReceiptsButtonClick;
            _otherReceiptsButton.OnClick += OtherReceiptsButtonOnClick;
        }

        private void OnEnable()
        {
            // The context menu is shared, so its events are subscribed only while this window is
            // enabled and are removed in OnDisable.
            UI.Get<CommonContextMenu>().OnCmdSelected += ContextMenuOnCmdSelected;
            UI.Get<CommonContextMenu>().OnHide += ContextMenuOnHide;

            if (_receiptPanels.Count > 0)
            {
                foreach (var panel in _receiptPanels)
                {
                    UI.Navigation.RegisterElement(panel);
                }
                // The first receipt panel gets the initial selection.
                UI.Navigation.Select(_receiptPanels[0]);
            }

            // Disables the augmentations tab when the department is missing, matching the filter
            // in InitPanels.
            _augmentationsButton.SetInteractable(_magnumSpaceship.HasAugmentationsDepartment, true);
        }
        
        private void OnDisable()
        {
            UI.Get<CommonContextMenu>().OnCmdSelected -= ContextMenuOnCmdSelected;
            UI.Get<CommonContextMenu>().OnHide -= ContextMenuOnHide;
            // Saved for the next Configure, which restores it.
            _prevScrollY = _scrollRect.normalizedPosition.y;
        }

        private void BackButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.Back();
        }

        private ItemProduceReceipt _receiptToProduce;
        private void ReceiptPanelOnStartProduction(ItemReceiptPanel panel)
        {
            _receiptToProduce = panel.Receipt;

            // The upper bound from the cargo; int.MaxValue is treated below as no cargo limit.
            var max = ItemProductionSystem.GetAvailableToProduceCount(_magnumCargo.ShipCargo, _receiptToProduce.RequiredItems);
            var stackSize = 1;
            var compositeItemRecord = Data.Items.GetRecord(_receiptToProduce.OutputItem) as CompositeItemRecord;
            // The stack size comes from the record that is both stackable and the composite's
            // primary record. If none qualifies, the item counts as non-stackable with size 1.
            foreach (var itemRecord in compositeItemRecord.Records)
            {
                if (itemRecord is IStackableRecord stackable && ReferenceEquals(compositeItemRecord.PrimaryRecord, itemRecord))
                {
                    stackSize = SingletonMonoBehaviour<ItemFactory>.Instance.GetMaxStackSize(stackable);
                    break;
                }
            }

            var isStackable = stackSize > 1;

            // True when the cargo imposes no limit. The slider maximum is capped by the stack size
            // for stackable items and by 5 otherwise. Example: cargo allows 7 and the stack size
            // is 20, giving min(7, 20) = 7; a non-stackable item with no cargo limit gives 5.
            var count = max == int.MaxValue;
            if (isStackable)
            {
                max = count ? stackSize : Mathf.Min(max, stackSize);
            }
            else
            {
                max = count ? 5 : Mathf.Min(max, 5);
            }

            // Opens the shared context menu with a slider and a start command. The chosen amount
            // is read back through SliderButtonSelectedValue when the command fires.
            UI.Chain<CommonContextMenu>()
                .Invoke(v => v.AddSliderCommand(max, 1, max))
                .Invoke(v => v.SetupCommand(Localization.Get("ui.context.StartProduction"), 0, true))
                .Show()
                .SetBackgroundOrder(-1)
                .SetBackOnBackgroundClick(true);
            // Places the menu at the centre of the clicked panel.
            UI.Get<CommonContextMenu>().SnapToPosition(UnityHelper.GetCenterPosition(panel.transform));
        }

        /// <summary>
        /// Every tab handler sets the category, drops the pending receipt and rebuilds the list,
        /// which also scrolls it back to the top.
        /// </summary>
        private void AllReceiptsButtonOnClick(CommonButton obj, int clickCount)
        {
            _receiptCategory = ReceiptCategory.All;
            _receiptToProduce = null;
            InitPanels();
        }
        private void RangeWeaponsReceiptsButtonOnClick(CommonButton obj, int clickCount)
        {
            _receiptCategory = ReceiptCategory.RangeWeapons;
            _receiptToProduce = null;
            InitPanels();
        }
        private void MeleeWeaponsReceiptsButtonOnClick(CommonButton obj, int clickCount)
        {
            _receiptCategory = ReceiptCategory.MeleeWeapons;
            _receiptToProduce = null;
            InitPanels();
        }
        private void AmmoReceiptsButtonOnClick(CommonButton obj, int clickCount)
        {
            _receiptCategory = ReceiptCategory.Ammo;
            _receiptToProduce = null;
            InitPanels();
        }
        private void ArmorsReceiptsButtonOnClick(CommonButton obj, int clickCount)
        {
            _receiptCategory = ReceiptCategory.Armors;
            _receiptToProduce = null;
            InitPanels();
        }

        private void AugmentationsReceiptsButtonClick(CommonButton obj, int clickCount)
        {
            _receiptCategory = ReceiptCategory.Augmentations;
            _receiptToProduce = null;
            InitPanels();
        }

        private void MedicineReceiptsButtonOnClick(CommonButton obj, int clickCount)
        {
            _receiptCategory = ReceiptCategory.Medicine;
            _receiptToProduce = null;
            InitPanels();
        }

        private void OtherReceiptsButtonOnClick(CommonButton obj, int clickCount)
        {
            _receiptCategory = ReceiptCategory.Other;
            _receiptToProduce = null;
            InitPanels();
        }
        
        private void ContextMenuOnCmdSelected(int obj)
        {
            // Without a receipt pending from a panel click in this window, the command is ignored.
            if (_receiptToProduce == null)
                return;

            ItemProductionSystem.StartMagnumItemProduction(_magnumCargo, _magnumProjects, _magnumSpaceship, _spaceTime,
                _difficulty, _receiptToProduce, UI.Get<CommonContextMenu>().SliderButtonSelectedValue, _lineIndex);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.StartItemProduction);

            // Cleared before the event is raised, so a later menu command does not start the same
            // receipt again.
            _receiptToProduce = null;
            ItemSelectedToProduce();
            UI.Back(false);
        }

        private void ContextMenuOnHide()
        {
            // Removes the highlight from every panel when the menu closes, whether or not
            // production started.
            foreach (var panel in _receiptPanels)
            {
                panel.MakeSelected(false);
            }
        }
    }
}
