/*
 * Standalone ScriptableObject, not an item descriptor, bundling an explosion prefab, visual delay,
 * timing and offset, a camera-shake flag, a sound bank and a gib-clearing radius in pixels.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Explosion", menuName = "Data/Descriptors/Explosion")]
	public class ExplosionDescriptor : ScriptableObject
	{
		public GameObject explosion;
		public float visualExplosionDelay = 0;
		public float visualReachCellDuration;
		public bool shakeCameraOnExplosion;
		public Vector3 visualExplosionOffset;
		public SoundBank explosionSoundBank;
		public int clearGibsRadiusInPixels;
	}
}
