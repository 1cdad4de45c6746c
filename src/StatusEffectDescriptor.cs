/*
 * Editor-created asset that holds one status effect icon sprite and exposes it read-only.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(fileName = "New StatusEffect", menuName = "Data/Descriptors/StatusEffect")]
    public class StatusEffectDescriptor : ScriptableObject
    {
        [SerializeField]
        private Sprite _statusEffectIcon;
        
        public Sprite StatusEffectIcon => _statusEffectIcon;
    }
}
