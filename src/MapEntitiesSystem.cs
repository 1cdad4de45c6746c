/*
 * Keeps map entities and the turn order in step. Spawning registers an entity both as a turn
 * contender and in the entity list, TriggerMines tests every mine against a cell, and Release
 * frees every entity and empties the list.
 */
using UnityEngine;

namespace MELLAFEN
{
    public static class MapEntitiesSystem
    {
        public static void SpawnEntity(TurnController turn, MapEntities entities, Creatures creatures, BaseEntity entity)
        {
            turn.AddContender(entity);
            // While the player is the current processable, the new entity is placed right after
            // it; otherwise InsertNext is called with 1.
            if (ReferenceEquals(turn.CurrentProcessable, creatures.Player))
            {
                turn.InsertAfterCurrent(entity);
            }
            else
            {
                turn.InsertNext(entity, 1);
            }

            entities.Add(entity);
        }

        public static void Release(MapEntities entities)
        {
            foreach (var entity in entities.Values)
            {
                entity.FreeResources();
            }
            entities.Values.Clear();
        }

        public static void TriggerMines(MapEntities entities, CellPosition position)
        {
            foreach (var entity in entities.Values)
            {
                if (entity is MineEntity mineEntity)
                {
                    mineEntity.TryTrigger(position);
                }
            }
        }
    }
}
