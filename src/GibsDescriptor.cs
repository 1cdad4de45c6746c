/*
 * Asset describing one gibs type: body and shadow sprite arrays, plus min–max ranges for animation
 * framerate and flight duration, created from the Data/Descriptors/Gibs menu.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New Gibs", menuName = "Data/Descriptors/Gibs")]
    public class GibsDescriptor : ScriptableObject
    {
        /// <summary>
        /// x is the minimum and y the maximum; the int accessors truncate, so 10.9 reads as 10.
        /// </summary>
        [SerializeField] private Vector2 _animFramerateRange = new Vector2(10, 10);
        [SerializeField] private Vector2 _flyDurationRange = new Vector2(0.25f, 0.35f);

        [SerializeField] private Sprite[] _normalSprites;
        [SerializeField] private Sprite[] _shadowsSprites;

        public Vector2 FlyDurationRange => _flyDurationRange;
        public Sprite[] NormalSprites => _normalSprites;
        public Sprite[] ShadowSprites => _shadowsSprites;

        public int AnimationFramerateMin => (int) _animFramerateRange.x;
        public int AnimationFramerateMax => (int) _animFramerateRange.y;
    }
}
