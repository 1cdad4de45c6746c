/*
 * Descriptor asset for consumables with one serialized audio clip, exposed read-only as UseSound.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Consumable", menuName = "Data/Descriptors/Consumable")]
	public class ConsumableDescriptor : ItemContentDescriptor
	{
		[SerializeField] private AudioClip _useSound;

		public AudioClip UseSound => _useSound;
	}
}
