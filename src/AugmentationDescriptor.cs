/*
 * Descriptor asset for augmentation items that adds nothing beyond ItemContentDescriptor.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Augmentation", menuName = "Data/Descriptors/Augmentation")]
	public class AugmentationDescriptor : ItemContentDescriptor
	{
		
	}
}
