/*
 * Final IcePick stage with Leah, Zavulon and later Promesefs. Both named characters are found
 * among the existing monsters and held still after Zavulon's greeting. Once the player sees or
 * nears either of them, both attack. Leah's death is recorded by ProcessMonsterKilled and handled
 * by the CheckLeah loop, which plays two messages and spawns a hostile Promesefs where she fell.
 * The win needs all three dead, plus the Rouvim and Simeon story triggers from other stages. The
 * win is recomputed each action point, and CheckLeah then plays the closing message and finishes
 * the raid.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("IcePick", "stage4")]
    public class IcePick_stage4 : BaseDungeonScenario
    {
        /// <summary>
        /// Mob class ids that ProcessMonsterKilled switches on; the first two are also used to find
        /// the characters at start.
        /// </summary>
        private const string LEAH_ID = "quest_GodBuilders_leah";
        private const string ZAVULON_ID = "quest_GodBuilders_zebulun";
        private const string PROMESEFS_ID = "quest_GodBuilders_prometheuths";
        [Save] private bool _groupEncountered;
        [Save] private bool _promesefsKilled;
        [Save] private bool _zavulonKilled;
        [Save] private bool _leahKilled;
        /// <summary>
        /// Set on Leah's death and cleared once CheckLeah has played the messages and spawned
        /// Promesefs.
        /// </summary>
        [Save] private bool _shouldCommentLeahDeath;
        [Save] private bool _isWon;
        /// <summary>
        /// Leah's death position, saved so that Promesefs can still be spawned there after a
        /// reload.
        /// </summary>
        [Save] private CellPosition _leahPos;

        private Monster _leah;
        private Monster _zavulon;

        protected override IEnumerator ProcessScenario()
        {
            // Dead characters are not looked up, so their fields stay null.
            if (!_leahKilled)
            {
                _leah = InitializeCharacter(LEAH_ID);
            }

            if (!_zavulonKilled)
            {
                _zavulon = InitializeCharacter(ZAVULON_ID);
            }

            return base.ProcessScenario();
        }

        /// <summary>
        /// Returns the first monster with a matching mob class, or null after logging an error.
        /// </summary>
        private Monster InitializeCharacter(string mobClassId)
        {
            foreach (Monster creature in _creatures.Monsters)
            {
                if (creature.CreatureData.MobClassId == mobClassId)
                {
                    return creature;
                }
            }

            Debug.LogError("Couldn't find " + mobClassId);
            return null;
        }

        public override void ProcessOnActionPointProcessed()
        {
            // Encounter runs before the win check, and both run before the base handling.
            CheckEncounter();
            CheckWinCondition();
            base.ProcessOnActionPointProcessed();
        }

        private void CheckEncounter()
        {
            if (_groupEncountered)
            {
                return;
            }

            // Each character is tested only while alive, since a dead one's field may be null.
            var encounterLeah = false;
            if (!_leahKilled)
            {
                var distanceToLeah = CellPosition.Distance(_creatures.Player.CreatureData.Position,
                    _leah.CreatureData.Position);
                encounterLeah = _leah.IsSeenByPlayer || distanceToLeah <= 4;
            }

            var encounterZavulon = false;
            if (!_zavulonKilled)
            {
                var distanceToZavulon = CellPosition.Distance(_creatures.Player.CreatureData.Position,
                    _zavulon.CreatureData.Position);
                encounterZavulon = _zavulon.IsSeenByPlayer || distanceToZavulon <= 4;
            }

            // Sighting either character releases and aims both of the living ones.
            if (encounterLeah || encounterZavulon)
            {
                if (!_leahKilled)
                {
                    _leah.Behaviour.AllowTransitions = true;
                    _leah.Behaviour.SelectTarget(_creatures.Player);
                    _leah.Behaviour.SetState<Attack>();
                    _leah.Behaviour.SetEndlessHunt(true);
                }

                if (!_zavulonKilled)
                {
                    _zavulon.Behaviour.AllowTransitions = true;
                    _zavulon.Behaviour.SelectTarget(_creatures.Player);
                    _zavulon.Behaviour.SetState<Attack>();
                    _zavulon.Behaviour.SetEndlessHunt(true);
                }

                _groupEncountered = true;
            }
        }

        private void CheckWinCondition()
        {
            // Recomputed on every action point. The last two conditions are story triggers passed
            // in other stages, such as Simeon's death in stage 2.
            _isWon = _promesefsKilled &&
                     _zavulonKilled &&
                     _leahKilled &&
                     _storyTriggers.IsPassed("IcePick_rouvim_killed") &&
                     _storyTriggers.IsPassed("IcePick_simeon_killed");
        }

        public override void ProcessMonsterKilled(Creature creature)
        {
            var id = creature.CreatureData.MobClassId;
            switch (id)
            {
                case LEAH_ID:
                    _leahKilled = true;
                    _shouldCommentLeahDeath = true;
                    _storyTriggers.Pass("IcePick_leah_killed");
                    // The position is taken at death so that CheckLeah can spawn Promesefs there.
                    _leahPos = creature.CreatureData.Position;
                    break;
                case ZAVULON_ID:
                    _zavulonKilled = true;
                    _storyTriggers.Pass("IcePick_zebulun_killed");
                    break;
                case PROMESEFS_ID:
                    // Promesefs has no trigger or comment, only the flag the win check needs.
                    _promesefsKilled = true;
                    break;
            }
        }

        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            var portraitDescriptor = Data.Portraits.GetRecord("char_zavulon").ContentDescriptor as PortraitDescriptor;
            var contactMessage = Localization.Get("ui.dialog.icepick_stage4_zavulon_greeting");
            yield return ProcessShowTerminal(portraitDescriptor, "ui.triggerdialog.zavulon", contactMessage);
            // Holds both characters in a stay state after Zavulon's greeting, until CheckEncounter
            // releases them.
            if (_zavulon != null)
            {
                _zavulon.Behaviour.AllowTransitions = false;
                _zavulon.Behaviour.SetState<Stay>();
            }

            if (_leah != null)
            {
                _leah.Behaviour.AllowTransitions = false;
                _leah.Behaviour.SetState<Stay>();
            }
        }

        /// <summary>
        /// Polls each frame for Leah's death and for the win; it ends after the win's
        /// InvokeFinishRaid.
        /// </summary>
        [Checkpoint(1)]
        public IEnumerator CheckLeah()
        {
            while (true)
            {
                if (_shouldCommentLeahDeath)
                {
                    var promesefsDescriptor = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs")
                        .ContentDescriptor as PortraitDescriptor;
                    var promesefContactMessage =
                        Localization.Get("ui.dialog.icepick_stage4_promesefs_on_leah_death");
                    yield return ProcessShowTerminal(promesefsDescriptor, "ui.triggerdialog.promesefs",
                        promesefContactMessage);
                    var playerFaction = _factions.Get(FactionIdCodes.GodBuilders);
                    var issaharDescriptor = playerFaction.Portrait;
                    var issaharContactMessage = Localization.Get("ui.dialog.icepick_stage4_leah_death");
                    yield return ProcessShowTerminal(issaharDescriptor, "ui.triggerdialog.leah",
                        issaharContactMessage);
                    // Promesefs is spawned at Leah's saved position, set to hunt the player
                    // endlessly and given the victim-faction alliance.
                    var promesefs = _qmorphosController.EccolapseMonster(_leahPos, PROMESEFS_ID, 0.2f);
                    promesefs.Behaviour.SelectTarget(_creatures.Player);
                    promesefs.Behaviour.SetEndlessHunt(true);
                    promesefs.CreatureData.CreatureAlliance = CreatureAlliance.VictimFaction;
                    // The flag is cleared only after the spawn, so the sequence runs once per
                    // death.
                    _shouldCommentLeahDeath = false;
                }

                if (_isWon)
                {
                    // A short pause before the closing message.
                    yield return new WaitForSeconds(0.3f);
                    var civilUnityDescriptor = _factions.Get(FactionIdCodes.CivilUnity).Portrait;
                    var civilUnityContactMessage = Localization.Get("ui.dialog.icepick_stage4_issahar_win");
                    yield return ProcessShowTerminal(civilUnityDescriptor, "ui.triggerdialog.issahar",
                        civilUnityContactMessage);

                    InvokeFinishRaid();
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }

            // ReSharper disable once IteratorNeverReturns
        }
    }
}
