/*
 * Shows a mission briefing as a narrative dialog when the screen appears, then hands the mission
 * off to start a raid. Configure must supply the mission, station and mercenary before the first
 * LateUpdate, which opens the dialog once per enable. After that, every LateUpdate in which no
 * narrative screen is showing raises OnStartRaid with the mercenary's profile id and the
 * reversed-mission flag. Known story missions use their own faction portrait and speaker. Other
 * missions, and peace stations with a story message, use a shared portrait.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false, false)]
    public class BriefingScreen : MonoBehaviour, IProcessable
    {
        [Inject] private readonly StoryTriggers _storyTriggers;
        [Inject] private readonly Factions _factions;

        /// <summary>
        /// Initialised with an empty delegate, so Invoke works even when nobody has subscribed.
        /// </summary>
        public event Action<SpaceModeFinishedData, Mission, Station> OnStartRaid = delegate { };

        private Mission _mission;
        private Station _station;
        private Mercenary _mercenary;
        private bool _isReversedMission;
        private bool _showedDialog;

        /// <summary>
        /// Always reports an interrupt while this screen is processed.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
        }

        public void Configure(Mission mission, Station station, Mercenary mercenary, bool isReversedMission)
        {
            _mission = mission;
            _station = station;
            _mercenary = mercenary;
            _isReversedMission = isReversedMission;
        }

        /// <summary>
        /// Resetting the flag makes each new showing of the screen open its briefing dialog again.
        /// </summary>
        private void OnEnable()
        {
            _showedDialog = false;
        }

        /// <summary>
        /// References are dropped on disable, so Configure has to be called again before the next
        /// showing.
        /// </summary>
        private void OnDisable()
        {
            _mercenary = null;
            _mission = null;
            _station = null;
        }

        /// <summary>
        /// The dialog is opened on the first LateUpdate rather than in OnEnable. While the
        /// narrative screen is up, the black fade is hidden and the raid waits. When ShowDialog
        /// opens nothing, nothing here holds the raid back.
        /// </summary>
        private void LateUpdate()
        {
            if (!_showedDialog)
            {
                _showedDialog = true;
                ShowDialog();
            }

            if (UI.IsShowing<NarrativeTextScreen>())
            {
                UI.Fade.HideBlackFade();
                return;
            }

            // Built fresh on each frame the raid is raised, from the configured mercenary and the
            // reversed-mission flag.
            var spaceModeFinishedData = new SpaceModeFinishedData
            {
                mercProfileId = _mercenary.ProfileId,
                ReversedMission = _isReversedMission,
            };

            OnStartRaid.Invoke(spaceModeFinishedData, _mission, _station);
        }

        /// <summary>
        /// Picks speaker and text by the mission's story id. A null mission falls through to the
        /// peace-station message, which shows only when the story system returns one.
        /// </summary>
        private void ShowDialog()
        {
            if (_mission != null)
            {
                if (_mission.StoryId == "Beacon")
                {
                    var text = FormatHelper.ConvertBrToNewLine(Localization.Get($"mission.{_mission.StoryId}.briefing"));
                    var leah = _factions.Get("GodBuilders").Portrait;
                    UI.Chain<NarrativeTextScreen>()
                        .Invoke((v) => v.Configure(leah, "ui.triggerdialog.leah", text, null, true))
                        .HideAll(typeof(BriefingScreen))
                        .Show(false)
                        .SetBackgroundColor(Colors.Transparent);
                } 
                else if (_mission.StoryId == "IcePick")
                {
                    var text = FormatHelper.ConvertBrToNewLine(Localization.Get($"mission.{_mission.StoryId}.briefing"));
                    var civilUnity = _factions.Get("CivilUnity");
                    UI.Chain<NarrativeTextScreen>()
                        .Invoke((v) => v.Configure(civilUnity.Portrait, "ui.triggerdialog.issahar", text, null, true))
                        .HideAll(typeof(BriefingScreen))
                        .Show(false)
                        .SetBackgroundColor(Colors.Transparent);
                }
                else if (_mission.StoryId == "EmeraldTemple")
                {
                    var tezctlan = _factions.Get("Tezctlan");
                    var text = FormatHelper.ConvertBrToNewLine(Localization.Get($"mission.{_mission.StoryId}.briefing"));
                    // This branch names the speaker through the faction's own name key instead of
                    // a fixed dialog key.
                    UI.Chain<NarrativeTextScreen>()
                        .Invoke((v) => v.Configure(tezctlan.Portrait, $"faction.{tezctlan.Id}.name", text, null, true))
                        .HideAll(typeof(BriefingScreen))
                        .Show(false)
                        .SetBackgroundColor(Colors.Transparent);
                }
                else
                {
                    // Generic briefings come from the key "mission.{StoryId}.briefing" with <br>
                    // turned into newlines.
                    var text = FormatHelper.ConvertBrToNewLine(Localization.Get($"mission.{_mission.StoryId}.briefing"));

                    // Only non-story missions have their placeholders filled. For example,
                    // "%STATION_NAME%" becomes the localized "station.{Id}.name" text, and the two
                    // faction placeholders become the beneficiary and victim faction names.
                    if (!_mission.IsStoryMission)
                    {
                        text = text.Replace("%STATION_NAME%", Localization.Get($"station.{_station.Id}.name"));
                        text = text.Replace("%BENEFICIARY_NAME%", Localization.Get($"faction.{_mission.BeneficiaryFactionId}.name"));
                        text = text.Replace("%VICTIM_NAME%", Localization.Get($"faction.{_mission.VictimFactionId}.name"));
                    }

                    UI.Chain<NarrativeTextScreen>()
                        .Invoke((v) => v.Configure(Data.JanePortrait, "ui.triggerdialog.jane", text, null, true))
                        .HideAll(typeof(BriefingScreen))
                        .Show(false)
                        .SetBackgroundColor(Colors.Transparent);
                }
            }
            else if (StorySystem.ShowBriefingMessageOnPeaceStation(_storyTriggers, _station, out var message))
            {
                UI.Chain<NarrativeTextScreen>()
                    .Invoke((v) => v.Configure(Data.JanePortrait, "ui.triggerdialog.jane", message, null, true))
                    .HideAll(typeof(BriefingScreen))
                    .Show(false)
                    .SetBackgroundColor(Colors.Transparent);
            }
        }
    }
}
