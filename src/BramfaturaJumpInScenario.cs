/*
 * Plays the bramfatura jump transition as a single checkpoint. In the first phase, over three
 * seconds with input locked, it cross-fades the normal volume into the transit volume while
 * orbital speed climbs toward 200 times its original value. It then flips the inside-bramfatura
 * state, picks the new current space object and moves the ship onto that object's orbit. In the
 * second phase, lasting up to two seconds, it fades transit into the bramfatura volume while speed
 * eases back. Finally it waits for the HUD and travel to clear and shows either the bramfatura
 * tutorial or a dialog with the bramfatura's character.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Bramfatura_JumpIn", "")]
    public class BramfaturaJumpInScenario : BaseSpacemodeScenario
    {
        [Checkpoint(0, manualIncrement: false)]
        private IEnumerator StartJump()
        {
            UI.BackToDefault();
            var time = 0.0f;
            var durationIn = 3.0f;
            var durationOut = 2.0f;
            // The second phase can end with t just below 1, or break early when the HUD opens, so
            // speed is set back to origSpeed explicitly after it.
            var origSpeed = _spaceship.OrbitalSpeedMetersPerDay;
            var finalSpeed = origSpeed * 200.0f;
            SpaceObject spaceObject = _spaceObjects.Get(_travelMetadata.CurrentSpaceObject);
            UI.Chain<InputLockerScreen>().Show().SetBackgroundColor(Colors.Transparent);
            // t = time / 3 runs from 0 to 1. After 1.5 s both volumes weigh 0.5 and speed is
            // Lerp(orig, 200 × orig, 0.5) = 100.5 × orig. The orbit ring is advanced by 100 times
            // the frame time.
            while (time < durationIn)
            {
                time += Time.deltaTime;
                var t = time / durationIn;
                _spaceship.NormalVolume.weight = 1.0f - t;
                _spaceship.BramfaturaTransitVolume.weight = t;
                _spaceship.OrbitalSpeedMetersPerDay = Mathf.Lerp((float) origSpeed, (float) finalSpeed, t);
                spaceObject.OrbitRing.ProcessUpdate(Time.deltaTime * 100.0f);
                yield return null;
            }

            // Passes the negation of the current flag, so this call toggles the inside-bramfatura
            // state.
            TravelSystem.SetInsideBramfatura(_travelMetadata, _spaceship, _magnumSpaceship,
                !_travelMetadata.IsInBramfatura);
            SpaceObjectRecord record = Data.SpaceObjects.GetRecord(_travelMetadata.CurrentSpaceObject);
            // A record with a ParentId moves the current object to that parent. A record with
            // neither a ParentId nor a BramfaturaId falls back to "interamnia". A record with only
            // a BramfaturaId keeps the current object.
            if (!string.IsNullOrEmpty(record.ParentId))
            {
                _travelMetadata.CurrentSpaceObject = record.ParentId;
            }
            else if (string.IsNullOrEmpty(record.BramfaturaId))
            {
                _travelMetadata.CurrentSpaceObject = "interamnia";
            }
            
            UI.Get<SpaceHudScreen>().RefreshUIOnDeparture();
            TravelSystem.MoveSpaceshipOnOrbit(_stations, _factions, _storyTriggers, _spaceship, _spaceObjects, 
                                              _travelMetadata, _travelMetadata.CurrentSpaceObject, true, true);
            _spaceship.SetDefaultCameraRotation();
            time = 0.0f;
            // The second phase starts from 20 times the original speed rather than 200, so speed
            // drops at the handover between phases.
            finalSpeed = origSpeed * 20.0f;
            UI.Hide<InputLockerScreen>();
            while (time < durationOut)
            {
                // If the space HUD opens during the fade, the bramfatura volume goes straight to
                // full weight and the fade is abandoned.
                if (UI.IsAnyShowing(typeof(SpaceHudScreen)))
                {
                    _spaceship.BramfaturaVolume.weight = 1f;
                    _spaceship.BramfaturaTransitVolume.weight = 0f;
                    break;
                }

                time += Time.deltaTime;
                var t = time / durationOut;
                _spaceship.BramfaturaVolume.weight = t;
                _spaceship.BramfaturaTransitVolume.weight = 1f - t;
                _spaceship.OrbitalSpeedMetersPerDay = Mathf.Lerp((float) finalSpeed, (float) origSpeed, t);
                yield return null;
            }

            _spaceship.OrbitalSpeedMetersPerDay = origSpeed;
            yield return WaitForHUDAndTravel();
            
            // The character dialog runs only when tutorial hints are off or the tutorial trigger
            // has already been passed.
            if (SingletonMonoBehaviour<GameSettings>.Instance.TutorialHints && !_storyTriggers.IsPassed("tutorial.bramfatura"))
            {
                TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.bramfatura",
                                                   Data.EipschwitzPortrait, "ui.triggerdialog.head");
            }
            else
            {
                // Builds lookup keys from the bramfatura id. For an id Foo: the invasion key is
                // Foo_invasion, the portrait key is char_foo_baron, and the caption key is
                // monster.<BaronCreatureId>.name, taken from the Qmorphos record with that
                // invasion key.
                string bramfaturaId = Data.SpaceObjects.GetRecord(_travelMetadata.CurrentSpaceObject).BramfaturaId;
                string invasionBram = bramfaturaId + "_invasion";
                var invasionRecord = Data.Qmorphos.Records.FirstOrDefault(r => r.BramfaturaId == invasionBram);
                string character_tag = "char_" + bramfaturaId.ToLower() + "_baron";
                string name_tag = "monster." + invasionRecord.BaronCreatureId + ".name";
                
                // Any id that contains Olirna uses the Eipschwitz head portrait and caption
                // instead of a baron.
                if (bramfaturaId.Contains("Olirna"))
                {
                    character_tag = "char_eipschwitz_head";
                    name_tag = "ui.triggerdialog.eipschwitz";
                }
                
                ConfigTableRecord characterRecord = Data.Portraits.GetRecord(character_tag);
                PortraitDescriptor character = null;
                // A missing portrait record leaves character null, and the terminal dialog is
                // still shown.
                if (characterRecord != null)
                {
                    character = characterRecord.ContentDescriptor as PortraitDescriptor;
                }

                string message = string.Format(Localization.Get("ui.dialog.bramfatura_orbit." + bramfaturaId + ".name"));
                
                yield return ProcessShowTerminal(character, name_tag, message);
            }
        }
    }
}
