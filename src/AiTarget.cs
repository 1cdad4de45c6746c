/*
 * Describes what an AI aims at: Type tags the kind of target and Value holds the object.
 * GetPosition returns default for None or a null Value. A creature gives its own position, and an
 * obstacle gives the path-exposed cell nearest the requester, or else its nearest occupied cell.
 */
using UnityEngine;

namespace MELLAFEN
{
    public struct AiTarget
    {
        public AiTargetType Type;
        public object Value;

        public CellPosition GetPosition(CellPosition requesterPosition)
        {
            if (Type == AiTargetType.None || Value == null)
            {
                return default;
            }

            switch (Type)
            {
                // Value must match Type, because an as-cast to the wrong type yields null and the
                // member access that follows throws.
                case AiTargetType.Creature:
                    return (Value as Creature).CreatureData.Position;
                case AiTargetType.Obstacle:
                    var obstacle = Value as MapObstacle;
                    if (obstacle.TryNearestPathExposedCell(requesterPosition, out var nearestCell))
                    {
                        return nearestCell;
                    }
                    return obstacle.NearestOccupiedCell(requesterPosition);
                default:
                    return default;
            }
        }

        /// <summary>
        /// Debug text made of Type and Value, with the obstacle's name appended for obstacle
        /// targets.
        /// </summary>
        public string GetTargetInfo()
        {
            var result = $"{Type} {Value} ";
            if (Type == AiTargetType.Obstacle)
            {
                var obstacle = Value as MapObstacle;
                if (obstacle != null)
                {
                    result += obstacle.name;
                }
            }
            return result;
        }
    }
}
