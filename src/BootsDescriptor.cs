/*
 * Descriptor asset for boots holding a serialized ArmorPartInfo list; Parts returns that list
 * itself, not a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Boots", menuName = "Data/Descriptors/Boots")]
	public class BootsDescriptor : ItemContentDescriptor
	{
		[SerializeField] private List<ArmorPartInfo> _parts;

		public List<ArmorPartInfo> Parts => _parts;
	}
}
