/*
 * Plays the jump out of a bramfatura as a single checkpoint. It first waits for the HUD and any
 * travel to finish. Then, over three seconds with input locked, it fades the bramfatura volume
 * into the transit volume while orbital speed rises toward 500 times its original value. It
 * toggles the inside-bramfatura state, re-places the ship on the current object's orbit, and over
 * up to two seconds fades transit into the normal volume. Speed is reset to its original value at
 * the end.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Bramfatura_JumpOut", "")]
    public class BramfaturaJumpOutScenario : BaseSpacemodeScenario
    {
        [Checkpoint(0, manualIncrement: false)]
        private IEnumerator StartJump()
        {
            UI.BackToDefault();
            yield return WaitForHUDAndTravel();
            var time = 0.0f;
            var durationIn = 3.0f;
            var durationOut = 2.0f;
            var origSpeed = _spaceship.OrbitalSpeedMetersPerDay;
            // The first phase climbs to 500 times the original speed; the second phase starts from
            // 200 times.
            var finalSpeed = origSpeed * 500.0f;
            UI.Chain<InputLockerScreen>().Show().SetBackgroundColor(Colors.Transparent);
            while (time < durationIn)
            {
                time += Time.deltaTime;
                var t = time / durationIn;
                _spaceship.BramfaturaVolume.weight = 1.0f - t;
                _spaceship.BramfaturaTransitVolume.weight = t;
                _spaceship.OrbitalSpeedMetersPerDay = Mathf.Lerp((float) origSpeed, (float) finalSpeed, t);
                // The space object is looked up again on every frame of this loop rather than once
                // before it.
                SpaceObject spaceObject = _spaceObjects.Get(_travelMetadata.CurrentSpaceObject);
                spaceObject.OrbitRing.ProcessUpdate(Time.deltaTime * 100.0f);
                yield return null;
            }

            TravelSystem.SetInsideBramfatura(_travelMetadata, _spaceship, _magnumSpaceship,
                !_travelMetadata.IsInBramfatura);
            UI.Get<SpaceHudScreen>().RefreshUIOnDeparture();
            // CurrentSpaceObject is not changed before the ship is moved, so the ship stays on the
            // same object's orbit.
            TravelSystem.MoveSpaceshipOnOrbit(_stations, _factions, _storyTriggers, _spaceship, _spaceObjects, 
                                              _travelMetadata, _travelMetadata.CurrentSpaceObject, true, true);
            _spaceship.SetDefaultCameraRotation();
            time = 0.0f;
            finalSpeed = origSpeed * 200.0f;
            UI.Hide<InputLockerScreen>();
            while (time < durationOut)
            {
                // If the HUD opens, the normal volume snaps to full weight and both bramfatura
                // volumes are switched off.
                if (UI.IsAnyShowing(typeof(SpaceHudScreen)))
                {
                    _spaceship.NormalVolume.weight = 1f;
                    _spaceship.BramfaturaVolume.weight = 0f;
                    _spaceship.BramfaturaTransitVolume.weight = 0f;
                    break;
                }

                time += Time.deltaTime;
                var t = time / durationOut;
                _spaceship.NormalVolume.weight = t;
                _spaceship.BramfaturaTransitVolume.weight = 1.0f - t;
                _spaceship.OrbitalSpeedMetersPerDay = Mathf.Lerp((float) finalSpeed, (float) origSpeed, t);
                yield return null;
            }

            _spaceship.OrbitalSpeedMetersPerDay = origSpeed;
        }
    }
}
