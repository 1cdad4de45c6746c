/*
 * Base for AI maneuvers that fire one of the monster's implant active perks; each subclass names
 * one PerkAIUsage category and supplies three checks. AllowUse passes only when the category check
 * holds, a random roll stays within the use chance, and at least one active perk of that category
 * is allowed and usable. ProcessActionPoint then gathers every such perk, picks one at random and
 * hands it to TryUsePerk. Initialize must run before either method, since both read the behaviour
 * and owner it stores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public abstract class AbilityManeuver : AIManeuver
    {
        [Inject] protected readonly RaidMetadata _raidMetadata;
        [Inject] protected readonly MagnumProgression _magnumProgression;
        [Inject] protected readonly CombatLog _combatLog;
        [Inject] protected readonly Difficulty _difficulty;
        
        [Inject] protected readonly TurnDebugLogger _turnLogger;
        [Inject] protected readonly MapGrid _mapGrid;
        [Inject] protected readonly MapRenderer _mapRenderer;
        [Inject] protected readonly TurnController _turnController;
        [Inject] protected readonly MapController _mapController;
        [Inject] protected readonly MapObstacles _mapObstacles;
        [Inject] protected readonly MapEntities _mapEntities;
        [Inject] protected readonly Creatures _creatures;
        [Inject] protected readonly ItemsOnFloor _itemsOnFloor;
        [Inject] protected readonly FireController _fireController;
        [Inject] protected readonly Visibilities _visibilites;
        [Inject] protected readonly Entities _entities;
        [Inject] protected readonly PerkFactory _perkFactory;

        protected AiBehaviour _aiBehaviour;
        protected Monster _owner;

        public override string Name => $"{AIUsage}Perk";

        public abstract PerkAIUsage AIUsage { get; }

        /// <summary>
        /// Defaults to the preset's UltimateChance; subclasses may override it.
        /// </summary>
        protected virtual float _useChance => _aiBehaviour.AiPreset.UltimateChance;

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _aiBehaviour = aiBehaviour;
            _owner = aiBehaviour.Monster;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            AiNotificationSystem.Play(_owner, _owner.ImplantUsageNotificationComponent,
                _owner.BehaviourNotifications);
        }

        public override void OnExit()
        {
            base.OnExit();
            AiNotificationSystem.Stop(_owner.ImplantUsageNotificationComponent);
        }

        /// <summary>
        /// Example: with a use chance of 0.3, a roll of 0.5 rejects the maneuver and returns false
        /// with weight 1, while a failed category or perk check returns weight 0.
        /// </summary>
        public override bool AllowUse(out float weight)
        {
            if (CanUsePerkType() == false)
            {
                weight = 0;
                return false;
            }
            
            if (RandomExt.Range(0, 1f) > _useChance)
            {
                weight = 1;
                return false;
            }

            foreach (var (key, value) in _owner.CreatureData.ImplantActivesMap)
            {
                var perk = value;
                // The first perk passing all three tests is enough here; it need not be the one
                // used later, since ProcessActionPoint draws its own random pick.
                if (Data.Perks.GetRecord(perk.PerkId).AIUsage == AIUsage && IsPerkAllowed(perk) && CanUsePerk(perk))
                {
                    weight = 1;
                    return true;
                }
            }

            weight = 0;
            return false;
        }

        protected abstract bool CanUsePerkType();

        protected abstract bool CanUsePerk(Perk perk);

        protected abstract bool TryUsePerk(Perk perk);

        public override void ProcessActionPoint()
        {
            base.ProcessActionPoint();
            // This pooled list is released on both exit paths below.
            var validPerks = CollectionPool<List<Perk>, Perk>.Get();
            _turnLogger.StartTurn(_owner);

            foreach (var (key, value) in _owner.CreatureData.ImplantActivesMap)
            {
                var perk = value;
                if (Data.Perks.GetRecord(perk.PerkId).AIUsage == AIUsage && IsPerkAllowed(perk) && CanUsePerk(perk))
                {
                    validPerks.Add(perk);
                }
            }

            if (validPerks.Count == 0)
            {
                _turnLogger.LogManeuver(_owner, $"No usable perks {AIUsage}");
                CollectionPool<List<Perk>, Perk>.Release(validPerks);
                return;
            }

            // One perk is drawn at random from the valid ones; a failed TryUsePerk is only logged,
            // with no retry on another perk.
            var chosenPerk = validPerks.GetRandomItem();
            if (TryUsePerk(chosenPerk))
            {
                _turnLogger.LogManeuver(_owner, $"Perk {chosenPerk.PerkId} used successfully");
            }
            else
            {
                _turnLogger.LogManeuver(_owner, $"Cannot use perk {chosenPerk.PerkId}");
            }

            IsProcessing = false;
            CollectionPool<List<Perk>, Perk>.Release(validPerks);
        }

        /// <summary>
        /// The perk id doubles as the implant item id. The implant's slot type maps to a wound
        /// slot, and the perk is refused if that slot is wounded, the perk is on cooldown, or the
        /// raid is in a station visit.
        /// </summary>
        private bool IsPerkAllowed(Perk perk)
        {
            var implantRecord = Data.Items.GetSimpleRecord<ImplantRecord>(perk.PerkId);
            var woundSlotId = WoundSystem.GetWoundSlotBySlotType(_owner.CreatureData.WoundSlotMap, implantRecord.SlotType);
            var isWounded = WoundSystem.HasAnyWoundInSlot(_owner.CreatureData, woundSlotId);

            return isWounded == false && ActiveAbilitySystem.HasCooldown(_owner.CreatureData, perk.PerkId) == false
                   && _raidMetadata.StationVisit == false;
        }
    }
}
