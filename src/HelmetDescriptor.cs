/*
 * Descriptor asset for helmets holding a serialized ArmorPartInfo list; Parts returns that list
 * itself, not a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Helmet", menuName = "Data/Descriptors/Helmet")]
	public class HelmetDescriptor : ItemContentDescriptor
	{
		[SerializeField]
		private List<ArmorPartInfo> _parts;

		public List<ArmorPartInfo> Parts => _parts;
	}
}
