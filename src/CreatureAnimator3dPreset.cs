using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Timings of a creature's 3d animations: the keyframes of each animation type, and the
    /// durations (in seconds) that Creature3dView hands to its melee, move, hit-shake and
    /// throwback animations.
    /// </summary>
    [CreateAssetMenu(fileName = "New Animator Preset", menuName = "Data/Presets/CreatureAnimator3d")]
    public class CreatureAnimator3dPreset : ScriptableObject
    {
        public List<KeyFramesData> keyFramesList = new List<KeyFramesData>();

        public float meleeAttackDuration;
        public float meleeAttackHitTime;
        public float meleeAttackMaxT;
        public float meleeAttackMoveDelay;

        public float moveDuration;
        public float afterMoveDelay;

        public float hittedThrowbackDuration;
        public float hittedMaxT;
        public float hittedMaxPosTime;

        public float throwbackDuration;
    }
}
