/*
 * Drives a mercenary inventory screen through serialized slot and widget references set in the
 * Inspector. RefreshResists rebuilds pooled resist icons from the creature's current resist sheet.
 * RefreshWeight passes the current `_merc` to the weight panel. InitCharacterImg sets the
 * character portrait from an actor record. `_merc` and `_inventory` are virtual auto-properties,
 * so a subclass can supply its own backing for them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
	public class BaseInventoryView : MonoBehaviour
	{
		[SerializeField] 
		protected ItemSlot _primarySlot;
		[SerializeField] 
		protected ItemSlot _secondarySlot;
		[SerializeField] 
		protected ItemSlot _additionalSlot;
		[SerializeField] 
		protected ItemSlot _servoArmSlot;
		[SerializeField] 
		protected ItemSlot _backpackSlot;
		[SerializeField] 
		protected ItemSlot _vestSlot;
		[SerializeField] 
		protected ItemSlot _armorSlot;
		[SerializeField] 
		protected ItemSlot _helmetSlot;
		[SerializeField] 
		protected ItemSlot _leggingsSlot;
		[SerializeField] 
		protected ItemSlot _bootsSlot;
		[SerializeField] 
		protected Image _characterImage;
		[SerializeField] 
		protected TextMeshProUGUI _agentName;
		[SerializeField] 
		protected TextMeshProUGUI _agentSpec;
		[SerializeField] 
		protected Pool _resistIconsPool;
		[SerializeField] 
		protected Transform _resistsParent;
		[SerializeField] 
		protected Image _amputatedPrimaryWeapon;
		[SerializeField]
		protected InventoryWeightPanel _inventoryWeightPanel;

		/// <summary>
		/// RefreshWeight reads this property, so it must be assigned before the weight panel is
		/// refreshed.
		/// </summary>
		protected virtual Mercenary _merc { get; set; }
		protected virtual Inventory _inventory { get; set; }
		
		protected List<ResistIcon> _resistIcons = new List<ResistIcon>();
		/// <summary>
		/// Scratch list rebuilt on each RefreshResists call; every icon is given this same list.
		/// </summary>
		private readonly List<DmgResist> _resistList = new List<DmgResist>();

		/// <summary>
		/// Returns every existing icon to the pool before building new ones, so repeated calls do
		/// not pile up icons.
		/// </summary>
		public void RefreshResists(Mercenary mercenary)
		{
			foreach (var icon in _resistIcons)
			{
				_resistIconsPool.Put(icon.gameObject);
			}
			_resistIcons.Clear();
			_resistList.Clear();
			
			// The full resist list is built before any icon exists, because each icon is
			// initialized with the whole list. The percent comes from GetResist, not from the
			// sheet's stored value.
			foreach (var dmg in mercenary.CreatureData.ResistSheet.CurrentResists)
			{
				_resistList.Add(new DmgResist{damage = dmg.Key, resistPercent = mercenary.CreatureData.GetResist(dmg.Key)});
			}
			
			foreach (var dmg in mercenary.CreatureData.ResistSheet.CurrentResists)
			{
				var icon = _resistIconsPool.Take().GetComponent<ResistIcon>();
				icon.transform.SetParent(_resistsParent, false);
				icon.Initialize(dmg.Key, _resistList);
				_resistIcons.Add(icon);
			}
		}
		
		public void RefreshWeight()
		{
			_inventoryWeightPanel.Initialize(_merc);
		}

		protected void InitCharacterImg(string actorId)
		{	
			var record = Data.Actors.GetRecord(actorId);
			var actorDescriptor = record.ContentDescriptor as ActorDescriptor;
			_characterImage.sprite = actorDescriptor.InventoryDummySprite;
			// Resizes the image to the sprite's own pixel size.
			_characterImage.SetNativeSize();
		}
	}
}
