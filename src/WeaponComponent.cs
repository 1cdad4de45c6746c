/*
 * Holds the live state of a weapon over a WeaponRecord: magazine ammo, traits, selected ammo type
 * and fire mode. The records themselves are not saved. OnBeforeSave copies the ammo and fire mode
 * ids into cached strings, and OnAfterLoad looks the records up again from Data, so both hooks
 * must run around serialization. Damage, range, accuracy and scatter combine the weapon record,
 * the fire mode, trait values and the ammo chosen by OverridenAmmo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	public class WeaponComponent : PickupItemComponent, IBeforeSave, IAfterLoad
	{
		public WeaponComponent() { }

		public WeaponComponent(BasePickupItemRecord record)
		{
			// The record must be a WeaponRecord, because MaxAmmo reads it right away to fill the
			// magazine.
			_weaponRecord = record as WeaponRecord;
			_weaponId = record.Id;
			CurrentAmmo = MaxAmmo;
		}

		public void OnBeforeSave()
		{
			// CurrentAmmoType and CurrentFireMode must both be set before saving.
			_currentAmmoId = CurrentAmmoType.Id;
			_currentFireModeId = CurrentFireMode.Id;
		}

		public void OnAfterLoad()
		{
			_weaponRecord = Data.Items.GetSimpleRecord<WeaponRecord>(_weaponId);
            // A saved placeholder id is replaced by the weapon's default ammo, so the placeholder
            // does not persist as the real ammo type.
            if (_currentAmmoId == "placeholder_ammo")
            {
                _currentAmmoId = _weaponRecord.DefaultAmmoId;
            }
            CurrentAmmoType = Data.Items.GetSimpleRecord<AmmoRecord>(_currentAmmoId);
			// If the lookup by saved id gives null, the weapon's first listed fire mode is used
			// instead.
			CurrentFireMode = Data.Firemodes.GetRecord(_currentFireModeId, true) ?? Data.Firemodes.GetRecord(_weaponRecord.Firemodes[0], true);
		}

		[Save]
		public short CurrentAmmo { get; set; }

		[Save]
		public short LastReloadAmount { get; set; }

		[Save]
		public List<ItemTrait> Traits { get; set; } = new List<ItemTrait>();

		#region CacheVariablesForSave
		[Save] private string _weaponId;
		[Save] private string _currentAmmoId;
		[Save] private string _currentFireModeId;
		#endregion

		private WeaponRecord _weaponRecord;

		public bool RequireAmmo => string.IsNullOrEmpty( _weaponRecord.RequiredAmmo ) == false;
		public DmgInfo Damage
		{ 
			get
			{
				// Damage type and crit chance come from the effective ammo, and everything else
				// comes from the weapon record.
				var baseDmg = _weaponRecord.Damage;
				var ammo = OverridenAmmo;
				
				baseDmg.damage = ammo.DmgType;
				baseDmg.critChance = ammo.DmgCritChance;
				
				return baseDmg;
			} 
		}
		public FireModeRecord CurrentFireMode { get; set; }
		public AmmoRecord CurrentAmmoType { get; set; }

		public bool AllowAmmoPlaceholder { get; set; } = false;
		
		/// <summary>
		/// Starts at -999 so the first lookup never matches a real fire mode index.
		/// </summary>
		private int _cachedFiremodeIndex = -999;
		public AmmoRecord OverridenAmmo
		{
			get
			{
				// An empty magazine that requires ammo yields the placeholder ammo, but only when
				// AllowAmmoPlaceholder is set.
				if (RequireAmmo && CurrentAmmo == 0 && AllowAmmoPlaceholder)
				{
					return Data.Items.GetSimpleRecord<AmmoRecord>("placeholder_ammo", true);
				}
				// Override ammo is chosen per fire mode by its index in the weapon's Firemodes
				// list. The result is cached against that index, so the lookup runs again only
				// when the fire mode changes.
				var firemodeIndex = _weaponRecord.Firemodes.IndexOf(CurrentFireMode.Id);
				if (ItemInteractionSystem.HasOverrideAmmo(_weaponRecord, firemodeIndex))
				{
					if (_cachedFiremodeIndex == firemodeIndex)
					{
						return _cachedOverrideAmmo;
					}
					_cachedFiremodeIndex = firemodeIndex;
					_cachedOverrideAmmo = Data.Items.GetSimpleRecord<AmmoRecord>(_weaponRecord.OverrideAmmo[firemodeIndex]);
					return _cachedOverrideAmmo;
				}
				return CurrentAmmoType;
			}
		}
		private AmmoRecord _cachedOverrideAmmo;
		public float AmmoPercent => CurrentAmmo / (float)MaxAmmo;
		public bool NeedReload => RequireAmmo && CurrentAmmo < MaxAmmo;
		public int BulletCastsPerShot => OverridenAmmo.BulletCastsPerShot;
		public bool IsSelfcharging => ItemTraitSystem.TryGetValue(Traits, "BSelfcharging", out bool val);
		public bool Melee => _weaponRecord.IsMelee;
		public float Accuracy => CurrentFireMode.Accuracy + _weaponRecord.BonusAccuracy;
		public short MaxAmmo => (short)_weaponRecord.MagazineCapacity;
		public string RequiredAmmoType => _weaponRecord.RequiredAmmo;
		public float ScatterAngle => (CurrentFireMode.ScatterAngle + _weaponRecord.BonusScatterAngle) * OverridenAmmo.ScatterMult;
		public bool Suppressor => ItemTraitSystem.TryGetValue(Traits, "BSuppressor", out bool val);
		public int Range => GetRange();
		public float Falloff => _weaponRecord.Falloff;
		public int EffectiveRangeStarts
		{
			get
			{
				if (ItemTraitSystem.TryGetValue(Traits, "IEffRangeStarts", out int val))
				{
					return val;
				}
				return 0;
			}
		}
		public bool CanAttack
		{
			get
			{
				// A fire mode with AmmoPerShot 0, or a weapon that needs no ammo, can always
				// attack.
				var isSecondaryNotCreated = CurrentFireMode.AmmoPerShot > 0;
				if (!RequireAmmo || !isSecondaryNotCreated) return true;
				
				// Example: with AmmoPerShot 3 and 2 rounds left, attacking fails when all ammo is
				// required and succeeds otherwise.
				return CurrentFireMode.RequiredAllAmmoToShot 
				       ? CurrentAmmo >= CurrentFireMode.AmmoPerShot 
				       : CurrentAmmo > 0;
			}
		}
		public void SpendAmmo(int addedProjectiles = 0)
		{
			// Example: 2 rounds, 3 per shot and 1 added projectile give -2, which is floored at 0.
			CurrentAmmo = (short)Mathf.Max(CurrentAmmo - CurrentFireMode.AmmoPerShot - addedProjectiles, 0);
		}

		public WeaponRecord WeaponRecord => _weaponRecord;

		/// <summary>
		/// The int Random.Range excludes its upper bound, hence the +1 to allow a full magazine;
		/// the minimum is capped at capacity so the range never inverts.
		/// </summary>
		public void RandomizeCapacity() => CurrentAmmo = (short)UnityEngine.Random.Range(Mathf.Min(_weaponRecord.MinRandomAmmoCount, _weaponRecord.MagazineCapacity), _weaponRecord.MagazineCapacity + 1);

		private int GetRange()
		{
			// Example: base 10, ammo bonus 2, IEffRangeStarts 3 and IAddedEffectiveRange 1 give
			// 16.
			var initialRange = _weaponRecord.Range;
			initialRange += OverridenAmmo.RangeBonus;
			initialRange += EffectiveRangeStarts;
			if (ItemTraitSystem.TryGetValue(Traits, "IAddedEffectiveRange", out int val))
			{
				initialRange += val;
			}
			return initialRange;
		}
	}
}
