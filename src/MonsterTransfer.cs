/*
 * Carries monsters out of the current level and respawns them later, keeping their creature data
 * and AI state in a saved list. TakeMonster snapshots a monster, detaches it and queues it for
 * release from Creatures. SpawnMonsters later recreates every stored monster through
 * CreatureSystem and then empties the list. Each taken monster is therefore spawned once unless
 * Clear drops it first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class MonsterTransfer : IWrapTypeOnSave
    {
        [Save] private List<MonsterData> _takenMonster = new List<MonsterData>();

        public struct MonsterData
        {
            [Save] public CreatureData CreatureData;
            [Save] public AIInGameValues AIValues;
        }

        /// <summary>
        /// The snapshot is taken before ClearDependencies, and the monster moves from Monsters to
        /// MonstersToRelease with a value of 0.
        /// </summary>
        public void TakeMonster(Monster monster, Creatures creatures)
        {
            var monsterData = new MonsterData
            {
                CreatureData = monster.CreatureData,
                AIValues = monster.Behaviour.GetAllInGameValues()
            };
            monster.CreatureData.ClearDependencies();
            creatures.MonstersToRelease.Add(monster, 0);
            creatures.Monsters.Remove(monster);
            
            _takenMonster.Add(monsterData);
        }

        /// <summary>
        /// A customActionPoints of -1 is passed through to CreatureSystem.SpawnMonster unchanged.
        /// </summary>
        public List<Monster> SpawnMonsters(TurnController turnController, Creatures creatures, int customActionPoints = -1)
        {
            var result = new List<Monster>();
            foreach (var monsterData in _takenMonster)
            {
                // Position is reset to CellPosition.Zero before spawning; the caller is left to
                // place the monster afterwards.
                monsterData.CreatureData.Position = CellPosition.Zero;
                var monster = CreatureSystem.SpawnMonster(creatures, turnController, monsterData.CreatureData, customActionPoints);
                // Marked transferable, and its AI values restored from the snapshot taken in
                // TakeMonster.
                monster.IsTransferable = true;
                monster.Behaviour.SetInGameValues(monsterData.AIValues);
                result.Add(monster);
            }
            
            _takenMonster.Clear();
            return result;
        }

        public void Clear()
        {
            _takenMonster.Clear();
        }
    }
}
