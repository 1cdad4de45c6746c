/*
 * Runs orbit events in space mode. SetEventId stores the event id. Checkpoint 0 waits for the HUD
 * and travel, then looks up the event's portrait and dialog text. For gift events, it draws a
 * point budget from the event's range and spends it on rewards from the giving faction: one
 * equipment draw and MissionRewardMaxConsumables consumable draws, each falling back to the
 * general pool if the faction allows it. Rewards go into cargo before the dialog is shown.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("OrbitEvent", "")]
    public class OrbitEventScenario : BaseSpacemodeScenario
    {
        /// <summary>
        /// This must be set through SetEventId before checkpoint 0 runs, because every lookup in
        /// Init uses it.
        /// </summary>
        [Save] private string _eventId;
        public void SetEventId(string eventId)
        {
            _eventId = eventId;
        }
        
        [Checkpoint(0)]
        public IEnumerator Init()
        {
            yield return WaitForHUDAndTravel();

            var eventRecord = Data.Events.GetRecord(_eventId);
            var portraitDescriptor = Data.Portraits.GetRecord(eventRecord.PortraitId).ContentDescriptor as PortraitDescriptor;
            var text = Localization.Get($"ui.dialog.event_{_eventId}");

            if (Data.Events.TryGet(_eventId, out GiftEventRecord giftEvent))
            {
                // One budget is shared by all draws. GenerateReward takes it by ref, so what one
                // draw leaves is what the next draw gets.
                float victoryPoints = giftEvent.PointsRange.RandomValue;

                var faction = _factions.Get(giftEvent.FactionId);

                // General equipment is tried only if the faction's own draw returns false and the
                // faction record sets UseGeneralRewards.
                if (!GenerateReward(faction, ref victoryPoints, FactionDropCollection.TradeItemsFor.Equipment))
                    if (faction.Record.UseGeneralRewards)
                        GenerateReward(faction, ref victoryPoints, FactionDropCollection.TradeItemsFor.GeneralEquipment);

                // For example, with MissionRewardMaxConsumables at 3, there are three consumable
                // draws, each with its own fallback.
                for (var i = 0; i < Data.Global.MissionRewardMaxConsumables; ++i)
                {
                    if (!GenerateReward(faction, ref victoryPoints, FactionDropCollection.TradeItemsFor.Consumables))
                        if (faction.Record.UseGeneralRewards)
                            GenerateReward(faction, ref victoryPoints, FactionDropCollection.TradeItemsFor.GeneralConsumables);
                }
            }

            yield return ProcessShowTerminal(
                portraitDescriptor,
                eventRecord.DialogCaptionTag,
                text);
        }

        /// <summary>
        /// Returns false if the category has no trade items or the limited drop yields no records,
        /// which lets the caller try a fallback. Otherwise, every content id of every dropped
        /// record becomes a new cargo item marked as not examined.
        /// </summary>
        private bool GenerateReward(Faction faction, ref float victoryPoints, FactionDropCollection.TradeItemsFor category, int count = 1)
        {
            var list = Data.FactionDrop.GetTradeItems(faction, category);

            if (list == null || list.Count <= 0)
                return false;

            var items = DropManager.DropWithLimit(list, new System.Collections.Generic.List<ContentDropRecord>(), ref victoryPoints, count);
            
            if (items.Count <= 0)
                return false;
            
            foreach (var item in items)
            {
                foreach (var itemId in item.ContentIds)
                {
                    var pickupItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(itemId);
                    pickupItem.ExaminedItem = false;
                    MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, pickupItem);
                }
            }

            return true;
        }
    }
}
