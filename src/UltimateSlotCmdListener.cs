/*
 * Turns a left click on the ultimate slot into an ActivateUltimatePerkCommand on the player
 * command queue.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    public class UltimateSlotCmdListener : MonoBehaviour, IPointerClickHandler
    {
        [Inject(false)] private readonly PlayerCommandQueue _playerCommandQueue;
         public void OnPointerClick(PointerEventData eventData)
         {
             // Clicks are ignored when UI.IsAnyShowing reports true for DungeonHudScreen, and for
             // any button other than left.
             if (UI.IsAnyShowing(typeof(DungeonHudScreen)) || eventData.button != PointerEventData.InputButton.Left)
             {
                 return;
             }
 
             // Enqueuing only into an empty queue keeps repeated clicks from stacking commands.
             if (_playerCommandQueue.Empty)
             {
                 _playerCommandQueue.Add(new ActivateUltimatePerkCommand());
             }
         }
    }
}
