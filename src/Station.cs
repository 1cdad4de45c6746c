/*
 * Runtime state of one station, built from its StationRecord config row. It holds the owner,
 * population, timers, storages, consumption tables and produce orders. Fields marked [Save] are
 * persisted. Record, ConsumeItemsRating and OwnerChangedDirty carry no [Save] attribute.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class Station
    {
        [Save] public string Id;
        [Save] public string SpaceObjectId;
        [Save] public string OwnerFactionId = string.Empty;
        public StationRecord Record { get; private set; }
        [Save] public string BramfaturaId;
        [Save] public DateTime LastCapturedTime;
        
        [Save] public int ImmuneToAttackHours;
        [Save] public bool ImmuneToAttack;
        [Save] public bool UncapturableByDefault;

        [Save] public int GainedPower;
        [Save] public float GainedTechLevel;
        
        [Save] public DateTime LastPopulationProduceTime;
        [Save] public DateTime LastProduceTickTime;
        [Save] public DateTime LastShippingTickTime;
        [Save] public DateTime LastReplaceRandomItemTickTime;
        [Save] public float ShippingInterval;

        public float ConsumeItemsRating { get; set; } // [0-1].

        [Save] public ItemStorage Stash = new ItemStorage(ItemStorageSource.StationCargo, 8, 5);
        [Save] public ItemStorage InternalStorage = new ItemStorage(ItemStorageSource.ShipCargo, 8, 5);

        [Save] public IncomeDelta PowerIncomeDelta;
        [Save] public IncomeDelta TechExpIncomeDelta;

        [Save] public string AdditionalPurchaseItemId = string.Empty;

        [Save] public Dictionary<string, float> ConsumableItems = new Dictionary<string, float>();
        [Save] public Dictionary<string, float> ItemConsumeRatePerMonth = new Dictionary<string, float>();
        
        [Save] public List<ProduceOrder> PopulationProduceOrders = new List<ProduceOrder>();
        [Save] public List<ProduceOrder> ItemProduceOrders = new List<ProduceOrder>();

        [Save] public List<string> AdditionalConsumableItems = new List<string>();
        [Save] public List<string> PopulationConsumableItems = new List<string>();

        [Save] public int Population;

        [Save] public List<string> CurrentReceipts = new List<string>();

        public Station(StationRecord record)
        {
            // Only Id is taken from the record here; the other fields keep their defaults.
            Id = record.Id;
            Record = record;
        }

        public bool HasImmuneToAttack(DateTime timeNow)
        {
            var timeFromCaptured = timeNow - LastCapturedTime;
            // Immune if the flag is set, or if the hours since capture are within either
            // ImmuneToAttackHours or the global owner-change cooldown, so the longer window wins.
            // For example, a capture 10 h ago with 6 immune hours and a 12 h cooldown is still
            // immune. An unset LastCapturedTime is DateTime.MinValue, which gives a huge span and
            // no time-based immunity.
            return ImmuneToAttack || timeFromCaptured.TotalHours <= ImmuneToAttackHours || timeFromCaptured.TotalHours <= Data.Global.StationChangeOwnerCooldownHours;
        }

        public void RandomizeShippingInterval()
        {
            // Hours between the global min and max, converted to seconds; for example, 2 h becomes
            // 7200.
            ShippingInterval = UnityEngine.Random.Range(Data.Global.StationShippingMinHours, Data.Global.StationShippingMaxHours) * 3600.0f;            
        }

        public bool OwnerChangedDirty { get; set; }

        public override string ToString()
        {
            // Log form "Id (SpaceObjectId)".
            return Id + " (" + SpaceObjectId + ")";
        }
    }
}
