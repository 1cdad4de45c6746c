/*
 * Runs the in-raid operation management panel. When the panel is enabled, it rechecks the win
 * condition, sets the caption and portrait, and chooses which of the evacuation, leave-station and
 * capsule buttons are shown and focused. RefreshText builds the objective text from several
 * sources: station visit, the baron phase, an evacuation already underway, and then the story id
 * or the procedural win condition. It then fills in the station and faction placeholders. The
 * button handlers change the shared RaidMetadata win-condition flags (EvacuationInProgress,
 * EvacuationByItem, EvacuationFlee), spawn a portal or capsule, or raise AbortMission, and each
 * reports its result through the same text blob.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Dungeon, false)]
    public class ManageRaidScreen : MonoBehaviour, IProcessable
    {
        /// <summary>
        /// Header widgets. _portraitId is the record key looked up in Data.Portraits each time the
        /// panel is enabled.
        /// </summary>
        [SerializeField] private PortraitView _portrait;
        [SerializeField] private TextBlob _text;
        [SerializeField] private LocalizableLabel _captionLabel;
        [SerializeField] private string _portraitId;

        /// <summary>
        /// The close button is wired up but never added to UI navigation here; only one of the
        /// three action buttons gets keyboard or pad focus.
        /// </summary>
        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private CommonButton _evacuationButton;
        [SerializeField] private CommonButton _capsuleButton;
        [SerializeField] private CommonButton _leaveStationButton;
        /// <summary>
        /// Tint for the live numbers inside counters, such as the current count in a "2/5" string
        /// or the remaining turns in defense.
        /// </summary>
        [SerializeField] private Color _highlightColor;

        /// <summary>
        /// Injected game-state services. RaidMetadata.WinCondition is the shared state that both
        /// OnEnable/RefreshText and the evacuation handler read and change.
        /// </summary>
        [Inject] private readonly Scenarios _scenarios;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly StoryTriggers _storyTriggers;
        [Inject] private readonly QmorphosController _qmorphosController;
        [Inject] private readonly Creatures _creatures;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly LocationMetadata _locationMetadata;
        [Inject] private readonly MapObstacles _mapObstacles;
        [Inject] private readonly MapEntities _mapEntities;
        [Inject] private readonly ItemsOnFloor _itemsOnFloor;
        [Inject] private readonly MagnumProgression _magnumSpaceship;
        [Inject] private readonly MapGrid _mapGrid;
        [Inject] private readonly TurnController _turnController;
        [Inject] private readonly Difficulty _difficulty;

        /// <summary>
        /// Starts with an empty handler so LeaveStation can raise it without a null check, even if
        /// no one has subscribed.
        /// </summary>
        public event Action AbortMission = () => { };

        /// <summary>
        /// Nothing is interrupted by default; the dungeon HUD's hotkey map may set the flag, so
        /// screen hotkeys keep working while this panel is open.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            UI.Get<DungeonHudScreen>().ProcessScreensHotkeyMap(ref interruptProcessing);
        }

        /// <summary>
        /// Each button handler is subscribed once, in Awake, so enabling and disabling the panel
        /// repeatedly does not add duplicate handlers.
        /// </summary>
        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
            _evacuationButton.OnClick += EvacuationButtonOnClick;
            _capsuleButton.OnClick += CapsuleButtonOnClick;
            _leaveStationButton.OnClick += LeaveStationButtonOnClick;
        }

        /// <summary>
        /// Runs every time the panel is shown. Text, caption, button visibility and focus are
        /// rebuilt from the current raid state instead of being cached between openings.
        /// </summary>
        private void OnEnable()
        {

            //update evac statuses
            _raidMetadata.WinCondition.RecheckItemConditions(_raidMetadata, _magnumSpaceship,
                _creatures.Player.CreatureData.Inventory, _difficulty);

            // The cast with "as" gives null if the record's content is not a PortraitDescriptor;
            // that null is passed straight to SetPortrait.
            var descriptor = Data.Portraits.GetRecord(_portraitId).ContentDescriptor as PortraitDescriptor;
            _portrait.SetPortrait(descriptor);


            // During a station visit the caption is the station's own localized name, built as
            // "station.<StationId>.name"; otherwise a fixed operation-management caption is used.
            if (_raidMetadata.StationVisit)
            {
                _captionLabel.ChangeLabel("station." + _raidMetadata.StationId + ".name");
            }
            else
            {
                _captionLabel.ChangeLabel("ui.caption.operationmanagement");
            }

            // RefreshText runs after the item recheck above, so its choices between objective0 and
            // objective1 and its evacuation-reason text use up-to-date flags.
            RefreshText();


            // Opening the panel stops the HUD's communications animation.
            UI.Get<DungeonHudScreen>().StopCommunicationsAnimation();


            // If no BaseDungeonScenario is active, this is null and the evacuation lock below is
            // skipped.
            var stationScenario = _scenarios.First<BaseDungeonScenario>();

            var curMission = _missions.Get(_raidMetadata);

            //so cant escape
            if (stationScenario != null && stationScenario.LockEvacuation)
            {
                // A scenario lock takes priority over every other rule: both exit buttons are
                // hidden, even during a station visit.
                _evacuationButton.gameObject.SetActive(false);
                _leaveStationButton.gameObject.SetActive(false); //for sure
            }
            else if (_raidMetadata.StationVisit)
            {
                // At a station the only exit is leaving it, so evacuation is hidden and
                // leave-station is shown.
                _evacuationButton.gameObject.SetActive(false);
                _leaveStationButton.gameObject.SetActive(true);
            }
            else
            {
                // In a normal raid, evacuation stays hidden once it is in progress, so it cannot
                // be requested twice.
                _evacuationButton.gameObject.SetActive(!_raidMetadata.WinCondition.EvacuationInProgress);
                _leaveStationButton.gameObject.SetActive(false);
            }


            // The capsule needs an owned AutonomousCapsuleDepartment that can spawn in this
            // station, and the raid must not be of type StoryMission.
            var department = _magnumSpaceship.GetDepartment<AutonomousCapsuleDepartment>();
            var canCapsule = department != null &&
                             department.CanSpawnCapsuleInStation(_raidMetadata.StationId) &&
                             _raidMetadata.RaidType != RaidType.StoryMission;

            // A second check against the mission itself: the FromSparkToFlame story mission never
            // offers the capsule, whatever the raid type says.
            if (curMission != null && curMission.IsStoryMission && curMission.StoryId == "FromSparkToFlame")
                canCapsule = false;

            _capsuleButton.gameObject.SetActive(canCapsule);



            // Focus goes to the first visible button in this order: evacuation, then
            // leave-station, then capsule. If none is visible, nothing is registered or selected.
            if (_evacuationButton.gameObject.activeSelf)
            {
                UI.Navigation.RegisterElement(_evacuationButton);
                UI.Navigation.Select(_evacuationButton);
            }
            else if (_leaveStationButton.gameObject.activeSelf)
            {
                UI.Navigation.RegisterElement(_leaveStationButton);
                UI.Navigation.Select(_leaveStationButton);
            }
            else if (_capsuleButton.gameObject.activeSelf)
            {
                UI.Navigation.RegisterElement(_capsuleButton);
                UI.Navigation.Select(_capsuleButton);
            }
        }

        /// <summary>
        /// Builds one rich-text string (with &lt;br&gt; line breaks and colour wraps) and shows it
        /// once at the end. Every branch only sets or appends to the local text. An empty string is
        /// shown if no branch writes to it.
        /// </summary>
        private void RefreshText()
        {
            string text = string.Empty;

            // For a station visit the text is the station description, except at SinkholeOasis
            // when "ksiomara_gift_activated" has passed but "sinkhole1_created" has not. In that
            // case a special dialog line is shown instead.
            if (_raidMetadata.StationVisit)
            {
                if (!_storyTriggers.IsPassed("sinkhole1_created") &&
                    _storyTriggers.IsPassed("ksiomara_gift_activated") &&
                    _raidMetadata.StationId == "SinkholeOasis")
                {
                    text = Localization.Get("ui.dialog.jane_sinkhole_condition");
                }
                else
                {
                    text = Localization.Get("station." + _raidMetadata.StationId + ".desc");
                }
            }
            else
            {
                // The baron phase overrides every mission text with the evacuation-failed message.
                // EvacuationButtonOnClick checks this same phase.
                if (_qmorphosController.Now.BaronPhase)
                {
                    text = Localization.Get("mission.evacuation_failed_baron");
                }
                else
                {
                    // Once evacuation is underway, the text explains the evacuation instead of the
                    // objective. Evacuation by item chip has its own reason line.
                    if (_raidMetadata.WinCondition.EvacuationInProgress)
                    {
                        if (_raidMetadata.WinCondition.EvacuationByItem)
                        {
                            text = Localization.Get("mission.evacuation_item_reason");
                        }
                        else
                        {
                            var curMission = _missions.Get(_raidMetadata);

                            if (_raidMetadata.RaidType == RaidType.ProcMission)
                            {
                                // Defense and Security procedural missions set their own
                                // in-progress text here. The final else below keeps it, because it
                                // only writes when text is still empty.
                                if (curMission.ProcMissionType == ProceduralMissionType.Defense ||
                                    curMission.ProcMissionType == ProceduralMissionType.Security)
                                {
                                    text = Localization.Get("mission.evacuation.in_process_defense");
                                }
                            }

                            // Bramfatura invasion and escort replace the text outright. For
                            // example, a Defense mission skips both checks, reaches the last else,
                            // finds text non-empty, and keeps the defense line.
                            if (curMission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
                            {
                                text = Localization.Get("mission.BramfaturaInvasion.evacuation_in_process");
                            }
                            else if (curMission.ProcMissionType == ProceduralMissionType.Escort)
                            {
                                // In an escort, if the evacuation is neither a flee nor backed by
                                // passed win conditions, it is reported as caused by the VIP's
                                // death.
                                if (!_raidMetadata.WinCondition.EvacuationFlee &&
                                    !_raidMetadata.WinCondition.WinConditionsPassed)
                                {
                                    text = Localization.Get("mission.evacuation_vip_died");
                                }
                                else
                                {
                                    text = Localization.Get("mission.evacuation.in_process");
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(text))
                                    text = Localization.Get("mission.evacuation.in_process");
                            }
                        }
                    }
                    else
                    {
                        // No evacuation yet: the objective text comes from the mission, using
                        // story-specific rules for story missions and win-condition rules for
                        // procedural ones.
                        var mission = _missions.Get(_raidMetadata);

                        // Treats the second-to-last entry of LocationPlans as the target stage.
                        // For example, with plans A, B, C, D, Take(3) gives A, B, C and the key is
                        // C. The player has reached it when the current location's unique id
                        // equals that key.
                        bool IsPlayerReachedLastStage()
                        {
                            var lastChain = mission.LocationPlans.Take(mission.LocationPlans.Count - 1).LastOrDefault()
                                .Key;
                            return _locationMetadata.LocationUniqueId == lastChain;
                        }

                        if (mission.IsStoryMission)
                        {
                            // The Tutorial shows objective1 after the win conditions pass and
                            // objective0 before. It then lists every stage counter.
                            if (mission.StoryId.Equals("Tutorial"))
                            {
                                text = Localization.Get(_raidMetadata.WinCondition.WinConditionsPassed
                                    ? "mission." + mission.StoryId + ".objective1"
                                    : "mission." + mission.StoryId + ".objective0");

                                // The list starts with one <br> and each entry adds another, so
                                // the first counter line sits two breaks below the objective.
                                var stageCounters = "<br>";


                                foreach (var pair in _raidMetadata.WinCondition.StageCounters)
                                {
                                    var displayId = Localization.Get("mission." + mission.StagesNameId + "." + pair.Key + ".name");

                                    // Counter meaning: -1 means no data yet (plain text), 0 means
                                    // finished (whole line in white), and a positive value is the
                                    // remaining count with the number in the highlight colour.
                                    // Other negative values add no line.
                                    if (pair.Value == -1)
                                    {
                                        stageCounters += "<br>" + FormatHelper.SafeFormat(
                                                             Localization.Get("mission.RaiderCapture_counterNoData"),
                                                             displayId);
                                    }
                                    else if (pair.Value == 0)
                                    {
                                        stageCounters += "<br>" + FormatHelper.WrapInColor(
                                                             FormatHelper.SafeFormat(
                                                                 Localization.Get(
                                                                     "mission.RaiderCapture_counterFinished"),
                                                                 displayId), Colors.White);
                                    }
                                    else if (pair.Value > 0)
                                    {
                                        var textColor = FormatHelper.WrapInColor(pair.Value.ToString(), _highlightColor);

                                        stageCounters += "<br>" +
                                                         FormatHelper.SafeFormat(
                                                             Localization.Get("mission.RaiderCapture_counter"),
                                                             displayId, textColor);
                                    }
                                }

                                text += stageCounters;

                            }
                            else if (mission.StoryId.Equals("SecondTutorial"))
                            {
                                text = Localization.Get(_raidMetadata.WinCondition.WinConditionsPassed
                                    ? "mission." + mission.StoryId + ".objective1"
                                    : "mission." + mission.StoryId + ".objective0");

                                // Parameter index 1 of the win condition holds the target count as
                                // a string, and Counter holds progress. Counter 2 with target "5"
                                // gives "2/5" with the 2 highlighted.
                                int conditionCount = ParseHelper.ParseInt(_raidMetadata.WinCondition.WinConditionParameters[1]);
                                int passedCount = _raidMetadata.WinCondition.Counter;

                                var countStringValues = string.Format("{0}/{1}",
                                    FormatHelper.WrapInColor(passedCount.ToString(), _highlightColor),
                                    conditionCount);

                                text += "<br><br>" + FormatHelper.SafeFormat(Localization.Get("mission.Sabotage_counter"), countStringValues);
                            }
                            else if (mission.StoryId.Equals("SinkholePeaceVisit"))
                            {
                                // Until a win condition is set (NoCondition) only objective0 is
                                // shown. Afterwards, objective1 is followed by the item named in
                                // parameter 0 and its collected-versus-target count.
                                if (_raidMetadata.WinCondition.WinCondition == WinCondition.NoCondition)
                                {
                                    text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                }
                                else
                                {
                                    string itemId =  _raidMetadata.WinCondition.WinConditionParameters[0];
                                    text = Localization.Get("mission." + mission.StoryId + ".objective1");
                                    int conditionCount =
                                        ParseHelper.ParseInt(_raidMetadata.WinCondition.WinConditionParameters[1]);
                                    int passedCount = _raidMetadata.WinCondition.Counter;

                                    var countStringValues = string.Format("{0}/{1}",
                                        FormatHelper.WrapInColor(passedCount.ToString(), _highlightColor),
                                        conditionCount);

                                    // The item label uses the localization key
                                    // "item.<itemId>.name", so parameter 0 must be an item id that
                                    // has such a key.
                                    text += "<br><br>" + Localization.Get($"item.{itemId}.name") + ": " + countStringValues + ".";
                                }
                            }
                            else if (mission.StoryId.Equals("UseYourHead"))
                            {
                                // Same layout as SinkholePeaceVisit: objective0 with no condition,
                                // otherwise objective1 plus "<item name>: <count>/<target>.".
                                if (_raidMetadata.WinCondition.WinCondition == WinCondition.NoCondition)
                                {
                                    text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                }
                                else
                                {
                                    string itemId = _raidMetadata.WinCondition.WinConditionParameters[0];
                                    text = Localization.Get("mission." + mission.StoryId + ".objective1");
                                    int conditionCount =
                                        ParseHelper.ParseInt(_raidMetadata.WinCondition.WinConditionParameters[1]);
                                    int passedCount = _raidMetadata.WinCondition.Counter;

                                    var countStringValues = string.Format("{0}/{1}",
                                        FormatHelper.WrapInColor(passedCount.ToString(), _highlightColor),
                                        conditionCount);

                                    text += "<br><br>" + Localization.Get($"item.{itemId}.name") + ": " + countStringValues + ".";
                                }
                            }
                            else if (mission.StoryId.Equals("FromSparkToFlame"))
                            {
                                // The objective follows CustomStage. Any stage name not listed
                                // falls back to objective0, the same as HackTerminal.
                                switch (_raidMetadata.CustomStage)
                                {
                                    case "HackTerminal":
                                        text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                        break;
                                    case "FindReactor":
                                        text = Localization.Get("mission." + mission.StoryId + ".objective1");
                                        break;
                                    case "DefendReactor":
                                        text = Localization.Get("mission." + mission.StoryId + ".objective2");
                                        break;
                                    default:
                                        text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                        break;
                                }
                            }
                            else if (mission.StoryId.Equals("IronBroom"))
                            {
                                // Only the FindComputer and Escape stages are mapped to objective
                                // text here.
                                switch (_raidMetadata.CustomStage)
                                {
                                    case "FindComputer":
                                        text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                        break;
                                    case "Escape":
                                        text = Localization.Get("mission." + mission.StoryId + ".objective1");
                                        break;
                                }
                            }
                            else if (mission.StoryId.Equals("Beacon"))
                            {
                                // The KillColnodes stage is checked first, so it shows objective1
                                // even when the win conditions have already passed. Objective2
                                // applies only outside that stage.
                                if (_raidMetadata.CustomStage == "KillColnodes")
                                {
                                    text = Localization.Get("mission." + mission.StoryId + ".objective1");
                                }
                                else if (_raidMetadata.WinCondition.WinConditionsPassed)
                                {
                                    text = Localization.Get("mission." + mission.StoryId + ".objective2");
                                }
                                else
                                {
                                    text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                }
                            }
                            else if (mission.StoryId.Equals("SacredFlame"))
                            {
                                // Only the Ritual stage shows objective1; every other stage shows
                                // objective0.
                                if (_raidMetadata.CustomStage == "Ritual")
                                {
                                    text = Localization.Get("mission." + mission.StoryId + ".objective1");
                                }
                                else
                                {
                                    text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                }

                            }
                            else if (mission.StoryId.Equals("IcePick"))
                            {
                                // Each of the four named targets gets one line, white when its
                                // "_killed" story trigger has passed and uncoloured while it is
                                // alive.
                                text = Localization.Get("mission." + mission.StoryId + ".objective0");

                                text += "<br>";

                                if (_storyTriggers.IsPassed("IcePick_rouvim_killed"))
                                    text += "<br>" + FormatHelper.WrapInColor(Localization.Get("mission.IcePick.objective_rouvim_killed"), Color.white);
                                else
                                    text += "<br>" + Localization.Get("mission.IcePick.objective_rouvim_alive");

                                if (_storyTriggers.IsPassed("IcePick_simeon_killed"))
                                    text += "<br>" + FormatHelper.WrapInColor(Localization.Get("mission.IcePick.objective_simeon_killed"), Color.white);
                                else
                                    text += "<br>" + Localization.Get("mission.IcePick.objective_simeon_alive");

                                if (_storyTriggers.IsPassed("IcePick_zebulun_killed"))
                                    text += "<br>" + FormatHelper.WrapInColor(Localization.Get("mission.IcePick.objective_zebulun_killed"), Color.white);
                                else
                                    text += "<br>" + Localization.Get("mission.IcePick.objective_zebulun_alive");

                                if (_storyTriggers.IsPassed("IcePick_leah_killed"))
                                    text += "<br>" + FormatHelper.WrapInColor(Localization.Get("mission.IcePick.objective_leah_killed"), Color.white);
                                else
                                    text += "<br>" + Localization.Get("mission.IcePick.objective_leah_alive");
                            }
                            else if (mission.StoryId.Equals("InterplanLove"))
                            {
                                // The objective follows CustomStage. An unknown stage name falls
                                // back to objective0, the same as EscortHerald.
                                switch (_raidMetadata.CustomStage)
                                {
                                    case "EscortHerald":
                                        text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                        break;
                                    case "FindFokerma":
                                        text = Localization.Get("mission." + mission.StoryId + ".objective1");
                                        break;
                                    case "FokermaDead":
                                        text = Localization.Get("mission." + mission.StoryId + ".objective2");
                                        break;
                                    default:
                                        text = Localization.Get("mission." + mission.StoryId + ".objective0");
                                        break;
                                }
                            }
                            else if (mission.StoryId.Equals("FlowerWar"))
                            {
                                text = Localization.Get("mission.FlowerWar.objective0");

                                var stageCounters = "<br>";

                                // Local helper that uses the same -1, 0 and positive counter
                                // formatting as the Tutorial loop, but reads one named stage from
                                // StageCounters instead of iterating over all of them.
                                void FlowerWar_AddStatus(string stageId)
                                {
                                    var displayId = Localization.Get("mission." + mission.StagesNameId + "." + stageId + ".name");

                                    var data = _raidMetadata.WinCondition.StageCounters[stageId];

                                    if (data == -1)
                                    {
                                        stageCounters += "<br>" + FormatHelper.SafeFormat(
                                                             Localization.Get("mission.RaiderCapture_counterNoData"),
                                                             displayId);
                                    }
                                    else if (data == 0)
                                    {
                                        stageCounters += "<br>" + FormatHelper.WrapInColor(
                                                             FormatHelper.SafeFormat(
                                                                 Localization.Get(
                                                                     "mission.RaiderCapture_counterFinished"),
                                                                 displayId), Colors.White);
                                    }
                                    else if (data > 0)
                                    {
                                        var textColor = FormatHelper.WrapInColor(data.ToString(), _highlightColor);

                                        stageCounters += "<br>" +
                                                         FormatHelper.SafeFormat(
                                                             Localization.Get("mission.RaiderCapture_counter"),
                                                             displayId, textColor);
                                    }
                                }

                                // The five stages are read by fixed key in this order, regardless
                                // of how StageCounters is ordered.
                                FlowerWar_AddStatus("stage1");
                                FlowerWar_AddStatus("stage2");
                                FlowerWar_AddStatus("stage3");
                                FlowerWar_AddStatus("stage4");
                                FlowerWar_AddStatus("stage5");

                                text += stageCounters;

                            }
                            else
                            {
                                // Any other story mission uses the plain objective0/objective1
                                // split on WinConditionsPassed.
                                text = Localization.Get(_raidMetadata.WinCondition.WinConditionsPassed
                                    ? "mission." + mission.StoryId + ".objective1"
                                    : "mission." + mission.StoryId + ".objective0");
                            }
                        }
                        else
                        {
                            // Procedural missions use the shared proc_objective1 once passed.
                            // Before that they use a key built from the mission's StoryId. Detail
                            // lines are added only while the conditions are unmet.
                            text = Localization.Get(_raidMetadata.WinCondition.WinConditionsPassed
                                ? "mission.proc_objective1"
                                : "mission." + mission.StoryId + ".objective0");

                            if (!_raidMetadata.WinCondition.WinConditionsPassed)
                            {
                                switch (_raidMetadata.WinCondition.WinCondition)
                                {
                                    // Kill-percentage and kill-group conditions both list every
                                    // stage counter with the same -1, 0 and positive rules as the
                                    // story counters.
                                    case WinCondition.KillAllPercent:
                                    case WinCondition.KillMonsterGroups:
                                        
                                        var stageCounters = "<br>";
                                        
                                        foreach (var pair in _raidMetadata.WinCondition.StageCounters)
                                        {
                                            var displayId = Localization.Get("mission." + mission.StagesNameId + "." + pair.Key + ".name");
                                                                                    
                                            if (pair.Value == -1)
                                            {
                                                stageCounters += "<br>" + FormatHelper.SafeFormat(
                                                                     Localization.Get("mission.RaiderCapture_counterNoData"),
                                                                     displayId);
                                            }
                                            else if(pair.Value == 0)
                                            {
                                                stageCounters += "<br>" + FormatHelper.WrapInColor(
                                                                     FormatHelper.SafeFormat(
                                                                         Localization.Get(
                                                                             "mission.RaiderCapture_counterFinished"),
                                                                         displayId), Colors.White);
                                            }
                                            else if(pair.Value > 0)
                                            {
                                                var textColor =
                                                    FormatHelper.WrapInColor(pair.Value.ToString(), _highlightColor);
                                                    
                                                stageCounters += "<br>" +
                                                                 FormatHelper.SafeFormat(
                                                                     Localization.Get("mission.RaiderCapture_counter"),
                                                                     displayId, textColor);

                                            }
                                        }

                                        text += stageCounters;
                                
                                        break;
                                    case WinCondition.KillObstacle:
                                    {
                                        // The sabotage progress counter is shown only at the
                                        // target stage (see IsPlayerReachedLastStage). At earlier
                                        // stages the text instead names the stage the player must
                                        // reach.
                                        var countTarget = ParseHelper.ParseInt(_raidMetadata.WinCondition.WinConditionParameters[1]);
                                        var countNow = _raidMetadata.WinCondition.Counter;
                                        var countStringValues = string.Format("{0}/{1}",
                                            FormatHelper.WrapInColor(countNow.ToString(), _highlightColor),
                                            countTarget);

                                        if (IsPlayerReachedLastStage())
                                        {
                                            text += "<br><br>" + FormatHelper.SafeFormat(
                                                        Localization.Get("mission.Sabotage_counter"),
                                                        countStringValues);
                                        }
                                        else
                                        {
                                            text += "<br><br>" + AddTargetDescription(mission);
                                        }

                                        break;
                                    }
                                    case WinCondition.KillMonster:
                                    {
                                        // Same flow as KillObstacle, but it uses the elimination
                                        // counter text.
                                        var countTarget = ParseHelper.ParseInt(_raidMetadata.WinCondition.WinConditionParameters[1]);
                                        var countNow = _raidMetadata.WinCondition.Counter;
                                        var countStringValues = string.Format("{0}/{1}",
                                            FormatHelper.WrapInColor(countNow.ToString(), _highlightColor),
                                            countTarget);

                                        if (IsPlayerReachedLastStage())
                                        {
                                            text += "<br><br>" + FormatHelper.SafeFormat(
                                                        Localization.Get("mission.Elimination_counter"),
                                                        countStringValues);
                                        }
                                        else
                                        {
                                            text += "<br><br>" + AddTargetDescription(mission);
                                        }

                                        break;
                                    }
                                    // Escort always points to the target stage, with no counter.
                                    case WinCondition.EscortVIP:
                                        text += "<br><br>" + AddTargetDescription(mission);
                                        break;
                                    case WinCondition.ItemInInventoryById:
                                    {
                                        var itemId = _raidMetadata.WinCondition.WinConditionParameters[0];
                                        var countTarget = ParseHelper.ParseInt(_raidMetadata.WinCondition.WinConditionParameters[1]);
                                        var countNow = _raidMetadata.WinCondition.Counter;
                                        var countStringValues = string.Format("{0}/{1}",
                                            FormatHelper.WrapInColor(countNow.ToString(), _highlightColor),
                                            countTarget);

                                        // Robbery shows the item count at any stage. Other item
                                        // missions show it only at the target stage and otherwise
                                        // name where to go.
                                        if (mission.ProcMissionType == ProceduralMissionType.Robbery ||
                                            IsPlayerReachedLastStage())
                                        {
                                            text += "<br><br>" + Localization.Get($"item.{itemId}.name") + ": " + countStringValues + ".";
                                        }
                                        else
                                        {
                                            text += "<br><br>" + AddTargetDescription(mission);
                                        }

                                        break;
                                    }
                                    case WinCondition.Defense:
                                    {
                                        // Reads live wave state from the defense spawner among the
                                        // map obstacles.
                                        var scenario = _mapObstacles.Get<MissionDefenseWavesSpawner>()
                                            .GetComponent<MissionDefenseWavesSpawner>();

                                        // In the kill-survivors stage the text shows how many
                                        // survivors are left. Otherwise it shows the remaining
                                        // turns.
                                        if (scenario.KillSurvivorsStage)
                                        {
                                            var countParams =
                                                FormatHelper.WrapInColor(scenario.SurvivorsCount.ToString(),
                                                    _highlightColor);
                                            text += "<br><br>" +
                                                    FormatHelper.SafeFormat(
                                                        Localization.Get("mission.Defense_counterKillSurvivors"),
                                                        countParams);
                                        }
                                        else
                                        {
                                            var stagesToWin =
                                                ParseHelper.ParseInt(
                                                    _raidMetadata.WinCondition.WinConditionParameters[0]);
                                            // Parameter index 0 is the number of turns to hold.
                                            // With "10" and 3 turns passed, the text shows 7.
                                            var stagesLeft = stagesToWin - scenario.TurnsPassed;

                                            var countParams =
                                                FormatHelper.WrapInColor(stagesLeft.ToString(), _highlightColor);

                                            text += "<br><br>" +
                                                    FormatHelper.SafeFormat(
                                                        Localization.Get("mission.Defense_counter"), countParams);
                                        }

                                        break;
                                    }
                                    case WinCondition.DefenseObstacles:
                                    {
                                        if (_raidMetadata.WinCondition.WinConditionsPassed)
                                            break;

                                        // The control scenario supplies the entire objective text,
                                        // replacing the base objective instead of adding to it. If
                                        // no such scenario is active, the base objective stays.
                                        var controlStage = _scenarios.First<Control_stage1>();

                                        if (controlStage != null)
                                        {
                                            text = controlStage.GetObjectiveDescription(_highlightColor);
                                        }

                                        break;
                                    }
                                    case WinCondition.DefenseRitual:
                                        if (!_raidMetadata.WinCondition.WinConditionsPassed)
                                        {
                                            // An active ritual scenario replaces the whole text.
                                            // Without one, the text names the target stage.
                                            var ritualStage = _scenarios.First<Ritual_lastStage>();

                                            if (ritualStage != null)
                                            {
                                                text = ritualStage.GetObjectiveDescription();
                                            }
                                            else
                                            {
                                                text += "<br><br>" + AddTargetDescription(mission);
                                            }
                                        }

                                        break;
                                }
                            }
                        }

                        // Counterattack is checked after the win-condition switch, so its scenario
                        // text replaces anything built above. If the scenario is not active, the
                        // target stage is appended instead.
                        if (mission.ProcMissionType == ProceduralMissionType.Counterattack)
                        {
                            var counterattackStage = _scenarios.First<Counterattack_lastStage>();

                            if (counterattackStage != null)
                            {
                                text = counterattackStage.GetObjectiveDescription(_highlightColor);
                            }
                            else
                            {
                                text += "<br><br>" + AddTargetDescription(mission);
                            }

                        }

                        // Placeholders are filled in only on this objective path. Station,
                        // evacuation and baron texts are shown exactly as localized.
                        text = text.Replace("%STATION_NAME%", Localization.Get("station." + mission.StationId + ".name"));
                        text = text.Replace("%BENEFICIARY_NAME%", Localization.Get("faction." + mission.BeneficiaryFactionId + ".name"));
                        text = text.Replace("%VICTIM_NAME%", Localization.Get("faction." + mission.VictimFactionId + ".name"));
                    }
                }
            }

            _text.Show(text);
        }

        /// <summary>
        /// Builds the sentence "&lt;target stage sentence&gt; &lt;stage name&gt;." using the same
        /// second-to-last LocationPlans key as IsPlayerReachedLastStage. The stage name comes from
        /// that location's CustomID and is wrapped in white.
        /// </summary>
        string AddTargetDescription(Mission mission)
        {
            var targetLocationKey = mission.LocationPlans.Take(mission.LocationPlans.Count - 1).LastOrDefault().Key;
            var targetLocation = mission.WorldStructure.GetLocation(targetLocationKey);

            var targetLoc = FormatHelper.WrapInColor(Localization.Get(
                "mission." + mission.StagesNameId + "." + targetLocation.CustomID + ".name"),
                Colors.White);

            return Localization.Get("mission.target_stage_sentence2") + " " + targetLoc + ".";
        }

        /// <summary>
        /// Leaving a station is reported only by raising AbortMission; whatever happens next is
        /// handled by its subscribers.
        /// </summary>
        void LeaveStation()
        {
            AbortMission();
        }

        /// <summary>
        /// Works out whether evacuation is allowed, records the result in the win condition, and
        /// reports it in the text blob. Win conditions are rechecked first so that items picked up
        /// since the panel opened are counted.
        /// </summary>
        private void EvacuationButtonOnClick(CommonButton obj, int clickCount)
        {


            _raidMetadata.WinCondition.RecheckItemConditions(_raidMetadata, _magnumSpaceship,
                _creatures.Player.CreatureData.Inventory, _difficulty);
            var evacuationAllowed = _raidMetadata.WinCondition.WinConditionsPassed;



            var mission = _missions.Get(_raidMetadata);
            // For Bramfatura invasions the win conditions are ignored. Evacuation is allowed only
            // while no BramfaturaPortal entity exists on the map.
            if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
            {
                var hasPortal = _mapEntities.Values.Any(e => e is BramfaturaPortal);
                evacuationAllowed = !hasPortal; //if there is no portal - allow evacuation
                if (!hasPortal)
                {
                    // When there is no portal yet, one is placed at a free cell found by the
                    // baron-spawn search within the ship's portal radius, using the capsule cell
                    // rule. If no cell is found, only an error is logged, but evacuation still
                    // counts as allowed.
                    var portalRadius = _magnumSpaceship.BramEngPortalRadius;
                    if (MapSystem.FindBaronSpawnPos(_mapGrid, _creatures,
                            _itemsOnFloor, _mapObstacles, out var baronSpawnPos,
                            portalRadius,
                            MapSystem.ValidCellRule.Capsule))
                    {
                        var portal = MapEntityFactory.Instance.CreatePortal(baronSpawnPos);
                        MapEntitiesSystem.SpawnEntity(_turnController, _mapEntities, _creatures, portal);
                    }
                    else
                    {
                        Debug.LogError("Failed to spawn evacuation portal.");
                    }
                }
            }
            else if (!evacuationAllowed)
            {
                // If the win conditions fail, two fallbacks are tried. The item-chip route writes
                // its result into EvacuationByItem, even when that result is false.
                if (_raidMetadata.WinCondition.IsAllowedItemChipEvacuation(_raidMetadata, _difficulty))
                {
                    var itemEvacuationAllowed = _raidMetadata.WinCondition.CanEvacuateByItemChip(_magnumSpaceship,
                        _creatures.Player.CreatureData.Inventory,
                        _raidMetadata, _difficulty);

                    _raidMetadata.WinCondition.EvacuationByItem = itemEvacuationAllowed;

                    if (itemEvacuationAllowed)
                        evacuationAllowed = true;
                }

                // The flee route is tried independently after the item chip route. If allowed, it
                // sets EvacuationFlee, which also changes the text shown here and later in
                // RefreshText's escort branch.
                if (_raidMetadata.WinCondition.IsAllowedFleeEvacuation(_raidMetadata, _difficulty))
                {
                    _raidMetadata.WinCondition.EvacuationFlee = true;
                    evacuationAllowed = true;
                }
            }


            // The button is hidden whatever the outcome, including a refusal; it appears again
            // only when OnEnable runs.
            _evacuationButton.gameObject.SetActive(false);

            // The baron phase refuses evacuation before EvacuationInProgress is set, although a
            // portal or the item and flee flags above may already have been changed.
            if (_qmorphosController.Now.BaronPhase)
            {
                _text.Show(Localization.Get("mission.evacuation_failed_baron"));
                return;
            }

            if (evacuationAllowed)
            {
                // This flag is what RefreshText and OnEnable later read to show in-progress text
                // and keep the button hidden.
                _raidMetadata.WinCondition.EvacuationInProgress = true;

                if (_raidMetadata.WinCondition.EvacuationFlee)
                {
                    _text.Show(Localization.Get("mission.evacuation_flee"));
                }
                else
                {
                    if (_raidMetadata.RaidType == RaidType.ProcMission)
                    {
                        // For these four procedural types the defense-specific allowed text is
                        // shown, and the method returns before the generic messages.
                        if (mission.ProcMissionType == ProceduralMissionType.Defense ||
                            mission.ProcMissionType == ProceduralMissionType.Control ||
                            mission.ProcMissionType == ProceduralMissionType.Security ||
                            mission.ProcMissionType == ProceduralMissionType.Ritual)
                        {
                            _text.Show(Localization.Get("mission.evacuation_allowed_defense"));
                            return;
                        }
                    }

                    if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
                    {
                        _text.Show(Localization.Get("mission.BramfaturaInvasion.evacuation_allowed"));
                    }
                    else
                    {
                        _text.Show(Localization.Get("mission.evacuation_allowed"));
                    }
                }
            }
            else
            {
                // A refusal during the FlowerWar story uses its own dialog line; every other
                // refusal uses the generic failure text.
                if (mission.StoryId == "FlowerWar")
                {
                    _text.Show(Localization.Get("ui.dialog.flowerWar_evacuation_denied"));
                }
                else
                {
                    _text.Show(Localization.Get("mission.evacuation_failed"));
                }
            }
        }

        private void LeaveStationButtonOnClick(CommonButton obj, int clickCount)
        {
            // When items are still lying on the floor, the player must confirm first; only the Yes
            // option leads to LeaveStation.
            if (_itemsOnFloor.HasAnyItemOnFloor())
            {
                UI.Chain<ConfirmDialogWindow>().Invoke(v =>
                    v.Configure(option =>
                    {
                        if (option == ConfirmDialogWindow.Option.Yes)
                        {
                            LeaveStation();
                        }
                    }, "ui.dialog.station_leave_confirm",
                        true)).Show();
            }
            else
            {
                LeaveStation();
            }
        }

        /// <summary>
        /// Calls the capsule into this station and shows the confirmation line. The button's
        /// visibility is then checked again, so it hides if the department can no longer spawn a
        /// capsule here.
        /// </summary>
        private void CapsuleButtonOnClick(CommonButton obj, int clickCount)
        {
            var department = _magnumSpaceship.GetDepartment<AutonomousCapsuleDepartment>();
            if (department != null)
            {
                department.InvokeCapsule(_mapGrid, _creatures, _itemsOnFloor,
                    _mapObstacles, _raidMetadata.StationId);
                _text.Show(Localization.Get("ui.dialog.jane_capsule_called"));
                _capsuleButton.gameObject.SetActive(department.CanSpawnCapsuleInStation(_raidMetadata.StationId));
            }
        }

        /// <summary>
        /// Closing hands control back to the UI's default state instead of just disabling this
        /// object.
        /// </summary>
        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            UI.BackToDefault();
        }
    }
}
