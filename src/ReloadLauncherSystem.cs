/*
 * Checks and performs grenade launcher reloads. Grenades move out of item stacks into the weapon's
 * CurrentAmmo, and one id per grenade is added to LauncherComponent.LoadedGrenadesIds, so both
 * stay in step. One overload pair works on a single grenade item; the other scans a list of
 * storages and uses vest storages before any others. The BSingleLoad trait limits a reload to one
 * grenade unless ignoreOneClipReload is set. AllowedGrenadeIds, when not null, restricts which
 * grenade ids fit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
	public static class ReloadLauncherSystem
	{
		/// <summary>
		/// Checks one specific grenade item. Both items must be unlocked, and the weapon must be
		/// the inventory's current weapon when an inventory is given. The launcher must also be
		/// unbroken, need a reload and accept this grenade id.
		/// </summary>
		public static bool CanReload(Inventory inventoryController, BasePickupItem weapon, BasePickupItem grenade)
		{
			if (!weapon.Is<WeaponRecord>() || !grenade.Is<GrenadeRecord>() || weapon.Locked || grenade.Locked)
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
			return weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher && (weaponRecord.AllowedGrenadeIds == null || weaponRecord.AllowedGrenadeIds.Contains(grenade.Id)) && !breakableItemComponent.IsBroken && weaponComponent.NeedReload;
		}

		/// <summary>
		/// The launcher class is checked per storage in CanReloadWeaponFromStorage. A self-charging
		/// weapon passes without any grenades present.
		/// </summary>
		public static bool CanReload(Inventory inventoryController, BasePickupItem weapon, List<ItemStorage> grenadeSource)
		{
			WeaponComponent weaponComponent = ((weapon != null) ? weapon.Comp<WeaponComponent>() : null);
			BreakableItemComponent breakableItemComponent = ((weapon != null) ? weapon.Comp<BreakableItemComponent>() : null);
			if (weaponComponent == null || !weaponComponent.RequireAmmo || breakableItemComponent.IsBroken || weaponComponent.CurrentAmmo == weaponComponent.MaxAmmo)
			{
				return false;
			}
			if (inventoryController != null && !weapon.Equals(inventoryController.CurrentWeapon))
			{
				return false;
			}
			if (weaponComponent.IsSelfcharging)
			{
				return true;
			}
			for (int i = 0; i < grenadeSource.Count; i++)
			{
				if (ReloadLauncherSystem.CanReloadWeaponFromStorage(weapon, grenadeSource[i]))
				{
					return true;
				}
			}
			return false;
		}

		private static bool CanReloadWeaponFromStorage(BasePickupItem weaponItem, ItemStorage grenadeSource)
		{
			WeaponRecord weaponRecord = weaponItem.Record<WeaponRecord>();
			List<BasePickupItem> items = grenadeSource.Items;
			if (weaponRecord.WeaponClass != WeaponClass.GrenadeLauncher)
			{
				return false;
			}
			for (int i = 0; i < items.Count; i++)
			{
				BasePickupItem basePickupItem = items[i];
				if (basePickupItem.Is<GrenadeRecord>() && (weaponRecord.AllowedGrenadeIds == null || weaponRecord.AllowedGrenadeIds.Contains(basePickupItem.Id)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Loads from one grenade stack. Example: MaxAmmo 6 and CurrentAmmo 2 leave 4 to load. A
		/// stack of 10 drops to 6, while a stack of 3, or of exactly 4, is used up, removed from
		/// its storage and reported through emptyAfterMerge.
		/// </summary>
		public static void Reload(BasePickupItem weapon, BasePickupItem grenade, ref bool emptyAfterMerge, bool ignoreOneClipReload = false)
		{
			emptyAfterMerge = false;
			if (!weapon.Is<WeaponRecord>() || !grenade.Is<GrenadeRecord>())
			{
				return;
			}
			WeaponComponent weaponComponent = weapon.Comp<WeaponComponent>();
			LauncherComponent launcherComponent = weapon.Comp<LauncherComponent>();
			BreakableItemComponent breakableItemComponent = weapon.Comp<BreakableItemComponent>();
			WeaponRecord weaponRecord = weapon.Record<WeaponRecord>();
			if (!weaponComponent.NeedReload || breakableItemComponent.IsBroken || weaponRecord.WeaponClass != WeaponClass.GrenadeLauncher)
			{
				return;
			}
			if (weaponRecord.AllowedGrenadeIds != null && !weaponRecord.AllowedGrenadeIds.Contains(grenade.Id))
			{
				return;
			}
			short ammoToLoad = (short)(weaponComponent.MaxAmmo - weaponComponent.CurrentAmmo);
			bool singleLoad;
			// When TryGetValue finds BSingleLoad, the load is cut to one grenade.
			if (ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BSingleLoad", out singleLoad) && !ignoreOneClipReload)
			{
				ammoToLoad = 1;
			}
			if (grenade.StackCount > ammoToLoad)
			{
				grenade.StackCount -= ammoToLoad;
				weaponComponent.CurrentAmmo += ammoToLoad;
				for (int i = 0; i < (int)ammoToLoad; i++)
				{
					launcherComponent.LoadedGrenadesIds.Add(grenade.Id);
				}
				return;
			}
			weaponComponent.CurrentAmmo += grenade.StackCount;
			for (int j = 0; j < (int)grenade.StackCount; j++)
			{
				launcherComponent.LoadedGrenadesIds.Add(grenade.Id);
			}
			grenade.StackCount = 0;
			ItemStorage storage = grenade.Storage;
			if (storage != null)
			{
				storage.Remove(grenade, true);
			}
			emptyAfterMerge = true;
		}

		/// <summary>
		/// Vest storages are drained first, and wasReloadedFromVest reports whether any of them
		/// supplied grenades. Each scan stops once the weapon is full, or after the first storage
		/// that loaded anything when single loading applies.
		/// </summary>
		public static void Reload(BasePickupItem weapon, List<ItemStorage> grenadeSource, out bool wasReloadedFromVest, bool ignoreOneClipReload = false)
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
			foreach (ItemStorage itemStorage in grenadeSource)
			{
				if (itemStorage.Source == ItemStorageSource.Vest && ReloadLauncherSystem.ReloadWeaponFromAmmoSource(weapon, itemStorage, ignoreOneClipReload))
				{
					wasReloadedFromVest = true;
					if (weaponComponent.CurrentAmmo == weaponComponent.MaxAmmo || (singleLoad && !ignoreOneClipReload))
					{
						return;
					}
				}
			}
			foreach (ItemStorage otherStorage in grenadeSource)
			{
				if (otherStorage.Source != ItemStorageSource.Vest && ReloadLauncherSystem.ReloadWeaponFromAmmoSource(weapon, otherStorage, ignoreOneClipReload) && (weaponComponent.CurrentAmmo == weaponComponent.MaxAmmo || (singleLoad && !ignoreOneClipReload)))
				{
					return;
				}
			}
		}

		/// <summary>
		/// Returns true when CurrentAmmo changed.
		/// </summary>
		private static bool ReloadWeaponFromAmmoSource(BasePickupItem weaponItem, ItemStorage grenadeSource, bool ignoreOneClipReload = false)
		{
			WeaponComponent weaponComponent = weaponItem.Comp<WeaponComponent>();
			LauncherComponent launcherComponent = weaponItem.Comp<LauncherComponent>();
			WeaponRecord weaponRecord = weaponItem.Record<WeaponRecord>();
			short currentAmmo = weaponComponent.CurrentAmmo;
			bool singleLoad = ItemTraitSystem.TryGetValue<bool>(weaponComponent.Traits, "BSingleLoad", out var _) && !ignoreOneClipReload;
			// Single loading takes one grenade; otherwise the need is the free capacity, so a full
			// launcher returns false at once.
			int remaining = (singleLoad ? 1 : ((int)weaponComponent.MaxAmmo - (int)weaponComponent.CurrentAmmo));
			if (remaining <= 0)
			{
				return false;
			}
			List<BasePickupItem> items = grenadeSource.Items;
			// Walking backwards keeps the unvisited indices valid should removing an emptied stack
			// shrink this same list.
			for (int i = items.Count - 1; i >= 0; i--)
			{
				BasePickupItem basePickupItem = items[i];
				if (basePickupItem.Is<GrenadeRecord>() && (weaponRecord.AllowedGrenadeIds == null || weaponRecord.AllowedGrenadeIds.Contains(basePickupItem.Id)))
				{
					// Takes the smaller of the stack and the remaining need. Example: a need of 4
					// meets a stack of 1 and then, further back, a stack of 5. The 1 is taken,
					// then 3 from the second stack, which keeps 2.
					short loadCount = (short)Mathf.Min((int)basePickupItem.StackCount, remaining);
					basePickupItem.StackCount -= loadCount;
					weaponComponent.CurrentAmmo += loadCount;
					remaining -= (int)loadCount;
					for (int j = 0; j < (int)loadCount; j++)
					{
						launcherComponent.LoadedGrenadesIds.Add(basePickupItem.Id);
					}
					if (basePickupItem.StackCount == 0)
					{
						ItemStorage storage = basePickupItem.Storage;
						if (storage != null)
						{
							storage.Remove(basePickupItem, true);
						}
					}
					if (singleLoad || remaining == 0)
					{
						break;
					}
				}
			}
			return currentAmmo != weaponComponent.CurrentAmmo;
		}
	}
}
