/*
 * Descriptor asset for implants whose UseSound is a SoundBank rather than the AudioClip used by
 * the other descriptors.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Implant", menuName = "Data/Descriptors/Implant")]
	public class ImplantDescriptor : ItemContentDescriptor
	{
		[SerializeField] private SoundBank _useSound;

		public SoundBank UseSound => _useSound;
	}
}
