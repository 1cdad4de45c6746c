/*
 * Descriptor asset for grenade items with sprite sequences for flight, shadow and activation, plus
 * sound banks for throw, fall and ricochet.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New GrenadeItem", menuName = "Data/Descriptors/GrenadeItem")]
	public class GrenadeItemDescriptor : ItemContentDescriptor
	{
		public Sprite[] entityFlySprites;
		public Sprite[] entityShadowSprites;
		public Sprite[] entityActivationSprites;
		public SoundBank throwSound;
		public SoundBank fallSound;
		public SoundBank ricochetSound;
	}
}
