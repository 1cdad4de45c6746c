/*
 * Runs a surface stage that drops orbital bombs around the player. The baron is disallowed and the
 * minimum Qmorphos level is set to 100 before the base scenario runs. Checkpoint 0 plays the entry
 * dialogue from the mission's beneficiary faction and then from Jane. Checkpoint 1 loops every
 * frame and drops one to four bombs on shuffled floor cells within 10 cells of the player, gated
 * by action points and by distance walked. _validSpawnPositions is a reused buffer that is passed
 * to the position query on each spawn attempt.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    [Scenario("CommunityAndAnarchy", "stage5")]
    [UsedImplicitly]
    public class CommunityAndAnarchy_stage5 : BaseDungeonScenario
    {
        private readonly List<CellPosition> _validSpawnPositions = new List<CellPosition>();

        /// <summary>
        /// This is not an iterator, so both settings take effect as soon as the scenario is
        /// started, before the base enumerator takes its first step.
        /// </summary>
        protected override System.Collections.IEnumerator ProcessScenario()
        {
            _raidMetadata.IsBaronAllowed = false;
            _qmorphosController.SetMinQmorphosLevel(100);
            return base.ProcessScenario();
        }

        [Checkpoint(0, false)]
        private System.Collections.IEnumerator InitialDialogues()
        {
            // The speaker is whichever faction the current raid's mission names as beneficiary,
            // not a fixed faction id.
            var mission = _missions.Get(_raidMetadata);
            var ancom = _factions.Get(mission.BeneficiaryFactionId);
            string ancomText = string.Format(Localization.Get("ui.dialog.caa_ancom_player_enter_surface"));
            yield return ProcessShowTerminal(ancom.Portrait, $"faction.{ancom.Id}.name", ancomText);

            string janeText = string.Format(Localization.Get("ui.dialog.caa_jane_player_enter_surface"));
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeText);
        }

        [Checkpoint(1, false)]
        private System.Collections.IEnumerator BombSpawningLoop()
        {
            var isExplosionSpawned = false;
            float distanceSinceLastBomb = 0;
            var lastPosition = _creatures.Player.CreatureData.Position;
            // Loops until the player is dead, yielding at least once per pass.
            while (true)
            {
                var playerData = _creatures.Player.CreatureData;
                if (playerData.Health.Dead)
                {
                    yield break;
                }

                distanceSinceLastBomb += playerData.Position.Distance(lastPosition);
                lastPosition = playerData.Position;
                // Despite its name, notMoving is true whenever ActionPointsProcessed is nonzero;
                // spawning is gated on that value and on the distance walked.
                var notMoving = _creatures.Player.ActionPointsProcessed != 0;
                // Spawning is re-armed either while action points are being processed or once the
                // player has walked more than 10 cells since the last drop.
                if (notMoving || distanceSinceLastBomb > 10)
                {
                    isExplosionSpawned = false;
                }

                // This waits while action points are nonzero and travel is still within 10 cells.
                // Example: after a drop the flag is set and distance is 0; when
                // ActionPointsProcessed later turns nonzero the flag clears, and on the first
                // frame it reads 0 again new bombs fall.
                if (notMoving && distanceSinceLastBomb <= 10)
                {
                    yield return null;
                    continue;
                }

                // Bombs were already dropped in this window, so nothing more happens until a
                // re-arm.
                if (isExplosionSpawned)
                {
                    yield return null;
                    continue;
                }

                MapSystem.GetValidFloorPositionsInRadius(_validSpawnPositions, this._mapGrid, playerData.Position, 10);
                this._validSpawnPositions.Shuffle();
                // With no floor cells found, the flag and the distance stay unchanged, so the
                // attempt repeats on the next frame.
                if (_validSpawnPositions.Count > 0)
                {
                    // Unity's integer Random.Range excludes its maximum, which gives 1 to 4 bombs,
                    // capped by the number of cells found. Because the list was shuffled first,
                    // the chosen cells are random and distinct.
                    var maxBombsToSpawn = Random.Range(1, 5);
                    var bombsToSpawn = Mathf.Min(maxBombsToSpawn, _validSpawnPositions.Count);
                    for (var i = 0; i < bombsToSpawn; ++i)
                    {
                        CellPosition position = this._validSpawnPositions[i];
                        OrbitalBombSpawn(position);
                        // One bomb is spawned per frame.
                        yield return new WaitForEndOfFrame();
                    }

                    isExplosionSpawned = true;
                    distanceSinceLastBomb = 0;
                }

                yield return null;
            }
        }
    

        private void OrbitalBombSpawn(CellPosition targetPosition)
        {
            // The factory receives the numeric arguments unchanged. The bomb then goes through the
            // shared spawn routine together with the turn controller and the entity and creature
            // registries.
            var entity = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateOrbitalBomb(targetPosition, 2,20,3);
            MapEntitiesSystem.SpawnEntity(_turnController, _mapEntities, _creatures, entity);
        }
    }
}
