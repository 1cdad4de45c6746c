/*
 * Creates, equips, tracks and removes the creatures of a dungeon level: the player comes from a
 * mercenary profile, and monsters come from mob class and body type records scaled by the
 * difficulty preset. Spawning builds the CreatureData and gives it a unique id, bare-hand and
 * arm-stump slots, augmentations, implants, equipment and ammo. It then queues one turn-controller
 * entry per action point and adds the monster to Creatures.Monsters. Killing a monster moves it
 * from Monsters into MonstersToRelease with a delay, and a per-frame update destroys it once that
 * delay runs out. Helpers keep map-cell flags, look angle, starvation and player spawn points in
 * step with creature state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
	public static class CreatureSystem
	{
		/// <summary>
		/// Clears monsterList, then adds each monster from creatures.Monsters whose id appears in
		/// ids, in the order of the Monsters list. Duplicate ids add nothing extra. The player is
		/// never added because only Monsters is searched.
		/// </summary>
		public static void FillCreaturesByUniqueIds(List<int> ids, List<Creature> monsterList, Creatures creatures)
		{
			monsterList.Clear();
			foreach (var monster in creatures.Monsters)
			{
				if (ids.Contains(monster.CreatureData.UniqueId))
				{
					monsterList.Add(monster);
				}
			}
		}

		/// <summary>
		/// Returns the first monster with the given id, or null. The player, whose id is 0, is not
		/// searched.
		/// </summary>
		public static Creature GetCreatureByUniqueId(int uniqueId, Creatures creatures)
		{
			foreach (var monster in creatures.Monsters)
			{
				if (monster.CreatureData.UniqueId == uniqueId)
				{
					return monster;
				}
			}

			return null;
		}


		/// <summary>
		/// The elevator and ladder found by GetPlayerSpawnPos are discarded here;
		/// SpawnPlayerCutscene looks them up again to play the exit. playerSpawn stays as passed in
		/// when no matching transition object exists.
		/// </summary>
		public static void SpawnPlayer(Mercenary mercenary, Creatures creatures, TurnController turnController, GameCamera gameCamera,
			EnvironmentManager environmentManager, MapGrid mapGrid, MapObstacles mapObstacles, InputMapData inputMapData, CellPosition playerSpawn)
		{
			var mercenaryProfile = Data.MercenaryProfiles.GetRecord(mercenary.ProfileId);

			GetPlayerSpawnPos(mapObstacles, inputMapData, ref playerSpawn, out var elevator, out var ladder);

			var player = SingletonMonoBehaviour<CreatureFactory>.Instance.CreatePlayer(mercenary, mercenaryProfile, playerSpawn);
			creatures.Player = player;
			// The player always gets id 0; monsters take theirs from raidMetadata.NextIdCounter.
			creatures.Player.CreatureData.UniqueId = 0;

			// The player is inserted at the front of the turn order once per possible action
			// point, so it acts before contenders added later with AddContender.
			var maxActionPoints = MoveSystem.GetMaxPossibleActionPoints(creatures.Player.CreatureData);
			for (var i = 0; i < maxActionPoints; i++)
			{
				turnController.InsertFirstContender(creatures.Player);
			}

			// The environment is chosen from the cell the player ends up on, which is why this
			// follows the spawn position lookup.
			var cell = mapGrid.GetCell(creatures.Player.CreatureData.Position);
			environmentManager.Initialize(cell.environmentIndex);

			// The camera is refreshed, attached to the player transform and only then given its
			// default zoom.
			gameCamera.GetComponent<GraphicChangedTracker>().ManualRefresh();
			gameCamera.Configure(creatures.Player.transform);
			gameCamera.SetDefaultZoom();
			creatures.Player.Creature3dView.RefreshItemsRender(false);
			SetBareHandSlot(creatures.Player.CreatureData);
			SetArmStumpSlot(creatures.Player.CreatureData);


		}

		/// <summary>
		/// The data position is always written. The transform moves only when updateTransform is
		/// true, which lets a caller change the logical cell without snapping the visual.
		/// </summary>
		public static void UpdatePosition(MapRenderer mapRenderer, Creature creature, CellPosition position, bool updateTransform = true)
		{
			creature.CreatureData.Position = position;
			if (updateTransform)
			{
				creature.transform.position = mapRenderer.GetCreatureWorldPos(position);
			}
		}
		
		/// <summary>
		/// LookAngle = global LosLookAngle × weapon FovLookAngleMult × (1 + fov modifier). The
		/// weapon factor is 1 with no current weapon. Example: 90 × 1.2 × (1 + 0.1) = 118.8.
		/// </summary>
		public static void UpdateLookAngle(Creature creature)
		{
			var weaponClassRecord = creature.CreatureData.Inventory.CurrentWeapon?.Record<WeaponRecord>();
			var fovBonus = weaponClassRecord == null ? 1f : weaponClassRecord.FovLookAngleMult;
			creature.CreatureData.LookAngle = Data.Global.LosLookAngle * fovBonus * (1 + creature.CreatureData.GetFovModifier());
		}
		
		/// <summary>
		/// Starts from the player's current position. If no matching elevator or ladder exists (for
		/// example, a spaceship transition), nothing happens and the player is not moved. Both
		/// branches do the same steps and differ only in which object plays the exit.
		/// </summary>
		public static void SpawnPlayerCutscene(Creatures creatures, MapObstacles mapObstacles, MapRenderer mapRenderer, GameCamera gameCamera, InputMapData inputMapData)
		{
			var pos = creatures.Player.CreatureData.Position;

			GetPlayerSpawnPos(mapObstacles, inputMapData, ref pos, out InteractElevator elevator, out InterfloorLadder ladder);
			
			if (elevator != null)
			{
				UpdatePosition(mapRenderer, creatures.Player, pos);
				gameCamera.CenterOnFollowTarget();
				creatures.Player.ChangeDirection(Direction.Down, true);
				creatures.Player.ResetActionPointsProcessed();
				elevator.DoPlayerOut();
			}
			else if (ladder != null)
			{
				UpdatePosition(mapRenderer, creatures.Player, pos);
				gameCamera.CenterOnFollowTarget();
				creatures.Player.ChangeDirection(Direction.Down, true);
				creatures.Player.ResetActionPointsProcessed();
				ladder.DoPlayerOut();
			}
		}

		/// <summary>
		/// Walks the Gender values in declaration order and returns the first candidate tag whose
		/// "monster.&lt;tag&gt;.name" key exists. For None the candidate is class_faction, else
		/// class. For any other gender it is class_faction_gender, else class_gender. Example with
		/// class "a", faction "b", gender Male: it checks "monster.a_b_male.name"; if that is
		/// missing, the candidate becomes "a_male" and is checked in turn.
		/// </summary>
		public static string GetValidMobNameLocTag(string mobClassId, string factionId)
		{
			foreach (Gender gender in Enum.GetValues(typeof(Gender)))
			{
				String locTag;
				if (gender == Gender.None)
				{
					locTag = (Localization.HasKey("monster." + mobClassId + "_" + factionId + ".name")) ? mobClassId + "_" + factionId : mobClassId;
				}
				else
				{
					String genderString = gender.ToString().ToLower();
					locTag = (Localization.HasKey("monster." + mobClassId + "_" + factionId + "_" + genderString + ".name")) ? mobClassId + "_" + factionId + "_" + genderString : mobClassId + "_"  + genderString;
				}
				
				if (Localization.HasKey("monster." + locTag + ".name")) {
					return locTag;
				}
			}
			// This fallback is returned without checking that a key exists for it.
			return mobClassId; //if none found just return the mobClass Id, which should be filled with something
		}

		/// <summary>
		/// One monster per map metadata entry: no group, with equipment, default action points, not
		/// a leader, and baseTechLevel as the tech limit.
		/// </summary>
		public static void SpawnMonsters(PerkFactory perkFactory, Difficulty difficulty, Creatures creatures, RaidMetadata raidMetadata, TurnController turn, MapMetadata mapMetadata, string factionEquipmentId, int baseTechLevel)
		{
			foreach (var monster in mapMetadata.Monsters)
			{
				SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turn, monster.Id, monster.Position, -1, true, -1, false, baseTechLevel, -1, null, "", "", factionEquipmentId);
			}
		}

		/// <summary>
		/// Builds a fresh CreatureData with the dead creature's identity, appearance, position and
		/// look angle. The old maximum health becomes the base health. Perks start empty.
		/// </summary>
		public static CreatureData GenerateCorpse(Creature killedMonster)
		{
			var creatureData = new CreatureData
			{
				UniqueId = killedMonster.CreatureData.UniqueId,
				ActorId = killedMonster.CreatureData.ActorId,
				BodyTypeId = killedMonster.CreatureData.BodyTypeId,
				CreatureClass = killedMonster.CreatureData.CreatureClass,
				LocalizationId = killedMonster.CreatureData.LocalizationId,
				VoiceBank = killedMonster.CreatureData.VoiceBank,
				MobClassId = killedMonster.CreatureData.MobClassId,
				FactionId = killedMonster.CreatureData.FactionId,
				Position = killedMonster.CreatureData.Position,
				LookAngle = killedMonster.CreatureData.LookAngle,
				Gender = killedMonster.CreatureData.Gender,
				SkinIndex = killedMonster.CreatureData.SkinIndex,
				HairType = killedMonster.CreatureData.HairType,
				HairColorHex = killedMonster.CreatureData.HairColorHex,
				BaseHealth = killedMonster.CreatureData.Health.MaxValue
			};
			// The health object is built from BaseHealth, so it must come after the initializer
			// sets it.
			creatureData.Health = new HealthInfo(creatureData.BaseHealth);
			creatureData.BaseActionPoints = killedMonster.CreatureData.BaseActionPoints;
			creatureData.Inventory = killedMonster.CloneInventoryForCorpse();
			creatureData.EffectsController = killedMonster.CreatureData.EffectsController;
			creatureData.ResistSheet = killedMonster.CreatureData.ResistSheet;
			
			// A new dictionary with each slot value cloned, so wound slot changes on the corpse
			// and on the killed creature do not share slot objects. AugmentationMap gets a new
			// dictionary but keeps the same values.
			creatureData.WoundSlotMap = killedMonster.CreatureData.WoundSlotMap.ToDictionary(
				kvp => kvp.Key,
				kvp => kvp.Value.Clone()
			);
			creatureData.AugmentationMap = killedMonster.CreatureData.AugmentationMap.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			creatureData.Immunity = new List<string>(killedMonster.CreatureData.Immunity);
			creatureData.Perks = new List<Perk>();
			return creatureData;
		}
		
		/// <summary>
		/// Builds stats for one monster from a mob class and one of its body types, with no id,
		/// equipment or augmentations. The body type is picked at random even when specificBodyType
		/// then replaces it.
		/// </summary>
		public static CreatureData GenerateMonster(Difficulty difficulty, string mobClassId, string factionId, string specificBodyType = null, bool canHaveVest = false)
		{
			var mobClassRecord = Data.MobClasses.GetRecord(mobClassId);
			var bodyType = mobClassRecord.BodyTypes.RandomElement();
			if (!string.IsNullOrEmpty(specificBodyType))
				bodyType = specificBodyType;

			var bodyTypeRecord = Data.BodyTypes.GetRecord(bodyType);
			var creatureData = new CreatureData();
			var actorRecord = Data.Actors.GetRecord(bodyTypeRecord.ActorId);
			var actorDescriptor = actorRecord.ContentDescriptor as ActorDescriptor;
			creatureData.BodyTypeId = bodyType;
			creatureData.ActorId = bodyTypeRecord.ActorId;
			creatureData.PortraitId = mobClassRecord.PortraitId;
			creatureData.VoiceBank = mobClassRecord.VoiceBank;
			creatureData.FactionId = factionId;
			creatureData.MobClassId = mobClassId;
			creatureData.CreatureClass = bodyTypeRecord.CreatureClass;
			creatureData.Gender = actorRecord.Gender;
			// Unity's integer Random.Range excludes the upper bound, so the result is a valid
			// index into the actor's skin list.
			creatureData.SkinIndex = Random.Range(0, actorDescriptor.Skin.Count);
			
			var hairTypeList = bodyTypeRecord.HairTypesList;
			
			// A body type with hair options picks one at random. The entry "none" and a missing or
			// empty list both give empty hair type and color. A color is drawn only when a real
			// hair type is chosen.
			if (hairTypeList != null && hairTypeList.Count > 0)
			{
				var hairType = hairTypeList.RandomElement();
				if (hairType == "none")
				{
					creatureData.HairType = string.Empty;
					creatureData.HairColorHex = string.Empty;
				} else
				{
					var hairColorList = bodyTypeRecord.HairColorsList;
					creatureData.HairType = hairType;
					creatureData.HairColorHex = hairColorList.RandomElement();
				}
				
			}
			else
			{
				creatureData.HairType = string.Empty;
				creatureData.HairColorHex = string.Empty;
			}

			// Uses the same tag scheme as GetValidMobNameLocTag, but only for the actor's own
			// gender. The gendered fallback class_gender is used without checking that its key
			// exists.
			if (creatureData.Gender == Gender.None)
			{
				var tag = mobClassRecord.Id + "_" + factionId;
				if (Localization.HasKey("monster." + tag + ".name"))
				{
					creatureData.LocalizationId = tag;
				}
				else
				{
					creatureData.LocalizationId = mobClassRecord.Id;
				}
			}
			else
			{
				var tag = mobClassRecord.Id + "_" + factionId + "_" + creatureData.Gender.ToString().ToLower();
				if (Localization.HasKey("monster." + tag + ".name"))
				{
					creatureData.LocalizationId = tag;
				}
				else
				{
					var tag2 = mobClassRecord.Id + "_" + creatureData.Gender.ToString().ToLower();
					creatureData.LocalizationId = tag2;
				}
			}

			// Body health plus the mob modifier, then scaled by the difficulty EnemyHealth factor.
			// Example: 40 + 10 = 50, × 1.3 = 65.
			creatureData.BaseHealth = bodyTypeRecord.Health + mobClassRecord.HealthMod;
			creatureData.BaseHealth = InitHealthPoints(creatureData, difficulty);

			creatureData.BaseDodge = bodyTypeRecord.Dodge + mobClassRecord.DodgeMod;
			// Body plus mob action points, then shifted by the difficulty offset and held at 1 or
			// more by InitActionPoints.
			creatureData.BaseActionPoints = bodyTypeRecord.BaseActionPoints + mobClassRecord.ActionPointsMod;
			creatureData.BaseActionPoints = InitActionPoints(creatureData, difficulty);

			creatureData.BaseMeleeAccuracy = bodyTypeRecord.MeleeAccuracy + mobClassRecord.MeleeAccuracyMod;
			creatureData.BaseRangeAccuracy = bodyTypeRecord.RangeAccuracy + mobClassRecord.RangeAccuracyMod;

			// The difficulty LOS bonus is rounded and added to the mob class value; body type LOS
			// is not used.
			creatureData.BaseLosLevel = mobClassRecord.Los + Mathf.RoundToInt(difficulty.Preset.EnemyLos);

			// Copies the body type resist list into a new list and merges the mob class modifiers
			// into that copy before wrapping it in a ResistSheet.
			var resists = new List<DmgResist>(bodyTypeRecord.ResistSheet);
			DamageSystem.SumResistSheets(resists, mobClassRecord.ResistMod);
			creatureData.ResistSheet = new ResistSheet(resists);

			creatureData.Inventory = new Inventory(4, 4, 0, Inventory.BackpackMode.Endless, canHaveVest);
			creatureData.EffectsController = new EffectsController();
			// Union removes duplicate immunities shared by the body type and mob class.
			creatureData.Immunity = bodyTypeRecord.Immunity.Union(mobClassRecord.AdditImmunity).ToList();
			creatureData.Perks = new List<Perk>(0);
			creatureData.WoundSlotMap = InitWoundSlots(bodyTypeRecord.WoundSlots);

			// Created only after BaseHealth has its final, difficulty-scaled value.
			creatureData.Health = new HealthInfo(creatureData.BaseHealth);
			creatureData.MeleeDamage = bodyTypeRecord.MeleeDamage + mobClassRecord.MeleeDamageMod;
			creatureData.MeleeThrowbackChance = bodyTypeRecord.MeleeThrowbackChance;
			creatureData.Immobile = bodyTypeRecord.Immobile;
			creatureData.CanFly = bodyTypeRecord.CanFly;
			creatureData.PainThresholdLimit = bodyTypeRecord.PainThresholdLimit + mobClassRecord.PainLimitMod;
			creatureData.PainThresholdRegen = bodyTypeRecord.PainThresholdRegen + mobClassRecord.PainRegenMod;
			creatureData.ReceiveAmputationChance = bodyTypeRecord.ReceiveAmputationChance;
			creatureData.ReceiveWoundChanceMult = bodyTypeRecord.ReceiveWoundChanceMult;
			creatureData.AttackWoundChanceMult = bodyTypeRecord.AttackWoundChanceMult;

			// Eccolapse needs both the mob class and the body type to allow it. Mutation also
			// needs a target body type id.
			creatureData.AllowEccolapse = mobClassRecord.AllowEccolapse && bodyTypeRecord.Eccolapse;
			creatureData.AllowMutate = mobClassRecord.AllowMutate && !string.IsNullOrEmpty(bodyTypeRecord.MutateBodyTypeId);
			creatureData.MutateBonusChance = mobClassRecord.MutateBonusChance;
			creatureData.MutateBodyTypeId = bodyTypeRecord.MutateBodyTypeId;
			
			creatureData.QuazimorphosisReward = bodyTypeRecord.QuazimorphosisReward;
			creatureData.ScaleQuasimorphStats = bodyTypeRecord.ScaleQuasimorphStats;
			creatureData.OverallResistMult = difficulty.Preset.EnemyResistance;
			creatureData.IgnoreThrowback = bodyTypeRecord.IgnoreThrowback;
			// Generated monsters never starve, even though a StarvationEffect is added below.
			creatureData.IgnoreStarvation = true;
			creatureData.DeathExplosionRadius = bodyTypeRecord.DeathExplosionRadius;
			creatureData.DeathExplosionDamage = bodyTypeRecord.DeathExplosionDamage;
			creatureData.DeathExplosionDamageType = bodyTypeRecord.DeathExplosionDamageType;
			
			// These effects read the pain threshold values set above, so they must be added after
			// them.
			creatureData.EffectsController.Add(new PainThreshold(creatureData.PainThresholdLimit, creatureData.PainThresholdRegen), true);
			creatureData.EffectsController.Add(new StarvationEffect(creatureData.StarvationLimit), true);
			AugmentationSystem.ConfigureImplicitEffects(creatureData);
			
			if (bodyTypeRecord.HasInventoryEquipmentSlots == false)
				creatureData.Inventory.DisableEquipmentSlots();
			if (bodyTypeRecord.HasInventoryWeaponSlots == false)
				creatureData.Inventory.DisableWeaponSlots();
			// Runs last so it sees the finished ResistSheet, effects and augmentations.
			creatureData.RefreshResists();
			return creatureData;
		}

		/// <summary>
		/// Full spawn path for a generated monster. The factory builds the creature, then it gets
		/// an id, optional gear, render refresh, turn entries, registration in Monsters and a
		/// visibility update.
		/// </summary>
		public static Monster SpawnMonsterFromMobClass(PerkFactory perkFactory, Difficulty difficulty, Creatures creatures, RaidMetadata raidMetadata, TurnController turnController,
			string mobClassId, CellPosition pos, int groupIndex = -1, bool spawnEquipment = true, int customActionPoints = -1,
			bool isLeader = false, int techLevelLimit = -1, int skinIndex = -1, string specificBodyTypeId=null, string hairType = "", string hairColor="", string factionId = "", Creature actAfter = null)
		{
			var mobclass = Data.MobClasses.GetRecord(mobClassId);
			
			var monster = SingletonMonoBehaviour<CreatureFactory>.Instance.CreateMonsterFromMobClass(difficulty, mobClassId, pos, groupIndex, isLeader, specificBodyTypeId, skinIndex, hairType, hairColor, factionId);
			monster.CreatureData.UniqueId = raidMetadata.NextIdCounter;
			
			if (spawnEquipment)
			{
				// Augmentations come first so their implicit effects and wounds exist when the
				// bare-hand slot is chosen. Ammo comes last because it reads the weapons that
				// GenerateEquipment put into weapon slots.
				GenerateAugmentations(perkFactory, monster.CreatureData, mobclass, factionId, techLevelLimit);
				AugmentationSystem.ConfigureImplicitEffects(monster.CreatureData);
				SetBareHandSlot(monster.CreatureData);
				SetArmStumpSlot(monster.CreatureData);
				GenerateEquipment(item => { monster.AddItem(item); }, mobclass, factionId, techLevelLimit);
				SpawnAdditionalAmmo(monster);
			}
			else
			{
				SetBareHandSlot(monster.CreatureData);
				SetArmStumpSlot(monster.CreatureData);
			}

			monster.Creature3dView.RefreshItemsRender(false);
			
			// A customActionPoints value of 0 or below means the body's BaseActionPoints are used.
			monster.ActionPoints = customActionPoints > 0 ? customActionPoints : monster.CreatureData.BaseActionPoints;
			// With actAfter, all entries go in right after that creature in one call. Otherwise
			// one contender is added per action point.
			if (actAfter != null)
			{
				turnController.AddAfter(actAfter, monster, monster.ActionPoints);
			}
			else
			{
				for (var i = 0; i < monster.ActionPoints; i++)
				{
					turnController.AddContender(monster);
				}
			}

			creatures.Monsters.Add(monster);

			monster.UpdateVisibility();
			
			return monster;
		}
		
		/// <summary>
		/// Replaces the arm-stump slot with a newly created item on every call.
		/// </summary>
		public static void SetArmStumpSlot(CreatureData creatureData)
		{
			BasePickupItem defaultArm = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("nature_human_armstump", false);
			creatureData.Inventory.EquipArmStumpSlot(defaultArm);
		}
		
		/// <summary>
		/// Picks the bare-hand weapon in three steps. First, an active arm amputation or fully lost
		/// arm removes the bare-hand weapon and returns at once, leaving PrimarySlot.IsBlocked
		/// unchanged. Second, a bare-hand override from the mob class's body types is equipped.
		/// Third, the weapon of the first arm wound slot that defines one is equipped.
		/// </summary>
		public static void SetBareHandSlot(CreatureData creatureData)
		{
			var armWoundName = "Arm";
			foreach (var effect in creatureData.EffectsController)
			{
				// Skips an effect unless it is a BodyPartWound that is an amputation or completely
				// gone, still active (Duration above 0 or Endless), and on an "Arm" slot. && binds
				// tighter than ||, so each || clause is one reason to skip.
				if (!(effect is BodyPartWound bodyPartWound) || !bodyPartWound.IsAmputation && !bodyPartWound.IsCompletelyGone || bodyPartWound.Duration <= 0 && !bodyPartWound.Endless || bodyPartWound.SlotPositionType != armWoundName )
					continue;

				creatureData.Inventory.RemoveBareHandWeapon();
				return;
			}
			// The override path is tried only for creatures with a mob class id. The player has
			// none unless its data came from GenerateMonster.
			if (!string.IsNullOrEmpty(creatureData.MobClassId) && TryGetOverrideBareHandWeapon(creatureData.MobClassId, out var weaponId, out var randomizeConditionAndCapacity))
			{
				var overrideBareHandWeapon = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(weaponId, randomizeConditionAndCapacity);
				creatureData.Inventory.EquipBareHandSlot(overrideBareHandWeapon);
			}
			else
			{
				foreach (var wound in creatureData.WoundSlotMap.Keys)
				{
					var slot = Data.WoundSlots.GetRecord(wound);
					// Only arm-type wound slots that name a bare-hand weapon count.
					if (slot.SlotType != armWoundName || string.IsNullOrEmpty(slot.BareHandWeapon))
						continue;

					// выдаем руку только если её еще нет. иначе мы при избыточных вызовах будем удалять оружие в этой руке (отката боезапаса итд)
					if (!creatureData.Inventory.BareHandsSlot.Empty && creatureData.Inventory.BareHandsSlot.First.Id == slot.BareHandWeapon)
						continue;
				
					// Stops after equipping the first weapon found. A slot whose weapon is already
					// equipped leaves the loop to try the next arm slot.
					var bareHands = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(slot.BareHandWeapon, false);
					creatureData.Inventory.EquipBareHandSlot(bareHands);
					break;
				}
			}
			
			// The primary weapon slot is blocked exactly while any WoundEffectArmUnavailable
			// effect is present.
			creatureData.Inventory.PrimarySlot.IsBlocked = creatureData.EffectsController.HasAnyEffect<WoundEffectArmUnavailable>();
		}

		/// <summary>
		/// Looks at every body type listed for the mob class, in order, and returns the first
		/// override found. The creature's actual body type is not checked. Returns false with a
		/// null weaponId when none defines one.
		/// </summary>
		public static bool TryGetOverrideBareHandWeapon(string mobClassId, out string weaponId, out bool randomizeConditionAndCapacity)
		{
			weaponId = null;
			randomizeConditionAndCapacity = false;
			var mobClassRecord = Data.MobClasses.GetRecord(mobClassId);
			foreach (var bodyTypeId in mobClassRecord.BodyTypes)
			{
				var bodyTypeRecord = Data.BodyTypes.GetRecord(bodyTypeId);
				
				if (string.IsNullOrEmpty(bodyTypeRecord.OverrideBareHandWeapon) == false)
				{
					weaponId = bodyTypeRecord.OverrideBareHandWeapon;
					randomizeConditionAndCapacity = bodyTypeRecord.WeaponRandomConditionCapacity;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Spawns from existing CreatureData with no new id, equipment or hand slots. Action points
		/// and turn entries follow the same rule as SpawnMonsterFromMobClass.
		/// </summary>
		public static Monster SpawnMonster(Creatures creatures, TurnController turnController, CreatureData creatureData, int customActionPoints = -1)
		{
			var monster = SingletonMonoBehaviour<CreatureFactory>.Instance.CreateMonster(creatureData);
			monster.ActionPoints = customActionPoints > 0 ? customActionPoints : creatureData.BaseActionPoints;
			for (var i = 0; i < monster.ActionPoints; i++)
			{
				turnController.AddContender(monster);
			}

			creatures.Monsters.Add(monster);

			monster.UpdateVisibility();
			
			return monster;
		}
		
		/// <summary>
		/// An empty factionTag falls back to the mob class default. A techLevelLimit of -1 is
		/// passed on as it is; any other value gets the mob class bonus and is clamped to
		/// 1..MaxTechLevel. Example: 3 + 2 with MaxTechLevel 4 gives 4.
		/// </summary>
		public static void GenerateAugmentations(PerkFactory perkFactory, CreatureData creatureData, MobClassRecord mobClass, string factionTag, int techLevelLimit)
		{
			if (string.IsNullOrEmpty(factionTag))
				factionTag = mobClass.DefaultItemFactionTag;
			
			if(techLevelLimit != -1)
				techLevelLimit = Mathf.Clamp(techLevelLimit + mobClass.EquipmentTechLevelBonus, 1, Data.Global.MaxTechLevel);

			// Granted augmentations are applied before the random ones, so the conflict check in
			// the filter below already sees them.
			foreach (var augmentationId in mobClass.GrantedAugmentations)
				AugmentationSystem.TryApplyGeneratedAugmentation(creatureData, augmentationId);
			//augmentations
			var augCount = mobClass.AugCount.RandomValue;
			if (augCount > 0)
			{
				for (var i = 0; i < augCount; i++)
				{
					// Each roll first asks DropManager for a drop from the augmentation class
					// table; a 0 result skips that roll.
					if (DropManager.GenerateDrop(mobClass.AugmentationClasses) == 0)
						continue;

					// The first lambda filters candidate records to augmentations of the allowed
					// classes that do not clash with slots already taken, given the health penalty
					// check. The second gives each record its class weight. The third builds a
					// description string for ItemDropSystem.
					var augItemId = ItemDropSystem.Randomize(record =>
					{
						var augmentationRecord = record.GetRecord<AugmentationRecord>();
						return augmentationRecord != null && mobClass.AugmentationClasses.ContainsKey(augmentationRecord.AugmentationClass) && !AugmentationSystem.HasConflictedSlots(creatureData, augmentationRecord) && AugmentationSystem.ValidateHealthPenaltyThreshold(creatureData);
					}, record =>
					{
						var augmentationRecord = record.GetRecord<AugmentationRecord>();
						return mobClass.AugmentationClasses[augmentationRecord.AugmentationClass];
					}, () => "Augmentation classes [" + string.Join(", ", mobClass.AugmentationClasses.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
					if (string.IsNullOrEmpty(augItemId) == false)
						AugmentationSystem.TryApplyGeneratedAugmentation(creatureData, augItemId);
				}
			}
		
			if (mobClass.GrantedImplants.Count > 0)
			{
				foreach (string implantId in mobClass.GrantedImplants)
					AugmentationSystem.TryApplyGeneratedImplant(perkFactory, creatureData, implantId);
			}
			//implants
			_implantIds.Clear();
			var impCount = mobClass.ImplantCount.RandomValue;
			if (impCount > 0)
			{
				for (var i = 0; i < impCount; i++)
				{
					if (DropManager.GenerateDrop(mobClass.ImplantClasses) == 0)
						continue;

					var augItemId = ItemDropSystem.Randomize(record =>
					{
						var implantRecord = record.GetRecord<ImplantRecord>();
						if (implantRecord == null)
							return false;

						// A candidate implant is allowed only if the creature has a wound slot of
						// the implant's slot type.
						var slotId = WoundSystem.GetWoundSlotBySlotType(creatureData.WoundSlotMap, implantRecord.SlotType);
						if (string.IsNullOrEmpty(slotId) || !creatureData.WoundSlotMap.ContainsKey(slotId))
							return false;

						return mobClass.ImplantClasses.ContainsKey(implantRecord.AugmentationClass);
					}, record =>
					{
						var implantRecord = record.GetRecord<ImplantRecord>();
						return mobClass.ImplantClasses[implantRecord.AugmentationClass];
					}, () => "Implant classes [" + string.Join(", ", mobClass.ImplantClasses.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
					if (string.IsNullOrEmpty(augItemId) == false)
						_implantIds.Add(augItemId);
				}

				foreach (var impId in _implantIds)
				{
					AugmentationSystem.TryApplyGeneratedImplant(perkFactory, creatureData, impId);
				}
			}
		}

		/// <summary>
		/// Items are passed to addItem, so the caller decides where they go: monsters use AddItem,
		/// generated mercenaries use TakeOrEquip. The faction and tech-limit rules match
		/// GenerateAugmentations.
		/// </summary>
		public static void GenerateEquipment(Action<BasePickupItem> addItem, MobClassRecord mobClass, string factionTag, int techLevelLimit = -1)
		{
			// Every generated item is created with randomize set to true. If it has a
			// BreakableItemComponent, its condition is then rolled within the mob class
			// ItemConditionPercent range.
			void AddItem(string itemId)
			{
				var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(itemId, true);
				var breakableComponent = item.Comp<BreakableItemComponent>();
				breakableComponent?.RandomizeCondition(mobClass.ItemConditionPercent.Min, mobClass.ItemConditionPercent.Max);
				addItem(item);
			}
			
			if (string.IsNullOrEmpty(factionTag))
				factionTag = mobClass.DefaultItemFactionTag;

			if(techLevelLimit != -1)
				techLevelLimit = Mathf.Clamp(techLevelLimit + mobClass.EquipmentTechLevelBonus, 1, Data.Global.MaxTechLevel);
			
			// Each equipment category uses the same pattern: roll against the category's class
			// table, then pick a record whose class is in that table, weighted by the table. An
			// empty result adds nothing.
			if (DropManager.GenerateDrop(mobClass.PrimaryWeapon) != 0)
			{
				var primaryWeaponId = ItemDropSystem.Randomize(record =>
				{
					var weaponRecord = record.GetRecord<WeaponRecord>();
					return weaponRecord != null && mobClass.PrimaryWeapon.ContainsKey(weaponRecord.WeaponClass);
				}, record =>
				{
					var weaponRecord = record.GetRecord<WeaponRecord>();
					return mobClass.PrimaryWeapon[weaponRecord.WeaponClass];
				}, () => "Weapon classes [" + string.Join(", ", mobClass.PrimaryWeapon.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
				if (string.IsNullOrEmpty(primaryWeaponId) == false)
					AddItem(primaryWeaponId);
			}

			if (DropManager.GenerateDrop(mobClass.SecondaryWeapon) != 0)
			{
				var primaryWeaponId = ItemDropSystem.Randomize(record =>
				{
					var weaponRecord = record.GetRecord<WeaponRecord>();
					return weaponRecord != null && mobClass.SecondaryWeapon.ContainsKey(weaponRecord.WeaponClass);
				}, record =>
				{
					var weaponRecord = record.GetRecord<WeaponRecord>();
					return mobClass.SecondaryWeapon[weaponRecord.WeaponClass];
				}, () => "Weapon classes [" + string.Join(", ", mobClass.SecondaryWeapon.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
				if (string.IsNullOrEmpty(primaryWeaponId) == false)
					AddItem(primaryWeaponId);
			}
			
			if (DropManager.GenerateDrop(mobClass.Head) != 0)
			{
				var itemId = ItemDropSystem.Randomize(record =>
				{
					var item = record.GetRecord<HelmetRecord>();
					return item != null && mobClass.Head.ContainsKey(item.ArmorClass);
				}, record =>
				{
					var item = record.GetRecord<HelmetRecord>();
					return mobClass.Head[item.ArmorClass];
				}, () => "Armor classes [" + string.Join(", ", mobClass.Head.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
				if (string.IsNullOrEmpty(itemId) == false)
					AddItem(itemId);
			}

			if (DropManager.GenerateDrop(mobClass.Armor) != 0)
			{
				var itemId = ItemDropSystem.Randomize(record =>
				{
					var item = record.GetRecord<ArmorRecord>();
					return item != null && mobClass.Armor.ContainsKey(item.ArmorClass);
				}, record =>
				{
					var item = record.GetRecord<ArmorRecord>();
					return mobClass.Armor[item.ArmorClass];
				}, () => "Armor classes [" + string.Join(", ", mobClass.Armor.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
				if (string.IsNullOrEmpty(itemId) == false)
					AddItem(itemId);
			}

			if (DropManager.GenerateDrop(mobClass.Leggings) != 0)
			{
				var itemId = ItemDropSystem.Randomize(record =>
				{
					var item = record.GetRecord<LeggingsRecord>();
					return item != null && mobClass.Leggings.ContainsKey(item.ArmorClass);
				}, record =>
				{
					var item = record.GetRecord<LeggingsRecord>();
					return mobClass.Leggings[item.ArmorClass];
				}, () => "Armor classes [" + string.Join(", ", mobClass.Leggings.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
				if (string.IsNullOrEmpty(itemId) == false)
					AddItem(itemId);
			}

			if (DropManager.GenerateDrop(mobClass.Boots) != 0)
			{
				var itemId = ItemDropSystem.Randomize(record =>
				{
					var item = record.GetRecord<BootsRecord>();
					return item != null && mobClass.Boots.ContainsKey(item.ArmorClass);
				}, record =>
				{
					var item = record.GetRecord<BootsRecord>();
					return mobClass.Boots[item.ArmorClass];
				}, () => "Armor classes [" + string.Join(", ", mobClass.Boots.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
				if (string.IsNullOrEmpty(itemId) == false)
					AddItem(itemId);
			}

			// The count is rolled even when there are no additional item classes, but items are
			// only drawn when the class table is not empty.
			var fuClassesCount = mobClass.AdditItemCount.RandomValue;
			if (mobClass.AdditItemClasses.Count > 0)
			{
				for (var i = 0; i < fuClassesCount; i++)
				{
					var itemAugmentationId = ItemDropSystem.Randomize(record =>
					{
						var item = record.PrimaryRecord as ItemRecord;
						return item != null && mobClass.AdditItemClasses.ContainsKey(item.ItemClass);
					}, record =>
					{
						var item = record.PrimaryRecord as ItemRecord;
						return mobClass.AdditItemClasses[item.ItemClass];
					}, () => "Item classes [" + string.Join(", ", mobClass.AdditItemClasses.Select(s => string.Format("'{0}'", s))) + "]", mobClass.ItemCategoriesWhitelist, techLevelLimit, factionTag);
					if (string.IsNullOrEmpty(itemAugmentationId) == false)
						AddItem(itemAugmentationId);
				}
			}

			foreach (var grantedItemId in mobClass.GrantedItems) //after generation, so additional equipment is added, not override some of random items
				AddItem(grantedItemId);
		}

		/// <summary>
		/// For each loaded weapon slot whose weapon needs ammo, rolls a box count from the mob
		/// class and adds the weapon's default ammo in stacks. Example with roll 45 and stack size
		/// 20: stacks of 20, 20 and 5. A roll of 0 or less adds none.
		/// </summary>
		public static void SpawnAdditionalAmmo(Monster monster)
		{
			var monsterDef = Data.MobClasses.GetRecord(monster.CreatureData.MobClassId);
			foreach (var invSlot in monster.CreatureData.Inventory.Slots)
			{
				if(invSlot.Source != ItemStorageSource.WeaponSlot || invSlot.Empty)
					continue;
						
				var weapon = invSlot.First as BasePickupItem;
				if(!weapon.Comp<WeaponComponent>().RequireAmmo)
					continue;

				var weaponRecord = weapon.Record<WeaponRecord>();
				var ammoItemId = weaponRecord.DefaultAmmoId;
				var ammoRecord = (Data.Items.GetRecord(ammoItemId) as CompositeItemRecord).GetRecord<AmmoRecord>();
					
				var ammoBoxes = monsterDef.AdditAmmo.RandomValue;
				var stackMax = SingletonMonoBehaviour<ItemFactory>.Instance.GetMaxStackSize(ammoRecord);
				while (ammoBoxes > 0)
				{
					var stackedBox = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(ammoItemId, false);
					if (ammoBoxes >= stackMax)
					{
						// Sets the box to its own MaxStack while subtracting stackMax, the
						// factory's maximum for the ammo record.
						stackedBox.StackCount = stackedBox.MaxStack;
						ammoBoxes -= stackMax;
					}
					else
					{
						stackedBox.StackCount = (short) ammoBoxes;
						ammoBoxes = 0;
					}

					monster.AddItem(stackedBox);
				}
			}
		}
		
		/// <summary>
		/// Handles a monster death: quasimorphosis reward, kill statistics, combat log, win
		/// condition, scenarios and teammate notification. Then it queues the object for delayed
		/// destruction.
		/// </summary>
		public static void KillMonster(Statistics statistics, Scenarios scenarios, RaidMetadata raidMetadata, Creatures creatures, QmorphosController qmorphosController, CombatLog combatLog, LocationMetadata locationMetadata, Creature creature, float releaseDelay)
		{
			// Deaths with reason EccolapseBack give no quasimorphosis reward.
			if (creature.CreatureData.QuazimorphosisReward != 0 && creature.CreatureData.Health.ReasonOfDeath != HealthInfo.DeathReason.EccolapseBack)
			{
				qmorphosController.QmorphosValue += creature.CreatureData.QuazimorphosisReward;
			}

			var locationId = string.Empty;
			// locationId stays empty without a world, or when the location has no CustomID.
			if (raidMetadata.World != null)
			{
				var originalLocationId = locationMetadata.LocationUniqueId;
				locationId = raidMetadata.World.GetLocation(originalLocationId)?.CustomID ?? string.Empty;
			}

			//statistics & log
			var allyDeath = creature.IsAlly(creatures.Player);
			var alliance = creature.CreatureData.EffectsController.First<ConvertAllianceEffect>();
			if (alliance != null && alliance.OrigAlliance != CreatureAlliance.PlayerAlliance)
				allyDeath = false;

			statistics.IncreaseKillStatistic(creature.CreatureData.CreatureClass);
			if (allyDeath)
				statistics.IncreaseStatistic(StatisticType.AllyKill, 1);
			
			CombatLogSystem.AddMonsterDeathEntry(raidMetadata, combatLog, creature);
			
			raidMetadata.WinCondition.ProcessMonsterKilled(creature, locationId);
			
			foreach (var scenario in scenarios.Values)
			{
				if (scenario is BaseDungeonScenario caravanScenario)
				{
					caravanScenario.ProcessMonsterKilled(creature);
				}
			}

			// Only grouped monsters (GroupIndex other than -1) notify living members of the same
			// group. The dead monster is still in Monsters at this point and is skipped by the
			// reference check.
			if (creature is Monster deadMonster && deadMonster.GroupIndex != -1)
			{
				var groupEvent = new TeammateDeathAIEvent(deadMonster.CreatureData.Position, deadMonster.CreatureData, deadMonster.IsLeader);
				foreach (Monster otherMonster in creatures.Monsters)
				{
					if (otherMonster != deadMonster && otherMonster.GroupIndex == deadMonster.GroupIndex)
						otherMonster.Behaviour.SendEvent(groupEvent);
				}
			}

			// Removal from Monsters happens after the group loop, which iterates that list. The
			// object stays alive in MonstersToRelease for releaseDelay seconds.
			creatures.MonstersToRelease.Add(creature, releaseDelay);
			creatures.Monsters.Remove(creature);
			creatures.RaiseMonsterKilled(creature.CreatureData, creature.ShootDelayTime);
		}
		
		/// <summary>
		/// Destroys the player, every live monster and every corpse still waiting for release. It
		/// clears all the lists and then frees the factory assets.
		/// </summary>
		public static void Release(Creatures creatures)
		{
			if (creatures.Player != null)
			{
				UnityEngine.Object.Destroy(creatures.Player.gameObject);
			}
			creatures.Player = null;
			if (creatures.Monsters != null)
			{
				for (int i = 0; i < creatures.Monsters.Count; ++i)
				{
					UnityEngine.Object.Destroy(creatures.Monsters[i].gameObject);
				}
				creatures.Monsters.Clear();
			}
			foreach (var kvp in creatures.MonstersToRelease)
			{
				UnityEngine.Object.Destroy(kvp.Key.gameObject);
			}
			creatures.MonstersToRelease.Clear();
			SingletonMonoBehaviour<CreatureFactory>.Instance.ReleaseAllAssets();
		}

		/// <summary>
		/// Reused scratch list for ProcessExposeDeadMonsters, so the dictionary is never changed
		/// while it is being enumerated.
		/// </summary>
		private static readonly List<Creature> _creaturesToFreeCache = new List<Creature>(5);
		
		[GameLoopUpdate(GameLoopGroup.Dungeon)]
		public static void ProcessExposeDeadMonsters(Creatures creatures)
		{
			var deltaTime = Time.deltaTime;
			
			_creaturesToFreeCache.Clear();
			_creaturesToFreeCache.AddRange(creatures.MonstersToRelease.Keys);
			foreach (var monster in _creaturesToFreeCache)
			{
				creatures.MonstersToRelease[monster] -= deltaTime;	
			}
			
			_creaturesToFreeCache.Clear();
			foreach (var kvp in creatures.MonstersToRelease)
			{
				if (creatures.MonstersToRelease[kvp.Key] < 0)
				{
					_creaturesToFreeCache.Add(kvp.Key);
				}
			}
			
			foreach (var monster in _creaturesToFreeCache)
			{
				creatures.MonstersToRelease.Remove(monster);
				UnityEngine.Object.Destroy(monster.gameObject);
			}
			_creaturesToFreeCache.Clear();
		}

		/// <summary>
		/// True as soon as any non-allied monster stands on a cell marked as seen.
		/// </summary>
		public static bool IsSeeMonsters(Creatures creatures, MapGrid mapGrid)
		{
			for (var i = 0; i < creatures.Monsters.Count; i++)
			{
				var monster = creatures.Monsters[i];
				var cell = mapGrid.GetCell(monster.CreatureData.Position, false);
				if (!monster.IsAlly(creatures.Player) && cell.isSeen)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the passability flags from scratch. Ally tags come first, then Monster on each
		/// monster cell, Mine on each mine cell and Player on the player's cell. The ignored
		/// creature and any creature standing on targetPos do not get the Monster flag, so
		/// targetPos stays free of it.
		/// </summary>
		public static void RefreshMonstersAndEntitiesFlags(MapGrid mapGrid, Creatures creatures, MapEntities mapEntities, CellPosition targetPos, Creature ignore)
		{
			mapGrid.ClearMonsterAndEntitiesFlags();
			mapGrid.ClearPlayerAllyTags();
			RefreshPlayerAllyFlags(creatures, mapGrid);
			foreach (var monster in creatures.Monsters)
			{
				if (monster == ignore || monster.CreatureData.Position.Equals(targetPos)) continue;
				mapGrid.GetCell(monster.CreatureData.Position).PassConditionMask |= ObstacleType.Monster;
			}

			foreach (var entity in mapEntities.Values)
			{
				var mineEntity = entity as MineEntity;
				if (mineEntity == null)
					continue;

				mapGrid.GetCell(mineEntity.Position).PassConditionMask |= ObstacleType.Mine;
			}
			mapGrid.GetCell(creatures.Player.CreatureData.Position).PassConditionMask |= ObstacleType.Player;
		}

		/// <summary>
		/// Clears and re-sets the PlayerAlly flag for every allied monster. Cells that GetCell
		/// returns as null are skipped.
		/// </summary>
		public static void RefreshPlayerAllyFlags(Creatures creatures, MapGrid mapGrid)
		{
			mapGrid.ClearPlayerAllyTags();
			foreach (var monster in creatures.Monsters)
			{
				var cell = mapGrid.GetCell(monster.CreatureData.Position);
				if (cell != null && monster.IsAlly(creatures.Player))
				{
					cell.PassConditionMask |= ObstacleType.PlayerAlly;
				}
			}
		}

		/// <summary>
		/// Generates new creature data for baronId as a mob class with no faction, then gives it
		/// augmentations, hand slots and equipment. Equipment goes straight into the generated
		/// inventory through TakeOrEquip. The creature switches to that data, and a
		/// MutatedToQuasimorph effect for duration is added; killAfterMutationEnd is passed to that
		/// effect.
		/// </summary>
		public static void MutateToBaron(PerkFactory perkFactory, Difficulty difficulty, Creature creature, string baronId, bool killAfterMutationEnd, int duration, ItemsOnFloor itemsOnFloor)
		{
			var mutated = new Mercenary();
			mutated.ProfileId = baronId;
			mutated.CreatureData = GenerateMonster(difficulty, baronId, string.Empty, null, true);

			var player = creature as Player;
			// When the creature is the player, the agent name is carried over and the player's
			// wounds are healed first.
			if (player != null)
			{
				mutated.AgentName = player.Mercenary.AgentName;
				UltimateSystem.HealAllWoundsOnMutationStateChanged(creature.CreatureData.EffectsController, creature.CreatureData, player.Mercenary, itemsOnFloor);
			}

			var mobClassRecord = Data.MobClasses.GetRecord(baronId);
			GenerateAugmentations(perkFactory, mutated.CreatureData, mobClassRecord, string.Empty, -1);
			AugmentationSystem.ConfigureImplicitEffects(mutated.CreatureData);
			SetBareHandSlot(mutated.CreatureData);
			SetArmStumpSlot(mutated.CreatureData);
			GenerateEquipment(item => { mutated.CreatureData.Inventory.TakeOrEquip(item); }, mobClassRecord, string.Empty, -1);
			creature.MutateToQuasimorph(mutated, true, true);
			creature.CreatureData.EffectsController.Add(new MutatedToQuasimorph(duration, killAfterMutationEnd), true);

			UI.Get<DungeonHudScreen>().RefreshAllHud(true);
		}

		/// <summary>
		/// Replaces the player's mercenary with one generated from a mob class, keeping the agent
		/// name. The steps follow MutateToBaron, but no arm-stump slot is set here. The HUD is
		/// refreshed at the end.
		/// </summary>
		public static void ChangeMercenary(PerkFactory perkFactory, Difficulty difficulty, Player player, string mobClassId, string specificBodyType = null)
		{
			var newMercenary = new Mercenary();
			newMercenary.ProfileId = mobClassId;
			newMercenary.CreatureData = GenerateMonster(difficulty, mobClassId, String.Empty, specificBodyType, true);
			newMercenary.AgentName = player.Mercenary.AgentName;
			
			var mobClassRecord = Data.MobClasses.GetRecord(mobClassId);
			GenerateAugmentations(perkFactory, newMercenary.CreatureData, mobClassRecord, string.Empty, -1);
			AugmentationSystem.ConfigureImplicitEffects(newMercenary.CreatureData);
			SetBareHandSlot(newMercenary.CreatureData);
			GenerateEquipment(item => { newMercenary.CreatureData.Inventory.TakeOrEquip(item); }, mobClassRecord, string.Empty, -1);

			player.SetMercenary(newMercenary, true);
			UI.Get<DungeonHudScreen>().RefreshAllHud(true);
		}

		/// <summary>
		/// The summed "IAllyRegen" perk parameter is both the on/off switch and the regen amount.
		/// With a sum of 0 nothing happens. Every ally found by GetAllies gets a HealthRegenEffect
		/// lasting the summed "IAllyRegenDuration".
		/// </summary>
		public static void RechargeOnReloadProceed(CreatureData creatureData, Creatures creatures)
		{
			int rechargeChance = PerkSystem.GetPerkParameterSumInt(creatureData, "IAllyRegen");
			if (rechargeChance == 0)
				return;

			// The list comes from Unity's CollectionPool and must be released after use, as done
			// below.
			var monsterList = UnityEngine.Pool.CollectionPool<List<Creature>, Creature>.Get();
			creatures.GetAllies(creatureData, monsterList);
						
			int duration = PerkSystem.GetPerkParameterSumInt(creatureData, "IAllyRegenDuration");

			foreach (var monster in monsterList)
				monster.CreatureData.EffectsController.Add(new HealthRegenEffect(rechargeChance, duration), true);

			UnityEngine.Pool.CollectionPool<List<Creature>, Creature>.Release(monsterList);
		}

		/// <summary>
		/// Only the first min(maxStunMonstersCount, count) entries are looked at. Ineligible
		/// entries in that range use up a place instead of letting later creatures be stunned.
		/// </summary>
		public static void WarCrimeProceed(List<Creature> visibleCreatures, int maxStunMonstersCount, int stunDuration)
		{
			if (maxStunMonstersCount > 0)
			{
				if (visibleCreatures.Count > 0)
				{
					int count = Math.Min(maxStunMonstersCount, visibleCreatures.Count);
					for (int i = 0; i < count; i++)
					{
						CreatureClass creatureClass = visibleCreatures[i].CreatureData.CreatureClass;
						
						// Player-alliance creatures, quasimorph barons, cyborgs, creatures with
						// IgnoreStun and creatures with WoundEffectStunImmune are not stunned.
						if (visibleCreatures[i].CreatureData.CreatureAlliance != CreatureAlliance.PlayerAlliance 
						    && creatureClass != CreatureClass.QuasimorphBaron && creatureClass != CreatureClass.Cyborg && !visibleCreatures[i].IgnoreStun 
						    && !visibleCreatures[i].CreatureData.EffectsController.HasAnyEffect<WoundEffectStunImmune>())
							visibleCreatures[i].CreatureData.EffectsController.Add(new StunEffect(visibleCreatures[i].CreatureData.BaseActionPoints * stunDuration, true), true);
					}
				}
			}
		}

		/// <summary>
		/// After Shuffle, each eligible Human or Quasimorph creature outside the player alliance
		/// rolls in turn. The first success joins the player's side and the loop stops, so at most
		/// one creature converts. A chance of 1 or more always converts the first eligible
		/// creature.
		/// </summary>
		public static void ConversionProceed(List<Creature> visibleCreatures, float conversionChance)
		{
			if (conversionChance > 0 && visibleCreatures.Count > 0)
			{
				visibleCreatures.Shuffle();
				foreach (var creat in visibleCreatures)
				{
					if ((creat.CreatureData.CreatureClass == CreatureClass.Human || creat.CreatureData.CreatureClass == CreatureClass.Quasimorph) && creat.CreatureData.CreatureAlliance != CreatureAlliance.PlayerAlliance && Random.Range(0f, 1f) <= conversionChance)
					{
						creat.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns BaseHealth scaled by the difficulty factor. Because GenerateMonster stores the
		/// result back in BaseHealth, the input must be the unscaled value.
		/// </summary>
		public static int InitHealthPoints(CreatureData creatureData, Difficulty difficulty)
		{
			return Mathf.RoundToInt(creatureData.BaseHealth * difficulty.Preset.EnemyHealth);
		}

		/// <summary>
		/// Adds the rounded difficulty offset and keeps the result at 1 or more. Example: 2 +
		/// RoundToInt(-1.6) = 2 - 2 = 0, raised to 1.
		/// </summary>
		public static int InitActionPoints(CreatureData creatureData, Difficulty difficulty)
		{
			int actionPoints = Mathf.Max(1, creatureData.BaseActionPoints + Mathf.RoundToInt(difficulty.Preset.EnemyActionPoint));
			return actionPoints;
		}

		/// <summary>
		/// One entry per slot id, with the socket total taken from the slot record's default. A
		/// repeated id overwrites its earlier entry.
		/// </summary>
		public static Dictionary<string, ImplantSocketData> InitWoundSlots(List<string> woundSlotIds)
		{
			var result = new Dictionary<string, ImplantSocketData>();
			foreach (var woundSlotId in woundSlotIds)
			{
				var record = Data.WoundSlots.GetRecord(woundSlotId);
				result[woundSlotId] = new ImplantSocketData { TotalSockets = record.ImplantSocketsDefault };
			}
			return result;
		}

		/// <summary>
		/// Scales the resist bonus, and how far each multiplier sits from 1, by QmorphStatsAffect.
		/// Example with affect 0.5: resist 10 becomes 5, and damage 1.5 becomes 1 + 0.5 × 0.5 =
		/// 1.25.
		/// </summary>
		public static void GetQmorphEffectValues(Difficulty difficulty, ref int allResistBonus, ref float damageMult, ref float healthMult)
		{
			allResistBonus = Mathf.RoundToInt(allResistBonus * difficulty.Preset.QmorphStatsAffect);
			damageMult = 1 + (damageMult-1)*difficulty.Preset.QmorphStatsAffect;
			healthMult = 1 + (healthMult-1)*difficulty.Preset.QmorphStatsAffect;
		}

		/// <summary>
		/// Every entry in Monsters is cast to Monster, and the noise is passed to its behaviour.
		/// </summary>
		public static void PropagateNoise(Creatures creatures, CellPosition noiseSource, int noiseType)
		{
			foreach (var monster in creatures.Monsters)
			{
				((Monster)monster).Behaviour.PropagateNoise(noiseSource, noiseType);
			}
		}

		/// <summary>
		/// Every monster's behaviour is told about the gift, using the same cast as PropagateNoise.
		/// </summary>
		public static void PropagatePlayerItemGift(Creatures creatures, CellPosition giftPos, BasePickupItem gift)
		{
			foreach (var monster in creatures.Monsters)
			{
				((Monster)monster).Behaviour.PropagatePlayerItemGift(giftPos, gift);
			}
		}

		/// <summary>
		/// The multiplier comes from the movement state and is 0 for any state not listed. It is
		/// then held at 1 or more, rounded, and stored as a negative delta. Example: run mult 2.6
		/// gives -3; an unlisted state gives -1.
		/// </summary>
		public static void RefreshStarvationDelta(CreatureData creatureData)
		{
			var moveMult = 0f;
			switch (creatureData.MovementState)
			{
				case CreatureMovementState.Slow:
				{
					moveMult = Data.Global.SlowMoveStarvationMult;
					break;
				}
				case CreatureMovementState.Normal:
				{
					moveMult = Data.Global.NormalMoveStarvationMult;
					break;
				}
				case CreatureMovementState.Run:
				{
					moveMult = Data.Global.RunMoveStarvationMult;
					break;
				}
			}

			var delta = Mathf.Max(1, moveMult);
			creatureData.Starvation.Delta = -Mathf.RoundToInt(delta);
		}
		
		/// <summary>
		/// spawnPos changes only when a matching transition object is found, and the first match
		/// wins. Elevators match on ElevatorIndex and ladders on the source gateway index, both
		/// against spawnIndex. Spaceships take the first shuttle found and set neither out
		/// parameter.
		/// </summary>
		public static void GetPlayerSpawnPos(MapObstacles mapObstacles, InputMapData inputMapData, ref CellPosition spawnPos, out InteractElevator elevator, out InterfloorLadder ladder)
		{
			elevator = null;
			ladder = null;
			if (inputMapData.transitionType == TransitionType.Elevators)
			{
				foreach (var interactable in mapObstacles.Obstacles)
				{
					if (interactable.Elevator != null && interactable.Elevator.ElevatorIndex == inputMapData.spawnIndex)
					{
						spawnPos = interactable.Elevator.GetSpawnPosition();
						elevator = interactable.Elevator;
						return;
					}
				}
			}
			else if (inputMapData.transitionType == TransitionType.Ladders)
			{
				foreach (var interactable in mapObstacles.Obstacles)
				{
					if (interactable.Ladder != null && interactable.Ladder.From.GatewayIndex == inputMapData.spawnIndex)
					{
						spawnPos = interactable.Ladder.GetLadderStartPosition();
						ladder = interactable.Ladder;
						return;
					}
				}
			}
			else if (inputMapData.transitionType == TransitionType.Spaceships)
			{
				foreach (var interactable in mapObstacles.Obstacles)
				{
					if (interactable.HasComponent<Shuttle>())
					{
						var shuttle = interactable.GetComponent<Shuttle>();
						spawnPos = shuttle.GetSpawnPosition();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Scratch list reused by each implant pass in GenerateAugmentations; it is cleared at the
		/// start of that pass.
		/// </summary>
		private static readonly List<string> _implantIds = new List<string>();
	}
}
