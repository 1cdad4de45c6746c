/*
 * Descriptor asset for FixationMedicine items with one public audio clip field, UseSound.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New FixationMedicine", menuName = "Data/Descriptors/FixationMedicine")]
	public class FixationMedicineDescriptor : ItemContentDescriptor
	{
		public AudioClip UseSound;
	}
}
