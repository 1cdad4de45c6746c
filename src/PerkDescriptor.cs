/*
 * Unity asset that holds a perk's icons and usage sound, assigned in the inspector and exposed
 * read-only.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New Perk", menuName = "Data/Descriptors/Perk")]
    public class PerkDescriptor : ScriptableObject
    {
        [SerializeField] private Sprite _icon;
        [SerializeField] private Sprite _effectPanelIcon;

        [SerializeField] private SoundBank _usageSound;
        public Sprite Icon => _icon;
        public Sprite EffectPanelIcon => _effectPanelIcon;
        public SoundBank UsageSound => _usageSound;
    }
}
