/*
 * Exposes four pools set in the inspector (item slots, fake item slots, key icons and AP bar
 * slices), which other code reaches through UI.Pools.
 */
using UnityEngine;

namespace MELLAFEN
{
	public class UIPools : MonoBehaviour
	{
		[SerializeField] private Pool _itemSlots;
		[SerializeField] private Pool _fakeItemSlots;
		[SerializeField] private Pool _keyIcons;
		[SerializeField] private Pool _apBarSlices;

		public Pool ItemSlots => _itemSlots;
		public Pool FakeItemSlots => _fakeItemSlots;
		public Pool KeyIcons => _keyIcons;
		public Pool ApBarSlices => _apBarSlices;
	}
}
