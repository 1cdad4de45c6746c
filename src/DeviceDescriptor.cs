/*
 * Descriptor asset for device items with one serialized audio clip, exposed read-only as UseSound.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Device", menuName = "Data/Descriptors/Device")]
	public class DeviceDescriptor : ItemContentDescriptor
	{
		[SerializeField] private AudioClip _useSound;

		public AudioClip UseSound => _useSound;
	}
}
