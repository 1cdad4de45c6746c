/*
 * Pause menu shown over either a dungeon run or space mode. OnEnable picks the mode by checking
 * whether a DungeonGameMode instance exists, and that mode drives the abort button's visibility
 * and label and, in Update, whether the main-menu button can be pressed. The settings, help and
 * bug-report buttons switch to their screens with EscScreen set as the fallback. Quitting and
 * aborting are not carried out here; they are raised as ExitToMainMenu and AbortMission for
 * listeners. AbortMission carries true when leaving a station visit and false when abandoning a
 * mission.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None, false, false)]
    public class EscScreen : MonoBehaviour
    {
        public enum Mode
        {
            Ingame,
            Spacemode
        }
        
        [SerializeField] private CommonButton _resumeGameBtn;
        [SerializeField] private CommonButton _helpBtn;
        [SerializeField] private CommonButton _settingsBtn;
        [SerializeField] private CommonButton _bugReportBtn;
        [SerializeField] private CommonButton _toMainMenuBtn;
        [SerializeField] private CommonButton _abortMissionBtn;

        /// <summary>
        /// Recomputed on every enable, so it reflects the game mode at the moment the menu opens
        /// rather than when the component was created.
        /// </summary>
        private Mode _mode;
        
        /// <summary>
        /// The empty default handlers let the screen raise these events without a null check, even
        /// when nothing has subscribed.
        /// </summary>
        public event Action ExitToMainMenu = () => { };
        public event Action<bool> AbortMission = a => { };

        private void Awake()
        {
            _resumeGameBtn.OnClick += ResumeGameBtnOnOnClick;
            _settingsBtn.OnClick += SettingsBtnOnOnClick;
            _helpBtn.OnClick += HelpBtnOnClick;
            _toMainMenuBtn.OnClick += ToMainMenuBtnOnOnClick;
            _bugReportBtn.OnClick += BugReportBtnOnClick; 
            _abortMissionBtn.OnClick += AbortMissionBtnOnClick;
        }

        private void OnEnable()
        {
            // A missing dungeon game mode is taken to mean space mode; no SpaceGameMode check is
            // made here.
            _mode = SingletonMonoBehaviour<DungeonGameMode>.Instance == null ? Mode.Spacemode : Mode.Ingame;
            if (_mode == Mode.Ingame)
            {
                var game = SingletonMonoBehaviour<DungeonGameMode>.Instance;
                
                // First<T>() gives null when no dungeon scenario is present, which is treated the
                // same as one that does not lock evacuation.
                var scenario = game.Scenarios.First<BaseDungeonScenario>();
                if (scenario == null || !scenario.LockEvacuation)
                {
                    _abortMissionBtn.gameObject.SetActive(true);
                    // During a station visit the same button is relabelled as leaving the station
                    // instead of aborting the mission.
                    _abortMissionBtn.ChangeLabel(game.RaidMetadata.StationVisit ? "ui.caption.leavestation" : "ui.main.abortmission");
                }
                else
                {
                    _abortMissionBtn.gameObject.SetActive(false);
                }                
            }
            else
            {
                _abortMissionBtn.gameObject.SetActive(false);
            }
            _toMainMenuBtn.ChangeLabel("ui.escscreen.quitandsave");

            // Focus starts on Resume so keyboard or controller navigation has a selection as soon
            // as the menu opens.
            UI.Navigation.Select(_resumeGameBtn);
        }

        private void Update()
        {
            // Quitting to the main menu is blocked while travelling. If the space mode instance is
            // missing, Update returns early and the button keeps whatever state it last had.
            if (_mode == Mode.Spacemode)
            {
                var spaceMode = SingletonMonoBehaviour<SpaceGameMode>.Instance;
                if (spaceMode == null)
                {
                    return;
                }
                _toMainMenuBtn.SetInteractable(!spaceMode.TravelMetadata.IsInTravel);
            }
            else
            {
                _toMainMenuBtn.SetInteractable(true);
            }
        }
        
        private void ResumeGameBtnOnOnClick(CommonButton obj, int clickCount)
        {
            UI.BackToDefault();
        }

        private void SettingsBtnOnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<GameSettingsScreen>().HideAll().Show().Fallback<EscScreen>();
        }

        private void HelpBtnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<HelpScreen>().HideAll().Show().Fallback<EscScreen>();
        }

        private void BugReportBtnOnClick(CommonButton obj, int clickCount)
        {
            UI.Chain<BugReportScreen>().HideAll().Show().Fallback<EscScreen>();
        }
        private void ToMainMenuBtnOnOnClick(CommonButton obj, int clickCount)
        {
            UI.Hide<EscScreen>();
            ExitToMainMenu();
        }

        private void AbortMissionBtnOnClick(CommonButton obj, int clickCount)
        {
            var game = SingletonMonoBehaviour<DungeonGameMode>.Instance;
            // A station visit with nothing lying on the floor is left at once. Otherwise the
            // player is asked to confirm, and only a Yes answer leaves.
            if (game.RaidMetadata.StationVisit)
            {
                if (!game.ItemsOnFloor.HasAnyItemOnFloor())
                {
                    LeaveStation();
                }
                else
                {
                    UI.Chain<ConfirmDialogWindow>().Invoke(v =>
                    {
                        v.Configure((option) =>
                        {
                            if (option == ConfirmDialogWindow.Option.Yes)
                            {
                                LeaveStation();
                            }
                        }, "ui.dialog.station_leave_confirm");
                        
                    }).Show();
                }
            }
            else
            {
                // Outside a station visit, every abort goes through the exit confirmation and then
                // raises AbortMission(false).
                UI.Chain<ConfirmDialogWindow>().Invoke(v =>
                {
                    v.Configure((option) =>
                    {
                        if (option == ConfirmDialogWindow.Option.Yes)
                        {
                            LeaveStation(false);
                        }
                    }, "ui.dialog.exit_desc");
                    
                }).Show();
            }
        }

        /// <summary>
        /// The menu is hidden before AbortMission is raised, so it is already closed when listeners
        /// run. The default of true marks a station leave.
        /// </summary>
        private void LeaveStation(bool obj = true)
        {
            UI.Hide<EscScreen>();
            AbortMission(obj);
        }
    }
}
