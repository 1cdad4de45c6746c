/*
 * Descriptor asset for repair items with one public audio clip field, CustomUseSound.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Repair", menuName = "Data/Descriptors/Repair")]
	public class RepairDescriptor : ItemContentDescriptor
	{
		public AudioClip           CustomUseSound;
	}
}
