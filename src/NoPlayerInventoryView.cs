/*
 * Shows a given mercenary's inventory: backpack and vest grids, armour and gear slots, weapon
 * slots and resistances, with name and portrait from the profile record. Initialize binds the view
 * to the mercenary and subscribes to its inventory events; OnDisable removes those handlers and
 * clears the mercenary, so the view must be initialized again after each re-enable. Equipment
 * changes recompute resistances, backpack changes reset the scrollbar, and weight changes redraw
 * the weight.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class NoPlayerInventoryView : BaseInventoryView
    {
        [SerializeField] private ItemGrid _backpackGrid;
        [SerializeField] private ItemGrid _vestGrid;
        
        [SerializeField] private CommonScrollBar _backpackScrollbar;

        /// <summary>
        /// Null between OnDisable and the next Initialize; RefreshItemsList and the event handlers
        /// dereference it, so they need a bound mercenary.
        /// </summary>
        protected override Mercenary _merc { get; set; }
        
        public void Initialize(Mercenary mercenary, MercenaryProfileRecord profileRecord)
        {
            _merc = mercenary;
            // The base view's _inventory is set as well; RefreshWeapon reads the secondary slot
            // through it.
            _inventory = _merc.CreatureData.Inventory;

            InitCharacterImg(profileRecord.ActorId);

            _agentSpec.text = _merc.AgentName;
            // The display name comes from a localization key built from the profile record's Id,
            // while the spec line shows the mercenary's AgentName.
            _agentName.text = Localization.Get($"monster.{profileRecord.Id}.name");

            Localization.ActualizeFontAndSize(_agentSpec, TextContext.None);
            Localization.ActualizeFontAndSize(_agentName, TextContext.None);
            
            RefreshItemsList();
            RefreshWeight();
            // Resistances are recomputed on the data before the view reads them.
            _merc.CreatureData.RefreshResists();
            RefreshResists(_merc);

            _merc.CreatureData.Inventory.OnBodyEquipmentSlotChanged += InventoryOnBodyEquipmentSlotChanged;
            _merc.CreatureData.Inventory.OnBackpackChanged += InventoryOnBackpackChanged;
            _merc.CreatureData.Inventory.OnWeightChanged += RefreshWeight;
        }

        private void OnDisable()
        {
            // The null check makes a disable without a prior Initialize, or a second disable, do
            // nothing.
            if (_merc != null)
            {
                _merc.CreatureData.Inventory.OnBodyEquipmentSlotChanged -= InventoryOnBodyEquipmentSlotChanged;
                _merc.CreatureData.Inventory.OnBackpackChanged -= InventoryOnBackpackChanged;
                _merc.CreatureData.Inventory.OnWeightChanged -= RefreshWeight;
                _merc = null;
            }
        }

        private void InventoryOnBodyEquipmentSlotChanged()
        {
            _merc.CreatureData.RefreshResists();
            RefreshResists(_merc);
        }

        private void InventoryOnBackpackChanged()
        {
            // The scrollbar value is set to 1 and its visual update is requested through
            // UpdateVisualDeferred instead of at once.
            _backpackScrollbar.Value = 1;
            _backpackScrollbar.UpdateVisualDeferred();
        }

        public void RefreshItemsList()
        {
            Inventory inventory = _merc.CreatureData.Inventory;

            _backpackGrid.Initialize(inventory.BackpackStore);
            _backpackGrid.InitFakeGrid(6, 5);
            
            //core refresh
            _armorSlot.Initialize(inventory.ArmorSlot.First, inventory.ArmorSlot);
            _helmetSlot.Initialize(inventory.HelmetSlot.First, inventory.HelmetSlot);
            _leggingsSlot.Initialize(inventory.LeggingsSlot.First, inventory.LeggingsSlot);
            _bootsSlot.Initialize(inventory.BootsSlot.First, inventory.BootsSlot);
            
            _backpackSlot.Initialize(inventory.BackpackSlot.First, inventory.BackpackSlot);
            _vestSlot.Initialize(inventory.VestSlot.First, inventory.VestSlot);
            RefreshVest(inventory);
                
            //weapon refresh
            RefreshWeapon();
            // Ends by hiding any open tooltip once the slots have been rebuilt.
            SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
        }
        
        public void RefreshVest([NotNull] Inventory inventory)
        {
            _vestGrid.Initialize(inventory.VestStore);
            _vestGrid.InitFakeGrid(8, 1);
        }

        private void RefreshWeapon()
        {            
            Inventory inventory = _merc.CreatureData.Inventory;
            BasePickupItem primary = inventory.PrimarySlot.First;
            BasePickupItem secondary = inventory.SecondarySlot.First;
            BasePickupItem servoArm = inventory.ServoArmSlot.First;
            BasePickupItem additional = inventory.AdditionalSlot.First;

            // An arm-unavailable wound swaps the primary slot for the amputated placeholder, and
            // the primary slot is then left uninitialized.
            bool armAmputated = _merc.CreatureData.EffectsController.HasAnyEffect<WoundEffectArmUnavailable>();
            _amputatedPrimaryWeapon.gameObject.SetActive(armAmputated);
            _primarySlot.gameObject.SetActive(!armAmputated);

            if (!armAmputated)
            {
                if (primary == null)
                {
                    _primarySlot.InitializeEmpty(inventory.PrimarySlot);
                }
                else
                {
                    _primarySlot.Initialize(primary, primary.Storage);
                }
            }

            // A filled slot is initialized with the item and the item's own Storage, an empty one
            // with the inventory's slot store.
            if (secondary == null)
            {
                _secondarySlot.InitializeEmpty(_inventory.SecondarySlot);
            }
            else
            {
                _secondarySlot.Initialize(secondary, secondary.Storage);
            }

            // Additional and servo arm slots are hidden entirely when the inventory lacks them,
            // rather than shown empty.
            if (inventory.HasAdditionalSlot)
            {
                _additionalSlot.gameObject.SetActive(true);
                if (additional == null)
                {
                    _additionalSlot.InitializeEmpty(inventory.AdditionalSlot);
                }
                else
                {
                    _additionalSlot.Initialize(additional, additional.Storage);
                }
            }
            else
            {
                _additionalSlot.gameObject.SetActive(false);
            }

            if (inventory.HasServoArm)
            {
                _servoArmSlot.gameObject.SetActive(true);
                if (servoArm == null)
                {
                    _servoArmSlot.InitializeEmpty(inventory.ServoArmSlot);
                }
                else
                {
                    _servoArmSlot.Initialize(servoArm, servoArm.Storage);
                }
            }
            else
            {
                _servoArmSlot.gameObject.SetActive(false);
            }
        }
    }
}
