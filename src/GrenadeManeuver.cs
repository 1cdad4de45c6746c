/*
 * Throws the first grenade found in the monster's inventory at its current target. AllowUse
 * requires a seen target, a grenade, and a target outside that grenade's blast radius, then passes
 * a random roll against the preset's GrenadeChance. ProcessActionPoint reads the target cell again
 * and throws.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class GrenadeManeuver : AIManeuver
    {
        private AiPresetRecord _aiPreset;
        private AiBehaviour _aiBehaviour;
        private Monster _owner;

        /// <summary>
        /// Reused for every throw and cleared before each one.
        /// </summary>
        private BallisticPath _ballisticPath = new BallisticPath();
        
        [Inject] private MapGrid _mapGrid;
        [Inject] private MapRenderer _mapRenderer;
        [Inject] private Missions _missions;
        [Inject] private RaidMetadata _raidMetadata;
        [Inject] private StoryTriggers _storyTriggers;
        [Inject] private TurnDebugLogger _turnDebugLogger;

        public override string Name => "ThrowGrenade";

        public override void Initialize(AiBehaviour aiBehaviour)
        {
            base.Initialize(aiBehaviour);
            _aiBehaviour = aiBehaviour;
            _owner = aiBehaviour.Monster;
            _aiPreset = aiBehaviour.AiPreset;
        }

        public override bool AllowUse(out float weight)
        {
            if (_aiBehaviour.CurrentState is not IHasTargetState hasTargetState || hasTargetState.HasTarget == false || hasTargetState.IsTargetSeen == false || HasGrenades() == false)
            {
                weight = 0;
                return false;
            }
            // Only the first grenade's explosion radius is checked, which is also the grenade
            // ThrowGrenade will use.
            var grenade = GetFirstGrenade().Record<GrenadeRecord>();
            int num = Data.Explosions.GetRecord(grenade.Explosion).Parameters.Radius;
            // Refuses when the thrower stands within the blast radius around the target cell: with
            // radius 2, a squared distance of 4 or less gives weight 0.
            if (CellPosition.DistanceSquared(_owner.CreatureData.Position, hasTargetState.TargetCellPos) <= num * num)
            {
                weight = 0;
                return false;
            }
            
            // A roll at or below GrenadeChance passes: with a chance of 0.25, about a quarter of
            // eligible turns throw.
            if (Random.Range(0, 1f) <= _aiPreset.GrenadeChance)
            {
                weight = 1;
                return true;
            }

            weight = 0;
            return false;
        }

        public override void ProcessActionPoint()
        {
            base.ProcessActionPoint();
            _turnDebugLogger.StartTurn(_owner);
            
            if (_aiBehaviour.CurrentState is not IHasTargetState hasTargetState)
            {
                _turnDebugLogger.LogManeuver(_owner, $"Cannot throw grenade!");
                IsProcessing = false;
                return;
            }

            ThrowGrenade(hasTargetState.TargetCellPos);
            IsProcessing = false;
            _turnDebugLogger.LogManeuver(_owner, $"Throwing grenade!");
        }

        /// <summary>
        /// Storage order decides which grenade counts as first; returns null when none is held.
        /// </summary>
        private BasePickupItem GetFirstGrenade()
        {
            foreach (var storage in _owner.CreatureData.Inventory.Storages)
            {
                foreach (var item in storage.Items)
                {
                    if (item.Is<GrenadeRecord>())
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        private void ThrowGrenade(CellPosition target)
        {
            var grenade = GetFirstGrenade();
            // Returns without throwing, and without the tutorial message, when no grenade is left.
            if (grenade == null)
            {
                return;
            }
            _ballisticPath.Clear();
            FirearmSystem.ThrowGrenade(_mapGrid, _mapRenderer, _owner, _ballisticPath, grenade, target);
            // The tutorial message is requested after every throw by a monster.
            TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.mob_throw_grenade", captionTag: "ui.triggerdialog.jane");
        }

        private bool HasGrenades()
        {
            return GetFirstGrenade() != null;
        }
    }
}
