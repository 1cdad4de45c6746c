/*
 * Descriptor asset for datadisk items that adds nothing beyond ItemContentDescriptor.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Datadisk", menuName = "Data/Descriptors/Datadisk")]
	public class DatadiskDescriptor : ItemContentDescriptor
	{

	}
}
