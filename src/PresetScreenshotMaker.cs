/*
 * Renders a preset's tilemap with a dedicated camera into a small PNG and writes it to
 * Assets/Thumbnails, named after the preset's binary id. MakeThumbnail starts a coroutine that
 * waits until the end of the frame. Fit then moves the camera so the tilemap bounds fill the view,
 * and TakeScreenshot renders into a temporary render texture and reads the pixels back. The output
 * size comes from the serialized _resWidth and _resHeight.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MELLAFEN
{
    [RegisterInState]
    public class PresetScreenshotMaker : MonoBehaviour
    {
        public static bool RefreshThumbnails = true;
        
        [SerializeField] private Camera _camera;
        [SerializeField] private TilemapRenderer _tilemapRenderer;
        [SerializeField] private int _resWidth = 160;
        [SerializeField] private int _resHeight = 100;

        public void MakeThumbnail(PresetHeader preset)
        {
            StartCoroutine(ProcessMakeThumbnail(preset));
        }

        public static Sprite LoadThumbnail(PresetHeader preset)
        {
            var thumbnailPath = Path.Combine("Assets", "Thumbnails", $"{preset.binaryId}.png");
            
            return null;
        }

        public static void DeleteThumbnail(PresetHeader preset)
        {
            var thumbnailPath = Path.Combine("Assets", "Thumbnails", $"{preset.binaryId}.png");
        }

        /// <summary>
        /// Waiting for the end of the frame lets the frame finish rendering before the camera is
        /// moved and rendered. Room presets are framed more tightly than other types.
        /// </summary>
        private IEnumerator ProcessMakeThumbnail(PresetHeader preset)
        {
            yield return new WaitForEndOfFrame(); 
            TakeScreenshot(preset.presetType == PresetType.Room, $"{preset.binaryId}");
        }

        /// <summary>
        /// RenderTexture.active must be the camera's target when ReadPixels runs, because
        /// ReadPixels reads from the active render texture. Both the camera target and the active
        /// texture are cleared afterwards so later rendering goes to the screen again.
        /// </summary>
        private void TakeScreenshot(bool isRoom, string uniqueId)
        {
            Fit(isRoom);

            var rt = new RenderTexture(_resWidth, _resHeight, 24);
            _camera.targetTexture = rt;

            var screenShot = new Texture2D(_resWidth, _resHeight, TextureFormat.RGB24, false);
            _camera.Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, _resWidth, _resHeight), 0, 0);
            _camera.targetTexture = null;

            RenderTexture.active = null;
            Destroy(rt);
            var bytes = screenShot.EncodeToPNG();

            // The relative path resolves against the process's working directory. The folder is
            // created on first use, and an existing file with the same id is overwritten.
            var thumbnailPath = Path.Combine("Assets", "Thumbnails");
            if (!Directory.Exists(thumbnailPath))
            {
                Directory.CreateDirectory(thumbnailPath);
            }
            File.WriteAllBytes(Path.Combine(thumbnailPath, uniqueId + ".png"), bytes);
        }

        /// <summary>
        /// Sets the camera distance from the largest extent of the bounds and the vertical field of
        /// view. For example, with a 60 degree field of view the ratio is about 1.155, and a
        /// largest extent of 10 gives 2 times 10 over 1.155, about 17.32. A room then subtracts 7,
        /// giving about 10.32, while other types subtract 12, giving about 5.32.
        /// </summary>
        private void Fit(bool isRoom)
        {
            var bounds = _tilemapRenderer.bounds;
            var fovCorrect = new Vector3(-0.12f, -0.12f, 0);
            var camDistanceFovCoefficient = 2f;

            var fitTileMapSize = bounds.max - bounds.min + fovCorrect;
            var maxFitTileMapSize = Mathf.Max(new[]{fitTileMapSize.x, fitTileMapSize.y, fitTileMapSize.z});
            
            var fitFrustrumHeightToSizeRatio = 2 * Mathf.Tan(Mathf.Deg2Rad * 0.5f * _camera.fieldOfView);
            var requiredHeightForViewMinSize = camDistanceFovCoefficient * maxFitTileMapSize / fitFrustrumHeightToSizeRatio;
            requiredHeightForViewMinSize += (isRoom ? - 0.7f : - 1.2f) * maxFitTileMapSize;
            
            // The camera is pulled back along its own forward direction from the adjusted bounds
            // center, so it keeps its rotation and only its position changes.
            _camera.transform.position = bounds.center + fovCorrect - requiredHeightForViewMinSize * _camera.transform.forward;
        }
    }
}
