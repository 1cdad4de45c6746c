/*
 * Drives a spaceship's flight between space objects as a state machine that advances once per
 * tick. StartSpaceshipTravel fills TravelMetadata, starts its timer and sets the state to
 * ExitingOrbit. ProcessSpaceshipTravel then runs on each Space-loop tick: it slides the ship along
 * its current orbit ring for EXIT_ORBIT_TRAVEL_TIME seconds, then ExitOrbit and CalculatePath
 * build a path to a point on the target's ring. ProcessTravellingState follows that path until
 * MoveSpaceshipOnOrbit attaches the ship to the target orbit and the state returns to Idle. All
 * phases share one TravelMetadata and one TravelTimer counting from departure, while
 * ProcessTravelScales fades object groups along the way and SetInsideBramfatura swaps the visual
 * mode and seeds the counter that jumps consume.
 */
using System;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public static class TravelSystem
    {
        /// <summary>
        /// Seconds of timer time spent sliding along the departure ring before leaving it;
        /// ProcessTravellingState subtracts it from both timer and FlightTime so travel progress
        /// starts at 0 when this phase ends.
        /// </summary>
        private const float EXIT_ORBIT_TRAVEL_TIME = 5f;
        /// <summary>
        /// Timer second after which the arrival voice line may play, once per trip.
        /// </summary>
        private const float START_RADIO_VOICE = 7f;

        /// <summary>
        /// Expects the ship to be on the orbit of travelData.CurrentSpaceObject, since it detaches
        /// the ship from spaceship.Orbit and snaps it back onto that object's ring. It leaves the
        /// ship in ExitingOrbit with the timer running; all later movement happens in
        /// ProcessSpaceshipTravel.
        /// </summary>
        public static void StartSpaceshipTravel(News news, SpaceTime spaceTime, Spaceship spaceship,
            SpaceObjects spaceObjects, TravelMetadata travelData, string objectId)
        {
            if (SingletonMonoBehaviour<GameSettings>.Instance.MagnumTravelDialogs)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.OrbitToSpace);
            }

            var ctx = new SoundContext {WorldPos = Vector3.zero, ForceMono = true};
            // The returned ID is stored on the ship so ProcessTravellingState can interrupt the
            // engine loop on arrival.
            spaceship.SpaceEngineSoundID = SingletonMonoBehaviour<SoundController>.Instance.PlaySound(ctx, SingletonMonoBehaviour<SoundsStorage>.Instance.MagnumEngineSound, false);

            spaceship.Orbit.RemoveOrbitUser(spaceship);
            // Computed from the departure and target positions before UpdateAllSpaceObjects passes
            // this duration to the ring update.
            travelData.TravelHoursDuration = TravelSystem.GetTravelHoursBetweenPoints(travelData, spaceObjects, travelData.CurrentSpaceObject, objectId);
            travelData.TravelStartTime = spaceTime.Time;
            travelData.State = TravelState.ExitingOrbit;
            travelData.TargetSpaceObject = objectId;

            var newObj = spaceObjects.Get(travelData.TargetSpaceObject);

            // curObjR is the record of the target object and newObjR that of the departure object.
            var curObjR = Data.SpaceObjects.GetRecord(newObj.ID);
            var newObjR = Data.SpaceObjects.GetRecord(travelData.CurrentSpaceObject);

            // A satellite flight goes between two children of the same non-empty parent, or
            // between an object and its own parent or child. The non-empty check keeps two objects
            // that both lack a parent from matching as siblings.
            travelData.IsSateliteFlight = (curObjR.ParentId == newObjR.ParentId && !String.IsNullOrEmpty(curObjR.ParentId))
                                          || (curObjR.ParentId == newObjR.Id)
                                          || (curObjR.Id == newObjR.ParentId);

            travelData.FlightTime = travelData.IsSateliteFlight
                ? Data.Global.FlightTimeToSatelite
                : Data.Global.FlightTimeToPlanet;

            // The previous scale is restored by ProcessTravellingState once the ship is attached
            // to the target orbit.
            travelData.TimeScaleBeforeTravel = spaceTime.TimeScale;
            spaceTime.TimeScale = TimeScale.DynamicTravel;

            // Straight-line distance to the target; CalcDynamicTravelTimescale divides it by
            // FlightTime to get the reference travel speed.
            travelData.InitialTravelDistance = Vector3.Distance(spaceship.transform.localPosition,
                newObj.transform.localPosition);

            if (travelData.IsInBramfatura)
            {
                // The jump cost is drawn once here. ProcessTravellingState lerps the counter from
                // the before value to the after value over the trip and clamps it at zero, so a
                // counter of 3 with a cost of 5 ends at 0 rather than -2.
                travelData.BramfaturaCounterBeforeTravel = travelData.BramfaturaCounter;
                travelData.BramfaturaCounterAfterTravel =
                    travelData.BramfaturaCounter - Data.Global.BramfaturaJumpCostRange.RandomValue;
            }

            UI.Get<SpaceHudScreen>().RefreshUIOnDeparture();
            travelData.ArrivalSoundPlayed = false;
            // Orbit parameter at departure, used by ProcessExitingOrbitState as the start of its
            // slide along the ring.
            travelData.StartTravelOrbitT = spaceship.Progress;
            travelData.TravelTimer.Start();
            travelData.FlightTimeBeforePause = 0f;

            travelData.TravelPathBuilder = new TravelPathBuilder(travelData, spaceObjects);

            // Stays false until the Idle state sets it back to true after arrival.
            travelData.IsOrbitRingsActive = false;

            UpdateAllSpaceObjects(travelData);

            var objRing = spaceObjects.Get(travelData.CurrentSpaceObject).OrbitRing;
            // Snaps the ship onto the departure ring at its current Progress, after the ring
            // update above.
            spaceship.transform.localPosition = objRing.Evaluate((float) spaceship.Progress);
            spaceship.TravelStarted();
            UI.Get<SpaceHudScreen>().Newsline.RemoveAllEvents();
            news.Values.Clear();
        }

        /// <summary>
        /// Passes the trip duration converted from hours to seconds to the ring update for the
        /// container's rings; for example 2.5 hours becomes 9000 seconds.
        /// </summary>
        private static void UpdateAllSpaceObjects(TravelMetadata travelData)
        {
            var rings = SingletonMonoBehaviour<SpacemapContainer>.Instance.OrbitRings;
            OrbitRingsSystem.UpdateRings(travelData.TravelHoursDuration * 3600d, rings);
        }

        /// <summary>
        /// Attaches the ship to objectId's orbit ring, leaving any previous ring first, and makes
        /// that object the current one. ProcessTravellingState calls it on arrival. Passing
        /// updatePos as false keeps the ship's transform, and passing triggerSpaceEvent as false
        /// skips the random orbit event.
        /// </summary>
        public static void MoveSpaceshipOnOrbit(Stations stations, Factions factions, StoryTriggers storyTriggers, Spaceship spaceship, SpaceObjects spaceObjects,
            TravelMetadata travelData, string objectId, bool updatePos = true, bool triggerSpaceEvent = true)
        {
            var mapObj = spaceObjects.Get(objectId);
            if (spaceship.Orbit != null) spaceship.Orbit.RemoveOrbitUser(spaceship);
            mapObj.OrbitRing.AddOrbitUser(spaceship);
            spaceship.SetOrbit(mapObj.OrbitRing);
            spaceship.SetOrbitingPlanet(mapObj.transform);
            SingletonMonoBehaviour<SpacemapContainer>.Instance.SunView.SetOrbit(mapObj);
            travelData.CurrentSpaceObject = objectId;
            if (updatePos)
            {
                spaceship.transform.localPosition = mapObj.OrbitRing.Evaluate((float) spaceship.Progress);
            }
            
            UI.Get<SpaceHudScreen>().RefreshUIOnArrival(travelData.CurrentSpaceObject);
            // The scenario is initialised only after the first space-mode tutorial trigger has
            // passed.
            if (storyTriggers.IsPassed("tutorialSpacemode1"))
            {
                SingletonMonoBehaviour<SpaceGameMode>.Instance.InitScenario();
            }

            if (triggerSpaceEvent)
            {
                // A null or empty ID means no event was rolled this time.
                var eventId = IngameEventSystem.RandomizeOrbitEvent(stations, factions, travelData);

                if (!string.IsNullOrEmpty(eventId))
                {
                    // Only an OrbitEventScenario receives the ID; a null result or another
                    // scenario type leaves the event unset.
                    var s = SingletonMonoBehaviour<SpaceGameMode>.Instance.RunScenarioByStoryId("OrbitEvent");
                    if (s != null)
                    {
                        var s2 = s as OrbitEventScenario;
                        s2?.SetEventId(eventId);
                    }
                }
            }

           
        }

        /// <summary>
        /// Switches the sun, every space object, camera clearing, the post volumes and the skybox
        /// between the Bramfatura and regular looks. The counter is reset to BramEngTimeLimit only
        /// on the transition from outside to inside, so a repeat call with true keeps the remaining
        /// counter. The Bramfatura_Stay scenario, however, runs on every call with true.
        /// </summary>
        public static void SetInsideBramfatura(TravelMetadata travelMetadata, Spaceship spaceship, MagnumProgression magnumProgression, bool val)
        {
            if (val)
            {
                BlackHolePass.ShowHole = true;
                SingletonMonoBehaviour<SpacemapContainer>.Instance.SunView.AsBramfaturaView();
                foreach (var spaceObject in SingletonMonoBehaviour<SpacemapContainer>.Instance.SpaceObjects)
                {
                    spaceObject.AsBramfaturaView();
                }

                // With nothing cleared, the camera draws over the previous frame instead of the
                // skybox; the regular branch restores skybox clearing.
                spaceship.Camera.clearFlags = CameraClearFlags.Nothing;
                spaceship.NormalVolume.weight = 0f;
                spaceship.BramfaturaVolume.weight = 1f;
                spaceship.SetIsInBramfatura(true);

                if (val != travelMetadata.IsInBramfatura)
                {
                    travelMetadata.IsInBramfatura = true;
                    travelMetadata.BramfaturaCounter = magnumProgression.BramEngTimeLimit;
                    travelMetadata.BramfaturaCounterStartValue = travelMetadata.BramfaturaCounter;
                }

                RenderSettings.skybox = SingletonMonoBehaviour<SpacemapContainer>.Instance.BramfaturaSkybox;
                SingletonMonoBehaviour<SpaceGameMode>.Instance.RunScenarioByStoryId("Bramfatura_Stay");
            }
            else
            {
                BlackHolePass.ShowHole = false;
                travelMetadata.IsInBramfatura = false;
                SingletonMonoBehaviour<SpacemapContainer>.Instance.SunView.AsRegularView();
                foreach (var spaceObject in SingletonMonoBehaviour<SpacemapContainer>.Instance.SpaceObjects)
                {
                    spaceObject.AsRegularView();
                }

                RenderSettings.skybox = SingletonMonoBehaviour<SpacemapContainer>.Instance.NormalSkybox;
                spaceship.Camera.clearFlags = CameraClearFlags.Skybox;
                spaceship.NormalVolume.weight = 1f;
                spaceship.BramfaturaVolume.weight = 0f;
                spaceship.SetIsInBramfatura(false);
            }

            // Refreshes Unity's environment lighting so it matches the skybox just assigned.
            DynamicGI.UpdateEnvironment();
        }        

        /// <summary>
        /// Returns 100 plus a curve value scaled by the ratio of the reference speed
        /// (InitialTravelDistance / FlightTime) to the ship's own travel speed. For example, 300
        /// units over 20 seconds gives 15, and a ship speed of 5 makes the ratio 3. Early on, the
        /// start curve is sampled at the timer time. Once the target ring's nearest point is within
        /// 5 seconds at the reference speed, the end curve is sampled at that remaining time
        /// instead.
        /// </summary>
        public static double CalcDynamicTravelTimescale(Spaceship spaceship, SpaceObjects spaceObjects, TravelMetadata travelData)
        {
            var objT = spaceObjects.Get(travelData.TargetSpaceObject);
            var shipPos = spaceship.transform.localPosition;
            var nearestT = objT.OrbitRing.GetNearestTtoPoint(shipPos);
            var orbitInterceptPoint = objT.OrbitRing.Evaluate((float) nearestT);

            var curSpeed = (travelData.InitialTravelDistance / travelData.FlightTime);
            double shipSpeed = spaceship.TravelSpeedMetersPerSecond;
            var dir = curSpeed / shipSpeed;
            var timescale = 100d + dir * SingletonMonoBehaviour<SpaceGameMode>.Instance.TravelStartTimescaleCurve.Evaluate(travelData.TravelTimer.Time);

            const float TIMESCALE_INTERP_TIME = 5f;
            var distToIntercept = Vector3.Distance(orbitInterceptPoint, shipPos);
            var exitTime = distToIntercept / (float) (curSpeed);
            if (exitTime <= TIMESCALE_INTERP_TIME)
            {
                timescale = 100d + dir * SingletonMonoBehaviour<SpaceGameMode>.Instance.TravelEndTimescaleCurve.Evaluate(exitTime);
            }

            return timescale;
        }

        /// <summary>
        /// Hours equal the straight-line distance times Data.Global.DistanceToHours. Inside
        /// Bramfatura they are always zero, so UpdateAllSpaceObjects advances the rings by zero
        /// seconds.
        /// </summary>
        public static double GetTravelHoursBetweenPoints(TravelMetadata travelMetadata, SpaceObjects spaceObjects, string startSpaceObjectId, string endSpaceObjectId)
        {
            var curObj = spaceObjects.Get(startSpaceObjectId);
            var newObj = spaceObjects.Get(endSpaceObjectId);
            
            var distance = Vector3.Distance(curObj.transform.localPosition, newObj.transform.localPosition);
            return distance * (travelMetadata.IsInBramfatura ? 0: Data.Global.DistanceToHours);
        }

        /// <summary>
        /// Runs each Space-loop tick after the faction tick and does nothing until
        /// StartSpaceshipTravel has started the timer. States go ExitingOrbit, CalculatingPath,
        /// Travelling, Idle, and each handler sets the next state itself, so CalculatingPath lasts
        /// exactly one tick.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "FactionSystem.FactionsTick")]
        public static void ProcessSpaceshipTravel(Stations stations, Factions factions, StoryTriggers storyTriggers, SpaceTime spaceTime, Spaceship spaceship, SpaceObjects spaceObjects, TravelMetadata travelData)
        {
            if (!travelData.TravelTimer.Started) return;

            switch (travelData.State)
            {
                case TravelState.Idle:
                    TravelSystem.ProcessIdle(travelData);
                    break;
                case TravelState.ExitingOrbit:
                    TravelSystem.ProcessExitingOrbitState(spaceship, spaceObjects, travelData);
                    break;
                case TravelState.CalculatingPath:
                    TravelSystem.CalculatePath(travelData, spaceship, spaceObjects);
                    break;
                case TravelState.Travelling:
                    TravelSystem.ProcessTravellingState(stations, factions, storyTriggers, spaceTime, spaceship, spaceObjects, travelData);
                    break;
                default:
                    break;
            }
        }        

        /// <summary>
        /// Idle only re-enables the orbit rings that StartSpaceshipTravel disabled; the timer is
        /// not stopped here, so this repeats on every tick after arrival.
        /// </summary>
        private static void ProcessIdle(TravelMetadata travelData)
        {
            travelData.IsOrbitRingsActive = true;
        }


        /// <summary>
        /// Moves the ship along the built path by normalised time and finishes the trip once that
        /// time reaches 1.
        /// </summary>
        private static void ProcessTravellingState(
            Stations stations,
            Factions factions,
            StoryTriggers storyTriggers, 
            SpaceTime spaceTime, 
            Spaceship spaceship, 
            SpaceObjects spaceObjects,
            TravelMetadata travelData)
        {
            var objT = spaceObjects.Get(travelData.TargetSpaceObject);
            spaceship.CurrentDestination = travelData.TargetOrbitPoint;
            // The timer includes the exit-orbit phase, so t is 0 when that phase ends and 1 at
            // FlightTime. With FlightTime 20 and a timer of 12.5, t is 7.5 / 15 = 0.5. On later
            // ticks t can exceed 1.
            var t = (travelData.TravelTimer.Time - EXIT_ORBIT_TRAVEL_TIME) / (travelData.FlightTime - EXIT_ORBIT_TRAVEL_TIME);

            if (travelData.IsInBramfatura)
            {
                // Mathf.Lerp clamps t to 0..1, so the counter stays at the after value once t
                // passes 1.
                travelData.BramfaturaCounter = Mathf.RoundToInt(Mathf.Lerp(
                    travelData.BramfaturaCounterBeforeTravel, travelData.BramfaturaCounterAfterTravel, t));

                if (travelData.BramfaturaCounter < 0)
                {
                    travelData.BramfaturaCounter = 0;
                }
            }

            ProcessTravelScales(travelData, spaceObjects, t);

            const float ARRIVAL_SOUND_VO_TIME = START_RADIO_VOICE;
            // Runs on every tick with t at or past 1 until the state becomes Idle. The first such
            // tick starts a smooth move to the target orbit point and later ticks wait for it to
            // finish. The engine-sound interrupt below is issued on each of these ticks.
            if (t >= 1f)
            {
                if (!spaceship.IsAfterTraveMoveFinished && !spaceship.IsAfterTravelMove)
                {
                    spaceship.SetPositionSmooth(travelData.TargetOrbitPoint, 10f);
                    spaceship.FinishTravelOnSmoothEnd();
                }

                if (spaceship.IsAfterTraveMoveFinished)
                {
                    // Restoring the orbit parameter chosen in CalculatePath before
                    // MoveSpaceshipOnOrbit lets the ship continue from the arrival point on the
                    // ring.
                    spaceship.Progress = travelData.TravelFinalOrbitT;
                    spaceTime.TimeScale = travelData.TimeScaleBeforeTravel;
                    TravelSystem.MoveSpaceshipOnOrbit(stations, factions, storyTriggers, spaceship, spaceObjects, travelData, objT.ID);
                    spaceship.ForceSpaceshipRotation();
                    var objGroup = SingletonMonoBehaviour<SpacemapContainer>.Instance.GetObjectGroup(objT);
                    // Leaving Travelling here stops these arrival steps from repeating; group
                    // scales are then set to their final values according to the group's mode.
                    travelData.State = TravelState.Idle;
                    if (objGroup.CurrentScaleMode == SpaceObjectGroup.ScaleMode.All)
                    {
                        objGroup.SetScaleFull();
                    }
                    else if (objGroup.CurrentScaleMode == SpaceObjectGroup.ScaleMode.ParentAndTargets)
                    {
                        objGroup.Parent.SetScaleFull();
                        objT.SetScaleFull();

                        foreach (var so in objGroup.SpaceObjects)
                        {
                            if (so == objGroup.Parent || so == objT) continue;
                            so.SetScaleInactive();
                        }
                    }
                    
                }

                SingletonMonoBehaviour<SoundController>.Instance.InterruptSound(spaceship.SpaceEngineSoundID);
            }
            else
            {
                // Fires once per trip at 7 timer seconds; the sound is played only when travel
                // dialogs are enabled, but the flag is set either way.
                if (travelData.TravelTimer.Time >= ARRIVAL_SOUND_VO_TIME && !travelData.ArrivalSoundPlayed)
                {
                    if (SingletonMonoBehaviour<GameSettings>.Instance.MagnumTravelDialogs)
                    {
                        SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.SpaceToOrbit);
                    }

                    travelData.ArrivalSoundPlayed = true;
                }
                var pos = travelData.TravelPathBuilder.GetPositionByNormalizedTime(t);
                spaceship.SetPositionSmooth(pos, 10f);
            }
        }        

        /// <summary>
        /// Slides the ship along its departure ring for EXIT_ORBIT_TRAVEL_TIME seconds toward a
        /// point a quarter turn before the ring point nearest the target, then hands over to
        /// ExitOrbit.
        /// </summary>
        private static void ProcessExitingOrbitState(Spaceship spaceship,
            SpaceObjects spaceObjects,
            TravelMetadata travelData)
        {
            var targetObj = spaceObjects.Get(travelData.TargetSpaceObject);
            var curObj = spaceObjects.Get(travelData.CurrentSpaceObject);
            
            var nearestT = curObj.OrbitRing.GetNearestTtoPoint(targetObj.transform.localPosition);
            nearestT -= 0.25;
            
            // Wraps a negative result back into 0..1: a nearest value of 0.1 becomes -0.15 and
            // then 0.85.
            if (nearestT < 0d) nearestT += 1d;
            var nearestPoint = curObj.OrbitRing.Evaluate((float) nearestT);
            spaceship.CurrentDestination = nearestPoint;
            if (travelData.TravelTimer.Time > EXIT_ORBIT_TRAVEL_TIME)
            {
                TravelSystem.ExitOrbit(spaceObjects, travelData, spaceship);
                return;
            }

            // When the start lies past the exit point, the ship moves forward through the seam
            // from 1 to 0 in two legs, splitting the five seconds in proportion to each leg's
            // length. With start 0.9 and exit point 0.1, both legs are 0.1 and dur is 0.5. The
            // first 2.5 seconds lerp 0.9 to 1 and wrap Progress to 0, and the next 2.5 seconds
            // lerp 0 to 0.1.
            if (travelData.StartTravelOrbitT > nearestT)
            {
                var lfrac = 1d - travelData.StartTravelOrbitT;
                var rfrac = nearestT;
                var dur = (float) (lfrac / (lfrac + rfrac));
                // Progress can fall below the exit point only after the wrap, because the first
                // leg starts above it.
                if (spaceship.Progress < nearestT)
                {
                    var ct = EXIT_ORBIT_TRAVEL_TIME * dur;
                    var t1 = (travelData.TravelTimer.Time - ct) / (EXIT_ORBIT_TRAVEL_TIME - ct);
                    spaceship.Progress = Mathf.Lerp(0f, (float) nearestT, t1);
                }
                else
                {
                    var t1 = travelData.TravelTimer.Time / (EXIT_ORBIT_TRAVEL_TIME * dur);
                    spaceship.Progress = Mathf.Lerp((float) travelData.StartTravelOrbitT, 1f, t1);
                    if (spaceship.Progress >= 1d)
                    {
                        spaceship.Progress = 0d;
                    }
                }
            }
            else
            {
                // Otherwise one lerp runs from the start to the exit point over five seconds, with
                // t clamped by Mathf.Lerp.
                var t = travelData.TravelTimer.Time / EXIT_ORBIT_TRAVEL_TIME;
                spaceship.Progress = Mathf.Lerp((float) travelData.StartTravelOrbitT, (float) nearestT, t);
            }

            UI.Get<SpaceHudScreen>().TimePanel.LastTravelDist = -1f;
            spaceship.SetPositionSmooth(curObj.OrbitRing.Evaluate((float) spaceship.Progress), 5f);
        }

        /// <summary>
        /// InitialTravelSpaceObjectId must be set before ProcessTravelScales runs, because that
        /// method looks up the departure object by this ID once CurrentSpaceObject is cleared. The
        /// scales are applied at t = 0.001, at the very start of the fade curves.
        /// </summary>
        private static void ExitOrbit(SpaceObjects spaceObjects, TravelMetadata travelData, 
            Spaceship spaceship)
        {
            travelData.InitialTravelSpaceObjectId = travelData.CurrentSpaceObject;
            travelData.CurrentSpaceObject = String.Empty;
            TravelSystem.ProcessTravelScales(travelData, spaceObjects, 0.001f);

            spaceship.ResetOrbitingPlanet();
            travelData.State = TravelState.CalculatingPath;
        }

        /// <summary>
        /// Runs for one tick. It picks an arrival point a quarter turn past the target ring's point
        /// nearest the ship, wrapping with modulo, so 0.9 becomes 1.15 and then 0.15. The ship is
        /// detached from any orbit, Progress is reset, and the path is built from the ship's
        /// current position to that point.
        /// </summary>
        private static void CalculatePath(TravelMetadata travelData, Spaceship spaceship, SpaceObjects spaceObjects)
        {
            var objT = spaceObjects.Get(travelData.TargetSpaceObject);
            var shipPos = spaceship.transform.localPosition;
            var nearestT = objT.OrbitRing.GetNearestTtoPoint(shipPos);
            nearestT += 0.25;
            nearestT %= 1d;
            spaceship.SetOrbit(null);
            spaceship.SetTravelDest(objT.transform);
            spaceship.OnOrbitExit();
            spaceship.Progress = 0d;
            travelData.TargetOrbitPoint = objT.OrbitRing.Evaluate((float) nearestT);
            // Kept so ProcessTravellingState can set Progress to it on arrival.
            travelData.TravelFinalOrbitT = nearestT;
            travelData.ExitOrbitPoint = spaceship.transform.localPosition;
            travelData.TravelPathBuilder.BuildPath(travelData.ExitOrbitPoint, travelData.TargetOrbitPoint);
            travelData.State = TravelState.Travelling;
        }


        /// <summary>
        /// Fades objects using the source and target fade curves at t clamped to 0..1, with the
        /// departure side scaled by one minus its curve. Within one group in ParentAndTargets mode,
        /// the target scales in, the departure object scales out unless it is the group's parent,
        /// and other members go inactive. Between groups, the old group fades out as a whole. If
        /// the new group is in ParentAndTargets mode, only its parent and the target fade in;
        /// otherwise the whole new group fades in. Within one group in any other mode, only the sun
        /// view changes.
        /// </summary>
        private static void ProcessTravelScales(TravelMetadata travelData, SpaceObjects spaceObjects, float t)
        {
            var targetObj = spaceObjects.Get(travelData.TargetSpaceObject);
            var objCur = spaceObjects.Get(travelData.InitialTravelSpaceObjectId);

            var curParentGroup = SingletonMonoBehaviour<SpacemapContainer>.Instance.GetObjectGroup(objCur);
            var nextParentGroup = SingletonMonoBehaviour<SpacemapContainer>.Instance.GetObjectGroup(targetObj);
            var srcRegFade = SingletonMonoBehaviour<SpaceGameMode>.Instance.TravelSpaceObjectFadeCurve;
            var dstFade = SingletonMonoBehaviour<SpaceGameMode>.Instance.TravelTargetSpaceObjectFadeCurve;
            var curRegScale = 1f - srcRegFade.Evaluate(Mathf.Clamp01(t));
            var nextScale = dstFade.Evaluate(Mathf.Clamp01(t));

            // The sun view receives t unclamped.
            SingletonMonoBehaviour<SpacemapContainer>.Instance.SunView.LerpOrbit(objCur, targetObj, t);

            if (curParentGroup == nextParentGroup && curParentGroup.CurrentScaleMode == SpaceObjectGroup.ScaleMode.ParentAndTargets)
            {
                //scale in Scale target and parent, scale out all other
                targetObj.SetScaleInactiveToFull(nextScale);
                if (objCur != curParentGroup.Parent)
                {
                    objCur.SetScaleFullToInactive(curRegScale);
                }

                foreach (var so in nextParentGroup.SpaceObjects)
                {
                    if (so == targetObj || so == objCur || so == curParentGroup.Parent)
                    {
                        continue;
                    }

                    so.SetScaleInactive();
                }
            }
            else if (curParentGroup != nextParentGroup && nextParentGroup.CurrentScaleMode == SpaceObjectGroup.ScaleMode.ParentAndTargets)
            {
                //scale out all, scale in target and parent
                curParentGroup.SetScaleFullToInactive(1f - srcRegFade.Evaluate(Mathf.Clamp01(t)), false);
                foreach (var so in nextParentGroup.SpaceObjects)
                {
                    if (so == targetObj || so == nextParentGroup.Parent)
                    {
                        so.SetScaleInactiveToFull(dstFade.Evaluate(Mathf.Clamp01(t)));
                    }
                    else
                    {
                        so.SetScaleInactive();
                    }
                }
            }
            else if (curParentGroup != nextParentGroup)
            {
                curParentGroup.SetScaleFullToInactive(1f - srcRegFade.Evaluate(Mathf.Clamp01(t)), false);
                nextParentGroup.SetScaleInactiveToFull(dstFade.Evaluate(Mathf.Clamp01(t)), false);
            }            
        }
    }    
}
