/*
 * Shows the story debriefing that follows a raid, then sends the player to the next space screen.
 * A caller fills the fields through Configure. Enabling the component starts the
 * ProcessShowBriefing coroutine. When the raid's win conditions passed, the coroutine picks one
 * dialog branch from the mission's story id and waits until no NarrativeTextScreen is showing. It
 * then opens the statistic window, the after-raid inventory screen or the space HUD. The injected
 * raid metadata, story triggers and faction registry are only read, except for the one story
 * trigger the coroutine removes.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false)]
    public class AfterRaidBriefingScreen : MonoBehaviour, IProcessable
    {
        [Inject(false)] private readonly RaidMetadata _raidMetadata;
        [Inject(false)] private readonly StoryTriggers _storyTriggers;
        [Inject(false)] private readonly Factions _factions;
        private Mission _mission;
        private Mercenary _mercenary;
        private FactionStatsSnapshot _beneficiarySnapshot;
        private FactionStatsSnapshot _victimSnapshot;
        private Spaceship _spaceship;
        private bool _shouldShowInventory;

        /// <summary>
        /// The flag is raised unconditionally: it does not depend on the screen's state or on
        /// whether the briefing coroutine has finished.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = true;
        }

        /// <summary>
        /// Only stores its arguments; nothing is shown until the component is enabled. A null
        /// mission is accepted and sends the coroutine straight to the space HUD with no dialog.
        /// </summary>
        public void Configure(Mercenary mercenary, Mission mission, FactionStatsSnapshot beneficiarySnapshot,
            FactionStatsSnapshot victimSnapshot, Spaceship spaceship, bool shouldShowInventory)
        {
            _mercenary = mercenary;
            _mission = mission;
            _beneficiarySnapshot = beneficiarySnapshot;
            _victimSnapshot = victimSnapshot;
            _shouldShowInventory = shouldShowInventory;
            _spaceship = spaceship;
        }

        /// <summary>
        /// StartCoroutine runs the coroutine synchronously up to its first yield, so _spaceship and
        /// _raidMetadata are used at once; Configure must already have been called when the
        /// component becomes active.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(ProcessShowBriefing());
        }

        private IEnumerator ProcessShowBriefing()
        {
            _spaceship.SetDefaultCameraRotation();

            // Read once here: the same value gates the dialogs below and later decides whether the
            // statistic window is skipped.
            var winConditionsPassed = _raidMetadata.WinCondition.WinConditionsPassed;

            if (winConditionsPassed)
            {
                if (_mission != null)
                {
                    // This trigger is tested before any story id, so while it is set it replaces
                    // the mission's own after-text. It is removed before its dialog is queued, so
                    // this branch is taken only by the briefing that finds it set.
                    if (_storyTriggers.IsPassed("ksiomara_gift_briefing"))
                    {
                        _storyTriggers.Remove("ksiomara_gift_briefing");

                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                Data.KsiomaraPortrait,
                                "ui.triggerdialog.ksiomara",
                                Localization.Get("ui.dialog.ksiomara_orbit_2")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "SinkholePeaceVisit")
                    {
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                Data.JanePortrait,
                                "ui.triggerdialog.jane",
                                Localization.Get("ui.dialog.jane_after_sinkhole")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                        // Both dialogs use the same NarrativeTextScreen type, so the second
                        // Configure has to wait until the first screen closes; the loop yields one
                        // frame at a time until then.
                        while (UI.IsShowing<NarrativeTextScreen>())
                        {
                            yield return null;
                        }

                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                Data.EipschwitzPortrait,
                                "ui.triggerdialog.eipschwitz",
                                Localization.Get("ui.dialog.eipschwitz_after_sinkhole")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "FromSparkToFlame")
                    {
                        // The title key is built from the faction's Id, e.g. an Id of AnCom gives
                        // faction.AnCom.name.
                        var factionAnCom = _factions.Get("AnCom");
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                factionAnCom.Portrait,
                                "faction." + factionAnCom.Id + ".name",
                                Localization.Get("mission.FromSparkToFlame.after")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "IronBroom")
                    {
                        // The portrait comes from the GodBuilders faction record, but the title is
                        // a fixed character key rather than the faction's name.
                        var cUnity = _factions.Get("GodBuilders");
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                cUnity.Portrait,
                                "ui.triggerdialog.leah",
                                Localization.Get("mission.IronBroom.after")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "Beacon")
                    {
                        // The as cast yields null when the record's descriptor is not a
                        // PortraitDescriptor, and that value is what Configure receives.
                        var promesefsPortrait =
                            Data.Portraits.GetRecord("faction_GodBuilders_Promesefs")
                                .ContentDescriptor as PortraitDescriptor;
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                promesefsPortrait,
                                "ui.triggerdialog.promesefs",
                                Localization.Get("mission.Beacon.after")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "IcePick")
                    {
                    }
                    else if (_mission.StoryId == "WhatIsMine")
                    {
                        // WhatIsMine, InterplanLove, EmeraldTemple and StandStones all use the
                        // Tezctlan faction's portrait and name, and differ only in the after-text
                        // key.
                        var factionTezctlan = _factions.Get("Tezctlan");
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                factionTezctlan.Portrait,
                                "faction." + factionTezctlan.Id + ".name",
                                Localization.Get("mission.WhatIsMine.after")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "InterplanLove")
                    {
                        var factionTezctlan = _factions.Get("Tezctlan");
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                factionTezctlan.Portrait,
                                "faction." + factionTezctlan.Id + ".name",
                                Localization.Get("mission.InterplanLove.after")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "EmeraldTemple")
                    {
                        var factionTezctlan = _factions.Get("Tezctlan");
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                factionTezctlan.Portrait,
                                "faction." + factionTezctlan.Id + ".name",
                                Localization.Get("mission.EmeraldTemple.after")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "StandStones")
                    {
                        var faction = _factions.Get("Tezctlan");
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                faction.Portrait,
                                "faction." + faction.Id + ".name",
                                Localization.Get("mission.StandStones.after")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else if (_mission.StoryId == "Eradication")
                    {
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                Data.GangtungrPortrait,
                                "ui.triggerdialog.gangtungr",
                                Localization.Get("mission.Eradication.after")
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                    else
                    {
                        // Fallback for every other story id: the text key is
                        // mission.<StoryId>.after, e.g. a StoryId of Patrol gives
                        // mission.Patrol.after, and br markup in it becomes line breaks.
                        var message = FormatHelper.ConvertBrToNewLine(
                            Localization.Get("mission." + _mission.StoryId + ".after")
                        );
                        // Only non-story missions get their placeholders filled; story mission
                        // texts are shown as localized. Each Replace swaps every occurrence of its
                        // token for a name looked up by id, e.g. a StationId of s1 looks up
                        // station.s1.name.
                        if (!_mission.IsStoryMission)
                        {
                            message = message.Replace(
                                "%STATION_NAME%",
                                Localization.Get("station." + _mission.StationId + ".name")
                            );
                            message = message.Replace(
                                "%BENEFICIARY_NAME%",
                                Localization.Get("faction." + _mission.BeneficiaryFactionId + ".name")
                            );
                            message = message.Replace(
                                "%VICTIM_NAME%",
                                Localization.Get("faction." + _mission.VictimFactionId + ".name")
                            );
                        }

                        // Every fallback mission is presented with the same fixed character
                        // portrait and title, whatever its factions are.
                        UI.Chain<NarrativeTextScreen>()
                            .Invoke((v) => v.Configure(
                                Data.JanePortrait,
                                "ui.triggerdialog.jane",
                                message
                            ))
                            .Show(false)
                            .SetBackgroundColor(Colors.Transparent);
                    }
                }
            }


            // Waits for whichever dialog was queued above, including the second sinkhole dialog.
            // When nothing was queued, for example after a lost raid, the loop ends at once if no
            // NarrativeTextScreen is showing.
            while (UI.IsShowing<NarrativeTextScreen>())
            {
                yield return null;
            }

            UI.Drag.Pause(0.25f);

            // Copied into locals so the lambda below passes the values held now rather than
            // reading the fields when it runs; _shouldShowInventory is still read from the field.
            var merc = _mercenary;
            var mission = _mission;
            var beneficiarySnapshot = _beneficiarySnapshot;
            var victimSnapshot = _victimSnapshot;

            if (_mission != null)
            {
                // Story missions and failed objectives skip the statistic window
                if (_mission.IsStoryMission || !winConditionsPassed)
                {
                    // The inventory flag chooses between the after-raid inventory screen and going
                    // straight back to the space HUD.
                    if (_shouldShowInventory)
                    {
                        UI.Chain<AfterRaidScreen>()
                            .Invoke((v) => v.Configure(merc))
                            .HideAll()
                            .Show(true);
                    }
                    else
                    {
                        UI.Chain<SpaceHudScreen>().HideAll().Show(true);
                    }
                }
                else
                {
                    // A won, non-story mission is the only route to the statistic window, which
                    // receives both faction snapshots and the inventory flag.
                    UI.Chain<AfterRaidStatisticWindow>()
                        .Invoke((v) =>
                            v.Configure(merc, mission, beneficiarySnapshot, victimSnapshot, _shouldShowInventory))
                        .HideAll()
                        .Show(true);
                }
            }
            else
            {
                // With no mission the win check does not matter, and the HUD is shown.
                UI.Chain<SpaceHudScreen>().HideAll().Show(true);
            }
        }
    }
}
