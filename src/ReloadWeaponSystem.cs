/*
 * Checks and performs reloads of ammo-fed weapons, moving rounds from ammo stacks into
 * WeaponComponent.CurrentAmmo. Its CanReload checks refuse grenade launchers, which
 * ReloadLauncherSystem handles. RequiredAmmoType decides which ammo records fit, while
 * CurrentAmmoType names the loaded record and switches to whichever stack is loaded. One path
 * loads a single given ammo item. The other scans storages, vest storages first, and adopts a
 * single ammo type when the weapon is empty. Self-charging weapons refill without consuming items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
	public static class ReloadWeaponSystem
	{
		/// <summary>
		/// Loads from one given ammo item. With allowChangeAmmoType false, a different ammo id is
		/// refused while rounds remain. Otherwise CurrentAmmoType becomes the new record before
		/// loading, so rounds already in the weapon count as that type. Example: MaxAmmo 30 and
		/// CurrentAmmo 10 leave 20 to load. A stack of 50 keeps 30; a stack of 20 or fewer is used
		/// up and removed, and emptyAfterMerge is set.
		/// </summary>
		public static void Reload(BasePickupItem weapon, BasePickupItem ammo, ref bool emptyAfterMerge, bool allowChangeAmmoType = true, bool ignoreOneClipReload = false)
		{
			emptyAfterMerge = false;
			if (!weapon.Is<WeaponRecord>() || !ammo.Is<AmmoRecord>())
			{
				return;
			}
			WeaponComponent weaponComponent = weapon.Comp<WeaponComponent>();
			BreakableItemComponent breakableItemComponent = weapon.Comp<BreakableItemComponent>();
			WeaponRecord weaponRecord = weapon.Record<WeaponRecord>();
			AmmoRecord ammoRecord = ammo.Record<AmmoRecord>();
			if (!weaponComponent.NeedReload || breakableItemComponent.IsBroken || !weaponComponent.RequiredAmmoType.Equals(ammoRecord.AmmoType))
			{
				return;
			}
			if (!allowChangeAmmoType && !ammoRecord.Id.Equals(weaponComponent.CurrentAmmoType.Id) && weaponComponent.CurrentAmmo > 0)
			{
				return;
			}
			short ammoToLoad = (short)(weaponComponent.MaxAmmo - weaponComponent.CurrentAmmo);
			bool singleLoad;
			if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BSingleLoad", out singleLoad) && !ignoreOneClipReload)
			{
				ammoToLoad = 1;
			}
			weaponComponent.CurrentAmmoType = ammoRecord;
			if (ammo.StackCount > ammoToLoad)
			{
				ammo.StackCount -= ammoToLoad;
				weaponComponent.CurrentAmmo += ammoToLoad;
				return;
			}
			weaponComponent.CurrentAmmo += ammo.StackCount;
			ammo.StackCount = 0;
			ItemStorage storage = ammo.Storage;
			if (storage != null)
			{
				storage.Remove(ammo, true);
			}
			emptyAfterMerge = true;
		}

		/// <summary>
		/// Unlike the launcher check, this one refuses self-charging weapons.
		/// </summary>
		public static bool CanReload(Inventory inventoryController, BasePickupItem weapon, BasePickupItem ammo)
		{
			if (!weapon.Is<WeaponRecord>() || !ammo.Is<AmmoRecord>() || weapon.Locked || ammo.Locked)
			{
				return false;
			}
			if (inventoryController != null && !weapon.Equals(inventoryController.CurrentWeapon))
			{
				return false;
			}
			WeaponRecord weaponRecord = weapon.Record<WeaponRecord>();
			WeaponComponent weaponComponent = weapon.Comp<WeaponComponent>();
			BreakableItemComponent breakableItemComponent = weapon.Comp<BreakableItemComponent>();
			AmmoRecord ammoRecord = ammo.Record<AmmoRecord>();
			return weaponRecord.WeaponClass != WeaponClass.GrenadeLauncher && !breakableItemComponent.IsBroken && weaponComponent.NeedReload && weaponComponent.RequiredAmmoType.Equals(ammoRecord.AmmoType) && !weaponComponent.IsSelfcharging;
		}

		public static void Reload(BasePickupItem weapon, List<ItemStorage> ammoSource, out bool wasReloadedFromVest, bool ignoreOneClipReload = false)
		{
			WeaponComponent weaponComponent = ((weapon != null) ? weapon.Comp<WeaponComponent>() : null);
			BreakableItemComponent breakableItemComponent = ((weapon != null) ? weapon.Comp<BreakableItemComponent>() : null);
			wasReloadedFromVest = false;
			if (weaponComponent == null || !weaponComponent.RequireAmmo || breakableItemComponent.IsBroken || weaponComponent.CurrentAmmo == weaponComponent.MaxAmmo)
			{
				return;
			}
			bool singleLoad;
			ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BSingleLoad", out singleLoad);
			// Self-charging weapons refill directly by the free capacity, or by one round with
			// BSingleLoad, clamped to MaxAmmo.
			if (weaponComponent.IsSelfcharging)
			{
				short ammoToLoad = (short)(weaponComponent.MaxAmmo - weaponComponent.CurrentAmmo);
				if (singleLoad)
				{
					ammoToLoad = 1;
				}
				weaponComponent.CurrentAmmo += ammoToLoad;
				if (weaponComponent.CurrentAmmo > weaponComponent.MaxAmmo)
				{
					weaponComponent.CurrentAmmo = weaponComponent.MaxAmmo;
				}
				return;
			}
			// Vest storages are tried first. Unlike the launcher path, the scan goes on over every
			// storage unless single loading applies. A weapon that is already full takes nothing
			// from later stacks.
			for (int i = 0; i < ammoSource.Count; i++)
			{
				if (ammoSource[i].Source == ItemStorageSource.Vest && ReloadWeaponSystem.ReloadWeaponFromAmmoSource(weapon, ammoSource[i], ignoreOneClipReload))
				{
					wasReloadedFromVest = true;
					if (singleLoad && !ignoreOneClipReload)
					{
						return;
					}
				}
			}
			for (int j = 0; j < ammoSource.Count; j++)
			{
				if (ammoSource[j].Source != ItemStorageSource.Vest && ReloadWeaponSystem.ReloadWeaponFromAmmoSource(weapon, ammoSource[j], ignoreOneClipReload) && singleLoad && !ignoreOneClipReload)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Passing currentSlotDependent as false drops the current-weapon requirement. Grenade
		/// launchers are refused and left to ReloadLauncherSystem.
		/// </summary>
		public static bool CanReload(Inventory inventoryController, BasePickupItem weapon, List<ItemStorage> ammoSource, bool currentSlotDependent = true)
		{
			WeaponComponent weaponComponent = ((weapon != null) ? weapon.Comp<WeaponComponent>() : null);
			BreakableItemComponent breakableItemComponent = ((weapon != null) ? weapon.Comp<BreakableItemComponent>() : null);
			if (weaponComponent == null || !weaponComponent.RequireAmmo || breakableItemComponent.IsBroken || weaponComponent.CurrentAmmo == weaponComponent.MaxAmmo)
			{
				return false;
			}
			if (currentSlotDependent && inventoryController != null && !weapon.Equals(inventoryController.CurrentWeapon))
			{
				return false;
			}
			if (weapon.Record<WeaponRecord>().WeaponClass == WeaponClass.GrenadeLauncher)
			{
				return false;
			}
			if (weaponComponent.IsSelfcharging)
			{
				return true;
			}
			for (int i = 0; i < ammoSource.Count; i++)
			{
				if (ReloadWeaponSystem.CanReloadWeaponFromAmmoSource(weapon, ammoSource[i], false))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Loads from one storage in three passes: first find whether the storage holds the
		/// weapon's current ammo type, then collect the stacks that fit, then load them smallest
		/// first. Returns false when nothing was loaded or emptied.
		/// </summary>
		private static bool ReloadWeaponFromAmmoSource(BasePickupItem weaponItem, ItemStorage ammoSource, bool ignoreOneClipReload = false)
		{
			WeaponComponent weaponComponent = weaponItem.Comp<WeaponComponent>();
			short currentAmmo = weaponComponent.CurrentAmmo;
			List<BasePickupItem> emptiedItems = new List<BasePickupItem>();
			List<BasePickupItem> matchingAmmo = new List<BasePickupItem>();
			List<BasePickupItem> items = ammoSource.Items;
			bool hasCurrentAmmoType = false;
			BasePickupItem adoptedAmmo = null;
			// When this storage holds the current type, an empty weapon keeps that type instead of
			// adopting another.
			for (int i = 0; i < items.Count; i++)
			{
				BasePickupItem basePickupItem = items[i];
				if (basePickupItem.Is<AmmoRecord>() && basePickupItem.Id.Equals(weaponComponent.CurrentAmmoType.Id))
				{
					hasCurrentAmmoType = true;
					break;
				}
			}
			for (int j = 0; j < items.Count; j++)
			{
				BasePickupItem candidate = items[j];
				// Setting hasCurrentAmmoType after the first match makes later stacks match only
				// by the current or first adopted id, so an empty weapon adopts a single ammo type.
				if (candidate.Is<AmmoRecord>() && (candidate.Id.Equals(weaponComponent.CurrentAmmoType.Id) || (adoptedAmmo != null && candidate.Id.Equals(adoptedAmmo.Id)) || (weaponComponent.CurrentAmmo <= 0 & !hasCurrentAmmoType)))
				{
					AmmoRecord ammoRecord = candidate.Record<AmmoRecord>();
					if (weaponComponent.RequiredAmmoType.Equals(ammoRecord.AmmoType))
					{
						matchingAmmo.Add(candidate);
						adoptedAmmo = candidate;
						hasCurrentAmmoType = true;
					}
				}
			}
			// Smallest stacks go first, so partial stacks get emptied. Example: an empty weapon
			// with MaxAmmo 30 and stacks of 5, 12 and 40. It takes 5 and 12, then 13 from the 40,
			// which keeps 27, and the first two stacks are removed.
			foreach (BasePickupItem ammoItem in Enumerable.OrderBy<BasePickupItem, short>(matchingAmmo, (BasePickupItem t) => t.StackCount))
			{
				// Only an adopted stack can differ from the current type here, so the weapon
				// switches to it.
				if (!ammoItem.Id.Equals(weaponComponent.CurrentAmmoType.Id))
				{
					weaponComponent.CurrentAmmoType = ammoItem.Record<AmmoRecord>();
				}
				short ammoToLoad = (short)(weaponComponent.MaxAmmo - weaponComponent.CurrentAmmo);
				bool singleLoad;
				if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BSingleLoad", out singleLoad) && !ignoreOneClipReload)
				{
					ammoToLoad = 1;
				}
				// A larger stack is cut down and ends the pass. An equal or smaller stack is used
				// whole and queued for removal.
				if (ammoItem.StackCount > ammoToLoad)
				{
					ammoItem.StackCount -= ammoToLoad;
					weaponComponent.CurrentAmmo += ammoToLoad;
					break;
				}
				weaponComponent.CurrentAmmo += ammoItem.StackCount;
				emptiedItems.Add(ammoItem);
				if (singleLoad)
				{
					break;
				}
			}
			if (emptiedItems.Count == 0 && currentAmmo == weaponComponent.CurrentAmmo)
			{
				return false;
			}
			for (int k = 0; k < emptiedItems.Count; k++)
			{
				emptiedItems[k].Storage.Remove(emptiedItems[k], true);
			}
			return true;
		}

		/// <summary>
		/// True when a stack of the required ammo type matches the loaded type id, or when any
		/// fitting ammo exists while the weapon is empty.
		/// </summary>
		private static bool CanReloadWeaponFromAmmoSource(BasePickupItem weaponItem, ItemStorage ammoSource, bool ignoreOneClipReload = false)
		{
			WeaponComponent weaponComponent = weaponItem.Comp<WeaponComponent>();
			List<BasePickupItem> items = ammoSource.Items;
			for (int i = 0; i < items.Count; i++)
			{
				BasePickupItem basePickupItem = items[i];
				if (basePickupItem.Is<AmmoRecord>())
				{
					if (basePickupItem.Id.Equals(weaponComponent.CurrentAmmoType.Id) || weaponComponent.CurrentAmmo <= 0)
					{
						AmmoRecord ammoRecord = basePickupItem.Record<AmmoRecord>();
						if (weaponComponent.RequiredAmmoType.Equals(ammoRecord.AmmoType))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
