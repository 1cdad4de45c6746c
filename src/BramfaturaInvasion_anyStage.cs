/*
 * Builds an endless chain of stage locations and ends a stage when the player steps onto a portal.
 * The checkpoint 0 coroutine reads the stage number from the current location's custom id and
 * makes sure the next two stages exist. Each missing stage is a clone of the current location that
 * reuses its plan and is linked to the stage before it by a lift connection. On stage 1 it also
 * hides the player until the fade and the narrative screen are gone, then plays a warp-in. The
 * checkpoint 1 coroutine polls the player's cell each frame while they live, then warps them out,
 * fades and evacuates the raid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("ProceduralMission_BramfaturaInvasion", "any")]
    public class BramfaturaInvasion_anyStage : BaseDungeonScenario
    {
        public override bool ShowGameFinishedScreen => false;

        [Checkpoint(0)]
        private IEnumerator StartInvasionLogic()
        {
            // The number comes from stripping "stage" from the custom id, so "stage3" gives 3.
            var stage = _locationMetadata.LocationCustomId.Replace("stage", string.Empty).ParseInt();
            var mission = _missions.Get(_raidMetadata);

            var world = _raidMetadata.World;
            var location = world.GetLocation(_locationMetadata.LocationUniqueId);
            var plan = mission.LocationPlans[_locationMetadata.LocationUniqueId];

            var transitions = world.GetConnectionsMap(TransitionType.Lifts);
            _raidMetadata.WinCondition.EvacuationInProgress = false;
            // For stage 3 this makes sure stage4 and stage5 exist, so two lifts' worth of levels
            // are always built ahead.
            for (int s = stage + 1; s <= stage + 2; s++)
            {
                string sid = $"stage{s}";
                var newLvl = world.GetLocationByCustomID(sid);
                if (newLvl == null)
                {
                    newLvl = new GameLocation();
                    newLvl.Clone(location);
                    newLvl.CustomID = sid;
                    world.AddLocation(newLvl);
                    mission.LocationPlans.Add(newLvl.UniqueInternalID, plan);
                    // The loop runs in ascending order, so the previous stage exists here: the
                    // current stage for the first pass, and the level just added on the second
                    // pass.
                    var prevLvl = world.GetLocationByCustomID($"stage{s - 1}");
                    transitions.AddConnection(newLvl, s, prevLvl, s);
                }
            }
            if (stage > 1)
            {
                for (int s = 1; s < stage; s++)
                {
                    mission.LocationPlans.Remove($"stage{s}");
                }
            }
            // Show narrative window on Level 1
            if (stage == 1)
            {
                // Renderers stay off until the fade and the narrative screen finish, so the player
                // only appears through the warp-in.
                _creatures.Player.Creature3dView.EnableAllRenderers(false);
                UI.Chain<InputLockerScreen>().Show().SetBackgroundColor(Colors.Transparent);
                while (UI.Fade.FadeEnabled)
                    yield return new WaitForEndOfFrame();
                UI.Hide<InputLockerScreen>();
                while(UI.IsShowing<NarrativeTextScreen>())
                    yield return new WaitForEndOfFrame();

                _creatures.Player.Creature3dView.EnableAllRenderers(true);
                _creatures.Player.PlayWarpIn();
            }
            yield return new WaitForEndOfFrame();
        }

        [Checkpoint(1)]
        private IEnumerator CheckPortal()
        {
            // If the player dies, the loop exits without evacuating.
            while (_creatures.Player.CreatureData.Health.Alive)
            {
                var pos = _creatures.Player.CreatureData.Position;
                var portal = _mapEntities.Get<BramfaturaPortal>(pos.X, pos.Y);
                if (portal != null)
                {
                    // Queued commands are cleared and controls locked so no further moves run
                    // during the warp-out and fade.
                    _playerCommandQueue.Clear();
                    _turnMetadata.ForceLockControls(true);
                    UI.BackToDefault();
                    UI.Chain<InputLockerScreen>().Show().SetBackgroundColor(Colors.Transparent);

                    while (_creatures.Player.Creature3dView.AnimationInProgress)
                        yield return new WaitForEndOfFrame();

                    _creatures.Player.PlayWarpOut();

                    yield return new WaitForSeconds(0.25f);

                    yield return UI.Fade.ProcessFadeIn(0.75f);

                    InvokeEvacuateRaid();

                    UI.Hide<InputLockerScreen>();
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
        }
    }
}
