/*
 * Builds a monster's AI state machine and holds the conditions that decide when the monster moves
 * between states. ConfigureBehaviour registers states, timers and maneuvers on an AiBehaviour. It
 * then calls one Initialize...Transitions helper per source state to wire the transitions, and
 * hands the monster to Initialize last. Each transition lambda forwards to a static condition
 * method that receives the from and to states, an optional AI event and an isTransitioning flag.
 * Most conditions return whether the move may happen and write data such as a target or a cell
 * into the destination state only when isTransitioning is true. Vision queries go through pooled
 * lists that are released in finally blocks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    /// <summary>
    /// Holds no fields of its own. Every lambda registered here captures the AiBehaviour and the
    /// Creatures, MapObstacles and MapGrid objects passed to ConfigureBehaviour, so each later
    /// condition check reads those same instances rather than copies taken at setup.
    /// </summary>
    public static class AiBehaviourSystem
    {
        #region Configuration

        /// <summary>
        /// Wires one monster's behaviour in a fixed order: states, timers, maneuvers, transitions,
        /// then Initialize. The transition helpers reference states by type and
        /// InitializeObsoleteTransitions calls HasState, so the state registrations must stay ahead
        /// of them.
        /// </summary>
        public static void ConfigureBehaviour(Monster monster, AiBehaviour aiBehaviour, AIFactory aiFactory,
            Creatures creatures, MapObstacles mapObstacles, MapGrid mapGrid)
        {
            // Idle is the only state registered as the entry state. Every other state is reached
            // only through the transitions registered further down.
            aiBehaviour.TryAddState<Idle>(aiFactory, isEntryState: true);
            aiBehaviour.TryAddState<IdleMigrate>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<IdleFollow>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Attack>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Reload>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Eccolapsed>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<EccolapseBack>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Investigate>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Sleep>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<FollowTarget>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Stasis>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Stay>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<SeekGift>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Panic>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Defense>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Surrender>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<PickWeapon>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Rage>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<Revive>(aiFactory, isEntryState: false);
            aiBehaviour.TryAddState<HealTeammate>(aiFactory, isEntryState: false);

            // Timers
            aiBehaviour.TryAddTimer<MigrationAITimer, Idle, Sleep>(aiFactory);
            // Each timer registration pairs a timer type with the states listed after it.
            // Conditions later fetch timers by AITimerType through TryGetTimer and return false
            // when the timer is absent, so dropping a timer here quietly disables every transition
            // that waits on it.
            aiBehaviour.TryAddTimer<StartSleepAITimer, Idle>(aiFactory);
            aiBehaviour.TryAddTimer<InvestigationAITimer, Investigate>(aiFactory);
            // Attack, Defense, Panic, Surrender and Rage share one hunt timer; the "hunt is over"
            // transitions out of all of them read this same timer.
            aiBehaviour.TryAddTimer<HuntAITimer, Attack, Defense, Panic, Surrender, Rage>(aiFactory);
            // The CantMove timer is attached to exactly the four states whose exits use
            // ToIdle_CantMove: PickWeapon, IdleMigrate, SeekGift and HealTeammate. A new state
            // that uses that exit needs to be added to this list.
            aiBehaviour.TryAddTimer<CantMoveAITimer, PickWeapon, IdleMigrate, SeekGift, HealTeammate>(aiFactory);
            // ToIdle_EccolapseDone reads this timer as the only way out of Eccolapsed that is
            // registered in this class.
            aiBehaviour.TryAddTimer<EccolapseAITimer, Eccolapsed>(aiFactory);

            // Maneuvers
            aiBehaviour.TryAddManeuver<ReloadManeuver, Attack, Defense, FollowTarget, Rage>(aiFactory);
            // Maneuvers follow the same pattern as timers: the first type argument is the maneuver
            // and the rest are the states it is attached to. No condition in this class reads a
            // maneuver, so adding or moving one here changes no transition.
            aiBehaviour.TryAddManeuver<GrenadeManeuver, Attack, Defense, FollowTarget>(aiFactory);
            aiBehaviour.TryAddManeuver<SetDeviceManeuver, Attack, Defense>(aiFactory);
            // HealSelfManeuver and PlayerWalkAwayManeuver attach only to the three idle-style
            // states. The grenade, ability and reload maneuvers attach to combat states such as
            // Attack, Defense and FollowTarget.
            aiBehaviour.TryAddManeuver<HealSelfManeuver, IdleFollow, Idle, IdleMigrate>(aiFactory);
            aiBehaviour.TryAddManeuver<UltimateManeuver, Defense, Attack>(aiFactory);
            aiBehaviour.TryAddManeuver<GrenadeEvadeManeuver, Defense, Attack, Investigate>(aiFactory);
            aiBehaviour.TryAddManeuver<PlayerWalkAwayManeuver, Idle, IdleFollow, IdleMigrate>(aiFactory);
            aiBehaviour.TryAddManeuver<TargetAbilityManeuver, Defense, Attack, FollowTarget>(aiFactory);
            aiBehaviour.TryAddManeuver<AoEAbilityManeuver, Defense, Attack, FollowTarget>(aiFactory);
            aiBehaviour.TryAddManeuver<SurvivalAbilityManeuver, Defense, Attack, FollowTarget>(aiFactory);
            aiBehaviour.TryAddManeuver<AdvantageAbilityManeuver, Defense, Attack, FollowTarget>(aiFactory);
            aiBehaviour.TryAddManeuver<MovementAbilityManeuver, Attack, FollowTarget>(aiFactory);


            // Transition setup runs after all TryAddState calls. InitializeObsoleteTransitions
            // queries HasState and would see an incomplete state list if it ran earlier.
            InitializeIdleTransitions(aiBehaviour, mapGrid, creatures, mapObstacles);
            InitializeIdleFollowTransitions(aiBehaviour, mapGrid, creatures, mapObstacles);
            InitializeIdleMigrateTransitions(aiBehaviour, mapGrid, creatures, mapObstacles);
            InitializeInvestigationTransitions(aiBehaviour, mapGrid, creatures);
            InitializeAttackTransitions(aiBehaviour, mapGrid, creatures);
            InitializeDefenseTransitions(aiBehaviour, mapGrid, creatures);
            InitializePanicTransitions(aiBehaviour, mapGrid, creatures);
            InitializeRageTransitions(aiBehaviour, mapGrid, creatures);
            InitializeSurrenderTransitions(aiBehaviour, mapGrid, creatures);
            InitializeReviveTransitions(aiBehaviour, mapGrid, creatures);
            InitializeSleepTransitions(aiBehaviour, mapGrid, creatures);
            InitializePickWeaponTransitions(aiBehaviour, mapGrid, creatures);
            InitializeSeekGiftTransitions(aiBehaviour, mapGrid, creatures);
            InitializeFollowTargetTransitions(aiBehaviour, mapGrid, creatures);
            InitializeFightCallTransitions(aiBehaviour, mapGrid, creatures);
            InitializeEccolapseTransitions(aiBehaviour, mapGrid, creatures, mapObstacles);
            InitializeHealTeammateTransitions(aiBehaviour, mapGrid, creatures);
            InitializeObsoleteTransitions(aiBehaviour, mapGrid, creatures);

            // Initialize receives the monster only once the whole set of states, timers, maneuvers
            // and transitions has been registered.
            aiBehaviour.Initialize(monster);
        }


        /// <summary>
        /// Registers every exit from Idle. InitializeIdleFollowTransitions repeats this list with
        /// LostLeader in place of FoundLeader, and the migrate and pick-weapon helpers repeat most
        /// of it, so a change to one idle reaction usually has to be mirrored in those helpers too.
        /// </summary>
        private static void InitializeIdleTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures, MapObstacles mapObstacles)
        {
            // Transitions
            aiBehaviour.AddTransition<Idle, Attack>(
                (fromState, toState, isTransitioning) =>
                    ToOffense_EndlessHunt(toState, creatures, mapObstacles, aiBehaviour, isTransitioning),
                "Endless hunt");

            // FoundLeader passes when the group has a leader other than this monster. LostLeader
            // on the IdleFollow side is its exact complement, so the two conditions switch the
            // monster between Idle and IdleFollow as leadership changes.
            aiBehaviour.AddTransition<Idle, IdleFollow>((fromState, toState, isTransitioning) => FoundLeader(creatures, aiBehaviour), "Found Leader");
            // An event transition is tried only for the AIEventType given. The condition still
            // type-checks the event: ToInvestigate_Damage returns false unless the event is a
            // DamageAIEvent, and on success it sends the monster to investigate the event's
            // DamageSource cell.
            aiBehaviour.AddEventTransition<Idle, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Damage(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Damage,
                "Received Damage");
            aiBehaviour.AddEventTransition<Idle, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_DamageDodge(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.DamageDodge,
                "Dodged Damage");
            aiBehaviour.AddEventTransition<Idle, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Noise(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Noise,
                "Heard noise");
            aiBehaviour.AddEventTransition<Idle, Investigate>((aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Call(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.InvestigationCall,
                "Called to investigate");
            // Two handlers listen for TeammateDeath from Idle. This one reaches Panic only on a
            // chance roll taken from the preset. The Investigate handler registered right after it
            // accepts any TeammateDeathAIEvent and sends the monster to the death position.
            aiBehaviour.AddEventTransition<Idle, Panic>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToPanic_TeammateDeath(aiBehaviour, aiEvent, toState, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            aiBehaviour.AddEventTransition<Idle, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    IdleToInvestigate_TeammateDeath(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            // FoundGift rejects the drop when the current state does not react to player gifts,
            // the monster is allied with the player, the drop cell is not visible, or the item
            // class is not listed in the preset.
            aiBehaviour.AddEventTransition<Idle, SeekGift>((aiEvent, fromState, toState, isTransitioning) =>
                FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            // ToPanic_SeeEccolapse rolls PanicChanceByEccolapse on every evaluation. A monster
            // that keeps seeing an eccolapsing enemy therefore gets a fresh chance each time this
            // condition runs.
            aiBehaviour.AddTransition<Idle, Panic>((fromState, toState, isTransitioning) =>
                ToPanic_SeeEccolapse(aiBehaviour, toState, isTransitioning), "Panic because of eccolapse");
            // Seeing an enemy from an idle state leads to Investigate, not straight to combat.
            // Escalation to Attack or Defense happens later through Investigate's own See Enemy
            // branch.
            aiBehaviour.AddTransition<Idle, Investigate>(
                (fromState, toState, isTransitioning) =>
                    ToInvestigate_FoundEnemy(toState, aiBehaviour, isTransitioning),
                "See Enemy");
            aiBehaviour.AddTransition<Idle, Investigate>(
                (fromState, toState, isTransitioning) =>
                    ToInvestigate_SeeGrenade(toState, aiBehaviour, isTransitioning),
                "See Grenade");
            // ToRevive_SeeCorpse needs CanUseItems, a visible allied corpse and a resurrect kit
            // whose target id matches that corpse's creature class.
            aiBehaviour.AddTransition<Idle, Revive>((fromState, toState, isTransitioning) => ToRevive_SeeCorpse(aiBehaviour, toState, isTransitioning),
                "See Teammate Corpse");
            // Healing a teammate needs CanUseItems, a group index other than -1, a healing item in
            // inventory, and a group member at half health or less.
            aiBehaviour.AddTransition<Idle, HealTeammate>(
                (fromState, toState, isTransitioning) =>
                    ToHealTeammate_HasDamagedTeammate(aiBehaviour, creatures, toState, isTransitioning),
                "Has Damaged Teammate");
            // Corpses listed in Investigate's IgnoredCorpsesSet are skipped, so the monster is
            // drawn only to corpses it has not already set aside.
            aiBehaviour.AddTransition<Idle, Investigate>(
                (fromState, toState, isTransitioning) => ToInvestigate_FoundCorpse(toState, aiBehaviour, isTransitioning),
                "See Corpse");
            // Weapon pickup is considered only when both weapon slots are empty and a pile holding
            // an item one of those slots accepts is visible.
            aiBehaviour.AddTransition<Idle, PickWeapon>(
                (fromState, toState, isTransitioning) => ToPickWeapon_Found(toState, aiBehaviour, isTransitioning),
                "Unarmed, See Weapon");
            // Only the group leader migrates, and only once the Migration timer reports done.
            // Followers reach IdleMigrate through no transition in this helper.
            aiBehaviour.AddTransition<Idle, IdleMigrate>((fromState, toState, isTransitioning) => ToMigrate_Timer(aiBehaviour),
                "Migration timer");
            // Sleep requires the preset flag PeriodicallySleeps as well as a finished StartSleep
            // timer. Without the flag, the timer registered above never leads anywhere.
            aiBehaviour.AddTransition<Idle, Sleep>((fromState, toState, isTransitioning) => IdleToSleep_Timer(aiBehaviour),
                "Periodic Sleep Timer");
        }

        /// <summary>
        /// Mirrors Idle's exits almost one for one. The difference is the leader check: this state
        /// returns to Idle through LostLeader, while Idle enters it through FoundLeader.
        /// </summary>
        private static void InitializeIdleFollowTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures, MapObstacles mapObstacles)
        {
            // Transitions
            aiBehaviour.AddTransition<IdleFollow, Attack>(
                (fromState, toState, isTransitioning) =>
                    ToOffense_EndlessHunt(toState, creatures, mapObstacles, aiBehaviour, isTransitioning),
                "Endless hunt");
            // LostLeader checks that the group has no leader (-1) or that the monster itself is
            // the leader.
            aiBehaviour.AddTransition<IdleFollow, Idle>((fromState, toState, isTransitioning) => LostLeader(creatures, aiBehaviour), "Found Leader");
            aiBehaviour.AddEventTransition<IdleFollow, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Damage(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Damage,
                "Received Damage");
            aiBehaviour.AddEventTransition<IdleFollow, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_DamageDodge(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.DamageDodge,
                "Dodged Damage");
            aiBehaviour.AddEventTransition<IdleFollow, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Noise(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Noise,
                "Heard noise");
            aiBehaviour.AddEventTransition<IdleFollow, Investigate>((aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Call(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.InvestigationCall,
                "Called to investigate");
            aiBehaviour.AddEventTransition<IdleFollow, Panic>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToPanic_TeammateDeath(aiBehaviour, aiEvent, toState, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            aiBehaviour.AddEventTransition<IdleFollow, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    IdleToInvestigate_TeammateDeath(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            aiBehaviour.AddEventTransition<IdleFollow, SeekGift>((aiEvent, fromState, toState, isTransitioning) =>
                FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            aiBehaviour.AddTransition<IdleFollow, Panic>((fromState, toState, isTransitioning) =>
                ToPanic_SeeEccolapse(aiBehaviour, toState, isTransitioning), "Panic because of eccolapse");
            aiBehaviour.AddTransition<IdleFollow, Investigate>(
                (fromState, toState, isTransitioning) =>
                    ToInvestigate_FoundEnemy(toState, aiBehaviour, isTransitioning),
                "See Enemy");
            aiBehaviour.AddTransition<IdleFollow, Investigate>(
                (fromState, toState, isTransitioning) =>
                    ToInvestigate_SeeGrenade(toState, aiBehaviour, isTransitioning),
                "See Grenade");
            aiBehaviour.AddTransition<IdleFollow, Revive>((fromState, toState, isTransitioning) => ToRevive_SeeCorpse(aiBehaviour, toState, isTransitioning),
                "See Teammate Corpse");
            aiBehaviour.AddTransition<IdleFollow, HealTeammate>(
                (fromState, toState, isTransitioning) =>
                    ToHealTeammate_HasDamagedTeammate(aiBehaviour, creatures, toState, isTransitioning),
                "Has Damaged Teammate");
            aiBehaviour.AddTransition<IdleFollow, Investigate>(
                (fromState, toState, isTransitioning) => ToInvestigate_FoundCorpse(toState, aiBehaviour, isTransitioning),
                "See Corpse");
            aiBehaviour.AddTransition<IdleFollow, PickWeapon>(
                (fromState, toState, isTransitioning) => ToPickWeapon_Found(toState, aiBehaviour, isTransitioning),
                "Unarmed, See Weapon");
            aiBehaviour.AddTransition<IdleFollow, IdleMigrate>((fromState, toState, isTransitioning) => ToMigrate_Timer(aiBehaviour),
                "Migration timer");
            aiBehaviour.AddTransition<IdleFollow, Sleep>((fromState, toState, isTransitioning) => IdleToSleep_Timer(aiBehaviour),
                "Periodic Sleep Timer");
        }

        /// <summary>
        /// IdleMigrate shares the idle reactions but has no leader, migration or sleep exits. It
        /// adds two ways back to Idle instead: reaching the destination, and being unable to move.
        /// </summary>
        private static void InitializeIdleMigrateTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures, MapObstacles mapObstacles)
        {
            // Transitions
            aiBehaviour.AddTransition<IdleMigrate, Attack>(
                (fromState, toState, isTransitioning) =>
                    ToOffense_EndlessHunt(toState, creatures, mapObstacles, aiBehaviour, isTransitioning),
                "Endless hunt");
            aiBehaviour.AddEventTransition<IdleMigrate, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Damage(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Damage,
                "Received Damage");
            aiBehaviour.AddEventTransition<IdleMigrate, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_DamageDodge(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.DamageDodge,
                "Dodged Damage");
            aiBehaviour.AddEventTransition<IdleMigrate, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Noise(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Noise,
                "Heard noise");
            aiBehaviour.AddEventTransition<IdleMigrate, Investigate>((aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Call(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.InvestigationCall,
                "Called to investigate");
            aiBehaviour.AddEventTransition<IdleMigrate, Panic>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToPanic_TeammateDeath(aiBehaviour, aiEvent, toState, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            aiBehaviour.AddEventTransition<IdleMigrate, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    IdleToInvestigate_TeammateDeath(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            aiBehaviour.AddEventTransition<IdleMigrate, SeekGift>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            // MigrateToIdle_DestinationReached is passed as a method group because its parameters
            // already match the (fromState, toState, isTransitioning) condition signature.
            aiBehaviour.AddTransition<IdleMigrate, Idle>(MigrateToIdle_DestinationReached, "Destination Reached");
            aiBehaviour.AddTransition<IdleMigrate, Panic>((fromState, toState, isTransitioning) =>
                ToPanic_SeeEccolapse(aiBehaviour, toState, isTransitioning), "Panic because of eccolapse");
            aiBehaviour.AddTransition<IdleMigrate, Investigate>(
                (fromState, toState, isTransitioning) =>
                    ToInvestigate_FoundEnemy(toState, aiBehaviour, isTransitioning),
                "See Enemy");
            aiBehaviour.AddTransition<IdleMigrate, Investigate>(
                (fromState, toState, isTransitioning) =>
                    ToInvestigate_SeeGrenade(toState, aiBehaviour, isTransitioning),
                "See Grenade");
            aiBehaviour.AddTransition<IdleMigrate, Revive>((fromState, toState, isTransitioning) => ToRevive_SeeCorpse(aiBehaviour, toState, isTransitioning),
                "See Teammate Corpse");
            aiBehaviour.AddTransition<IdleMigrate, HealTeammate>(
                (fromState, toState, isTransitioning) =>
                    ToHealTeammate_HasDamagedTeammate(aiBehaviour, creatures, toState, isTransitioning),
                "Has Damaged Teammate");
            aiBehaviour.AddTransition<IdleMigrate, Investigate>(
                (fromState, toState, isTransitioning) => ToInvestigate_FoundCorpse(toState, aiBehaviour, isTransitioning),
                "See Corpse");
            aiBehaviour.AddTransition<IdleMigrate, PickWeapon>(
                (fromState, toState, isTransitioning) => ToPickWeapon_Found(toState, aiBehaviour, isTransitioning),
                "Unarmed, See Weapon");
            // ToIdle_CantMove needs both the CantMove timer to be done and the state to report
            // CantMove, so a brief block does not end the migration on its own.
            aiBehaviour.AddTransition<IdleMigrate, Idle>((fromState, toState, isTransitioning) => ToIdle_CantMove(fromState, aiBehaviour), "Cant Move");
        }

        /// <summary>
        /// Investigate's combat exits use the branching helpers. Damage, dodged damage and seeing
        /// an enemy each open a branch that then chooses Defense through DefenseCheck or falls
        /// through to Attack.
        /// </summary>
        private static void InitializeInvestigationTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            // ToHunt_Damage only requires the destination to implement IHasTargetState rather than
            // a concrete state class, and it sets the damage dealer as a creature target.
            ToAttackEventBranching<Investigate>(aiBehaviour, AIEventType.Damage, (aiEvent, fromState, toState, isTransitioning) =>
                    ToHunt_Damage(aiBehaviour, toState, aiEvent, isTransitioning), "Recieved Damage");
            ToAttackEventBranching<Investigate>(aiBehaviour, AIEventType.DamageDodge, (aiEvent, fromState, toState, isTransitioning) =>
                    ToHunt_DamageDodge(aiBehaviour, toState, aiEvent, isTransitioning), "Dodged Damage");
            aiBehaviour.AddEventTransition<Investigate, Panic>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToPanic_TeammateDeath(aiBehaviour, aiEvent, toState, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            aiBehaviour.AddEventTransition<Investigate, SeekGift>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            aiBehaviour.AddTransition<Investigate, Panic>((fromState, toState, isTransitioning) =>
                ToPanic_SeeEccolapse(aiBehaviour, toState, isTransitioning), "See Eccolapse");
            // InvestigateToHunt_SeeEnemy also requires Investigate's StartedInvestigating flag, so
            // a monster that has only just entered Investigate does not escalate straight away.
            ToAttackBranching<Investigate>(aiBehaviour, (fromState, toState, isTransitioning) =>
                InvestigateToHunt_SeeEnemy(aiBehaviour, fromState, toState, isTransitioning), "See Enemy");
            aiBehaviour.AddTransition<Investigate, Revive>((fromState, toState, isTransitioning) => ToRevive_SeeCorpse(aiBehaviour, toState, isTransitioning),
                "See Teammate Corpse");
            // When the Investigation timer is done, the monster goes back to Idle with no further
            // check.
            aiBehaviour.AddTransition<Investigate, Idle>((fromState, toState, isTransitioning) => InvestigateToIdle_Timer(aiBehaviour),
                "Investigation timer done");
        }

        /// <summary>
        /// Attack has no direct exit to Defense. Damage, teammate deaths and eccolapses lead to
        /// Panic or Rage through the panic branching helpers, while the hunt timer and the loss of
        /// a target lead out of combat.
        /// </summary>
        private static void InitializeAttackTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            ToPanicEventBranching<Attack>(aiBehaviour, AIEventType.Damage, (aiEvent, fromState, toState, isTransitioning) =>
                    ToPanic_Damage(aiBehaviour, toState, aiEvent, isTransitioning),
                "Recieved Damage");
            ToPanicEventBranching<Attack>(aiBehaviour, AIEventType.TeammateDeath, (aiEvent, fromState, toState, isTransitioning) =>
                    TargetToPanic_TeammateDeath(aiBehaviour, aiEvent, fromState, toState, isTransitioning), "Teammate died");
            aiBehaviour.AddEventTransition<Attack, SeekGift>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            // Reuses ToPanic_SeeEccolapse as the gate for the branch. The branch then chooses
            // Panic or Rage from the preset.
            ToPanicBranching<Attack>(aiBehaviour, (fromState, toState, isTransitioning) =>
                    ToPanic_SeeEccolapse(aiBehaviour, toState, isTransitioning),
                "See Eccolapse");
            // HuntToInvestigate_HuntOver reads the Hunt timer that Attack shares with the other
            // fight states, and points Investigate at the last target cell.
            aiBehaviour.AddTransition<Attack, Investigate>(
                (fromState, toState, isTransitioning) => HuntToInvestigate_HuntOver(fromState, toState, aiBehaviour), "Hunt is over");
            // HasTargetToIdle_NoTarget returns to Idle as soon as Attack reports it has no target.
            aiBehaviour.AddTransition<Attack, Idle>((fromState, toState, isTransitioning) => HasTargetToIdle_NoTarget(aiBehaviour, fromState), "No Target");
        }

        /// <summary>
        /// Defense has the same panic, gift, hunt-over and no-target exits as Attack, plus two
        /// conditions that hand its current target over to Attack.
        /// </summary>
        private static void InitializeDefenseTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            ToPanicEventBranching<Defense>(aiBehaviour, AIEventType.Damage, (aiEvent, fromState, toState, isTransitioning) =>
                    ToPanic_Damage(aiBehaviour, toState, aiEvent, isTransitioning), "Recieved Damage");
            ToPanicEventBranching<Defense>(aiBehaviour, AIEventType.TeammateDeath, (aiEvent, fromState, toState, isTransitioning) =>
                    TargetToPanic_TeammateDeath(aiBehaviour, aiEvent, fromState, toState, isTransitioning), "Teammate died");
            aiBehaviour.AddEventTransition<Defense, SeekGift>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            ToPanicBranching<Defense>(aiBehaviour, (fromState, toState, isTransitioning) =>
                    ToPanic_SeeEccolapse(aiBehaviour, toState, isTransitioning),
                "See Eccolapse");
            aiBehaviour.AddTransition<Defense, Investigate>(
                (fromState, toState, isTransitioning) => HuntToInvestigate_HuntOver(fromState, toState, aiBehaviour), "Hunt is over");
            // With endless hunt enabled, this condition passes whenever both states are FightState
            // instances, so Defense moves straight to Attack while carrying the current target
            // over.
            aiBehaviour.AddTransition<Defense, Attack>(
                (fromState, toState, isTransitioning) =>
                    DefenseToOffense_IsEndlessHunt(aiBehaviour, fromState, toState, isTransitioning),
                "Endless Hunt");
            // A defender with no usable ranged weapon in either slot switches to Attack and keeps
            // the same target.
            aiBehaviour.AddTransition<Defense, Attack>(
                (fromState, toState, isTransitioning) =>
                    DefenseToOffense_NoRangeWeapon(aiBehaviour, fromState, toState, isTransitioning),
                "No range weapon");
            aiBehaviour.AddTransition<Defense, Idle>((fromState, toState, isTransitioning) => HasTargetToIdle_NoTarget(aiBehaviour, fromState), "No Target");
        }

        /// <summary>
        /// Panic can turn into Surrender either by a chance roll on damage or by being crowded by
        /// enemies. It returns to Idle once the shared Hunt timer is done.
        /// </summary>
        private static void InitializePanicTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddEventTransition<Panic, Surrender>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToSurrender_Damage(aiEvent, toState, isTransitioning, aiBehaviour),
                AIEventType.Damage,
                "Recieved Damage");
            aiBehaviour.AddEventTransition<Panic, SeekGift>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            aiBehaviour.AddTransition<Panic, Surrender>(
                (fromState, toState, isTransitioning) => PanicToSurrender_GiveUp(toState, aiBehaviour, creatures), "Gave Up");
            aiBehaviour.AddTransition<Panic, Idle>((fromState, toState, isTransitioning) => ToIdle_HuntIsOver(aiBehaviour), "Hunt timer is over");
        }

        /// <summary>
        /// Rage has a single explicit exit in this helper: the Hunt timer it shares with the other
        /// fight states.
        /// </summary>
        private static void InitializeRageTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddTransition<Rage, Idle>((fromState, toState, isTransitioning) => ToIdle_HuntIsOver(aiBehaviour), "Hunt timer is over");
        }

        /// <summary>
        /// Surrender can still be distracted by a gift, and otherwise ends with the shared Hunt
        /// timer.
        /// </summary>
        private static void InitializeSurrenderTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddEventTransition<Surrender, SeekGift>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            aiBehaviour.AddTransition<Surrender, Idle>((fromState, toState, isTransitioning) => ToIdle_HuntIsOver(aiBehaviour), "Hunt timer is over");
        }

        /// <summary>
        /// Being hit or shot at during Revive escalates through the attack branch to Defense or
        /// Attack. Otherwise the state ends when Revive reports IsDone.
        /// </summary>
        private static void InitializeReviveTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            ToAttackEventBranching<Revive>(aiBehaviour, AIEventType.Damage, (aiEvent, fromState, toState, isTransitioning) =>
                    ToHunt_Damage(aiBehaviour, toState, aiEvent, isTransitioning), "Recieved Damage");
            ToAttackEventBranching<Revive>(aiBehaviour, AIEventType.DamageDodge, (aiEvent, fromState, toState, isTransitioning) =>
                    ToHunt_DamageDodge(aiBehaviour, toState, aiEvent, isTransitioning), "Dodged Damage");
            aiBehaviour.AddTransition<Revive, Idle>((fromState, toState, isTransitioning) => ReviveToIdle_Done(aiBehaviour, fromState), "Revive is Done");
        }

        /// <summary>
        /// Sleep reacts to fewer events than Idle. Only direct damage leads to Investigate, while
        /// dodged shots and loud noises just wake the monster into Idle.
        /// </summary>
        private static void InitializeSleepTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddEventTransition<Sleep, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) => ToInvestigate_Damage(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Damage,
                "Recieved Damage");
            // The constant true condition means any DamageDodge event wakes a sleeping monster,
            // whatever its source.
            aiBehaviour.AddEventTransition<Sleep, Idle>((aiEvent, fromState, toState, isTransitioning) => true, AIEventType.DamageDodge, "Dodged Damage");
            // ToIdle_Noise uses IsNoiseInRange directly. Unlike ToInvestigate_Noise it does not
            // consult the current state's ReactsToNoise flag.
            aiBehaviour.AddEventTransition<Sleep, Idle>(
                (aiEvent, fromState, toState, isTransitioning) => ToIdle_Noise(toState, aiEvent, aiBehaviour, isTransitioning), AIEventType.Noise, "Heard Noise");
            aiBehaviour.AddEventTransition<Sleep, Panic>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToPanic_TeammateDeath(aiBehaviour, aiEvent, toState, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            // Same leader-only migration check as Idle. The Migration timer is registered for both
            // Idle and Sleep, which lets it run here.
            aiBehaviour.AddTransition<Sleep, IdleMigrate>((fromState, toState, isTransitioning) => ToMigrate_Timer(aiBehaviour), "Migrate Timer");
        }

        /// <summary>
        /// PickWeapon keeps most idle reactions so that a monster fetching a weapon still responds
        /// to threats. It has no endless-hunt, grenade or heal exits, and it ends on IsDone or when
        /// it cannot move.
        /// </summary>
        private static void InitializePickWeaponTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddTransition<PickWeapon, Idle>((fromState, toState, isTransitioning) => ToIdle_CantMove(fromState, aiBehaviour), "Cant Move");
            aiBehaviour.AddTransition<PickWeapon, Idle>((fromState, toState, isTransitioning) => PickToIdle_Done(fromState), "Item Picked");
            aiBehaviour.AddEventTransition<PickWeapon, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Damage(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Damage,
                "Received Damage");
            aiBehaviour.AddEventTransition<PickWeapon, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_DamageDodge(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.DamageDodge,
                "Dodged Damage");
            aiBehaviour.AddEventTransition<PickWeapon, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Noise(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.Noise,
                "Heard noise");
            aiBehaviour.AddEventTransition<PickWeapon, Investigate>((aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Call(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.InvestigationCall,
                "Called to investigate");
            aiBehaviour.AddEventTransition<PickWeapon, Panic>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToPanic_TeammateDeath(aiBehaviour, aiEvent, toState, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            aiBehaviour.AddEventTransition<PickWeapon, Investigate>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    IdleToInvestigate_TeammateDeath(toState, aiEvent, aiBehaviour, isTransitioning),
                AIEventType.TeammateDeath,
                "Teammate died");
            aiBehaviour.AddEventTransition<PickWeapon, SeekGift>((aiEvent, fromState, toState, isTransitioning) =>
                FoundGift(mapGrid, creatures, aiBehaviour, toState, aiEvent, isTransitioning), AIEventType.PlayerDropItem, "See Gift");
            aiBehaviour.AddTransition<PickWeapon, Panic>((fromState, toState, isTransitioning) =>
                ToPanic_SeeEccolapse(aiBehaviour, toState, isTransitioning), "Panic because of eccolapse");
            aiBehaviour.AddTransition<PickWeapon, Investigate>(
                (fromState, toState, isTransitioning) =>
                    ToInvestigate_FoundEnemy(toState, aiBehaviour, isTransitioning),
                "See Enemy");
            aiBehaviour.AddTransition<PickWeapon, Revive>((fromState, toState, isTransitioning) => ToRevive_SeeCorpse(aiBehaviour, toState, isTransitioning),
                "See Teammate Corpse");
            aiBehaviour.AddTransition<PickWeapon, Investigate>(
                (fromState, toState, isTransitioning) => ToInvestigate_FoundCorpse(toState, aiBehaviour, isTransitioning),
                "See Corpse");
        }

        /// <summary>
        /// SeekGift leaves only when the gift has been reached and IsDone is set, or when the
        /// CantMove check passes.
        /// </summary>
        private static void InitializeSeekGiftTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddTransition<SeekGift, Idle>((fromState, toState, isTransitioning) => ToIdle_CantMove(fromState, aiBehaviour), "Cant Move");
            aiBehaviour.AddTransition<SeekGift, Idle>((fromState, toState, isTransitioning) => SeekGiftToIdle_Done(fromState), "Item Picked");
        }

        /// <summary>
        /// Both directions are driven by the FollowTarget state's own HasFollowTarget flag. The
        /// any-state transition enters FollowTarget while the flag is set, and the second
        /// transition returns to Idle once it is cleared.
        /// </summary>
        private static void InitializeFollowTargetTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddAnyTransition<FollowTarget>((fromState, toState, isTransitioning) => ToFollow_HasFollowTarget(toState),
                "Has Follow Target");
            aiBehaviour.AddTransition<FollowTarget, Idle>((fromState, toState, isTransitioning) => FollowToIdle_NoFollowTarget(fromState),
                "No Follow Target");
        }

        /// <summary>
        /// All three registrations listen for the same FightCall event type. They are told apart
        /// only inside the conditions: FightType.Offense leads to Attack, FightType.Defense leads
        /// to Defense, and the third goes through the three-argument ToInvestigate_Call overload.
        /// </summary>
        private static void InitializeFightCallTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddEventAnyTransition<Attack, Defense, Panic, Rage, Surrender, SeekGift, Eccolapsed, EccolapseBack>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToOffense_FightCall(toState, aiEvent, isTransitioning), AIEventType.FightCall,
                "Called to Offense");
            aiBehaviour.AddEventAnyTransition<Defense, Attack, Panic, Rage, Surrender, SeekGift, Eccolapsed, EccolapseBack>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToDefense_FightCall(toState, aiEvent, isTransitioning), AIEventType.FightCall,
                "Called to Defense");
            // The three-argument ToInvestigate_Call accepts only an InvestigationCallAIEvent and
            // then investigates its position.
            aiBehaviour.AddEventAnyTransition<Investigate, Investigate, Panic, Rage, Surrender, SeekGift, Eccolapsed, EccolapseBack>(
                (aiEvent, fromState, toState, isTransitioning) =>
                    ToInvestigate_Call(toState, aiEvent, isTransitioning), AIEventType.FightCall,
                "Called to Defense");
        }

        /// <summary>
        /// Eccolapse wiring has two any-state entries into EccolapseBack: the Somnia phase of the
        /// Qmorphos controller, and a friendly baron with nothing left to hunt. It also has the
        /// timer-driven exit from Eccolapsed.
        /// </summary>
        private static void InitializeEccolapseTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures,
            MapObstacles mapObstacles)
        {
            // Passes only while QmorphosController.Now.Somnia is set and the preset's SomniaBehave
            // is EccolapseBack.
            aiBehaviour.AddAnyTransition<EccolapseBack, FollowTarget>((fromState, toState, isTransitioning) => ToEccolapseBack_Somnia(aiBehaviour),
                "Eccolapsing back on somnia");
            aiBehaviour.AddAnyTransition<EccolapseBack, Eccolapsed>(
                (fromState, toState, isTransitioning) => ToEccolapseBack_Hunt_Baron_NoTargets(creatures, mapObstacles, aiBehaviour),
                "No Target as Friendly Baron");
            // Eccolapsed returns to Idle once the Eccolapse timer is done, and never does if that
            // timer is missing.
            aiBehaviour.AddTransition<Eccolapsed, Idle>((fromState, toState, isTransitioning) => ToIdle_EccolapseDone(aiBehaviour), "Eccolapse is Done");
        }

        /// <summary>
        /// HealTeammate ends when the state reports IsDone, or through the shared CantMove check.
        /// </summary>
        private static void InitializeHealTeammateTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            aiBehaviour.AddTransition<HealTeammate, Idle>((fromState, toState, isTransitioning) => HealToHealTeammate_IsDone(fromState), "Healing Is Done");
            aiBehaviour.AddTransition<HealTeammate, Idle>((fromState, toState, isTransitioning) => ToIdle_CantMove(fromState, aiBehaviour), "Cant Move");
        }

        /// <summary>
        /// Each state named here is checked with HasState and, when present, gets an unconditional
        /// transition to Idle. A monster found in one of them leaves it the next time this
        /// transition is evaluated.
        /// </summary>
        private static void InitializeObsoleteTransitions(AiBehaviour aiBehaviour, MapGrid mapGrid, Creatures creatures)
        {
            if (aiBehaviour.HasState<Reload>())
            {
                // Reload is among the states registered in ConfigureBehaviour, and its only
                // registered exit in this class is this unconditional one.
                aiBehaviour.AddTransition<Reload, Idle>((fromState, toState, isTransitioning) => true, "Obsolete state");
            }
            if (aiBehaviour.HasState<Resolve>())
            {
                aiBehaviour.AddTransition<Resolve, Idle>((fromState, toState, isTransitioning) => true, "Obsolete state");
            }
            if (aiBehaviour.HasState<QmorphosStageChanged>())
            {
                aiBehaviour.AddTransition<QmorphosStageChanged, Idle>((fromState, toState, isTransitioning) => true, "Obsolete state");
            }
        }

        #endregion

        #region Conditions

        // Monster can go to levels with other monsters from other groups and it is endless hunt
        // so we have to declare it by default otherwise npc will sit idle forever
        private static bool ToEccolapseBack_Hunt_Baron_NoTargets(Creatures creatures, MapObstacles mapObstacles, AiBehaviour aiBehaviour)
        {
            // The checks run cheapest first (the endless-hunt flag, alliance with the player, the
            // creature class) before TryGetAnyTarget scans creatures and obstacles. The result is
            // inverted, so the condition passes only when no target exists at all.
            if (!aiBehaviour.IsEndlessHunt)
            {
                return false;
            }

            if (!aiBehaviour.Monster.IsAlly(creatures.Player))
            {
                return false;
            }

            if (aiBehaviour.Monster.CreatureData.CreatureClass != CreatureClass.QuasimorphBaron)
            {
                return false;
            }

            return !TryGetAnyTarget(creatures, mapObstacles, aiBehaviour, out _);
        }


        /// <summary>
        /// Any state that does not implement IHasTargetState returns false, so only states that
        /// carry a target can fall back to Idle through this condition.
        /// </summary>
        private static bool HasTargetToIdle_NoTarget(AiBehaviour aiBehaviour, AIState fromState)
        {
            if (fromState is IHasTargetState hasTargetState)
            {
                return !hasTargetState.HasTarget;
            }

            return false;
        }

        /// <summary>
        /// Passes only for endless-hunt behaviours heading into Attack with some target available.
        /// The target comes from TryGetAnyTarget, which picks the first match in priority order
        /// rather than the nearest one.
        /// </summary>
        private static bool ToOffense_EndlessHunt(AIState toState, Creatures creatures, MapObstacles mapObstacles,
            AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!aiBehaviour.IsEndlessHunt)
            {
                return false;
            }

            // The destination must be the concrete Attack state because SelectTarget is called on
            // it directly.
            if (!(toState is Attack attackState))
            {
                return false;
            }

            var result = TryGetAnyTarget(creatures, mapObstacles, aiBehaviour, out var target);
            if (result && isTransitioning)
            {
                // Writing the target only when isTransitioning is set lets the same condition be
                // polled as a plain check without changing Attack.
                attackState.SelectTarget(target);
            }

            return result;
        }

        /// <summary>
        /// Returns false for any other state type, so only HealTeammate's own IsDone flag can
        /// complete it.
        /// </summary>
        private static bool HealToHealTeammate_IsDone(AIState fromState)
        {
            if (!(fromState is HealTeammate healTeammateState))
            {
                return false;
            }

            return healTeammateState.IsDone;
        }

        /// <summary>
        /// Passes when the monster can use items, belongs to a group (-1 means none), holds a
        /// healing item, and some group member's health percent is at most 0.5. The loop does not
        /// skip the monster itself, so a wounded monster with a healing item can choose itself.
        /// </summary>
        private static bool ToHealTeammate_HasDamagedTeammate(AiBehaviour aiBehaviour, Creatures creatures, AIState toState, bool isTransitioning)
        {
            if (!aiBehaviour.AiPreset.CanUseItems)
            {
                return false;
            }

            if (aiBehaviour.Monster.GroupIndex == -1)
            {
                return false;
            }

            if (!(toState is HealTeammate healTeammateState))
            {
                return false;
            }

            // The healing item is looked up before the creature scan, so a monster without one
            // never iterates creatures.Monsters.
            var item = ItemInteractionSystem.GetHealingItem(aiBehaviour.Monster);
            if (item == null)
            {
                return false;
            }

            foreach (Monster monster in creatures.Monsters)
            {
                if (monster.GroupIndex != aiBehaviour.Monster.GroupIndex)
                {
                    continue;
                }

                // The comparison is inclusive: a member at exactly 0.5 qualifies and one at 0.51
                // does not. The first qualifying member in Monsters order wins.
                if (monster.CreatureData.Health.Percent <= 0.5f)
                {
                    if (isTransitioning)
                    {
                        healTeammateState.SetCreature(monster);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads live controller state on each evaluation, so the transition fires as soon as
        /// Somnia begins if the preset allows it.
        /// </summary>
        private static bool ToEccolapseBack_Somnia(AiBehaviour aiBehaviour)
        {
            return aiBehaviour.QmorphosController.Now.Somnia
                   && aiBehaviour.AiPreset.SomniaBehave == SomniaBehave.EccolapseBack;
        }

        private static bool ToIdle_EccolapseDone(AiBehaviour aiBehaviour)
        {
            // Returns false when no Eccolapse timer is registered, so the exit depends entirely on
            // that timer.
            if (!aiBehaviour.TryGetTimer(AITimerType.Eccolapse, out var timer))
            {
                return false;
            }

            return timer.IsDone;
        }

        /// <summary>
        /// Accepts only a FightCallAIEvent of type Offense with an Attack destination, and takes
        /// the target from the event's AiTarget. ToDefense_FightCall below is the same check for
        /// type Defense and the Defense state.
        /// </summary>
        private static bool ToOffense_FightCall(AIState toState, IAIEvent aiEvent, bool isTransitioning)
        {
            if (!(aiEvent is FightCallAIEvent fightCallEvent && fightCallEvent.Type == FightCallAIEvent.FightType.Offense &&
                  toState is Attack attackState))
            {
                return false;
            }

            if (isTransitioning)
            {
                attackState.SelectTarget(fightCallEvent.AiTarget);
            }

            return true;
        }

        private static bool ToDefense_FightCall(AIState toState, IAIEvent aiEvent, bool isTransitioning)
        {
            if (!(aiEvent is FightCallAIEvent fightCallEvent && fightCallEvent.Type == FightCallAIEvent.FightType.Defense &&
                  toState is Defense defenseState))
            {
                return false;
            }

            if (isTransitioning)
            {
                defenseState.SelectTarget(fightCallEvent.AiTarget);
            }

            return true;
        }

        /// <summary>
        /// The destination must be FollowTarget. Any other destination type makes the any-state
        /// entry fail.
        /// </summary>
        private static bool ToFollow_HasFollowTarget(AIState toState)
        {
            if (!(toState is FollowTarget followTarget))
            {
                return false;
            }

            return followTarget.HasFollowTarget;
        }

        /// <summary>
        /// The exact complement of ToFollow_HasFollowTarget, so for a FollowTarget state only one
        /// of the two can be true at a time.
        /// </summary>
        private static bool FollowToIdle_NoFollowTarget(AIState fromState)
        {
            if (!(fromState is FollowTarget followTarget))
            {
                return false;
            }

            return !followTarget.HasFollowTarget;
        }

        /// <summary>
        /// Does the same as the four-argument overload further down, but without the AiBehaviour
        /// parameter. The fight-call registration uses this overload.
        /// </summary>
        private static bool ToInvestigate_Call(AIState toState, IAIEvent aiEvent, bool isTransitioning)
        {
            if (!(toState is Investigate investigateState && aiEvent is InvestigationCallAIEvent investigationCallAiEvent))
            {
                return false;
            }

            if (isTransitioning)
            {
                investigateState.SetInvestigateCell(investigationCallAiEvent.InvestigatePosition);
            }

            return true;
        }

        /// <summary>
        /// The branch condition is the shared gate, and the two sub-transitions choose the
        /// destination. Panic is registered first, guarded by ToPanic, and Rage second, guarded by
        /// the preset's CanRage. With CanPanic false and CanRage true, only the Rage sub-transition
        /// can pass.
        /// </summary>
        private static AiBehaviour.BranchingConfigurator ToPanicBranching<TFromState>(AiBehaviour aiBehaviour, AIStateMachine.TransitionCondition condition,
            string debugName)
            where TFromState : AIState
        {
            return aiBehaviour.AddBranching<TFromState>(condition)
                .AddTransition<Panic>((from, to, isTransitioning) => ToPanic(aiBehaviour), debugName + " To Panic")
                .AddTransition<Rage>((from, to, isTransitioning) => aiBehaviour.AiPreset.CanRage, debugName + " To Rage");
        }

        /// <summary>
        /// Event version of ToPanicBranching. The caller's event condition gates the branch, and
        /// the same Panic-then-Rage pair chooses where it goes.
        /// </summary>
        private static AiBehaviour.EventBranchingConfigurator ToPanicEventBranching<TFromState>(AiBehaviour aiBehaviour, AIEventType eventType,
            AIStateMachine.EventTransitionCondition condition,
            string debugName) where TFromState : AIState
        {
            return aiBehaviour.AddEventBranching<TFromState>(eventType, condition)
                .AddEventTransition<Panic>((aiEvent, from, to, isTransitioning) => ToPanic(aiBehaviour), debugName + " To Panic")
                .AddEventTransition<Rage>((aiEvent, from, to, isTransitioning) => aiBehaviour.AiPreset.CanRage, debugName + " To Rage");
        }

        /// <summary>
        /// Defense is registered first, behind DefenseCheck's coin flip or the DefenseOnly flag.
        /// Attack follows with a constant true condition, so it acts as the fallback destination.
        /// </summary>
        private static AiBehaviour.BranchingConfigurator ToAttackBranching<TFromState>(AiBehaviour aiBehaviour, AIStateMachine.TransitionCondition condition,
            string debugName)
            where TFromState : AIState
        {
            return aiBehaviour.AddBranching<TFromState>(condition)
                .AddTransition<Defense>((from, to, isTransitioning) => DefenseCheck(aiBehaviour), debugName + " To Defense")
                .AddTransition<Attack>((from, to, isTransitioning) => true, debugName + " To Attack");
        }

        /// <summary>
        /// Event version of ToAttackBranching, used for damage and dodged-damage reactions from
        /// Investigate and Revive.
        /// </summary>
        private static AiBehaviour.EventBranchingConfigurator ToAttackEventBranching<TFromState>(AiBehaviour aiBehaviour, AIEventType eventType,
            AIStateMachine.EventTransitionCondition condition, string debugName)
            where TFromState : AIState
        {
            return aiBehaviour.AddEventBranching<TFromState>(eventType, condition)
                .AddEventTransition<Defense>((aiEvent, from, to, isTransitioning) => DefenseCheck(aiBehaviour), debugName + " To Defense")
                .AddEventTransition<Attack>((aiEvent, from, to, isTransitioning) => true, debugName + " To Attack");
        }

        /// <summary>
        /// Passes when neither weapon slot holds a ranged weapon that is usable now or can be
        /// reloaded. The Defense state's current target is then carried into Attack.
        /// </summary>
        private static bool DefenseToOffense_NoRangeWeapon(AiBehaviour aiBehaviour, AIState fromState, AIState toState,
            bool isTransitioning)
        {
            // A local function, so it can reach the monster's inventory through the captured
            // aiBehaviour when checking for reloads.
            bool IsRangeWeapon(BasePickupItem basePickupItem)
            {
                // An empty slot gives a null item, which counts as not ranged.
                if (basePickupItem == null)
                {
                    return false;
                }

                var weaponRecord = basePickupItem.Record<WeaponRecord>();
                var weaponComponent = basePickupItem?.Comp<WeaponComponent>();

                // A weapon counts as ranged when it is not melee and either CanAttack is true or
                // ReloadWeaponSystem can reload it from the monster's storages. For example, a
                // monster holding a knife and an empty rifle with no matching ammo has no ranged
                // weapon, so the condition passes.
                return !weaponRecord.IsMelee && (weaponComponent.CanAttack || ReloadWeaponSystem.CanReload(aiBehaviour.Monster.CreatureData.Inventory,
                           basePickupItem, aiBehaviour.Monster.CreatureData.Inventory.Storages, false));
            }

            if (!(fromState is Defense defenseState && toState is Attack attackState))
            {
                return false;
            }

            // Only the first item of each slot is inspected.
            var firstWeapon = aiBehaviour.Monster.CreatureData.Inventory.PrimarySlot.First;
            var secondWeapon = aiBehaviour.Monster.CreatureData.Inventory.SecondarySlot.First;

            var hasNoRangeWeapon = !IsRangeWeapon(firstWeapon) && !IsRangeWeapon(secondWeapon);

            if (hasNoRangeWeapon && isTransitioning)
            {
                attackState.SelectTarget(defenseState.CurrentTarget);
            }

            return hasNoRangeWeapon;
        }

        /// <summary>
        /// Applies to any state implementing ICantMoveState, which is why one condition serves
        /// IdleMigrate, PickWeapon, SeekGift and HealTeammate.
        /// </summary>
        private static bool ToIdle_CantMove(AIState fromState, AiBehaviour aiBehaviour)
        {
            if (!(fromState is ICantMoveState cantMoveState))
            {
                return false;
            }

            if (!aiBehaviour.TryGetTimer(AITimerType.CantMove, out var timer))
            {
                return false;
            }

            // Both parts must hold: a finished timer alone does not end a state that can still
            // move, and a blocked state waits for the timer.
            return timer.IsDone && cantMoveState.CantMove;
        }


        /// <summary>
        /// Returns false for any other state type, so only PickWeapon's own IsDone flag completes
        /// the pickup.
        /// </summary>
        private static bool PickToIdle_Done(AIState fromState)
        {
            if (!(fromState is PickWeapon pickWeaponState))
            {
                return false;
            }

            return pickWeaponState.IsDone;
        }

        /// <summary>
        /// Same pattern for SeekGift: only that state's IsDone flag counts as the gift being
        /// collected.
        /// </summary>
        private static bool SeekGiftToIdle_Done(AIState fromState)
        {
            if (!(fromState is SeekGift seekGiftState))
            {
                return false;
            }

            return seekGiftState.IsDone;
        }

        /// <summary>
        /// Checks CanUseItems and the destination type first. The vision scan in SeeValidWeapon
        /// runs only for a monster whose two weapon slots are both empty.
        /// </summary>
        private static bool ToPickWeapon_Found(AIState toState, AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!aiBehaviour.AiPreset.CanUseItems)
            {
                return false;
            }

            if (!(toState is PickWeapon pickWeaponState))
            {
                return false;
            }

            if (IsUnarmed(aiBehaviour) && SeeValidWeapon(aiBehaviour, out var resultItem))
            {
                if (isTransitioning)
                {
                    // The position stored is that of the whole floor pile returned by
                    // SeeValidWeapon, not of a single item inside it.
                    pickWeaponState.SetWeaponPos(resultItem.pos);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the event only. The destination state and isTransitioning are ignored, because
        /// waking into Idle needs no data.
        /// </summary>
        private static bool ToIdle_Noise(AIState toState, IAIEvent aiEvent, AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!(aiEvent is NoiseAIEvent noiseEvent))
            {
                return false;
            }

            return IsNoiseInRange(aiBehaviour, noiseEvent);
        }

        /// <summary>
        /// Public so other code can reuse the aggro check. Explosions need both range and a chance
        /// roll, gunshots need only range, and every other noise type returns false. For example,
        /// with an explosion radius of 10 and a chance of 0.3, a blast 8 cells away passes on a
        /// roll of 0.25 and fails on 0.6.
        /// </summary>
        public static bool IsNoiseInRange(AiBehaviour aiBehaviour, NoiseAIEvent noiseEvent)
        {
            var distance = CellPosition.Distance(aiBehaviour.Monster.CreatureData.Position, noiseEvent.NoisePosition);
            switch (noiseEvent.NoiseType)
            {
                case NoiseType.Explosion:
                {
                    if (distance <= Data.Global.AggroExplosionRadius)
                    {
                        // The roll happens on every call, so repeated checks of the same explosion
                        // can give different answers.
                        if (UnityEngine.Random.Range(0f, 1f) <= Data.Global.AggroExplosionChance)
                        {
                            return true;
                        }
                    }

                    break;
                }
                case NoiseType.Gunshot:
                {
                    if (distance <= Data.Global.AggroGunshotRadius)
                    {
                        return true;
                    }

                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false for any other state type, so Revive leaves only through its own IsDone
        /// flag.
        /// </summary>
        private static bool ReviveToIdle_Done(AiBehaviour aiBehaviour, AIState fromState)
        {
            if (!(fromState is Revive reviveState))
            {
                return false;
            }

            return reviveState.IsDone;
        }

        /// <summary>
        /// Any state implementing IHasTargetState can receive the dodged attacker as a creature
        /// target. The target is set only while transitioning.
        /// </summary>
        private static bool ToHunt_DamageDodge(AiBehaviour aiBehaviour, AIState toState, IAIEvent aiEvent, bool isTransitioning)
        {
            if (!(toState is IHasTargetState targetState && aiEvent is DamageDodgeAIEvent damageDodgeAiEvent))
            {
                return false;
            }

            if (isTransitioning)
            {
                targetState.SelectTarget(new AiTarget
                {
                    Value = damageDodgeAiEvent.DamageDealer,
                    Type = AiTargetType.Creature
                });
            }

            return true;
        }

        /// <summary>
        /// Same as ToHunt_DamageDodge but for a DamageAIEvent. In both, the target is the
        /// DamageDealer rather than the DamageSource cell.
        /// </summary>
        private static bool ToHunt_Damage(AiBehaviour aiBehaviour, AIState toState, IAIEvent aiEvent, bool isTransitioning)
        {
            if (!(toState is IHasTargetState targetState && aiEvent is DamageAIEvent damageAiEvent))
            {
                return false;
            }

            if (isTransitioning)
            {
                targetState.SelectTarget(new AiTarget
                {
                    Value = damageAiEvent.DamageDealer,
                    Type = AiTargetType.Creature
                });
            }

            return true;
        }


        /// <summary>
        /// All three checks share one pattern-match: the destination carries a target, the source
        /// is Investigate, and a visible target exists. TryGetTarget already runs inside that
        /// match, before StartedInvestigating is tested.
        /// </summary>
        private static bool InvestigateToHunt_SeeEnemy(AiBehaviour aiBehaviour, AIState fromState, AIState toState,
            bool isTransitioning)
        {
            if (!(toState is IHasTargetState hasTargetState && fromState is Investigate investigateState &&
                  TryGetTarget(aiBehaviour, out var target)))
            {
                return false;
            }

            if (!investigateState.StartedInvestigating)
            {
                return false;
            }

            if (isTransitioning)
            {
                hasTargetState.SelectTarget(target);
            }

            return true;
        }

        /// <summary>
        /// The Hunt timer is shared by Attack, Defense, Panic, Surrender and Rage, so whichever of
        /// them is active ends when that one timer finishes.
        /// </summary>
        private static bool ToIdle_HuntIsOver(AiBehaviour aiBehaviour)
        {
            if (!aiBehaviour.TryGetTimer(AITimerType.Hunt, out var timer))
            {
                return false;
            }

            return timer.IsDone;
        }

        /// <summary>
        /// With CanPanic true and CanRage false the result is always true. With both flags true it
        /// is true only on a roll above 0.5, which splits the choice with Rage roughly evenly. With
        /// CanPanic false it is always false.
        /// </summary>
        private static bool ToPanic(AiBehaviour aiBehaviour)
        {
            if ((aiBehaviour.AiPreset.CanPanic) && !aiBehaviour.AiPreset.CanRage)
            {
                return true;
            }

            return UnityEngine.Random.Range(0f, 1f) > 0.5f && aiBehaviour.AiPreset.CanPanic;
        }

        /// <summary>
        /// Collects the player and every non-allied monster within 6 cells. Three or more such
        /// creatures trigger surrender to the first one collected. Otherwise any of them within 2
        /// cells triggers surrender to that one. The player is added on distance alone, without an
        /// alliance check.
        /// </summary>
        private static bool PanicToSurrender_GiveUp(AIState toState, AiBehaviour aiBehaviour, Creatures creatures)
        {
            if (!(toState is Surrender surrenderState))
            {
                return false;
            }

            // The pooled list is returned in finally, so every return path inside the try gives it
            // back.
            var targetCreatures = CollectionPool<List<Creature>, Creature>.Get();

            try
            {
                var pos = aiBehaviour.Monster.CreatureData.Position;
                // This value is compared with the number of nearby creatures, not with a distance.
                // Three creatures anywhere within the 6-cell radius are enough.
                var distanceToTargetForSurrender = 3;
                var distanceToTargetForImmediateSurrender = 2;
                var maxDistanceForTargets = 6;

                // Comparing squared distances with 6 * 6 = 36, and later with 2 * 2 = 4, avoids
                // taking square roots.
                if (CellPosition.DistanceSquared(creatures.Player.CreatureData.Position, pos) <= maxDistanceForTargets * maxDistanceForTargets)
                {
                    targetCreatures.Add(creatures.Player);
                }

                foreach (var monster in creatures.Monsters)
                {
                    if (!monster.IsAlly(aiBehaviour.Monster) && CellPosition.DistanceSquared(monster.CreatureData.Position, pos) <= maxDistanceForTargets * maxDistanceForTargets)
                    {
                        targetCreatures.Add(monster);
                    }
                }

                // For example, the player at 5 cells and two hostile monsters at 3 and 4 cells
                // make a count of 3. The monster surrenders to the player, because the player is
                // added first and sits at index 0.
                if (targetCreatures.Count >= distanceToTargetForSurrender)
                {
                    surrenderState.SelectTarget(new AiTarget
                    {
                        Value = targetCreatures[0],
                        Type = AiTargetType.Creature
                    });
                    return true;
                }

                // Reached only with fewer than three creatures in range. The first one within 2
                // cells, in collection order, becomes the surrender target.
                foreach (var targetCreature in targetCreatures)
                {
                    if (CellPosition.DistanceSquared(targetCreature.CreatureData.Position, pos) <=
                        distanceToTargetForImmediateSurrender * distanceToTargetForImmediateSurrender)
                    {
                        surrenderState.SelectTarget(new AiTarget
                        {
                            Value = targetCreature,
                            Type = AiTargetType.Creature
                        });
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                CollectionPool<List<Creature>, Creature>.Release(targetCreatures);
            }
        }

        /// <summary>
        /// A SurrenderChanceByDamage of 0 short-circuits before any roll, so such a preset never
        /// surrenders through damage.
        /// </summary>
        private static bool ToSurrender_Damage(IAIEvent aiEvent, AIState toState, bool isTransitioning, AiBehaviour aiBehaviour)
        {
            if (!(toState is Surrender surrenderState && aiEvent is DamageAIEvent damageAiEvent))
            {
                return false;
            }

            var surrenderChance = aiBehaviour.AiPreset.SurrenderChanceByDamage;
            // The roll is inclusive: with a chance of 0.25, a roll of 0.25 surrenders and 0.26
            // does not. A chance of 1 always surrenders.
            var surrendered = surrenderChance != 0 && UnityEngine.Random.Range(0f, 1f) <= surrenderChance;
            if (surrendered && isTransitioning)
            {
                surrenderState.SelectTarget(new AiTarget
                {
                    Value = damageAiEvent.DamageDealer,
                    Type = AiTargetType.Creature
                });
            }

            return surrendered;
        }

        /// <summary>
        /// Finds the nearest visible corpse that is not in the destination's ignored set, and uses
        /// its position as the cell to investigate.
        /// </summary>
        private static bool ToInvestigate_FoundCorpse(AIState toState, AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!(toState is Investigate investigateState))
            {
                return false;
            }

            if (TryGetLastValidCorpse(aiBehaviour, investigateState, out var corpsePos))
            {
                if (isTransitioning)
                {
                    investigateState.SetInvestigateCell(corpsePos);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans visible entities in order and stops at the first GrenadeEntity, which is not
        /// necessarily the nearest one.
        /// </summary>
        private static bool ToInvestigate_SeeGrenade(AIState toState, AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!(toState is Investigate investigateState))
            {
                return false;
            }

            var items = CollectionPool<List<BaseEntity>, BaseEntity>.Get();

            try
            {
                aiBehaviour.Vision.GetVisibleEntities(items);
                foreach (var baseEntity in items)
                {
                    if (baseEntity is GrenadeEntity)
                    {
                        if (isTransitioning)
                        {
                            investigateState.SetInvestigateCell(baseEntity.Position);
                        }

                        return true;
                    }
                }

                return false;
            }
            finally
            {
                CollectionPool<List<BaseEntity>, BaseEntity>.Release(items);
            }
        }

        /// <summary>
        /// Uses the nearest visible target from TryGetTarget. Its cell is resolved through
        /// GetPosition relative to the monster's own position.
        /// </summary>
        private static bool ToInvestigate_FoundEnemy(AIState toState, AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!(toState is Investigate investigateState))
            {
                return false;
            }

            if (TryGetTarget(aiBehaviour, out var target))
            {
                if (isTransitioning)
                {
                    var pos = aiBehaviour.Monster.CreatureData.Position;
                    investigateState.SetInvestigateCell(target.GetPosition(pos));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs a target-carrying source, an Investigate destination and a registered Hunt timer.
        /// Once the timer is done, the last target cell becomes the investigation point.
        /// </summary>
        private static bool HuntToInvestigate_HuntOver(AIState fromState, AIState toState, AiBehaviour aiBehaviour)
        {
            if (!(fromState is IHasTargetState targetState && toState is Investigate investigateState &&
                  aiBehaviour.TryGetTimer(AITimerType.Hunt, out var timer)))
            {
                return false;
            }

            if (timer.IsDone)
            {
                investigateState.SetInvestigateCell(targetState.TargetCellPos);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used inside the panic branching for Attack and Defense. PanicChanceByDamage gates the
        /// branch, and on success the damage dealer is written as the target of whichever state
        /// receives it.
        /// </summary>
        private static bool ToPanic_Damage(AiBehaviour aiBehaviour, AIState toState, IAIEvent aiEvent,
            bool isTransitioning)
        {
            if (!(aiEvent is DamageAIEvent damageAiEvent && toState is IHasTargetState targetState))
            {
                return false;
            }

            var panicChance = aiBehaviour.AiPreset.PanicChanceByDamage;
            // A chance of 0 never panics and skips the roll. Otherwise a roll at or below the
            // chance panics; with 0.4, a roll of 0.35 panics and 0.5 does not.
            var panicked = panicChance != 0 && UnityEngine.Random.Range(0f, 1f) <= panicChance;

            if (isTransitioning && panicked)
            {
                var aiTarget = new AiTarget
                {
                    Type = AiTargetType.Creature,
                    Value = damageAiEvent.DamageDealer
                };

                targetState.SelectTarget(aiTarget);
            }

            return panicked;
        }

        /// <summary>
        /// Returns false when no Investigation timer is registered, so Investigate would then have
        /// no timed exit.
        /// </summary>
        private static bool InvestigateToIdle_Timer(AiBehaviour aiBehaviour)
        {
            if (!aiBehaviour.TryGetTimer(AITimerType.Investigation, out var timer))
            {
                return false;
            }

            return timer.IsDone;
        }

        /// <summary>
        /// A leader's death always passes. Any other teammate death falls back to the DefenseCheck
        /// coin flip.
        /// </summary>
        private static bool InvestigateToDefense_TeammateDeath(IAIEvent aiEvent, AiBehaviour aiBehaviour)
        {
            if (!(aiEvent is TeammateDeathAIEvent teammateDeathAiEvent))
            {
                return false;
            }

            if (teammateDeathAiEvent.IsTeammateLeader)
            {
                return true;
            }

            return DefenseCheck(aiBehaviour);
        }

        /// <summary>
        /// The random roll runs on every call, even when DefenseOnly would decide the result on its
        /// own. Without DefenseOnly, a roll above 0.5 chooses Defense.
        /// </summary>
        private static bool DefenseCheck(AiBehaviour aiBehaviour)
        {
            return UnityEngine.Random.Range(0f, 1f) > 0.5f || aiBehaviour.DefenseOnly;
        }

        /// <summary>
        /// Returns false for any other state type, so the exit depends only on IdleMigrate's
        /// DestinationReached flag.
        /// </summary>
        private static bool MigrateToIdle_DestinationReached(AIState fromState, AIState toState, bool isTransitioning)
        {
            if (!(fromState is IdleMigrate idleMigrateState))
            {
                return false;
            }

            return idleMigrateState.DestinationReached;
        }

        /// <summary>
        /// A leaderId of -1 means the group has no leader. Matching the monster's own UniqueId
        /// means the monster is the leader, and in both cases there is nobody to follow.
        /// </summary>
        private static bool FoundLeader(Creatures creatures, AiBehaviour aiBehaviour)
        {
            var leaderId = creatures.GetLeaderId(aiBehaviour.Monster.GroupIndex);
            return leaderId != aiBehaviour.Monster.CreatureData.UniqueId && leaderId != -1;
        }

        /// <summary>
        /// Exact complement of FoundLeader. For any leaderId exactly one of the two passes: -1 or
        /// the monster's own id gives LostLeader, and any other id gives FoundLeader.
        /// </summary>
        private static bool LostLeader(Creatures creatures, AiBehaviour aiBehaviour)
        {
            var leaderId = creatures.GetLeaderId(aiBehaviour.Monster.GroupIndex);
            return leaderId == -1 || leaderId == aiBehaviour.Monster.CreatureData.UniqueId;
        }

        /// <summary>
        /// Only the player's drops matter, and only to monsters that are not already the player's
        /// allies. The drop cell must be visible, and the item's class must appear in the preset's
        /// ItemsClassesAsGifts.
        /// </summary>
        private static bool FoundGift(MapGrid mapGrid, Creatures creatures, AiBehaviour aiBehaviour, AIState toState,
            IAIEvent aiEvent, bool isTransitioning)
        {
            if (!(aiEvent is PlayerDropItemAIEvent playerDropItemAiEvent && toState is SeekGift seekGiftState))
            {
                return false;
            }

            // Asks the current state rather than the source parameter whether gifts matter. This
            // lets each state opt out through ReactsToPlayerGifts.
            if (!aiBehaviour.CurrentState.ReactsToPlayerGifts || aiBehaviour.Monster.IsAlly(creatures.Player))
            {
                return false;
            }

            if (!aiBehaviour.Vision.IsVisible(playerDropItemAiEvent.DropPosition))
            {
                return false;
            }

            // The item class comes from the dropped item's ItemRecord. A class outside the preset
            // list leaves the event ignored.
            var itemClass = playerDropItemAiEvent.BasePickupItem.Record<ItemRecord>().ItemClass;
            if (aiBehaviour.AiPreset.ItemsClassesAsGifts.Contains(itemClass))
            {
                if (isTransitioning)
                {
                    seekGiftState.SetGiftPos(playerDropItemAiEvent.DropPosition);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks each visible floor pile and the items stored in it, and returns the first pile
        /// that holds any item either weapon slot accepts. The output is the pile, so callers work
        /// with its position rather than with the weapon itself.
        /// </summary>
        private static bool SeeValidWeapon(AiBehaviour aiBehaviour, out ItemOnFloor resultItem)
        {
            var monsterInventory = aiBehaviour.Monster.CreatureData.Inventory;
            var primarySlot = monsterInventory.PrimarySlot;
            var secondarySlot = monsterInventory.SecondarySlot;

            var items = CollectionPool<List<ItemOnFloor>, ItemOnFloor>.Get();

            try
            {
                aiBehaviour.Vision.GetVisibleItems(items);

                foreach (var item in items)
                {
                    foreach (var itemOnFloor in item.Storage.Items)
                    {
                        if (IsValidWeapon(aiBehaviour, itemOnFloor))
                        {
                            resultItem = item;
                            return true;
                        }
                    }
                }

                resultItem = null;
                return false;
            }
            finally
            {
                CollectionPool<List<ItemOnFloor>, ItemOnFloor>.Release(items);
            }
        }

        /// <summary>
        /// Public check that a weapon fits a slot: an item is valid when either the primary or the
        /// secondary slot accepts it.
        /// </summary>
        public static bool IsValidWeapon(AiBehaviour aiBehaviour, BasePickupItem basePickupItem)
        {
            var monsterInventory = aiBehaviour.Monster.CreatureData.Inventory;
            var primarySlot = monsterInventory.PrimarySlot;
            var secondarySlot = monsterInventory.SecondarySlot;

            return primarySlot.IsValidItem(basePickupItem) || secondarySlot.IsValidItem(basePickupItem);
        }

        /// <summary>
        /// Unarmed means both weapon slots are empty. Holding anything in either slot counts as
        /// armed.
        /// </summary>
        private static bool IsUnarmed(AiBehaviour aiBehaviour)
        {
            var monsterInventory = aiBehaviour.Monster.CreatureData.Inventory;
            return monsterInventory.PrimarySlot.Empty && monsterInventory.SecondarySlot.Empty;
        }

        /// <summary>
        /// Returns the nearest visible enemy by cell distance, or null with false when none is
        /// visible. The pooled list is released in all cases.
        /// </summary>
        private static bool TryGetEnemy(AiBehaviour aiBehaviour, out Creature creature)
        {
            var creatures = CollectionPool<List<Creature>, Creature>.Get();

            try
            {
                aiBehaviour.Vision.GetVisibleEnemies(creatures);
                if (creatures.Count > 0)
                {
                    creature = creatures.GetMinItem(a =>
                        CellPosition.Distance(a.CreatureData.Position, aiBehaviour.Monster.CreatureData.Position));
                    return true;
                }

                creature = null;
                return false;
            }
            finally
            {
                CollectionPool<List<Creature>, Creature>.Release(creatures);
            }
        }

        /// <summary>
        /// Does not use vision and does not look for the nearest target. It checks, in order: the
        /// player if not an ally, then the first non-allied monster in Monsters order, then the
        /// first obstacle whose UniqueId is in ObstaclesToKillIds.
        /// </summary>
        private static bool TryGetAnyTarget(Creatures creatures, MapObstacles mapObstacles, AiBehaviour aiBehaviour,
            out AiTarget target)
        {
            if (!creatures.Player.IsAlly(aiBehaviour.Monster))
            {
                target = new AiTarget
                {
                    Type = AiTargetType.Creature,
                    Value = creatures.Player
                };
                return true;
            }

            foreach (var monster in creatures.Monsters)
            {
                if (!monster.IsAlly(aiBehaviour.Monster))
                {
                    target = new AiTarget
                    {
                        Type = AiTargetType.Creature,
                        Value = monster
                    };
                    return true;
                }
            }

            // Obstacles count as targets only when their UniqueId is listed in the behaviour's
            // ObstaclesToKillIds.
            foreach (var obstacle in mapObstacles.Obstacles)
            {
                if (aiBehaviour.ObstaclesToKillIds.Contains(obstacle.UniqueId))
                {
                    target = new AiTarget
                    {
                        Type = AiTargetType.Obstacle,
                        Value = obstacle
                    };
                    return true;
                }
            }

            // On failure the out target has Type None and no Value, and callers act only on a true
            // result.
            target = new AiTarget
            {
                Type = AiTargetType.None
            };
            return false;
        }

        /// <summary>
        /// Takes the visible target nearest to the monster, measured from GetPosition relative to
        /// the monster's cell. On failure the target has Type None.
        /// </summary>
        private static bool TryGetTarget(AiBehaviour aiBehaviour, out AiTarget target)
        {
            var targets = CollectionPool<List<AiTarget>, AiTarget>.Get();
            try
            {
                aiBehaviour.Vision.GetVisibleTargets(targets);
                if (targets.Count > 0)
                {
                    var pos = aiBehaviour.Monster.CreatureData.Position;
                    target = targets.GetMinItem(tar => CellPosition.Distance(tar.GetPosition(pos), pos));
                    return true;
                }

                target = new AiTarget
                {
                    Type = AiTargetType.None
                };
                return false;
            }
            finally
            {
                CollectionPool<List<AiTarget>, AiTarget>.Release(targets);
            }
        }

        /// <summary>
        /// Works on any pair of FightState instances. It passes for every endless-hunt behaviour
        /// and copies the current target across while transitioning.
        /// </summary>
        private static bool DefenseToOffense_IsEndlessHunt(AiBehaviour aiBehaviour, AIState fromState, AIState toState,
            bool isTransitioning)
        {
            if (!aiBehaviour.IsEndlessHunt)
            {
                return false;
            }

            if (!(fromState is FightState fromFightState && toState is FightState toFightState))
            {
                return false;
            }

            if (isTransitioning)
            {
                toFightState.SelectTarget(fromFightState.CurrentTarget);
            }

            return true;
        }

        /// <summary>
        /// Both pooled lists are fetched before the try, so the finally block can release them on
        /// every return path, the early ones included.
        /// </summary>
        private static bool ToRevive_SeeCorpse(AiBehaviour aiBehaviour, AIState toState, bool isTransitioning)
        {
            if (!aiBehaviour.AiPreset.CanUseItems)
            {
                return false;
            }

            if (!(toState is Revive reviveState))
            {
                return false;
            }

            var itemStorages = CollectionPool<List<CorpseStorage>, CorpseStorage>.Get();

            var items = CollectionPool<List<BasePickupItem>, BasePickupItem>.Get();

            try
            {
                // Corpses are checked before resurrect kits, so a monster with no visible corpse
                // skips the inventory scan.
                aiBehaviour.Vision.GetVisibleCorpses(itemStorages);
                if (itemStorages.Count == 0)
                {
                    return false;
                }

                ItemInteractionSystem.GetAllResurrectKits(aiBehaviour.Monster.CreatureData.Inventory, items);
                if (items.Count == 0)
                {
                    return false;
                }

                foreach (var corpseStorage in itemStorages)
                {
                    // Only allied corpses are considered. Among those, the first corpse that any
                    // carried kit can target wins.
                    if (corpseStorage.CreatureData.IsAlly(aiBehaviour.Monster.CreatureData))
                    {
                        foreach (var item in items)
                        {
                            // A kit matches a corpse when its PlaceableDeviceRecord.TargetObjectId
                            // equals the corpse's CreatureClass name as text.
                            if (item.Record<PlaceableDeviceRecord>().TargetObjectId ==
                                corpseStorage.CreatureData.CreatureClass.ToString())
                            {
                                if (isTransitioning)
                                {
                                    reviveState.SetCorpse(corpseStorage);
                                }

                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            finally
            {
                CollectionPool<List<CorpseStorage>, CorpseStorage>.Release(itemStorages);

                CollectionPool<List<BasePickupItem>, BasePickupItem>.Release(items);
            }
        }

        /// <summary>
        /// Gives the first visible enemy that is eccolapsing to the destination as its target. The
        /// destination can be Panic from the idle states or either state of the panic branch.
        /// </summary>
        private static bool ToPanic_SeeEccolapse(AiBehaviour aiBehaviour, AIState toState, bool isTransitioning)
        {
            if (!(toState is IHasTargetState hasTargetState))
            {
                return false;
            }

            var panicChance = aiBehaviour.AiPreset.PanicChanceByEccolapse;

            // The roll comes before the vision query, so a failed roll costs no scan. With a
            // chance of 0.3, a roll of 0.2 continues and 0.7 returns false.
            if (panicChance == 0f || UnityEngine.Random.Range(0f, 1f) > panicChance)
            {
                return false;
            }

            var creatures = CollectionPool<List<Creature>, Creature>.Get();

            try
            {
                aiBehaviour.Vision.GetVisibleEnemies(creatures);

                foreach (var creature in creatures)
                {
                    if (creature.CreatureData.IsEccolapsing)
                    {
                        if (isTransitioning)
                        {
                            var aiTarget = new AiTarget
                            {
                                Type = AiTargetType.Creature,
                                Value = creature
                            };

                            hasTargetState.SelectTarget(aiTarget);
                        }

                        return true;
                    }
                }

                return false;
            }
            finally
            {
                CollectionPool<List<Creature>, Creature>.Release(creatures);
            }
        }

        /// <summary>
        /// Returns false when PeriodicallySleeps is off, even if a StartSleep timer is registered
        /// and done.
        /// </summary>
        private static bool IdleToSleep_Timer(AiBehaviour aiBehaviour)
        {
            if (!aiBehaviour.AiPreset.PeriodicallySleeps)
            {
                return false;
            }

            if (!aiBehaviour.TryGetTimer(AITimerType.StartSleep, out var timer))
            {
                return false;
            }

            return timer.IsDone;
        }

        /// <summary>
        /// Followers always return false, so a group leaves for migration only when its leader's
        /// Migration timer is done.
        /// </summary>
        private static bool ToMigrate_Timer(AiBehaviour aiBehaviour)
        {
            if (!aiBehaviour.Monster.IsLeader)
            {
                return false;
            }

            if (!aiBehaviour.TryGetTimer(AITimerType.Migration, out var timer))
            {
                return false;
            }

            return timer.IsDone;
        }

        /// <summary>
        /// A leader's death uses PanicChanceByLeaderDeath in place of the normal teammate chance.
        /// For example, with 0.2 for teammates and 0.8 for the leader, a roll of 0.5 panics only
        /// when the leader died. On success the death cell becomes Panic's danger position.
        /// </summary>
        private static bool ToPanic_TeammateDeath(AiBehaviour aiBehaviour, IAIEvent aiEvent, AIState toState,
            bool isTransitioning)
        {
            if (!(aiEvent is TeammateDeathAIEvent teammateDeathAiEvent && toState is Panic panicState))
            {
                return false;
            }

            var panicChance = aiBehaviour.AiPreset.PanicChanceByTeammateDeath;
            if (teammateDeathAiEvent.IsTeammateLeader)
            {
                panicChance = aiBehaviour.AiPreset.PanicChanceByLeaderDeath;
            }

            var panicked = panicChance != 0 && UnityEngine.Random.Range(0f, 1f) <= panicChance;
            if (panicked && isTransitioning)
            {
                panicState.SetDangerPos(teammateDeathAiEvent.DeathPosition);
            }

            return panicked;
        }

        /// <summary>
        /// Same chance rules as ToPanic_TeammateDeath, but used from fight states. Instead of a
        /// danger position, it carries the source state's current target into Panic or Rage.
        /// </summary>
        private static bool TargetToPanic_TeammateDeath(AiBehaviour aiBehaviour, IAIEvent aiEvent, AIState fromState,
            AIState toState, bool isTransitioning)
        {
            if (!(aiEvent is TeammateDeathAIEvent teammateDeathAiEvent && fromState is IHasTargetState targetState &&
                  toState is IHasTargetState targetToState))
            {
                return false;
            }

            var panicChance = aiBehaviour.AiPreset.PanicChanceByTeammateDeath;
            if (teammateDeathAiEvent.IsTeammateLeader)
            {
                panicChance = aiBehaviour.AiPreset.PanicChanceByLeaderDeath;
            }

            var panicked = panicChance != 0 && UnityEngine.Random.Range(0f, 1f) <= panicChance;
            if (panicked && isTransitioning)
            {
                targetToState.SelectTarget(targetState.CurrentTarget);
            }

            return panicked;
        }

        /// <summary>
        /// Accepts any TeammateDeathAIEvent with no chance roll and investigates the death
        /// position. Where it is registered after the Panic handler, it covers the case where panic
        /// did not occur.
        /// </summary>
        private static bool IdleToInvestigate_TeammateDeath(AIState toState, IAIEvent aiEvent, AiBehaviour aiBehaviour,
            bool isTransitioning)
        {
            if (!(aiEvent is TeammateDeathAIEvent teammateDeathAiEvent && toState is Investigate investigateState))
            {
                return false;
            }

            if (isTransitioning)
            {
                investigateState.SetInvestigateCell(teammateDeathAiEvent.DeathPosition);
            }

            return true;
        }

        /// <summary>
        /// The four-argument overload used by the idle-style states for InvestigationCall events.
        /// The AiBehaviour parameter is not read.
        /// </summary>
        private static bool ToInvestigate_Call(AIState toState, IAIEvent aiEvent,
            AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!(aiEvent is InvestigationCallAIEvent investigationCallAiEvent && toState is Investigate investigateState))
            {
                return false;
            }

            if (isTransitioning)
            {
                investigateState.SetInvestigateCell(investigationCallAiEvent.InvestigatePosition);
            }

            return true;
        }

        /// <summary>
        /// Investigates the event's DamageSource cell, whereas the hunt conditions target the
        /// DamageDealer creature.
        /// </summary>
        private static bool ToInvestigate_Damage(AIState toState, IAIEvent aiEvent, AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!(aiEvent is DamageAIEvent damageEvent && toState is Investigate investigateState))
            {
                return false;
            }

            if (isTransitioning)
            {
                investigateState.SetInvestigateCell(damageEvent.DamageSource);
            }

            return true;
        }

        /// <summary>
        /// Filters on DamageDodgeAIEvent and investigates the cell the damage came from.
        /// </summary>
        private static bool ToInvestigate_DamageDodge(AIState toState, IAIEvent aiEvent,
            AiBehaviour aiBehaviour, bool isTransitioning)
        {
            if (!(aiEvent is DamageDodgeAIEvent damageDodgeEvent && toState is Investigate investigateState))
            {
                return false;
            }

            if (isTransitioning)
            {
                investigateState.SetInvestigateCell(damageDodgeEvent.DamageSource);
            }

            return true;
        }

        /// <summary>
        /// Applies the same range and chance rules as IsNoiseInRange, and also writes the noise
        /// cell into Investigate. Any change to the aggro rules has to be made in both places.
        /// </summary>
        private static bool ToInvestigate_Noise(AIState toState, IAIEvent aiEvent, AiBehaviour aiBehaviour,
            bool isTransitioning)
        {
            // The current state can opt out of noise entirely through ReactsToNoise, before any
            // event type check or distance work is done.
            if (!aiBehaviour.CurrentState.ReactsToNoise)
            {
                return false;
            }

            if (!(aiEvent is NoiseAIEvent noiseEvent && toState is Investigate investigateState))
            {
                return false;
            }

            var distance = CellPosition.Distance(aiBehaviour.Monster.CreatureData.Position, noiseEvent.NoisePosition);
            switch (noiseEvent.NoiseType)
            {
                case NoiseType.Explosion:
                {
                    if (distance <= Data.Global.AggroExplosionRadius)
                    {
                        // As in IsNoiseInRange, the roll is taken on each evaluation, so the
                        // outcome of a given explosion can differ between checks.
                        if (UnityEngine.Random.Range(0f, 1f) <= Data.Global.AggroExplosionChance)
                        {
                            if (isTransitioning)
                            {
                                investigateState.SetInvestigateCell(noiseEvent.NoisePosition);
                            }

                            return true;
                        }
                    }

                    break;
                }
                case NoiseType.Gunshot:
                {
                    if (distance <= Data.Global.AggroGunshotRadius)
                    {
                        if (isTransitioning)
                        {
                            investigateState.SetInvestigateCell(noiseEvent.NoisePosition);
                        }

                        return true;
                    }

                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Despite the name, it returns the visible corpse nearest to the monster among those whose
        /// obstacle position is not in the Investigate state's ignored set.
        /// </summary>
        private static bool TryGetLastValidCorpse(AiBehaviour aiBehaviour, Investigate investigateState, out CellPosition corpsePos)
        {
            var corpseStorages = CollectionPool<List<CorpseStorage>, CorpseStorage>.Get();
            var corpsePositions = CollectionPool<List<CellPosition>, CellPosition>.Get();

            try
            {
                aiBehaviour.Vision.GetVisibleCorpses(corpseStorages);

                if (corpseStorages.Count == 0)
                {
                    // CellPosition.Zero only fills the out parameter when the method returns
                    // false; callers use corpsePos only on true.
                    corpsePos = CellPosition.Zero;
                    return false;
                }

                foreach (var corpse in corpseStorages)
                {
                    var position = corpse.MapObstacle.Position;
                    // Ignored corpses are matched by their obstacle position, so two corpses on
                    // the same cell are filtered together.
                    if (!investigateState.IgnoredCorpsesSet.Contains(position))
                    {
                        corpsePositions.Add(position);
                    }
                }

                if (corpsePositions.Count > 0)
                {
                    corpsePos = corpsePositions.GetMinItem(pos =>
                        CellPosition.Distance(pos, aiBehaviour.Monster.CreatureData.Position));
                    return true;
                }

                corpsePos = CellPosition.Zero;
                return false;
            }
            finally
            {
                CollectionPool<List<CorpseStorage>, CorpseStorage>.Release(corpseStorages);

                CollectionPool<List<CellPosition>, CellPosition>.Release(corpsePositions);
            }
        }

        #endregion
    }
}
