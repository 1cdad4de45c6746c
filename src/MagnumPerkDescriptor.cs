/*
 * Unity asset, created from the Data/Descriptors/MagnumPerk menu, holding the normal and locked
 * icons of a perk and of its fast action button. The sprites are assigned in the inspector and
 * exposed read-only.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New Magnum perk", menuName = "Data/Descriptors/MagnumPerk")]
    public class MagnumPerkDescriptor : ScriptableObject
    {
        public Sprite Icon                      => _icon;
        public Sprite LockedIcon                => _lockedIcon;
        public Sprite FastActionIcon            => _fastActionIcon;
        public Sprite FastActionLockedIcon      => _fastActionLockedIcon;

        [SerializeField] private Sprite _icon;
        [SerializeField] private Sprite _lockedIcon;
        [SerializeField] private Sprite _fastActionIcon;
        [SerializeField] private Sprite _fastActionLockedIcon;
    }
}
