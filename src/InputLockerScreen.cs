/*
 * Process always reports an interruption, so any walk over processables that honours that flag
 * stops at this view.
 */
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None)]
    public class InputLockerScreen : MonoBehaviour, IProcessable
    {
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
        }
    }
}
