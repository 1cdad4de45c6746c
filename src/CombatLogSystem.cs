/*
 * Builds combat log entries for raid events and appends them to a size-bounded list, each stamped
 * with the current turn number. Attacks use two steps: a Begin method creates the entry, adds it
 * and returns it. The matching Finish method then removes it on a miss or fills in the final
 * damage and damage type. Most creature events are dropped unless the creature is seen by the
 * player. Range attack, message, player death and turned ally entries skip that check. Creatures
 * are reduced to a localization tag of the form monster.<id>.name plus their alliance.
 */
using System.Collections.Generic;
using MELLAFEN;
using UnityEngine;

namespace MELLAFEN
{
    public static class CombatLogSystem
    {
        /// <summary>
        /// The entry is returned even when neither creature is seen and nothing is logged, so
        /// FinishMeleeAttackLogEntry still updates an object that may not be in the log.
        /// </summary>
        public static MeleeAttackLogEntry BeginAddMeleeAttackEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature attacker, Creature victim, BasePickupItem weapon)
        {
            var entry = new MeleeAttackLogEntry
            {
                Attacker = GetCreatureInfo(attacker),
                Victim = GetCreatureInfo(victim),
                WeaponId = weapon == null ? string.Empty : weapon.Id,
            };
            // Logged if either side is visible, unlike the single-creature methods below, which
            // require that creature itself to be seen.
            if (attacker.IsSeenByPlayer || victim.IsSeenByPlayer)
            {
                AddEntry(raidMetadata, combatLog, entry);
            }
            return entry;
        }

        public static void FinishMeleeAttackLogEntry(CombatLog combatLog, MeleeAttackLogEntry entry, DamageHitInfo hitInfo)
        {
            // The entry was already added by the Begin step, so a miss has to take it back out
            // rather than just leave its damage unset.
            if (hitInfo.wasMiss)
            {
                //Remove attack log
                combatLog.Values.Remove(entry);
                return;
            }

            // The Begin step recorded the weapon before the hit was resolved; when the hit did not
            // use it, the id is blanked afterwards.
            if (!hitInfo.usedWeapon)
            {
                entry.WeaponId = string.Empty;
            }

            entry.FinalDmg = hitInfo.finalDmg;
            entry.DmgType = hitInfo.info.damage;
        }

        /// <summary>
        /// Attacker, victim and weapon arrive as integer handles resolved through SharedStringIds,
        /// and alliances are passed in separately because no Creature objects are available here.
        /// </summary>
        public static RangeAttackLogEntry BeginAddRangeAttackEntry(RaidMetadata raidMetadata, CombatLog combatLog, int attackerBlob, int victimBlob, CreatureAlliance attackerAlly, CreatureAlliance victimAlly, int weaponIdBlob)
        {
            var entry = new RangeAttackLogEntry
            {
                Attacker = GetCreatureInfo(SharedStringIds.Get(attackerBlob), attackerAlly),
                Victim = GetCreatureInfo(SharedStringIds.Get(victimBlob), victimAlly),
                WeaponId = SharedStringIds.Get(weaponIdBlob),
            };
            // No visibility check here: range attack entries are always logged.
            AddEntry(raidMetadata, combatLog, entry);
            return entry;
        }

        public static void FinishRangeAttackLogEntry(CombatLog combatLog, RangeAttackLogEntry entry, DamageHitInfo hitInfo)
        {
            if (hitInfo.wasMiss)
            {
                //Remove attack log
                combatLog.Values.Remove(entry);
                return;
            }

            entry.FinalDmg = hitInfo.finalDmg;
            entry.DmgType = hitInfo.info.damage;
        }

        public static void AddUltimateUsedEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature, string ultimateId)
        {
            // Hidden creatures produce no entry; the same guard opens each single-creature Add
            // method that follows.
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new UltimateUsedLogEntry
            {
                Creature = GetCreatureInfo(creature),
                UltimateId = ultimateId,
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddGrenadeThrowedEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature, string grenadeId)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new GrenadeThrowedLogEntry
            {
                Creature = GetCreatureInfo(creature),
                GrenadeId = grenadeId,
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddItemDroppedFromBackpackEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature, string itemId)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            // Only the item id is stored; the creature is used just for the visibility check.
            var entry = new ItemDroppedFromBackpackLogEntry
            {
                ItemId = itemId,
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddCreatureVommitingEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new CreatureVommitingLogEntry
            {
                Creature = GetCreatureInfo(creature),
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddCreatureOverheatEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new CreatureOverheatLogEntry
            {
                Creature = GetCreatureInfo(creature),
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddPainStunEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new PainStunLogEntry
            {
                Creature = GetCreatureInfo(creature),
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddCommonStunEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new CommonStunLogEntry
            {
                Creature = GetCreatureInfo(creature),
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddFrozenStunEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new FrozenStunLogEntry
            {
                Creature = GetCreatureInfo(creature),
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddShockStunEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new ShockStunLogEntry
            {
                Creature = GetCreatureInfo(creature),
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddWoundReceivedEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature victim, string woundSlotId, string dmgType, WoundCategory woundCategory)
        {
            if (!victim.IsSeenByPlayer)
            {
                return;
            }

            // Records who was wounded, which slot, the damage type and the wound category; no
            // damage amount is stored for wounds.
            var entry = new WoundReceivedLogEntry
            {
                Victim = GetCreatureInfo(victim),
                WoundCategory = woundCategory,
                DmgType = dmgType,
                WoundSlotId = woundSlotId,
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddExplosionDmgReceivedEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature victim, int finalDmg, string dmgType)
        {
            if (!victim.IsSeenByPlayer)
            {
                return;
            }

            // Explosion and hazard damage entries store the already-final damage passed in by the
            // caller; nothing is computed here.
            var entry = new ExplosionDmgReceivedLogEntry
            {
                Creature = GetCreatureInfo(victim),
                FinalDmg = finalDmg,
                DmgType = dmgType,
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddHazardDmgReceivedEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature victim, int finalDmg, string dmgType)
        {
            if (!victim.IsSeenByPlayer)
            {
                return;
            }

            var entry = new HazardDmgReceivedLogEntry
            {
                Creature = GetCreatureInfo(victim),
                FinalDmg = finalDmg,
                DmgType = dmgType,
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddMessageEntry(RaidMetadata raidMetadata, CombatLog combatLog, string messageTag, Color color)
        {
            // Messages bypass the visibility check and carry a tag plus a display colour instead
            // of creature info.
            var entry = new MessageLogEntry
            {
                MessageTag = messageTag,
                Color = color,
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddMonsterDeathEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature creature)
        {
            if (!creature.IsSeenByPlayer)
            {
                return;
            }

            var entry = new MonsterDeathLogEntry
            {
                Victim = GetCreatureInfo(creature),
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddPlayerDeathEntry(RaidMetadata raidMetadata, CombatLog combatLog, Mercenary mercenary, HealthInfo.DeathReason deathReason)
        {
            // Player deaths are always logged and use the mercenary's agent name directly rather
            // than a localization tag.
            var entry = new PlayerDeathLogEntry
            {
                DeathReason = deathReason,
                AgentName = mercenary.AgentName,
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        public static void AddTurnedAllyEntry(RaidMetadata raidMetadata, CombatLog combatLog, Creature ally, Creature leader)
        {
            // Turned ally entries are logged without a visibility check and keep both the ally and
            // its leader.
            var entry = new TurnAllyLogEntry
            {
                Ally = GetCreatureInfo(ally),
                Leader = GetCreatureInfo(leader),
            };
            AddEntry(raidMetadata, combatLog, entry);
        }

        /// <summary>
        /// Example: locId "wolf" gives the tag "monster.wolf.name"; the id is concatenated as is.
        /// </summary>
        private static CombatLogCreatureInfo GetCreatureInfo(string locId, CreatureAlliance alliance)
        {
            return new CombatLogCreatureInfo
            {
                LocalizationTag = "monster." + locId + ".name",
                Alliance = alliance,
            };
        }

        /// <summary>
        /// Builds the same tag form from the creature's own data, so both overloads yield matching
        /// tags for the same monster.
        /// </summary>
        private static CombatLogCreatureInfo GetCreatureInfo(Creature creature)
        {
            return new CombatLogCreatureInfo
            {
                LocalizationTag = "monster." + creature.CreatureData.LocalizationId + ".name",
                Alliance = creature.CreatureData.CreatureAlliance,
            };
        }

        private static void AddEntry(RaidMetadata raidMetadata, CombatLog combatLog, CombatLogEntry entry)
        {
            // Every entry gets its turn stamp here, so callers never set TurnIndex themselves.
            entry.TurnIndex = raidMetadata.TurnNumber;
            combatLog.Values.Add(entry);
            // The >= comparison leaves the log one below the configured maximum, dropping the
            // oldest entries first. Example: with a maximum of 100, adding the 100th entry removes
            // the oldest and 99 remain. Begin entries can therefore be trimmed before their Finish
            // call runs.
            while (combatLog.Values.Count >= SingletonMonoBehaviour<GameSettings>.Instance.CombatLogMaxSize)
            {
                combatLog.Values.RemoveAt(0);
            }
        }
    }
}
