using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// Sizes an image from its sprite: the given width, and the height that keeps the sprite's
    /// aspect ratio.
    /// </summary>
    public static class UIHelper
    {
        public static void SetNativeSizeX(Image image, float width)
        {
            if (image == null || image.sprite == null || image.sprite.rect.width <= 0f)
            {
                return;
            }

            var rect = image.sprite.rect;
            image.rectTransform.sizeDelta = new Vector2(width, width * rect.height / rect.width);
        }

        public static void SetNativeSizeX100(this Image image)
        {
            SetNativeSizeX(image, 100f);
        }
    }
}
