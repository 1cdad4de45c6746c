/*
 * Dungeon script for the poison trial stage, which has a corridor of lights, a boss arena and a
 * fight in which the boss keeps coming back until every objective monolith is destroyed.
 * ProcessScenario fills the monolith list, the five random boss lines and the trigger with id
 * "arena" before the base scenario runs. The checkpoint coroutines dim the corridor lights and
 * relight them in pairs as the player walks forward. They start the arena cutscene once the player
 * is within radius minus one cells, run the fight loop, and end with dialogs, open doors and a
 * passed win condition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("PoisonTrial", "stage1")]
    public class PoisonTrial_stage1 : BaseDungeonScenario
    {
        /// <summary>
        /// Set when FightLoop first sees a destroyed monolith, so Jane's monolith comment plays
        /// once.
        /// </summary>
        [Save]
        private bool _firstDestroyed;
        /// <summary>
        /// Separates the first boss death, which brings the Tezctlan comment and squad stasis, from
        /// later deaths, which bring a random boss line.
        /// </summary>
        [Save]
        private bool _firstIlhutlDeath;
        /// <summary>
        /// Index into _lightYCoordinates of the next light row to wait for. CheckLightTriggers
        /// starts from it and advances it after each row, so rows already handled are skipped when
        /// the loop starts again.
        /// </summary>
        [Save]
        private int _currentLightIndex;
        /// <summary>
        /// Unique ids of the squad created in SpawnTezctlanSquad. After the first boss death they
        /// are turned back into creature references in _tezctlanSquad.
        /// </summary>
        [Save]
        private List<int> _tezctlanSquadIds = new List<int>();
        
        private List<ObjectiveObstacle> _monoliths = new List<ObjectiveObstacle>();
        /// <summary>
        /// Localized lines; one is picked at random each time the boss respawns after its first
        /// death.
        /// </summary>
        private List<string> _rndIlhutlLines = new List<string>();
        private List<Creature> _tezctlanSquad = new List<Creature>();
        /// <summary>
        /// Recomputed on every FightLoop pass. With no objectives on the map, All returns true on
        /// an empty list, so the first pass ends the fight.
        /// </summary>
        private bool _allMonolithsDestroyed;
        /// <summary>
        /// Number of generated units in SpawnTezctlanSquad; each unit is spawned as its own fixed
        /// group.
        /// </summary>
        private const int SPAWN_COUNT = 4;
        /// <summary>
        /// Rows of the corridor light pairs, in the order the player reaches them. Each row has
        /// lights at X 18 and X 22 (see IsTargetLightPosition and ActivateLightsAtY).
        /// </summary>
        private readonly List<int> _lightYCoordinates = new List<int> { 41, 36, 31, 26 };
        /// <summary>
        /// Trigger with id "arena". Its position is where the boss and the squad spawn, and its
        /// radius sets both the entry distance and the squad spread.
        /// </summary>
        private TriggerCell _arena;
        [Inject] private readonly SelectTargetView _selectTargetView;

        protected override IEnumerator ProcessScenario()
        {
            // Turns the baron off for this raid and raises the qmorphos level floor to 100 before
            // the base scenario starts.
            _raidMetadata.IsBaronAllowed = false;
            _qmorphosController.SetMinQmorphosLevel(100);
            _rndIlhutlLines.AddRange(new[]
            {
                Localization.Get("ui.dialog.poisontrial_ilhutl_rnd1"),
                Localization.Get("ui.dialog.poisontrial_ilhutl_rnd2"),
                Localization.Get("ui.dialog.poisontrial_ilhutl_rnd3"),
                Localization.Get("ui.dialog.poisontrial_ilhutl_rnd4"),
                Localization.Get("ui.dialog.poisontrial_ilhutl_rnd5")
            });
            
            // Every objective obstacle counts as a monolith. This list feeds the invulnerability
            // toggle and the all-destroyed check in FightLoop.
            foreach (var obj in _mapObstacles.Objectives)
            {
                _monoliths.Add(obj);
            }
            InitializeTriggers();
            // Triggers are initialized first so this scan can see them. If several triggers carry
            // the id "arena" the last one is kept; if none does, _arena stays null.
            foreach (var trigger in _triggers)
            {
                if (trigger.triggerId == "arena")
                {
                    _arena = trigger;
                }
            }

            // The caches above are filled before the base scenario runs, so the checkpoint methods
            // that read _monoliths, _arena and the lines find them filled.
            yield return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            // Darkens only the corridor light pairs (X 18 or 22 on a listed row) so
            // ActivateLightsAtY can switch them on later; all other lights keep their intensity.
            foreach (MapObstacle obj in _mapObstacles.Obstacles)
            {
                var lmc = obj.GetComponent<LightMapComp>();
                if (lmc != null && IsTargetLightPosition(obj.pos))
                {
                    lmc.light.intensity = 0f;
                }
            }
            // Monoliths stay invulnerable until the end of the arena cutscene, so they cannot be
            // broken before the fight.
            SetMonolithsInvulnerable(true);
            yield break;
        }

        [Checkpoint(1)]
        private IEnumerator CheckLightTriggers()
        {
            // Rows are awaited strictly in list order: row 41 lights when the player stands on Y
            // 42, then row 36 on Y 37, and so on. If the player dies, each remaining wait returns
            // at once and the index still advances, so every remaining row is used up unlit.
            for (int i = _currentLightIndex; i < _lightYCoordinates.Count; i++)
            {
                yield return StartCoroutine(ActivateLightsAtY(_lightYCoordinates[i]));
                _currentLightIndex++;
            }
        }

        [Checkpoint(2)]
        private IEnumerator EnterArena()
        {
            // Polls once per frame; a dead player ends this checkpoint without the cutscene.
            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }
                // The entry threshold is one cell inside the trigger radius: with radius 6 the
                // cutscene starts at a distance of 5 or less.
                int number = _arena.radius - 1;
                var distance = CellPosition.Distance(_creatures.Player.CreatureData.Position, _arena.MapObstacle.pos);
                if (distance <= number)
                {
                    // Dialog with Ilhutl, cutscene: shaking, arena light activates, then spawn Ilhutl.
                    UI.Chain<InputLockerScreen>().Show(true).SetBackgroundColor(Colors.Transparent);
                    UI.Get<DungeonHudScreen>().HighlightPath = false;
                    _selectTargetView.HideSingleCell();
                    yield return StartCoroutine(CutSceneProceed());
                    UI.Get<DungeonHudScreen>().HighlightPath = true;
                    yield break;
                }

                yield return null;
            }
        }

        [Checkpoint(3)]
        private IEnumerator FightLoop()
        {
            UI.Hide<InputLockerScreen>();
            // The boss is found by its mob class. Without it the loop has nothing to track, so the
            // checkpoint logs an error and ends.
            var ilhutl = (Monster)_creatures.Monsters.FirstOrDefault(m => m.CreatureData.MobClassId == "quest_venus_bossfight");
            if (ilhutl == null)
            {
                Debug.LogError("Ilhutl does not exist on this stage. Check the spawn conditions.");
                yield break;
            }
            // Each pass checks three things in order: whether all monoliths are destroyed, which
            // ends the fight; whether the boss is dead, which brings a respawn; and whether a
            // monolith is destroyed, which brings Jane's comment. It then waits one frame.
            while (true)
            {
                _allMonolithsDestroyed = _monoliths.All(monolith => monolith.IsDestroyed);
                if (_allMonolithsDestroyed)
                {
                    // With all monoliths down, the current boss is killed if it is still alive:
                    // its invulnerability is lifted and its health set to 0. A real boss, not an
                    // illusion, is then spawned at its position for the final fight.
                    if (ilhutl.CreatureData.Health.Alive)
                    {
                        ilhutl.CreatureData.Health.SetInvulnerability(false);
                        ilhutl.CreatureData.Health.Value = 0;
                    }
                    SpawnIlhult(ilhutl.CreatureData.Position, true);
                    break;
                }
                // Every boss death before that point brings a respawned illusion on the same cell.
                if (ilhutl.CreatureData.Health.Dead)
                {
                    var pos = ilhutl.CreatureData.Position;
                    // On the first death only, the Tezctlan faction comments on the respawn. The
                    // saved squad ids are then turned back into creatures, and every one that is a
                    // Monster is put into stasis.
                    if (!_firstIlhutlDeath)
                    {
                        _firstIlhutlDeath = true;
                        ilhutl = SpawnIlhult(pos);
                        // The Tezctlan faction gives a commentary
                        var victimFaction = _factions.Get("Tezctlan");
                        yield return ProcessShowTerminal(
                            victimFaction.Portrait,
                            "faction."+victimFaction.Id+".name",
                            Localization.Get("ui.dialog.poisontrial_tezctlan_after_first_death")
                            );
                        CreatureSystem.FillCreaturesByUniqueIds(_tezctlanSquadIds, _tezctlanSquad, _creatures);
                        foreach (var creature in _tezctlanSquad)
                        {
                            if(creature is Monster tezctlanSpawn)
                            {
                                tezctlanSpawn.Behaviour.Stasis(true);
                            }
                        }
                    }
                    else
                    {
                        // Later respawns receive the controller's current qmorphos value and speak
                        // a random line from _rndIlhutlLines.
                        ilhutl = SpawnIlhult(pos);
                        ilhutl.OnQmorphStageChanged(_qmorphosController.Now, true);
                        yield return ProcessShowTerminal(
                            Data.IlhutlPortrait,
                            "monster.quest_venus_bossfight.name",
                            _rndIlhutlLines.RandomElement()
                            );
                    }
                }
                // _firstDestroyed makes this fire once, even when several monoliths are already
                // destroyed in the same pass.
                foreach (var monolith in _monoliths)
                {
                    if (monolith.IsDestroyed && !_firstDestroyed)
                    {
                        _firstDestroyed = true;
                        yield return ProcessShowTerminal(
                            Data.JanePortrait,
                            "ui.triggerdialog.jane",
                            Localization.Get("ui.dialog.poisontrial_jane_after_first_monolith")
                            );
                    }
                }
                // Waits one frame per pass. The loop only ends through the all-monoliths branch or
                // the missing-boss exit.
                yield return new WaitForEndOfFrame();
            }
        }

        [Checkpoint(4)]
        private IEnumerator AllMonolithsDown()
        {
            // Jane's line for the state where every monolith has been destroyed.
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.poisontrial_jane_after_all_monoliths")
                );
        }

        [Checkpoint(5)]
        private IEnumerator WaitForTheIlhutlDeath()
        {
            // Waits for Ilhutl death, then opens the doors.
            var ilhutl = _creatures.Monsters.FirstOrDefault(m => m.CreatureData.MobClassId == "quest_venus_bossfight");
            // If no boss with this mob class is found, the wait is skipped and the closing dialogs
            // run at once.
            while (ilhutl != null && ilhutl.CreatureData.Health.Alive) 
            {
                yield return new WaitForEndOfFrame();
            }
            yield return ProcessShowTerminal(
                Data.IlhutlPortrait,
                "monster.quest_venus_bossfight.name",
                Localization.Get("ui.dialog.poisontrial_ilhutl_after_defeat")
                );
            // The Tezctlan faction comments, too
            var faction = _factions.Get("Tezctlan");
            yield return ProcessShowTerminal(
                faction.Portrait,
                "faction."+faction.Id+".name",
                Localization.Get("ui.dialog.poisontrial_tezctlan_after_defeat")
                );
            // Every door is opened, forced music play is switched off and the win condition is
            // marked passed, which ends the trial.
            foreach (var door in _mapObstacles.Doors)
            {
                door.OpenDoor();
            }
            MusicPlayer.Instance.IsForcePlay = false;
            _raidMetadata.WinCondition.WinConditionsPassed = true;
        }

        /// <summary>
        /// Cutscene timeline: a 3 s camera shake with a rock sound, a 2 s pan to the arena, and
        /// immune lights turned to full. The level is then fully explored and the boss spawns as an
        /// endless-hunting illusion. After a 1 s pause the music changes and the boss speaks with
        /// input unlocked. Finally the squad spawns, the camera pans back to the player for 2 s,
        /// the doors are sealed and the monoliths become vulnerable.
        /// </summary>
        private IEnumerator CutSceneProceed()
        {
            _gameCamera.Shake(3, 0.4f);
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.RockShaking.Clips[0]);
            yield return new WaitForSeconds(3f);
            _gameCamera.SetCameraMode(CameraMode.CutScene);
            _gameCamera.MoveCameraToPosition(_arena.gameObject.transform.position, 2f);
            yield return new WaitForSeconds(2f);
            foreach (var obj in _mapObstacles.Obstacles)
            {
                // Only obstacles whose LightDestroyble is flagged immune are set to intensity 1.
                if (obj.GetComponent<LightDestroyble>() is LightDestroyble c)
                {
                    if (c.immune)
                    {
                        obj.GetComponent<LightMapComp>().light.intensity = 1f;
                    }
                }
            }
            _mapController.ExploreLevelFull();
            var mission = _missions.Get(_raidMetadata);
            var victimFaction = _factions.Get(mission.VictimFactionId);
            // The tech level is the higher of the mission minimum and the victim faction's current
            // level; for example, a minimum of 3 and a current level of 5 gives 5. SpawnIlhult
            // uses the same rule.
            var ilhutl = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty, _creatures, _raidMetadata, _turnController, "quest_venus_bossfight", _arena.MapObstacle.pos, -1, true, -1, false, Mathf.Max(mission.MinTechLevel, victimFaction.CurrentTechLevel), -1, null, "", "", victimFaction.Id, null);
            ilhutl.Behaviour.SetEndlessHunt(true, true);
            // This first boss is an illusion. Only the boss spawned with isReal in FightLoop keeps
            // its own class.
            ilhutl.CreatureData.CreatureClass = CreatureClass.Illusion;
            SoundController.Instance.PlayUISound(SoundsStorage.Instance.EccolapseSoundBank);
            yield return new WaitForSeconds(1f);            
            MusicPlayer.Instance.FadeToNextTrack(MusicPlayer.Track.QPhase3, 1, 1);
            // Forced play keeps the boss track on until WaitForTheIlhutlDeath clears the flag.
            MusicPlayer.Instance.IsForcePlay = true;
            // Input is unlocked only while the boss dialog shows, then locked again for the pan
            // back to the player.
            UI.Hide<InputLockerScreen>();
            yield return ProcessShowTerminal(
                Data.IlhutlPortrait,
                "monster.quest_venus_bossfight.name",
                Localization.Get("ui.dialog.poisontrial_ilhutl_after_spawn")
                );
            UI.Chain<InputLockerScreen>().Show(true).SetBackgroundColor(Colors.Transparent);
            SpawnTezctlanSquad();
            _gameCamera.SetCameraMode(CameraMode.CutScene);
            _gameCamera.MoveCameraToPosition(_creatures.Player.transform.position, 2f);
            yield return new WaitForSeconds(2f);
            // The doors close only after the camera has returned, and making the monoliths
            // vulnerable is what lets the fight loop progress.
            CloseDoor();
            SetMonolithsInvulnerable(false);
            _gameCamera.SetCameraMode(CameraMode.None);
        }

        /// <summary>
        /// Sets intensity 0.6 on the light components at exactly the two given cells; obstacles
        /// without a LightMapComp are skipped.
        /// </summary>
        private void LightsOn(CellPosition firstLight, CellPosition secondLight)
        {
            foreach (MapObstacle obj in _mapObstacles.Obstacles)
            {
                var lmc = obj.GetComponent<LightMapComp>();
                if (lmc != null)
                {
                    if (obj.pos.Equals(firstLight) || obj.pos.Equals(secondLight))
                    {
                        lmc.light.intensity = 0.6f;
                    }
                }
            }
        }
        
        /// <summary>
        /// Waits until the player's Y equals the row plus one (Y 42 for row 41), then lights (18,
        /// row) and (22, row) and plays the lights-on sound. It ends without lighting anything if
        /// the player dies first.
        /// </summary>
        private IEnumerator ActivateLightsAtY(int yCoord)
        {
            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)    
                {
                    yield break;
                }
                if (Mathf.Approximately(_creatures.Player.CreatureData.Position.Y, yCoord + 1))
                {
                    var leftLight = new CellPosition(18, yCoord);
                    var rightLight = new CellPosition(22, yCoord);
                    LightsOn(leftLight, rightLight);
                    SoundController.Instance.PlayUISound(SoundsStorage.Instance.LightsOn);
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
        }
        
        /// <summary>
        /// Spawns a Tezctlan squad around the arena.
        /// </summary>
        private void SpawnTezctlanSquad()
        {
            // Four times over, a unit id is picked at random from the PoisonTrial drop list and
            // generated for Tezctlan at the clamped tech level. It is spawned as a fixed group
            // around the arena centre, and each member is released from stasis, allied with the
            // victim faction and has its id recorded.
            var rndUnitId = Data.LocationUnitDrop.Get("PoisonTrial");
            var victimFaction = _factions.Get("Tezctlan");
            int techLevel = Mathf.Max(_missions.Get(_raidMetadata).MinTechLevel, victimFaction.CurrentTechLevel);
            // Clearing the list first means only the ids from this spawn are kept.
            _tezctlanSquadIds.Clear();
            for (int i = 0; i < SPAWN_COUNT; i++)
            {
                Unit rndUnit = UnitGenerationSystem.GenerateUnit(_statistics, _difficulty, rndUnitId.RandomElement(), victimFaction.Id, techLevel, default);
                // One spread argument is the arena radius minus 3; for radius 6 it is 3.
                var rndMonsters = SpawnSystem.SpawnFixedGroup(
                    _perkFactory,
                    _difficulty,
                    _turnController,
                    _debugData,
                    _mapGrid,
                    _creatures,
                    _raidMetadata,
                    _arena.MapObstacle.pos,
                    rndUnit,
                    2,
                    2,
                    3,
                    _arena.radius - 3,
                    true,
                    "Scenario script (Tezclan squad)"
                    );
                foreach(var m in rndMonsters)
                {
                    m.Behaviour.Stasis(false);
                    m.CreatureData.CreatureAlliance = CreatureAlliance.VictimFaction;
                    _tezctlanSquadIds.Add(m.CreatureData.UniqueId);
                }
            }
        }
        
        /// <summary>
        /// Spawns the boss on the given cell at the clamped tech level, plays the eccolapse sound
        /// and behaviour, and sets endless hunt. Unless isReal is true, the spawn is marked as an
        /// Illusion.
        /// </summary>
        private Monster SpawnIlhult(CellPosition position, bool isReal = false)
        {
            var mission = _missions.Get(_raidMetadata);
            var victimFaction = _factions.Get(mission.VictimFactionId);
            var ilhutl = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty, _creatures, _raidMetadata, _turnController, "quest_venus_bossfight", position, -1, true, -1, false, Mathf.Max(mission.MinTechLevel, victimFaction.CurrentTechLevel), -1, null, "", "", victimFaction.Id, null);
            SoundController.Instance.PlayUISound(SoundsStorage.Instance.EccolapseSoundBank);
            ilhutl.CreatureData.CreatureClass = isReal ? ilhutl.CreatureData.CreatureClass : CreatureClass.Illusion;
            ilhutl.Behaviour.Eccolapse();
            ilhutl.Behaviour.SetEndlessHunt(true, true);
            return ilhutl;
        }
        
        /// <summary>
        /// Toggles ObstacleHealth invulnerability on every cached monolith: it is on at stage entry
        /// and off when the cutscene ends.
        /// </summary>
        private void SetMonolithsInvulnerable(bool b)
        {
            foreach (var monolith in _monoliths)
            {
                monolith.GetComponent<ObstacleHealth>().SetInvulnerable(b);
            }
        }

        /// <summary>
        /// Before each door closes, the floor items on its cell are moved to the cell one step up
        /// in Y so they are not left under the door. The door is then closed, blocked and given
        /// 9999 health.
        /// </summary>
        private void CloseDoor()
        {
            foreach (var door in _mapObstacles.Doors)
            {
                ItemOnFloorSystem.MoveItemsToAnotherCell(_itemsOnFloor, door.MapObstacle.pos,new CellPosition(door.MapObstacle.pos.X, door.MapObstacle.pos.Y + 1));
                door.CloseDoor();
                door.BlockDoor();
                door.SetHealth(9999);
            }
        }
        
        /// <summary>
        /// Matches the corridor light cells, which are X 18 or 22 on a row from _lightYCoordinates:
        /// (22, 31) matches, (20, 31) does not.
        /// </summary>
        private bool IsTargetLightPosition(CellPosition pos) => (pos.X == 18 || pos.X == 22) && _lightYCoordinates.Contains(pos.Y);

    }
}
