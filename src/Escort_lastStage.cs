/*
 * Completes the escort when a quest creature reaches the bunker room. Checkpoint 0 finds the first
 * EscortBunker objective obstacle and saves the walkable cells of its room. On each turn change
 * until the win conditions pass, those cells are checked for a quest creature. The first one found
 * completes the escort. If it is a monster, it stops following, is sent to the bunker centre and
 * is barred from transitions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("ProceduralMission_Escort", "last")]
    public class Escort_lastStage : BaseDungeonScenario
    {
        public override bool ShowGameFinishedScreen => true;

        [Save]
        private CellPosition _bunkerPosition;
        [Save]
        private List<CellPosition> _bunkerPositions = new List<CellPosition>();

        public override void ProcessOnTurnChanged()
        {
            if (_raidMetadata.WinCondition.WinConditionsPassed)
                return;

            bool standInBunker = false;
            foreach (var pos in _bunkerPositions)
            {
                var creature = _creatures.GetCreature(pos.X, pos.Y);
                if (creature != null && creature.CreatureData.IsQuestCreature)
                {
                    standInBunker = true;
                    if (creature is Monster monster)
                    {
                        monster.Behaviour.StopFollowing();
                        // The centre is computed from the saved bunker cells, which must be
                        // non-empty because Min and Max throw on an empty sequence.
                        monster.Behaviour.DemandMigration(GetCenterBunkerPos());
                        monster.Behaviour.AllowTransitions = false;
                    }
                    break;
                }
            }
            if (standInBunker)
                _raidMetadata.WinCondition.ProcessEscortComplete();
        }

        CellPosition GetCenterBunkerPos()
        {
            int minX = _bunkerPositions.Select(cell => cell.X).Min();
            int maxX = _bunkerPositions.Select(cell => cell.X).Max();
            // This is the centre of the bounding box, using integer division, so x from 10 to 15
            // gives 12.
            int xCenter = (minX + maxX) / 2;

            int minY = _bunkerPositions.Select(cell => cell.Y).Min();
            int maxY = _bunkerPositions.Select(cell => cell.Y).Max();
            int yCenter = (minY + maxY) / 2;
            return new CellPosition(xCenter, yCenter);
        }

        [Checkpoint(0)]
        private IEnumerator FindBunker()
        {
            foreach (var mObs in _mapObstacles.Obstacles)
            {
                if (mObs.ObjectiveObstacle != null && mObs.ObjectiveObstacle.ObjectiveId == "EscortBunker")
                {
                    _bunkerPosition = mObs.Position;
                    break;
                }
            }

            List<MapCell> bunkerCells = new List<MapCell>();
            MapSystem.GetRoomWalkableCells(_mapGrid, _mapObstacles, _bunkerPosition, bunkerCells);
            // Cleared first so that re-running the checkpoint does not duplicate cells.
            _bunkerPositions.Clear();
            foreach (var cell in bunkerCells)
                _bunkerPositions.Add(new CellPosition(cell.X, cell.Y));
            yield return null;
        }
    }
}
