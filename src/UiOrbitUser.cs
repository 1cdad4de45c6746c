/*
 * Places a RectTransform on an ellipse according to the progress of the space object whose id it
 * stores.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class UiOrbitUser : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _userTransform;

        [SerializeField]
        private UIEllipseGenerator _ellipseGenerator;

        [SerializeField]
        private string _spaceObjectId;

        public string SpaceObjectId => _spaceObjectId;
        public RectTransform UserTransform => _userTransform;
        
        public void UpdatePosition(SpaceObjects spaceObjects)
        {
            var obj = spaceObjects.Get(_spaceObjectId);
            // Progress is used as the normalized ellipse position; Evaluate wraps values in (1, 2]
            // once, and the result is assigned as the anchored position.
            var position = _ellipseGenerator.Evaluate((float)obj.Progress);
            _userTransform.anchoredPosition = position;
        }
    }
}
