using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Keeps one PNG thumbnail per save slot beside the save files, so the load screen can show
    /// what the game looked like when the slot was written.
    /// </summary>
    public class ScreenshotMaker
    {
        public void TakeThumbnailScreenshot(int slot)
        {
            var texture = ScreenCapture.CaptureScreenshotAsTexture();
            SingletonMonoBehaviour<FileManager>.Instance.SaveFile(GetFileName(slot), texture.EncodeToPNG());
            Object.Destroy(texture);
        }

        /// <summary>
        /// Returns null when the slot has no thumbnail.
        /// </summary>
        public static Sprite LoadThumbnailScreenshot(int slot)
        {
            var bytes = SingletonMonoBehaviour<FileManager>.Instance.LoadFile(GetFileName(slot));
            if (bytes == null)
            {
                return null;
            }

            var texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        private static string GetFileName(int slot) => $"slot_{slot}_thumbnail.png";
    }
}
