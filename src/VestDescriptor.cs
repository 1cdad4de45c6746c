using UnityEngine;

namespace MELLAFEN
{
	/// <summary>
	/// View asset for vests with no extra fields.
	/// </summary>
	[CreateAssetMenu(fileName = "New Vest", menuName = "Data/Descriptors/Vest")]
	public class VestDescriptor : ItemContentDescriptor
	{

	}
}
