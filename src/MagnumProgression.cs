/*
 * Holds the player's purchased Magnum perk ids and the list of department objects, and derives
 * every spaceship parameter from them. ModifyWithParameter starts from the default table and
 * applies each purchased perk's modifiers in purchase order, and the long list of properties are
 * thin views over it, recomputed on every read. AddPerk records a purchase and, unless silent,
 * notifies listeners, departments and the spaceship visual. CanUpgradePerk checks price and tree
 * adjacency. Departments are created through the DepartmentFactory from state, either by
 * InitDepartments or, for records missing from a save, by OnAfterLoad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class MagnumProgression : IAfterLoad, IWrapTypeOnSave
    {
        /// <summary>
        /// Kept in purchase order; that order matters because Multiply modifiers scale the running
        /// total built by earlier perks.
        /// </summary>
        [Save] private List<string> _purchasedPerks = new List<string>();

        /// <summary>
        /// Saved together with the perk ids; entries restored from a save rely on their own
        /// OnAfterLoad to rebuild Record.
        /// </summary>
        [Save] private List<MagnumDepartment> _departments = new List<MagnumDepartment>();

        [InjectState] private readonly State _state;

        public event Action PerksUpdated;

        /// <summary>
        /// Exposes the list as IEnumerable so callers read it without a List reference.
        /// </summary>
        public IEnumerable<MagnumDepartment> Departments => _departments;

        /// <summary>
        /// Each Has... flag is true when the summed parameter value is above zero, so a perk can
        /// unlock a department by adding a positive amount.
        /// </summary>
        public bool HasNewsAnalyticsDepartment => ModifyWithParameter(MagnumParameter.NewsAnalyticsDepartment) > 0;
        
        /// <summary>
        /// Integer views truncate the float sum toward zero, so 2.9 becomes 2.
        /// </summary>
        public int NewsAnalyticsDepartmentSkillCountBonus => (int)ModifyWithParameter(MagnumParameter.NDSkillChargeBonus);

        public float NewsAnalyticsDepartmentCooldownBonus => ModifyWithParameter(MagnumParameter.NDCooldownTimeReduce);

        public float NewsAnalyticsDepartmentRewardPoints => ModifyWithParameter(MagnumParameter.NDRewardPointPerFloor);

        public float NewsAnalyticsDepartmentReputationBonus => ModifyWithParameter(MagnumParameter.NDReputationBonus);

        public bool HasHyperWaveScanDepartment => ModifyWithParameter(MagnumParameter.HyperWaveScannerDepartment) > 0;

        public int HyperWaveScanFloorBonus => (int)ModifyWithParameter(MagnumParameter.HWSCScanFloorBonus);

        public int HyperWaveEnemyFloorBonus => (int)ModifyWithParameter(MagnumParameter.HWSCEnemyFloorBonus);

        public int HyperWaveItemDropBonus => (int)ModifyWithParameter(MagnumParameter.HWSCItemDropScanFloorBonus);
        
        public int HyperWaveTechLevelBonus => (int)ModifyWithParameter(MagnumParameter.HWSCItemLevelDropBonus);

        public bool HasWeaponStationDepartment => ModifyWithParameter(MagnumParameter.WeaponStationDepartment) > 0;

        public float WeaponStationUpgradeSpeed => ModifyWithParameter(MagnumParameter.WPSTWeaponUpgradeSpeed);

        public float WeaponStationCostReduce => ModifyWithParameter(MagnumParameter.WPSTUpgradeWeaponCostReduce);

        public int WeaponStationMoreWeapon => (int)ModifyWithParameter(MagnumParameter.WPSTUpgradeMoreWeapon);

        public float WeaponStationAdditGradeUpgrade => ModifyWithParameter(MagnumParameter.WPSTAdditGradeUpgrade);

        public float WeaponStationMaxLevelLimit => ModifyWithParameter(MagnumParameter.WPSTMaxLevelLimit);

        public bool HasArmorStationDepartment => ModifyWithParameter(MagnumParameter.ArmorStationDepartment) > 0;

        public int ArmorStationMoreArmors => (int)ModifyWithParameter(MagnumParameter.ARMSTUpgradeMoreArmors);

        public float ArmorStationUpgradeSpeed => ModifyWithParameter(MagnumParameter.ARMSTUpgradeSpeed);

        public float ArmorStationUpgradeCostReduce => ModifyWithParameter(MagnumParameter.ARMSTUpgradeArmorCostReduce);

        public float ArmorStationAdditGradeUpgraded => ModifyWithParameter(MagnumParameter.ARMSTAdditGrade);

        public float ArmorStationMaxLevelLimit => ModifyWithParameter(MagnumParameter.ARMSTMaxLevelLimit);

        public bool HasProdlineDepartment => ModifyWithParameter(MagnumParameter.ProdlineDepartment) > 0;

        public float ProdlineProduceSpeedBonus => ModifyWithParameter(MagnumParameter.PRLNProduceSpeed);

        public float ProdlineSlotsCount => ModifyWithParameter(MagnumParameter.PRLNItemSlotCount);

        public float ProdlineQueueCount => ModifyWithParameter(MagnumParameter.PRLNQueueSlotCount);

        public bool HasPurgeBrigadeDepartment => ModifyWithParameter(MagnumParameter.PurgeBrigadeDepartment) > 0;
        
        public float PurgeBrigadeResourcesBonus => ModifyWithParameter(MagnumParameter.PUBGBonusResources);

        public float PurgeBrigadeFoodMedsBonus => ModifyWithParameter(MagnumParameter.PUBGBonusFoodMeds);

        public float PurgeBrigadeAmmoGrenadesBonus => ModifyWithParameter(MagnumParameter.PUBGBonusAmmoGrenades);

        public float PurgeBrigadeArmorWeaponBonus => ModifyWithParameter(MagnumParameter.PUBGBonusArmorWeapons);

        public bool HasStoreConstructorDepartment => ModifyWithParameter(MagnumParameter.StoreConstructorDepartment) > 0;

        public float StoreConstructorDisassemblySpeed => ModifyWithParameter(MagnumParameter.STCONDisassemblyItemsSpeed);

        public float StoreConstructorMoreComps => ModifyWithParameter(MagnumParameter.STCONMoreCompsOnDisassembly);

        public float StoreConstructorCompOnDisassembly => ModifyWithParameter(MagnumParameter.STCONAdditMDCompOnDisassembly);

        public bool HasGenomeEditorDepartment => ModifyWithParameter(MagnumParameter.GenomeEditorDepartment) > 0;

        public int GenomeEditorOperatorsToUpgrade => (int)ModifyWithParameter(MagnumParameter.GNEDOperatorsToUpgrade);

        public float GenomeEditorUpgradeSpeed => ModifyWithParameter(MagnumParameter.GNEDOperatorUpgradeSpeed);

        public bool HasMemoryDefragDepartment => ModifyWithParameter(MagnumParameter.MemdefragDepartment) > 0;
        
        public int MemoryDefragClassesToUpgrade => (int)ModifyWithParameter(MagnumParameter.MEMDFfClassesToModify);

        public float MemoryDefragUpgradeSpeed => ModifyWithParameter(MagnumParameter.MEMDFClassUpgradeSpeed);

        public float MemoryDefragPerksUpgradeLimit => ModifyWithParameter(MagnumParameter.MEMDFPerkCountToSwitch);

        public bool HasBattleExpCondDepartment => ModifyWithParameter(MagnumParameter.BattleExpCondDepartment) > 0;

        public float BattleExpCondRankLimit => ModifyWithParameter(MagnumParameter.BTEXCRankUpgradeLimit);

        public float BattleExpCondKillCountToUpgrade => ModifyWithParameter(MagnumParameter.BTEXCKillCountToUpgrade);

        public bool HasTrainingCenterDepartment => ModifyWithParameter(MagnumParameter.TrainingCenterDepartment) > 0;

        public int TrainingCenterOperatorsLimit => (int)ModifyWithParameter(MagnumParameter.TRCNOperatorsCountLimit);

        public float TrainingCenterPerkLevelLimit => ModifyWithParameter(MagnumParameter.TRCNPerkUpgradeLevel);

        public bool HasAutonomCapsuleDepartment => ModifyWithParameter(MagnumParameter.AutonomCapsuleDepartment) > 0;

        public int AutonomousCapsuleInventorySize
            => (int)ModifyWithParameter(MagnumParameter.AUCAPCapsuleInventorySize);

        public int AutonomousCapsuleRestoreSpeed => (int)ModifyWithParameter(MagnumParameter.AUCAPCapsuleRestoreSpeed);

        public int AutonomousCapsuleChargesCount => (int)ModifyWithParameter(MagnumParameter.AUCAPChargesCount);

        public bool HasCargoShuttleDepartment => ModifyWithParameter(MagnumParameter.CargoShuttleDepartment) > 0;

        public float CargoShuttleBonusSize => ModifyWithParameter(MagnumParameter.CGSHSTShuttleInventorySize);

        public bool HasTradeShuttleDepartment => ModifyWithParameter(MagnumParameter.TradeShuttleDepartment) > 0;

        public float TradeShuttleMoveSpeed => ModifyWithParameter(MagnumParameter.TRDSHShuttleMoveSpeed);

        public int TradeShuttleValueOfItems => (int)ModifyWithParameter(MagnumParameter.TRDSHValueOfShuttleItems);

        public float TradeShuttleRestoreSpeed => ModifyWithParameter(MagnumParameter.TRDSHShuttleRestoreSpeed);

        public bool HasAugmentationsDepartment => ModifyWithParameter(MagnumParameter.AugmentStationDepartment) > 0;

        public bool AugStationNoHealthDebuff => ModifyWithParameter(MagnumParameter.AGSTNoHealthDebuff) > 0;

        public bool AugStationQuasiAugsAllowed => ModifyWithParameter(MagnumParameter.AGSTQuasiAugs) > 0;

        public float AugStationImplantGainChance => ModifyWithParameter(MagnumParameter.AGSTImplantGainChanceOnAmp);

        public bool AugStationDropAugsOnAmp => ModifyWithParameter(MagnumParameter.AGSTDropAugsOnAmp) > 0;

        public bool HasProxyCompanyDepartment => ModifyWithParameter(MagnumParameter.ProxyCorpDepartment) > 0;

        public bool ProxyCompanyChangeType => ModifyWithParameter(MagnumParameter.PRCOChangeFactionType) > 0;

        public float ProxyCompanyProduceSpeed => ModifyWithParameter(MagnumParameter.PRCOStationProduceSpeedPercent);

        public float ProxyCompanyPostMissionBonusMult => ModifyWithParameter(MagnumParameter.PRCOPostMissionBonusMult);

        public bool ProxyCompanyAllySquad => ModifyWithParameter(MagnumParameter.PRCOAllySquad) > 0;

        public int BramEngTimeLimit => (int)ModifyWithParameter(MagnumParameter.BRENGTimeLimit);
        
        public float BramEngCooldownDuration => ModifyWithParameter(MagnumParameter.BRENGCooldownDuration);
        
        public int BramEngPortalRadius => (int)ModifyWithParameter(MagnumParameter.BRENGPortalRadius);
        
        public int BramEngStartStage => (int)ModifyWithParameter(MagnumParameter.BRENGStartStage);

        /// <summary>
        /// Appends one department per record flagged IsDepartment without checking _departments, so
        /// each call adds another full set.
        /// </summary>
        public void InitDepartments()
        {
            var departmentFactory = _state.Get<DepartmentFactory>();
            foreach (var departmentRecord in Data.MagnumPerks.Records)
            {
                if (!departmentRecord.IsDepartment)
                {
                    continue;
                }

                _departments.Add(departmentFactory.Create(departmentRecord.Id));
            }
        }

        public void OnAfterLoad()
        {
            var departmentFactory = _state.Get<DepartmentFactory>();
            foreach (var departmentRecord in Data.MagnumPerks.Records)
            {
                if (!departmentRecord.IsDepartment)
                {
                    continue;
                }

                // GetDepartment reads each department's Record, so departments loaded from the
                // save need their own OnAfterLoad to have run before this method.
                var department = GetDepartment(departmentRecord.Id);
                if (department == null)
                {
                    // Covers department records that have no entry in the saved list; they are
                    // built fresh by the factory.
                    _departments.Add(departmentFactory.Create(departmentRecord.Id));
                }
                else
                {
                    // Departments that came from the save are kept and passed to _state.Resolve
                    // rather than replaced, so their saved _departmentId and state stay as loaded.
                    _state.Resolve(department);
                }
            }
        }

        /// <summary>
        /// Returns the first department assignable to T, subclasses included, or null when none
        /// matches.
        /// </summary>
        public T GetDepartment<T>() where T : MagnumDepartment
        {
            foreach (var department in _departments)
            {
                if (department is T treatment)
                {
                    return treatment;
                }
            }

            return null;
        }

        public MagnumDepartment GetDepartment(string departmentId)
        {
            foreach (var department in _departments)
            {
                // Uses string Equals, so the id match is exact and case-sensitive; null when no
                // department has that id.
                if (department.Record.Id.Equals(departmentId))
                {
                    return department;
                }
            }

            return null;
        }

        public void AddPerk(string id, bool silent = false)
        {
            // Buying an already owned perk does nothing, so the list never holds duplicates and no
            // notifications fire twice.
            if (IsPerkPurchased(id))
            {
                return;
            }

            _purchasedPerks.Add(id);
            // A silent add only records the id: no event, no department callbacks and no visual
            // refresh.
            if (!silent)
            {
                PerksUpdated?.Invoke();
                foreach (var department in _departments)
                {
                    department.OnPerksUpdated();
                }
                
                // The null-conditional skips the refresh when the state holds no Spaceship.
                _state.Get<Spaceship>()?.RefreshVisual(this);
            }
        }

        public bool IsPerkPurchased(string id)
        {
            return _purchasedPerks.Contains(id);
        }

        public bool CanUpgradePerk(string id, bool skipSkillsCheck = false)
        {
            var record = Data.MagnumPerks.GetRecord(id);
            var cargo = _state.Get<MagnumCargo>();
            var mercenaries = _state.Get<Mercenaries>();
            // Owned or disabled perks are never upgradable, whatever the price or tree position.
            if (IsPerkPurchased(id) || !record.Enabled)
            {
                return false;
            }

            // For each price entry the code counts how often that same entry appears in the price
            // list and requires at least that many available, so a price of A, A, B needs two A
            // and one B.
            foreach (var price in record.UpgradePrice)
            {
                int similarRequiredItemsCount = 0;
                foreach (var requiredItem in record.UpgradePrice)
                {
                    if (price == requiredItem)
                    {
                        similarRequiredItemsCount++;
                    }
                }

                // skipSkillsCheck bypasses the whole price check; availability is counted across
                // both mercenaries and cargo.
                if (!skipSkillsCheck && ItemInteractionSystem.Count(mercenaries, cargo, price) < similarRequiredItemsCount)
                {
                    return false;
                }
            }

            // A perk touching any owned parent or owned child in the tree is upgradable, so buying
            // can extend in either direction.
            foreach (var parentId in record.Parents) // Upgradable if some parents purchased
            {
                if (IsPerkPurchased(parentId))
                {
                    return true;
                }
            }

            foreach (var childId in record.Childs) // Upgradable if some childs purchased
            {
                if (IsPerkPurchased(childId))
                {
                    return true;
                }
            }

            // With no owned neighbours, only root perks, those without parents, are upgradable.
            return record.Parents.Count == 0; // Upgradable if don't have parents
        }

        /// <summary>
        /// Example: default 10, then a perk with Add 2 and a later perk with Multiply 1.5 gives 12
        /// then 18; the reverse purchase order gives 15 then 17.
        /// </summary>
        public float ModifyWithParameter(MagnumParameter spaceshipParameter)
        {
            float result = 0.0f;
            // Starts from the value in Data.MagnumDefaultValues for this parameter.
            Data.MagnumDefaultValues.TryGetValue(spaceshipParameter, out result);
            foreach (var perkId in _purchasedPerks)
            {
                var spaceshipPerk = Data.MagnumPerks.GetRecord(perkId);
                // Ids without a record in Data.MagnumPerks are skipped rather than failing the
                // whole sum.
                if (spaceshipPerk == null)
                {
                    continue;
                }

                var modifiers = spaceshipPerk.Modifiers;
                for (var index = 0; index < modifiers.Count; index++)
                {
                    // Each modifier receives the running result as its base, which is what makes
                    // Multiply depend on the perks applied before it.
                    result += modifiers[index].ModifyParameter(spaceshipParameter, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the hyperwave scanner and autonomous capsule departments by type and clears
        /// their per-mission counters.
        /// </summary>
        public void ResetDepartmentsForMissionStart()
        {
            GetDepartment<HyperwaveScannerDepartment>().ResetScannedFloorsCount();
            GetDepartment<AutonomousCapsuleDepartment>().ResetStationsWithCapsule();
        }
    }
}
