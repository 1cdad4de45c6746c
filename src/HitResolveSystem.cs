/*
 * Resolves each collision hit event into its outcomes for one dungeon update. Update caches the
 * systems it is given in static fields so the callbacks can reach them, then runs the passes in a
 * fixed order. The accuracy passes set WasMiss (and PierceBlock for obstacles), and the later
 * passes read those results to create noise, explosions, pierce rolls and damage requests. The
 * last pass schedules every hit event for destruction, so a HitEvent entity lasts only one update.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
	public static class HitResolveSystem
	{
		/// <summary>
		/// These caches are filled only for the span of Update and are set back to null at its end,
		/// so the callbacks must not run outside Update.
		/// </summary>
		private static Entities _cacheEntities;

		private static Creatures _cacheCreatures;

		private static Statistics _cacheStatistics;

		private static Difficulty _cacheDifficulty;

		private static MapGrid _cacheMapGrid;

		private static MapRenderer _cacheMapRenderer;

		private static MapObstacles _cacheMapObstacles;

		/// <summary>
		/// Runs after the collision step in the dungeon loop, so the hit events it creates are
		/// resolved in the same frame.
		/// </summary>
		[GameLoopUpdate(GameLoopGroup.Dungeon, GameLoopExecuteOrder.After, "CollisionSystem.Update")]
		public static void Update(Entities entities, Creatures creatures, Statistics statistics, Difficulty difficulty, MapGrid mapGrid, MapRenderer mapRenderer, MapObstacles mapObstacles)
		{
			HitResolveSystem._cacheEntities = entities;
			HitResolveSystem._cacheCreatures = creatures;
			HitResolveSystem._cacheStatistics = statistics;
			HitResolveSystem._cacheDifficulty = difficulty;
			HitResolveSystem._cacheMapGrid = mapGrid;
			HitResolveSystem._cacheMapRenderer = mapRenderer;
			HitResolveSystem._cacheMapObstacles = mapObstacles;
			// The accuracy passes must run first, because the consequence, pierce and damage
			// passes skip any event whose WasMiss is set.
			HitResolveSystem.ProcessObstacleAccuracy();
			HitResolveSystem.ProcessCreatureAccuracy();
			// Consequences run before ProcessExplosion, so explosion requests created from this
			// frame's hits are resolved in the same update.
			HitResolveSystem.CreateHitConsequences();
			HitResolveSystem.ProcessExplosion();
			HitResolveSystem.ProcessObstaclePierce();
			HitResolveSystem.ProcessCreaturePierce();
			HitResolveSystem.CreateDamageRequest();
			// Run last, because every earlier pass still reads the HitEvent components.
			HitResolveSystem.TempHitEventCleaner();
			HitResolveSystem._cacheEntities = null;
			HitResolveSystem._cacheCreatures = null;
			HitResolveSystem._cacheStatistics = null;
			HitResolveSystem._cacheDifficulty = null;
			HitResolveSystem._cacheMapGrid = null;
			HitResolveSystem._cacheMapRenderer = null;
			HitResolveSystem._cacheMapObstacles = null;
		}

		private static void ProcessObstacleAccuracy()
		{
			HitResolveSystem._cacheEntities.Filter().With<CollisionWithObstacle>().ForEach(delegate(int entity, ref HitEvent hitEvent)
			{
				// A hit whose projectile is already gone cannot be resolved, so only the event
				// itself is scheduled for removal.
				if (!HitResolveSystem._cacheEntities.IsAlive(hitEvent.ProjEntityId))
				{
					HitResolveSystem._cacheEntities.ScheduleDestroy(entity);
					return;
				}
				ref CollisionWithObstacle ptr = ref HitResolveSystem._cacheEntities.GetRef<CollisionWithObstacle>(entity);
				MapObstacle mapObstacle = HitResolveSystem._cacheMapObstacles.Get(ptr.ObstacleUid);
				if (mapObstacle == null)
				{
					HitResolveSystem._cacheEntities.ScheduleDestroy(entity);
					return;
				}
				// An opened door, or one left as remains, does not stop shots, so the event is
				// dropped instead of counting as a hit.
				if (mapObstacle.Door != null && (mapObstacle.Door.State == Door.DoorState.Opened || mapObstacle.Door.State == Door.DoorState.Remains))
				{
					HitResolveSystem._cacheEntities.ScheduleDestroy(entity);
					return;
				}
				ObstacleHealth obstacleHealth = mapObstacle.ObstacleHealth;
				if (obstacleHealth != null)
				{
					int num = obstacleHealth.HitChanceOnShoot;
					int num2 = obstacleHealth.BlockChance;
					Player player = HitResolveSystem._cacheCreatures.Player;
					if (player != null && !obstacleHealth.IsDestroyed)
					{
						CellPosition position = mapObstacle.Position;
						CellPosition position2 = player.CreatureData.Position;
						int num3 = position2.X - position.X;
						int num4 = position2.Y - position.Y;
						// The cover bonus applies only when the player stands on one of the eight
						// cells around the obstacle; the OR test rules out the player's own cell.
						// For example, offsets (1, -1) qualify, (0, 0) and (2, 0) do not.
						if ((num3 | num4) != 0 && Mathf.Abs(num3) <= 1 && Mathf.Abs(num4) <= 1)
						{
							num += player.CreatureData.CoverHitChanceBonus;
							num2 += player.CreatureData.CoverBlockChanceBonus;
						}
					}
					// The roll is an integer from 1 to 100 inclusive, and a roll equal to the
					// chance counts as a miss. With a hit chance of 30, rolls 1 to 29 hit, so the
					// hit rate is 29%.
					hitEvent.WasMiss = (UnityEngine.Random.Range(1, 101) >= num);
					// The block chance is a percentage turned into a fraction, e.g. 40 becomes
					// 0.4, for ProcessObstaclePierce to subtract from the projectile's pierce
					// chance.
					ptr.PierceBlock = (float)num2 * 0.01f;
					return;
				}
				// A door without obstacle health is never missed. Its block value depends on its
				// state, unless it can be pierced. An obstacle with neither health nor a door
				// leaves WasMiss and PierceBlock as they were.
				if (mapObstacle.Door != null)
				{
					hitEvent.WasMiss = false;
					if (mapObstacle.Door.CanBePierced)
					{
						ptr.PierceBlock = 0f;
						return;
					}
					switch (mapObstacle.Door.State)
					{
					case Door.DoorState.Closed:
					case Door.DoorState.Blocked:
						ptr.PierceBlock = 1f;
						return;
					case Door.DoorState.Shattered:
						ptr.PierceBlock = 0.5f;
						return;
					default:
						ptr.PierceBlock = 0f;
						break;
					}
				}
			});
		}

		private static void ProcessCreatureAccuracy()
		{
			HitResolveSystem._cacheEntities.Filter().With<CollisionWithCreature>().ForEach(delegate(int entity, ref HitEvent hitEvent)
			{
				if (!HitResolveSystem._cacheEntities.IsAlive(hitEvent.ProjEntityId))
				{
					HitResolveSystem._cacheEntities.ScheduleDestroy(entity);
					return;
				}
				ref ProjectileRuntimeData ptr = ref HitResolveSystem._cacheEntities.GetRef<ProjectileRuntimeData>(hitEvent.ProjEntityId);
				ref CollisionWithCreature ptr2 = ref HitResolveSystem._cacheEntities.GetRef<CollisionWithCreature>(entity);
				Creature creature = HitResolveSystem._cacheCreatures.GetCreature(ptr2.CreatureUid);
				if (creature == null)
				{
					HitResolveSystem._cacheEntities.ScheduleDestroy(entity);
					return;
				}
				// The attacked trigger fires first with false for every resolved shot; it fires
				// again with true only once the shot is known to hit.
				creature.ActivateAttackedTrigger(false);
				hitEvent.CreatureTargetAlliance = creature.CreatureData.CreatureAlliance;
				hitEvent.TargetNameTagId = SharedStringIds.Register(creature.CreatureData.LocalizationId);
				hitEvent.TargetDodge = DamageSystem.GetProgressionDodge(creature, HitResolveSystem._cacheStatistics, HitResolveSystem._cacheDifficulty);
				float num = ptr.Accuracy - hitEvent.TargetDodge;
				// The hit chance is accuracy minus dodge, held between MinHitChance and
				// CapAccuracy; IsMaxHitChance skips the subtraction and uses the cap. For example,
				// accuracy 0.8 and dodge 0.3 give 0.5 when that lies within the bounds.
				float num2 = ptr.IsMaxHitChance ? Data.Global.CapAccuracy : Mathf.Clamp(num, Data.Global.MinHitChance, Data.Global.CapAccuracy);
				float min = UnityEngine.Random.Range(0f, 1f);
				// Both ends of the float range are inclusive, so a roll equal to the hit chance
				// still hits.
				hitEvent.WasMiss = (min > num2);
				Creature creature2 = HitResolveSystem._cacheCreatures.GetCreature(hitEvent.OwnerUid);
				// Without a live owner, the hit or miss is recorded, but no owner callbacks,
				// suppression or dodge trigger follow.
				if (creature2 == null)
				{
					return;
				}
				if (!hitEvent.WasMiss)
				{
					creature2.OnHit();
					creature.ActivateAttackedTrigger(true);
					if (!creature.IsSeenByPlayer)
					{
						creature2.OnBlindHit();
						return;
					}
				}
				else
				{
					// A missed shot with suppressing power spawns a separate SuppressTarget entity
					// for the target instead of changing the target here.
					if (ptr.SuppressedAccuracy > 0f)
					{
						int entity2 = HitResolveSystem._cacheEntities.CreateEntity();
						SuppressTarget component = new SuppressTarget
						{
							TargetUid = ptr2.CreatureUid,
							SuppressedAccuracy = ptr.SuppressedAccuracy
						};
						HitResolveSystem._cacheEntities.Add<SuppressTarget>(entity2, component);
					}
					creature.ActivateDodgedTrigger();
				}
			});
		}

		private static void CreateHitConsequences()
		{
			HitResolveSystem._cacheEntities.Filter().ForEach(delegate(int entity, ref HitEvent hitEvent)
			{
				if (hitEvent.WasMiss)
				{
					return;
				}
				// Wall hits are kept even when the projectile is gone; other events with a dead
				// projectile are dropped before any consequence is created.
				if (!HitResolveSystem._cacheEntities.IsAlive(hitEvent.ProjEntityId) && !HitResolveSystem._cacheEntities.Has<CollisionWithWall>(entity))
				{
					HitResolveSystem._cacheEntities.ScheduleDestroy(entity);
					return;
				}
				ref ProjectileRuntimeData @ref = ref HitResolveSystem._cacheEntities.GetRef<ProjectileRuntimeData>(hitEvent.ProjEntityId);
				Creature creature = HitResolveSystem._cacheCreatures.GetCreature(hitEvent.OwnerUid);
				if (creature != null)
				{
					// Noise is made unless the roll lands at or below the owner's summed
					// noise-suppression perk value. A sum of 0.25 lets roughly three shots in four
					// make gunshot noise at the position the projectile had before the hit.
					if (PerkSystem.GetPerkParameterSumFloat(creature.CreatureData, "FNoiseSuppression", WeaponClass.None, WeaponSubClass.None) < UnityEngine.Random.Range(0f, 1f))
					{
						int entity2 = HitResolveSystem._cacheEntities.CreateEntity();
						PropagatesNoise component = new PropagatesNoise
						{
							NoiseType = NoiseType.Gunshot,
							Position = hitEvent.PreviousPosition
						};
						HitResolveSystem._cacheEntities.Add<PropagatesNoise>(entity2, component);
					}
					string b;
					// An "SExplosive" trait on the ammo of the owner's current weapon always adds
					// an explosion at the hit point, whose type is the trait's string value.
					if (ItemTraitSystem.TryGetValue<string>(creature.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>().OverridenAmmo.Traits, "SExplosive", out b))
					{
						int entity3 = HitResolveSystem._cacheEntities.CreateEntity();
						int explosionTypeId = SharedStringIds.Register(b);
						ExplosionRequest component2 = new ExplosionRequest
						{
							Position = hitEvent.HitPosition,
							ExplosionTypeId = explosionTypeId,
							OwnerUid = hitEvent.OwnerUid
						};
						HitResolveSystem._cacheEntities.Add<ExplosionRequest>(entity3, component2);
					}
					// The projectile's own explosion is a separate roll and can be added on top of
					// the ammo trait explosion.
					if (@ref.ProjectileExplosionChance > 0f && @ref.ProjectileExplosionChance > UnityEngine.Random.Range(0f, 1f))
					{
						int entity4 = HitResolveSystem._cacheEntities.CreateEntity();
						ExplosionRequest component3 = new ExplosionRequest
						{
							Position = hitEvent.HitPosition,
							ExplosionTypeId = @ref.ProjectileExplosionId,
							OwnerUid = hitEvent.OwnerUid
						};
						HitResolveSystem._cacheEntities.Add<ExplosionRequest>(entity4, component3);
						return;
					}
				}
				else
				{
					// Hits with no live owner always make gunshot noise, since no perk can
					// suppress it.
					int entity5 = HitResolveSystem._cacheEntities.CreateEntity();
					PropagatesNoise component4 = new PropagatesNoise
					{
						NoiseType = NoiseType.Gunshot,
						Position = hitEvent.PreviousPosition
					};
					HitResolveSystem._cacheEntities.Add<PropagatesNoise>(entity5, component4);
				}
			});
		}

		private static void ProcessExplosion()
		{
			HitResolveSystem._cacheEntities.Filter().ForEach(delegate(int e, ref ExplosionRequest explosion)
			{
				// The request keeps only a shared string id, so it is turned back into the record
				// key before the explosion data is looked up.
				string id = SharedStringIds.Get(explosion.ExplosionTypeId);
				ExplosionRecord record = Data.Explosions.GetRecord(id, true);
				ExplosionDescriptor explosionDescriptor = record.ContentDescriptor as ExplosionDescriptor;
				ExplosionEntity.ExplosionVisualParameters visualParameters = new ExplosionEntity.ExplosionVisualParameters
				{
					VisualDelay = explosionDescriptor.visualExplosionDelay,
					ShakeOnExplosion = explosionDescriptor.shakeCameraOnExplosion,
					ExpSoundBank = explosionDescriptor.explosionSoundBank,
					ClearGibsRadiusInPixels = explosionDescriptor.clearGibsRadiusInPixels
				};
				// Explosions on Deep cells create no visuals, damage or sound; the request is only
				// scheduled for removal.
				if (HitResolveSystem._cacheMapGrid.GetCell(explosion.Position, true).Type != MapCellType.Deep)
				{
					Vector3 v = (Vector3)HitResolveSystem._cacheMapRenderer.CoordsToPositionCenterPivot(explosion.Position);
					if (record.Parameters.VisualExplosion)
					{
						GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(explosionDescriptor.explosion, SingletonMonoBehaviour<DungeonGameMode>.Instance.transform);
						gameObject.transform.position = v + explosionDescriptor.visualExplosionOffset;
						visualParameters.ExpLightUpdater = gameObject.GetComponentInChildren<ExplosionLightUpdater>(true);
						visualParameters.ExpAnimator = gameObject.GetComponent<FrameAnimator>();
						visualParameters.ExpAnimator.Renderer.enabled = false;
					}
					Creature creature = HitResolveSystem._cacheCreatures.GetCreature(explosion.OwnerUid);
					// The request is dropped without an explosion when its owner no longer exists,
					// even if the visual object was already created above.
					if (creature == null)
					{
						HitResolveSystem._cacheEntities.ScheduleDestroy(e);
						return;
					}
					ExplosionEntity.ExplosionParameters parameters = record.Parameters;
					// Damage is scaled by the owner's grenade multiplier and rounded, e.g. 40 ×
					// 1.25 = 50.
					parameters.Damage = Mathf.RoundToInt((float)parameters.Damage * creature.CreatureData.GrenadeDamageMult);
					parameters.IsPlayerFire = (creature is Player);
					SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(explosion.Position, parameters, visualParameters, creature).ExplodeNow();
					if (visualParameters.ExpSoundBank != null)
					{
						SingletonMonoBehaviour<SoundController>.Instance.PlaySound(v, visualParameters.ExpSoundBank, false, false, 0f);
					}
				}
				HitResolveSystem._cacheEntities.ScheduleDestroy(e);
			});
		}

		private static void ProcessObstaclePierce()
		{
			// Wall collisions are left out; a hit event with both components takes no obstacle
			// pierce roll.
			HitResolveSystem._cacheEntities.Filter().With<CollisionWithObstacle>().Without<CollisionWithWall>().ForEach(delegate(int entity, ref HitEvent hitEvent)
			{
				if (!HitResolveSystem._cacheEntities.IsAlive(hitEvent.ProjEntityId))
				{
					return;
				}
				if (hitEvent.WasMiss)
				{
					return;
				}
				ref CollisionWithObstacle ptr = ref HitResolveSystem._cacheEntities.GetRef<CollisionWithObstacle>(entity);
				ref ProjectileRuntimeData ptr2 = ref HitResolveSystem._cacheEntities.GetRef<ProjectileRuntimeData>(hitEvent.ProjEntityId);
				float num = ptr2.PierceChance - ptr.PierceBlock;
				// A block of zero always lets the shot through. Otherwise the roll must beat
				// pierce chance minus block, e.g. 0.7 − 0.5 leaves a 0.2 chance. A block of 1
				// cannot be pierced unless the pierce chance is above 1.
				hitEvent.WasPierced = (ptr.PierceBlock == 0f || UnityEngine.Random.Range(0f, 1f) < num);
				if (hitEvent.WasPierced)
				{
					return;
				}
				// A hit that is not pierced ends the projectile, so it cannot go on to hit
				// anything else.
				HitResolveSystem._cacheEntities.ScheduleDestroy(hitEvent.ProjEntityId);
			});
		}

		private static void ProcessCreaturePierce()
		{
			HitResolveSystem._cacheEntities.Filter().With<CollisionWithCreature>().Without<CollisionWithWall>().ForEach(delegate(int entity, ref HitEvent hitEvent)
			{
				if (!HitResolveSystem._cacheEntities.IsAlive(hitEvent.ProjEntityId))
				{
					HitResolveSystem._cacheEntities.ScheduleDestroy(entity);
					return;
				}
				if (hitEvent.WasMiss)
				{
					return;
				}
				ref ProjectileRuntimeData @ref = ref HitResolveSystem._cacheEntities.GetRef<ProjectileRuntimeData>(hitEvent.ProjEntityId);
				float num = UnityEngine.Random.Range(0f, 1f);
				// Creatures have no block value, so the pierce chance is used as it stands.
				hitEvent.WasPierced = (num < @ref.PierceChance);
				if (hitEvent.WasPierced)
				{
					return;
				}
				HitResolveSystem._cacheEntities.ScheduleDestroy(hitEvent.ProjEntityId);
			});
		}

		private static void CreateDamageRequest()
		{
			HitResolveSystem._cacheEntities.Filter().ForEach(delegate(int entity, ref HitEvent hitEvent)
			{
				if (hitEvent.WasMiss)
				{
					return;
				}
				int entity2 = HitResolveSystem._cacheEntities.CreateEntity();
				DamageRequest item = new DamageRequest
				{
					OwnerUid = hitEvent.OwnerUid,
					Position = hitEvent.HitPosition,
					ProjEntityId = hitEvent.ProjEntityId
				};
				// The target type is chosen in order: creature, then obstacle, then wall for any
				// other hit. An event with both creature and obstacle components yields only a
				// creature request.
				if (HitResolveSystem._cacheEntities.Has<CollisionWithCreature>(entity))
				{
					ref CollisionWithCreature ptr = ref HitResolveSystem._cacheEntities.GetRef<CollisionWithCreature>(entity);
					item.TargetUid = ptr.CreatureUid;
					// The dodge found in ProcessCreatureAccuracy goes along so the damage step can
					// use it without computing it again.
					item.Dodge = hitEvent.TargetDodge;
					HitResolveSystem._cacheEntities.Add<DamageRequest>(entity2, item);
					DamageRequestCreature item2 = new DamageRequestCreature
					{
						TargetNameTagId = hitEvent.TargetNameTagId,
						CreatureTargetAlliance = hitEvent.CreatureTargetAlliance
					};
					HitResolveSystem._cacheEntities.Add<DamageRequestCreature>(entity2, item2);
					return;
				}
				if (HitResolveSystem._cacheEntities.Has<CollisionWithObstacle>(entity))
				{
					ref CollisionWithObstacle ptr2 = ref HitResolveSystem._cacheEntities.GetRef<CollisionWithObstacle>(entity);
					item.TargetObstacleUid = ptr2.ObstacleUid;
					HitResolveSystem._cacheEntities.Add<DamageRequest>(entity2, item);
					HitResolveSystem._cacheEntities.Add<DamageRequestObstacle>(entity2, default(DamageRequestObstacle));
					return;
				}
				HitResolveSystem._cacheEntities.Add<DamageRequest>(entity2, item);
				HitResolveSystem._cacheEntities.Add<DamageRequestWall>(entity2, default(DamageRequestWall));
			});
		}

		private static void TempHitEventCleaner()
		{
			// Every hit event is scheduled for removal, whether it hit, missed or was already
			// scheduled by an earlier pass.
			HitResolveSystem._cacheEntities.Filter().ForEach(delegate(int entity, ref HitEvent _)
			{
				HitResolveSystem._cacheEntities.ScheduleDestroy(entity);
			});
		}
	}
}
