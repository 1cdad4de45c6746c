/*
 * Places one escort creature on a free cell near the player and turns it into a follower on the
 * player's side. A pass mask is built from all obstacle types minus a fixed list. A breadth-first
 * search from the player within the given radius collects cells passable under that mask and free
 * of creatures. One of them is chosen at random. The spawned creature gets the beneficiary
 * faction's tech level and id, takes the player's alliance and follows the player. It is also
 * marked transferable and a quest creature. If no cell qualifies, it logs an error and spawns
 * nothing.
 */
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public static class EscortModeHelper
    {
        public static void SpawnEscortCreature(
            Creatures creatures,
            RaidMetadata raidMetadata,
            Missions missions,
            Factions factions,
            MapGrid mapGrid,
            Difficulty difficulty,
            PerkFactory perkFactory,
            TurnController turnController,
            string escortClassId,
            int spawnRadius,
			int customActionPoints,
			bool spawnEquipment = true)
        {
            // Each cleared type is left out of the mask handed to IsPassable when the search tests
            // cells.
            var passMask = MapCell.AllObstacles;
            passMask &= ~ObstacleType.Mine;
            passMask &= ~ObstacleType.FlashMine;
            passMask &= ~ObstacleType.Port;
            passMask &= ~ObstacleType.Explosive;
            passMask &= ~ObstacleType.StasisMine;
            passMask &= ~ObstacleType.Cave;
            passMask &= ~ObstacleType.Chest;
            passMask &= ~ObstacleType.Spikes;

            var player = creatures.Player;
            var escortMobClassId = escortClassId;
            var mission = missions.Get(raidMetadata);
            var beneficiaryFaction = factions.Get(mission.BeneficiaryFactionId, true);
            var position = player.CreatureData.Position;
            var candidates = mapGrid.BreadthFirstSearch(position, cell => cell.IsPassable(passMask), spawnRadius).Where(cell => creatures.GetCreature(cell.X, cell.Y) == null).ToList();
            if (candidates.Count == 0)
            {
                Debug.LogError("Couldn't spawn VIP!");
                return;
            }

            var targetCell = candidates.GetRandomItem();
            // Action points come from the caller, and the tech level comes from the beneficiary
            // faction rather than the mission minimum.
            var monster = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turnController, escortMobClassId, targetCell.Position, -1, spawnEquipment, customActionPoints, false, beneficiaryFaction.CurrentTechLevel, -1, null, string.Empty, string.Empty, beneficiaryFaction.Id);
            monster.CreatureData.CreatureAlliance = player.CreatureData.CreatureAlliance;
            monster.Behaviour.StartFollowing(creatures.Player);
            monster.IsTransferable = true;
            monster.CreatureData.IsQuestCreature = true;
        }
    }
}
