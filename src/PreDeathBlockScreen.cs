/*
 * While shown, it blocks all further dungeon processing, turns off the UI event system and
 * switches the camera to the game-finished mode. Hiding it turns the event system back on.
 */
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon)]
    public class PreDeathBlockScreen : MonoBehaviour, IProcessable
    {
        [Inject] private readonly GameCamera _gameCamera;

        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
        }

        private void OnEnable()
        {
            UI.EventSystem.enabled = false;
            _gameCamera.SetCameraMode(CameraMode.GameFinished);
        }

        private void OnDisable()
        {
            UI.EventSystem.enabled = true;
        }
    }
}
