/*
 * Unity asset that holds presentation data for one ammo type: the gibs descriptor to use on hits,
 * and a flag that decides whether melee hits leave a blood decal.
 */
using UnityEngine;

namespace MELLAFEN
{
	[CreateAssetMenu(fileName = "New Ammo", menuName = "Data/Descriptors/Ammo")]
	public class AmmoDescriptor : ItemContentDescriptor
	{
		[SerializeField]
		private GibsDescriptor _gibs;

		[Tooltip("оставляет ли кровь рукопашное оружие")]
		[SerializeField]
		private bool _meleeMakeBloodDecal;

		public GibsDescriptor Gibs => _gibs;
		public bool MeleeMakeBlood => _meleeMakeBloodDecal;
	}
}
