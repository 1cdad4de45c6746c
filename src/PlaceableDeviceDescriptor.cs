/*
 * Descriptor asset for placeable devices holding serialized tick and deploy sound banks and a
 * sequence of activation sprites. Each of these is exposed as a read-only property that returns
 * the serialized reference itself, so the sprite array is shared, not copied.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New PlaceableDevice", menuName = "Data/Descriptors/PlaceableDevice")]
	public class PlaceableDeviceDescriptor : ItemContentDescriptor
	{
		[SerializeField] private SoundBank _tickSB;
		[SerializeField] private SoundBank _deploySB;
		[SerializeField] private Sprite[] _activationSprites;

		public SoundBank TickSB => _tickSB;
		public SoundBank DeploySB => _deploySB;
		public Sprite[] ActivationSprites => _activationSprites;
	}
}
