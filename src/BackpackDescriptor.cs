/*
 * Descriptor asset for backpack items that adds nothing beyond ItemContentDescriptor.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Backpack", menuName = "Data/Descriptors/Backpack")]
	public class BackpackDescriptor : ItemContentDescriptor
	{
		
	}
}
