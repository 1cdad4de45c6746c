/*
 * ScriptableObject asset, created from the editor menu Data/Descriptors/MercenaryClass, that
 * exposes a large and a small icon sprite as read-only properties.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New Mercenary Class", menuName = "Data/Descriptors/MercenaryClass")]
    public class MercenaryClassDescriptor : ScriptableObject
    {
        [SerializeField] private Sprite _icon;
        [SerializeField] private Sprite _smallIcon;

        public Sprite Icon
        {
            get { return _icon; }
        }

        public Sprite SmallIcon
        {
            get { return _smallIcon; }
        }
    }
}
