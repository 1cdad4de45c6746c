/*
 * Event of type PlayerDropItem that carries the cell where an item was dropped and the dropped
 * pickup item, both fixed once constructed.
 */
using JetBrains.Annotations;

namespace MELLAFEN
{
    [UsedImplicitly]
    public class PlayerDropItemAIEvent : IAIEvent
    {
        public readonly CellPosition DropPosition;
        public readonly BasePickupItem BasePickupItem;

        public AIEventType EventType => AIEventType.PlayerDropItem;
        public PlayerDropItemAIEvent(CellPosition dropPosition, BasePickupItem basePickupItem)
        {
            DropPosition = dropPosition;
            BasePickupItem = basePickupItem;
        }
    }
}
