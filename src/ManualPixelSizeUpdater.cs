/*
 * Each frame, turns the pixelizator's current pixel size into one enabled material keyword on the
 * creature view and switches the other four off. Initialize must run first, because Update uses
 * both references without checking them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class ManualPixelSizeUpdater : MonoBehaviour
    {
        readonly List<string> _keywords = new List<string>()
        {
            "PIXELSIZE_1", "PIXELSIZE_2", "PIXELSIZE_3", "PIXELSIZE_4", "PIXELSIZE_5"
        };

        PixelizatorCameraAttachment _pixelizator;
        Creature3dView _creature3dView;

        public void Initialize(PixelizatorCameraAttachment pixelizator, Creature3dView creature3dView)
        {
            _pixelizator = pixelizator;
            _creature3dView = creature3dView;
        }

        void Update()
        {
            // PixelSize 1 gives index 0, which enables "PIXELSIZE_1". A size outside 1 to 5
            // matches no index, so all five keywords end up off.
            var itemActiveIndex = _pixelizator.PixelSize - 1;
            for (int i = 0; i < _keywords.Count; i++)
            {
                _creature3dView.SetMaterialKeyword(_keywords[i], itemActiveIndex == i);
            }
        }

        private void OnDestroy()
        {
            _creature3dView = null;
        }
    }
}
