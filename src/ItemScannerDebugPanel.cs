/*
 * Debug readout of the item under the cursor, rebuilt every frame into the debug label. An item
 * slot hit by the UI raycast takes priority; otherwise, in a dungeon, the first item stored on the
 * floor cell under the cursor is used. Either way it prints the localized name and the id. For
 * pickup items it also prints the type name of each record.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Text;
using Object = System.Object;

namespace MELLAFEN
{
    public class ItemScannerDebugPanel : MonoBehaviour
    {
        private StringBuilder _sb = new StringBuilder();

        private void Update()
        {
            _sb.Clear();
            var slot = RaycastSlotUnderCursor();
            if (slot != null)
            {
                _sb.AppendLine(Localization.Get($"item.{slot.Item.Id}.name") + $" ({slot.Item.Id})");
                if (slot.Item is PickupItem pickupItem)
                {
                    foreach (var record in pickupItem.Records)
                    {
                        _sb.AppendLine(record.GetType().Name);
                    }
                }
            }
            else if (DungeonGameMode.Instance != null)
            {
                var cellPosition = DungeonGameMode.Instance.Get<MapRenderer>().GetCellUnderCursor();
                var cell = DungeonGameMode.Instance.Get<MapGrid>().GetCell(cellPosition);
                var itemsInCell = DungeonGameMode.Instance.Get<ItemsOnFloor>().Get(cellPosition);
                // Needs an existing cell and non-empty floor storage; anything else leaves the
                // label empty.
                if (cell != null && itemsInCell != null && !itemsInCell.Storage.Empty)
                {
                    var item = itemsInCell.Storage.First;
                    _sb.AppendLine(Localization.Get($"item.{item.Id}.name") + $" ({item.Id})");

                    if (item is PickupItem pickupItem)
                    {
                        foreach (var record in pickupItem.Records)
                        {
                            _sb.AppendLine(record.GetType().Name);
                        }
                    }
                }
            }

            UI.Staff.DebugText.text = _sb.ToString();
            UI.Staff.DebugText.gameObject.SetActive(true);
        }

        /// <summary>
        /// Reused across frames so the raycast does not allocate a new list each time.
        /// </summary>
        private List<RaycastResult> _raycastResultsCache = new List<RaycastResult>(10);

        private ItemSlot RaycastSlotUnderCursor(bool skipEmpty = true)
        {
            var m_PointerEventData = new PointerEventData(UI.EventSystem);
            m_PointerEventData.position = Input.mousePosition;

            _raycastResultsCache.Clear();
            UI.Raycaster.Raycast(m_PointerEventData, _raycastResultsCache);

            // Only the first raycast hit is examined. If it has no ItemSlot, or has an empty one
            // while skipEmpty is set, the loop stops and null is returned.
            for (var index = 0; index < _raycastResultsCache.Count; index++)
            {
                var itemSlot = _raycastResultsCache[index].gameObject.GetComponent<ItemSlot>();
                if (itemSlot == null || (itemSlot.Item == null && skipEmpty))
                {
                    break;
                }

                // The cache is emptied on every exit so no results are held between frames.
                _raycastResultsCache.Clear();
                return itemSlot;
            }

            _raycastResultsCache.Clear();
            return null;
        }
    }
}
