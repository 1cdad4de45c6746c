/*
 * Drives a workbench's crafting page. Configure fills the window with pooled receipt panels:
 * either every receipt allowed at the workbench and available to the player's perks, or one given
 * receipt. Starting production on a panel opens the context menu with a count slider. Choosing the
 * menu command spends the required items and creates the outputs, gives them to the player or
 * drops them on the floor, and ends the player's turn. Context menu handlers are attached only
 * while the window is enabled, and panels are returned to the pool on disable and before each
 * rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false, false)]
    public class WorkbenchWindow : BaseMapObstacleWindow
    {
        [SerializeField] GameObject _craftingPage;
        [SerializeField] LocalizableLabel _caption;
        [SerializeField] LocalizableLabel _info;
        [SerializeField] ScrollRect _receiptsScrollRect;
        [SerializeField] GameObject _receiptsPanelsParent;
        [SerializeField] Pool _receiptsPanelsPool;
        
        [Inject(false)] readonly ItemsPrices _itemsPrices;
        [Inject(false)] readonly ItemsOnFloor _itemsOnFloor;
        [Inject(false)] readonly MapGrid _mapGrid;
        
        /// <summary>
        /// Panel whose production request opened the context menu; it is read back when the menu
        /// command is chosen.
        /// </summary>
        WorkbenchReceiptPanel _workbenchReceiptToCraft;
        /// <summary>
        /// Outputs of the craft in progress. The list is non-null only between their creation and
        /// their hand-off, and if it is still set when the window disables, the items are dropped
        /// at the player's position.
        /// </summary>
        List<BasePickupItem> _craftedItems;
        
        string _workbenchId;
        
        List<WorkbenchReceiptPanel> _receiptPanels = new List<WorkbenchReceiptPanel>();
        
        /// <summary>
        /// Lists every receipt allowed at this workbench that the player can use.
        /// </summary>
        public void Configure(string workbenchId, MapObstacle mapObstacle)
        {
            AddInformationPage(mapObstacle);
            _workbenchId = workbenchId;
            _caption.ChangeLabel($"ui.mapobject.{workbenchId}.caption");
            _info.ChangeLabel($"ui.mapobject.{workbenchId}.desc");
            CreateCustomPage("crafting", "ui.mapobject.productlist", _craftingPage);
            OnOpenPage("crafting");
            InitReceiptPanels(workbenchId);
        }
        
        /// <summary>
        /// Lists only the given receipt, skipping the workbench and perk checks that
        /// InitReceiptPanels applies.
        /// </summary>
        public void Configure(string workbenchId, WorkbenchReceiptRecord receipt, MapObstacle mapObstacle)
        {
            AddInformationPage(mapObstacle);
            
            _workbenchId = workbenchId;
            _caption.ChangeLabel($"ui.mapobject.{workbenchId}.caption");
            _info.ChangeLabel($"ui.mapobject.{workbenchId}.desc");
            CreateCustomPage("crafting", "ui.mapobject.productlist", _craftingPage);
            OnOpenPage("crafting");
            // Old panels go back to the pool first so that the single receipt is the only entry.
            FreeReceiptPanels();

            var panel = _receiptsPanelsPool.Take().GetComponent<WorkbenchReceiptPanel>();
            panel.OnStartProduction += OnReceiptPanelStartProduction;
            panel.transform.SetParent(_receiptsPanelsParent.transform, false);
            panel.Initialize(receipt, _creatures.Player.CreatureData.Inventory);
            _receiptPanels.Add(panel);
            _receiptsScrollRect.normalizedPosition = Vector2.up;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            var contextMenu = UI.Get<CommonContextMenu>();
            // Attached here and detached in OnDisable, so these handlers run only while this
            // window is enabled.
            contextMenu.OnCmdSelected += ContextMenuOnCmdSelected;
            contextMenu.OnHide += ContextMenuOnHide;
            
            // Panels are registered for navigation and the first one is selected; an empty list
            // leaves nothing selected.
            foreach (var panel in _receiptPanels)
            {
                UI.Navigation.RegisterElement(panel);
            }
            if (_receiptPanels.Count > 0)
                UI.Navigation.Select(_receiptPanels[0]);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            var contextMenu = UI.Get<CommonContextMenu>();
            contextMenu.OnCmdSelected -= ContextMenuOnCmdSelected;
            contextMenu.OnHide -= ContextMenuOnHide;
            
            if (_craftedItems != null)
            {
                foreach (var item in _craftedItems)
                {
                    ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, item, _creatures.Player.CreatureData.Position,
                        0f);
                }
                _craftedItems = null;
                UI.Get<DungeonHudScreen>().RefreshAllHud();
            }

            // The panel list is empty after every disable until Configure refills it.
            FreeReceiptPanels();
        }

        protected override void OnPageChanged()
        {
            // Re-reads the inventory into every panel whenever the crafting page becomes current.
            if (_currentPage.Equals("crafting"))
                RefreshCraftVisual();
        }

        void InitReceiptPanels(string workbenchId)
        {
            FreeReceiptPanels();
            foreach (var receipt in Data.WorkbenchReceipts)
            {
                // A receipt is listed when this workbench id is among its allowed workbenches and
                // either it needs no perks or the player's data reports it available for its
                // required perks.
                if (receipt.AllowedWorkbenches.IndexOf(workbenchId) != -1)
                {
                    bool isAvailable;
                    if (receipt.RequiredPerks.Count > 0)
                        isAvailable = _creatures.Player.CreatureData.IsReceiptAvailable(receipt.RequiredPerks);
                    else
                        isAvailable = true;
                    if (isAvailable)
                    {
                        var panel = _receiptsPanelsPool.Take().GetComponent<WorkbenchReceiptPanel>();
                        panel.OnStartProduction += OnReceiptPanelStartProduction;
                        panel.transform.SetParent(_receiptsPanelsParent.transform, false);
                        panel.Initialize(receipt, _creatures.Player.CreatureData.Inventory);
                        _receiptPanels.Add(panel);
                    }
                }
            }
            _receiptsScrollRect.normalizedPosition = Vector2.up;
        }

        void OnReceiptPanelStartProduction(WorkbenchReceiptPanel panel)
        {
            var receipt =  panel.Receipt;
            // This is the count the inventory can cover; int.MaxValue is treated as no inventory
            // limit.
            var maxCraft = ItemProductionSystem.GetAvailableToProduceCount(_creatures.Player.CreatureData.Inventory.Storages, receipt.RequiredItems);
            var craftMultiplier = 1;
            var hasStackable = false;
            var outputRecord = Data.Items.GetRecord(receipt.OutputItem) as CompositeItemRecord;
            // Only the composite's primary record decides stacking. If it is stackable, the cap
            // becomes its max stack size.
            foreach (var record in outputRecord.Records)
            {
                if (record is IStackableRecord stackableRecord && outputRecord.PrimaryRecord == record)
                {
                    craftMultiplier = ItemFactory.Instance.GetMaxStackSize(stackableRecord);
                    hasStackable = true;
                    break;
                }
            }

            // Cap rule traced with a stack size of 20: if the inventory allows 12, the result is
            // 12, and if the inventory is unlimited, it is 20. A non-stackable output with 3
            // possible gives 3, and unlimited gives 5.
            var maxCraftable = maxCraft == int.MaxValue;
            if (hasStackable)
            {
                maxCraft = maxCraftable ? craftMultiplier : Mathf.Min(maxCraft, craftMultiplier);
            }
            else
            {
                maxCraft = maxCraftable ? 5 : Mathf.Min(maxCraft, 5);
            }

            // Remembered so ContextMenuOnCmdSelected knows which receipt the slider value belongs
            // to.
            _workbenchReceiptToCraft = panel;
            UI.Chain<CommonContextMenu>()
                .Invoke(v => v.AddSliderCommand(maxCraft, 1, maxCraft))
                .Invoke(v => v.SetupCommand(Localization.Get("ui.context.Craft"), 0))
                .Show()
                .SetBackgroundOrder(-1)
                .SetBackOnBackgroundClick(true);
            // The menu is placed at the panel's center after it is shown.
            UI.Get<CommonContextMenu>().SnapToPosition(UnityHelper.GetCenterPosition(panel.transform));
        }
        
        void RefreshCraftVisual()
        {
            foreach (var panel in _receiptPanels)
            {
                panel.Refresh(_creatures.Player.CreatureData.Inventory);
            }
        }

        void ContextMenuOnCmdSelected(int obj)
        {
            var panel = _workbenchReceiptToCraft;
            // The slider value is the number of items to craft.
            var craftCount = UI.Get<CommonContextMenu>().SliderButtonSelectedValue;
            var player = _creatures.Player;
            // The panel is refreshed first so that the component check uses the current inventory.
            // If components are missing, a sound plays and the method returns with the menu still
            // open.
            panel.Refresh(player.CreatureData.Inventory);
            if (panel.HasCompsToCraft)
            {
                foreach (var item in panel.Receipt.RequiredItems)
                {
                    // Each required item is removed craft count times its per-craft count, passed
                    // as a short. For example, 4 crafts of a receipt needing 3 removes 12.
                    player.CreatureData.Inventory.RemoveSpecificItem(item.ItemId, (short)(craftCount * item.Count));
                }
                _craftedItems = new List<BasePickupItem>(craftCount);
                // Each crafted output is a separate item with a stack count of 1, and OnCraft is
                // reported once per item with the output's price.
                for (int i = 0; i < craftCount; i++)
                {
                    var outputitems = ItemFactory.Instance.CreateForInventory(panel.Receipt.OutputItem);
                    outputitems.StackCount = 1;
                    player.OnCraft(_workbenchId, _itemsPrices.GetPrice(panel.Receipt.OutputItem));
                    _craftedItems.Add(outputitems);
                }
            }
            else
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                return;
            }

            // Items the inventory refuses are spawned on the floor at the player's position.
            foreach (var craftedItem in _craftedItems)
            {
                if (!player.CreatureData.Inventory.TakeOrEquip(craftedItem, true))
                {
                    ItemOnFloorSystem.SpawnItem(_itemsOnFloor, _mapGrid, craftedItem, player.CreatureData.Position,
                        0f);
                }
            }
            // Clearing the list here keeps OnDisable from spawning the same items again.
            _craftedItems = null;
            UI.Get<DungeonHudScreen>().RefreshAllHud();
            RefreshCraftVisual();
            UI.Hide<CommonContextMenu>();
            // Crafting uses up the player's turn as an inventory interaction.
            PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
        }

        /// <summary>
        /// Any dismissal of the menu clears the selected state on all panels.
        /// </summary>
        void ContextMenuOnHide()
        {
            foreach (var panel in _receiptPanels)
            {
                panel.MakeSelected(false);
            }
        }

        /// <summary>
        /// Unsubscribing before returning a panel to the pool stops a reused panel from calling
        /// this window's handler twice.
        /// </summary>
        void FreeReceiptPanels()
        {
            foreach (var panel in _receiptPanels)
            {
                panel.OnStartProduction -= OnReceiptPanelStartProduction;
                _receiptsPanelsPool.Put(panel.gameObject);
            } 
            _receiptPanels.Clear();
        }
    }
}
