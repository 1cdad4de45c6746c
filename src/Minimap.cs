/*
 * Shows the FogOfWar minimap texture in UI and sizes it from the grid dimensions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class Minimap : MonoBehaviour
    {
        public RawImage rawMinimap;
        public RectTransform minimapRect;
        public LayoutElement layoutElement;
        public float minimapScale;

        [Inject(false)]
        private readonly MapGrid _mapGrid;
        [Inject(false)]
        private readonly FogOfWar _fogOfWar;

        /// <summary>
        /// Reads MapTexture once, so FogOfWar.Initialize has to create it before this runs. Size is
        /// cells times minimapScale, so 50 cells at scale 3 gives 150 units.
        /// </summary>
        private void Start()
        {
            rawMinimap.texture = _fogOfWar.MapTexture;

            var width = _mapGrid.MaxWidth * minimapScale;
            var height = _mapGrid.MaxHeight * minimapScale;
            minimapRect.sizeDelta = new Vector2(width, height);
            GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            layoutElement.preferredWidth = width;
            layoutElement.preferredHeight = height;
        }
    }
}
