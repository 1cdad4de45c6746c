using System.Text;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Debug panel of the "cursor" command: writes what lies on the map cell under the cursor to the
    /// shared debug text every frame. With CreaturesOnly set, only the creature there is shown.
    /// </summary>
    public class UnderCursorDebugPanel : MonoBehaviour
    {
        public bool CreaturesOnly;

        private StringBuilder _sb = new StringBuilder();

        private void Update()
        {
            // Game mode is gone, so there is no map to read; the panel removes itself.
            if (DungeonGameMode.Instance == null)
            {
                Destroy(gameObject);
                return;
            }

            _sb.Clear();
            var cellPosition = DungeonGameMode.Instance.Get<MapRenderer>().GetCellUnderCursor();
            if (!CreaturesOnly)
            {
                var cell = DungeonGameMode.Instance.Get<MapGrid>().GetCell(cellPosition);
                _sb.AppendLine($"cell {cellPosition.X} {cellPosition.Y}");
                if (cell != null)
                {
                    _sb.AppendLine($"type {cell.Type}, flags {cell.PassConditionMask}, seen {cell.isSeen}");
                    _sb.AppendLine($"liquid {cell.LiquidType} {cell.LiquidLevel}");
                }
            }

            var creature = DungeonGameMode.Instance.Get<Creatures>().GetCreature(cellPosition);
            if (creature != null)
            {
                var data = creature.CreatureData;
                _sb.AppendLine($"{data.MobClassId} at {data.Position.X} {data.Position.Y}");
                _sb.AppendLine($"health {data.Health.Value}/{data.Health.MaxValue}");
            }

            UI.Staff.DebugText.text = _sb.ToString();
            UI.Staff.DebugText.gameObject.SetActive(true);
        }
    }
}
