/*
 * Fills one tech-level entry of a faction's reward list. Initialize shows either the unlocked or
 * the locked header with the level number, then asks GetRewards for the drop records that first
 * appear at that level. It adds one icon per record to the rewards grid. Each icon shows a drop
 * chance, a reputation lock or a tech-level lock, depending on whether the level is unlocked and
 * whether it is above the faction's tech limit. Select and Diselect only toggle the highlight
 * border.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TechLevelRewardsPanel : Navigable
    {
        [SerializeField] private TextMeshProUGUI _techLevel;
        [SerializeField] private TextMeshProUGUI _lockedTechLevel;
        [SerializeField] private GameObject _unlockedLevelBlock;
        [SerializeField] private GameObject _lockedLevelBlock;
        [SerializeField] private Image _border;
        [SerializeField] private RewardsGrid _rewardsGrid;
        
        [SerializeField] private Transform _panelsRoot;

        /// <summary>
        /// Reused buffer that GetRewards fills on each Initialize call; GetRewards clears it first,
        /// so entries never carry over between calls.
        /// </summary>
        private readonly List<ContentDropRecord> _rewardRecords = new List<ContentDropRecord>();

        public override void Select()
        {
            _border.gameObject.SetActive(true);
        }

        public override void Diselect()
        {
            _border.gameObject.SetActive(false);
        }

        /// <summary>
        /// totalWeight is the divisor for each shown chance; for example, a record with weight 6
        /// and a totalWeight of 40 shows 15%.
        /// </summary>
        public void Initialize(ItemsPrices itemsPrices, Faction faction, int techLevel, bool unlocked, float totalWeight)
        {
            if(unlocked)
            {
                _unlockedLevelBlock.SetActive(true);
                _lockedLevelBlock.SetActive(false);
                _techLevel.text = techLevel.ToString();   
                Localization.ActualizeFontAndSize(_techLevel, TextContext.LargeNumbers);
            }
            else
            {
                _unlockedLevelBlock.SetActive(false);
                _lockedLevelBlock.SetActive(true);
                _lockedTechLevel.text = techLevel.ToString();   
                Localization.ActualizeFontAndSize(_lockedTechLevel, TextContext.LargeNumbers);
            }

            var factionTechLimit = Data.FactionDrop.GetTechLevelLimit(faction);
            
            GetRewards(_rewardRecords, faction, techLevel);

            _rewardsGrid.ClearItems();
            foreach (var reward in _rewardRecords)
            {
                // Only the first content id of each record is used for its icon.
                var itemId = reward.ContentIds[0];

                if(unlocked)
                {
                    // An unlocked level above the faction's tech limit still lists its items, but
                    // each shows 0% with a reputation lock hint.
                    if(techLevel > factionTechLimit)
                    {
                        _rewardsGrid.AddFactionRewardIcon(itemsPrices, itemId, "0%", true, Localization.Get("ui.label.locked_by_reputation"));
                    }
                    else
                    {
                        var percentage = $"{Mathf.RoundToInt(reward.Weight / totalWeight * 100)}%";
                        _rewardsGrid.AddFactionRewardIcon(itemsPrices, itemId, percentage, false, null);
                    }
                }
                else
                {
                    // Locked levels show no percentage, only a tech-level lock hint.
                    _rewardsGrid.AddFactionRewardIcon(itemsPrices, itemId, string.Empty, true, Localization.Get("ui.label.locked_by_techlevel"));
                }   
            }

            _rewardsGrid.EndItemIconsBlock();
            _rewardsGrid.DisableScroll();
        }
        
        /// <summary>
        /// Collects the chips, equipment and consumables records for techLevel, then removes every
        /// record also listed for techLevel - 1, leaving only the rewards new at this level. Level
        /// 1 keeps its full list because there is no lower level to subtract.
        /// </summary>
        private void GetRewards(List<ContentDropRecord> output, Faction faction, int techLevel)
        {
            void RemovePrevTechLevelRewards(FactionDropCollection.TradeItemsFor category)
            {
                foreach (var record in Data.FactionDrop.GetTradeItems(
                    faction,
                    techLevel - 1,
                    category,
                    false))
                {
                    // List.Remove drops only the first equal entry, so a record listed twice at
                    // this level and once below still leaves one copy.
                    output.Remove(record);
                }
            }

            output.Clear();
            
            output.AddRange(
                Data.FactionDrop.GetTradeItems(
                    faction,
                    techLevel,
                    FactionDropCollection.TradeItemsFor.Chips,
                    false));
            
            output.AddRange(
                Data.FactionDrop.GetTradeItems(
                    faction,
                    techLevel,
                    FactionDropCollection.TradeItemsFor.Equipment,
                    false));

            output.AddRange(
                Data.FactionDrop.GetTradeItems(
                    faction,
                    techLevel,
                    FactionDropCollection.TradeItemsFor.Consumables,
                    false));

            if (techLevel > 1)
            {
                RemovePrevTechLevelRewards(FactionDropCollection.TradeItemsFor.Chips);
                RemovePrevTechLevelRewards(FactionDropCollection.TradeItemsFor.Equipment);
                RemovePrevTechLevelRewards(FactionDropCollection.TradeItemsFor.Consumables);
            }
        }
    }
}
