/*
 * An inspector-authored asset, created from the Data/Descriptors/Voice Bank menu, that bundles
 * sound banks for footsteps on four surfaces, death, injury, melee attack, vomiting and
 * appearance, and exposes each one through a read-only property.
 */
using UnityEngine;

namespace MELLAFEN
{
    [CreateAssetMenu(menuName = "Data/Descriptors/Voice Bank", fileName = "new_voice_bank")]
    public class VoiceBank : ScriptableObject
    {
        /// <summary>
        /// Serialized private fields stay editable in the inspector, while other code can only read
        /// them through the properties below.
        /// </summary>
        [SerializeField] private StepPlayMode _stepPlayMode;

        [SerializeField] private SoundBank _metalWalkSoundBank;
        [SerializeField] private SoundBank _groundWalkSoundBank;
        [SerializeField] private SoundBank _liquidWalkSoundBank;
        [SerializeField] private SoundBank _virtualWalkSoundBank;
        [SerializeField] private SoundBank _deathSoundBank;
        [SerializeField] private SoundBank _injureSoundBank;
        [SerializeField] private SoundBank _meleeAttackSoundBank;
        [SerializeField] private SoundBank _vomitSoundBank;
        [SerializeField] private SoundBank _appearanceSoundBank;
        /// <summary>
        /// Stored and returned unchanged; nothing in this asset clamps or checks its range.
        /// </summary>
        [SerializeField] private float _appearanceChance;

        public StepPlayMode StepPlayMode => _stepPlayMode;

        public SoundBank MetalWalkSoundBank => _metalWalkSoundBank;
        public SoundBank GroundWalkSoundBank => _groundWalkSoundBank;
        public SoundBank LiquidWalkSoundBank => _liquidWalkSoundBank;
        public SoundBank VirtualWalkSoundBank => _virtualWalkSoundBank;
        public SoundBank DeathSoundBank => _deathSoundBank;
        public SoundBank InjureSoundBank => _injureSoundBank;
        public SoundBank MeleeAttackSoundBank => _meleeAttackSoundBank;
        public SoundBank VomitSoundBank => _vomitSoundBank;
        public SoundBank AppearanceSoundBank => _appearanceSoundBank;
        public float AppearanceChance => _appearanceChance;
    }
}
