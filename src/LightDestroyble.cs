/*
 * Lets a light be damaged once. DoDamage does nothing if the light is already damaged or immune.
 * Otherwise it sets the saved flag and, when a LightMapComp exists, scales its intensity by
 * damagedIntencityMult and plays the broken lamp sound.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class LightDestroyble : MapObstacleComponent
    {
        public bool immune;

        [Save]
        public bool damaged;

        public float damagedIntencityMult = 0.5f;

        public override bool IsInteractable
        {
            get { return false; }
        }

        public void DoDamage()
        {
            if (damaged || immune)
                return;
            
            damaged = true;
            var lightMapComp = _mapObstacle.GetComponent<LightMapComp>();
            if (lightMapComp != null)
            {
                lightMapComp.light.intensity = lightMapComp.light.intensity*damagedIntencityMult;
                SingletonMonoBehaviour<SoundController>.Instance.PlaySound(transform.position, SingletonMonoBehaviour<SoundsStorage>.Instance.BrokenLampSoundBank);
            }
        }

    }
}
