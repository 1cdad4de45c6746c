/*
 * Lists inventory items of one kind as selectable supply panels, grouped by item id. Depending on
 * the mode, Initialize scans every storage and keeps either medkits with fixation or craft-related
 * items. It then subtracts any reserved amounts and creates one panel for each group with stock
 * left. Panels call back through OnApplySupply, which picks a concrete stack from the group and
 * raises ApplyItem with it. The window hides itself when no panel is created, and disabling it
 * clears both the groups and the panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class HealSupplyWindow : MonoBehaviour, IHealSupplyListener
    {
        public event Action<BasePickupItem> ApplyItem = _ => { };
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Transform _panelsParent;
        [SerializeField] private Pool _panelsPool;
        
        private List<HealSupplyPanel> _panels = new List<HealSupplyPanel>();
        /// <summary>
        /// Every collected stack, keyed by item id; both the panels and OnApplySupply look stacks
        /// up here.
        /// </summary>
        private Dictionary<string, List<BasePickupItem>> _allItems = new Dictionary<string, List<BasePickupItem>>();

        public enum FilterMode
        {
            MedkitsWithFixation,
            CraftItems
        }
        
        /// <summary>
        /// reserved maps an item id to a count withheld from the displayed total; null means
        /// nothing is reserved.
        /// </summary>
        public void Initialize(Inventory inventory, FilterMode filterMode, Dictionary<string, int> reserved = null)
        {
            FreePanels();
            _allItems.Clear();

            foreach (var storage in inventory.Storages)
            {
                foreach (BasePickupItem item in storage.Items)
                {
                    switch (filterMode)
                    {
                        case FilterMode.MedkitsWithFixation:
                            if (item.Is<FixationMedicineRecord>())
                            {
                                if (_allItems.ContainsKey(item.Id))
                                {
                                    _allItems[item.Id].Add(item);
                                }
                                else
                                {
                                    _allItems.Add(item.Id, new List<BasePickupItem> {item});
                                }
                            }

                            break;
                        case FilterMode.CraftItems:
                            if (item.Is<TrashRecord>() || item.Is<AmmoRecord>() || item.Is<ConsumableRecord>() || item.Is<RepairRecord>())
                            {
                                if (_allItems.ContainsKey(item.Id))
                                {
                                    _allItems[item.Id].Add(item);
                                }
                                else
                                {
                                    _allItems.Add(item.Id, new List<BasePickupItem> {item});
                                }
                            }

                            break;
                    }

                }
            }

            foreach (KeyValuePair<string, List<BasePickupItem>> record in _allItems)
            {
                if (record.Value.Count == 0)
                {
                    continue;
                }

                var totalCount = 0;

                foreach (BasePickupItem item in _allItems[record.Key])
                {
                    totalCount += item.StackCount;
                }

                // Example: stacks of 3 and 2 with 4 reserved leave 1, so the panel shows 1; with 5
                // reserved the total is 0 and no panel is made.
                if (reserved != null && reserved.ContainsKey(record.Key))
                {
                    totalCount -= reserved[record.Key];
                }
                
                if (totalCount > 0)
                {
                    var panel = _panelsPool.Take().GetComponent<HealSupplyPanel>();
                    panel.Initialize(this, record.Key, record.Value, totalCount);
                    panel.transform.SetParent(_panelsParent, false);
                    _panels.Add(panel);
                }

            }

            // The window stays active only if at least one group had stock left after
            // reservations.
            gameObject.SetActive(_panels.Count > 0);
        }

        private void OnDisable()
        {
            _allItems.Clear();
            FreePanels();
        }

        private void FreePanels()
        {
            foreach (HealSupplyPanel panel in _panels)
            {
                _panelsPool.Put(panel.gameObject);
            }

            _panels.Clear();
        }

        /// <summary>
        /// Backs out of a selection without applying anything: every panel leaves apply mode.
        /// </summary>
        public void CancelSupplySelection()
        {
            foreach (HealSupplyPanel panel in _panels)
            {
                panel.ExitApplyMode();
            }
        }

        public void OnApplySupply(HealSupplyPanel panel, string itemId)
        {
            // Ignores ids that the last Initialize did not collect.
            if (!_allItems.ContainsKey(itemId))
            {
                return;
            }

            // Only the calling panel stays in apply mode; all the others leave it.
            foreach (HealSupplyPanel otherPanel in _panels) 
            {
                if (otherPanel != panel)
                {
                    otherPanel.ExitApplyMode();
                }
            }

            var itemsBySize = _allItems[itemId];
            
            BasePickupItem neededItem = null;
            var lowestCountInStack = 99999;
            var hasInVest = false;
            // Vest stacks win over stacks from other storages. Within the preferred group the
            // smallest stack is taken, and ties go to the later stack. For the stacks non-vest 5,
            // vest 4, vest 2, non-vest 1, the pick goes to 5, then vest 4, then vest 2. The last
            // stack is skipped because a vest stack was already found.
            foreach (var item in itemsBySize)
            {
                var isFromVest = item.Storage.Source == ItemStorageSource.Vest;
                if (isFromVest && !hasInVest)
                {
                    hasInVest = true;
                    neededItem = item;
                    lowestCountInStack = item.StackCount;
                }
                else if(isFromVest && hasInVest || !isFromVest && !hasInVest)
                {
                    if (lowestCountInStack >= item.StackCount)
                    {
                        lowestCountInStack = item.StackCount;
                        neededItem = item;
                    }
                }
            }
            
            ApplyItem(neededItem);
        }
    }
}
