/*
 * Lists mercenaries in pooled panels so the caller can pick one, filtered and checked by the
 * Filter passed to Configure. OnEnable first returns the previous panels to the pool and handles a
 * boss entry. It then builds one panel per eligible mercenary and shows a placeholder when none
 * qualify. A click either refuses the mercenary with an error sound, asks to cancel its training,
 * or passes the mercenary to the close callback.
 */
#define UNITY_ASSERTIONS
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class SelectMercenaryScreen : MonoBehaviour
    {
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private Transform _panelsRoot;
        [SerializeField] private Pool _panelsPool;
        [SerializeField] private GameObject _noAvailableMercsPanel;
        [SerializeField] private ScrollRect _scrollRect;
            
        /// <summary>
        /// None lists every mercenary. SelectTrainingTarget lists only those able to start
        /// training. SelectForMission lists all of them and checks their state on click.
        /// </summary>
        public enum Filter
        {
            None,
            SelectTrainingTarget,
            SelectForMission,
        }

        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly StoryTriggers _storyTriggers;
        [Inject] private readonly MagnumCargo _magnumCargo;
        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly MagnumProgression _magnumSpaceship;
        [Inject] private readonly Mercenaries _mercenaries;
        
        private List<MercenaryPanel> _panels = new List<MercenaryPanel>();
        private Filter _filter;
        private System.Action<Mercenary> _closeCallback;
        private Mercenary _selectedMercenary;
        /// <summary>
        /// Keeps the id across the cancel-training dialog, whose callback receives only the chosen
        /// option.
        /// </summary>
        private string _mercToSelectAfterDialog;

        public void Configure(Filter filter, System.Action<Mercenary> closeCallback)
        {
            _filter = filter;
            _closeCallback = closeCallback;
        }

        private void Awake()
        {
            _backButton.OnClick += BackButtonOnClick;
        }

        private void OnEnable()
        {
            // Panels are returned here rather than on disable, so the previous list stays in place
            // until the next showing.
            ClearPanels();
            CheckBossStatus();

            foreach (var merc in _mercenaries.Values)
            {
                // Training targets must be in state None, have a class, and pass the training check.
                if (_filter == Filter.SelectTrainingTarget && ((merc.State != MercenaryState.None ||  string.IsNullOrEmpty(merc.MercClassId))))
                {
                    continue;
                }

                if (_filter == Filter.SelectTrainingTarget && !MercenarySystem.CanTrainMercenary(_magnumSpaceship, merc))
                {
                    continue;
                }

                var panelInstance = _panelsPool.Take().GetComponent<MercenaryPanel>();
                panelInstance.transform.SetParent(_panelsRoot, false);
                panelInstance.transform.SetAsLastSibling();
                _panels.Add(panelInstance);
                panelInstance.Initialize(_spaceTime, merc, Data.MercenaryProfiles.GetRecord(merc.ProfileId),
                                         MercenaryPanel.Mode.PanelSelectable);
                panelInstance.OnSelected += PanelOnSelected;
            }
            
            // The placeholder appears only when no mercenary passed the filter.
            _noAvailableMercsPanel.SetActive(_panels.Count == 0);

            _scrollRect.normalizedPosition = Vector2.up;

            if (_panels.Count > 0)
            {
                foreach (var panel in _panels)
                {
                    UI.Navigation.RegisterElement(panel);
                }
                UI.Navigation.Select(_panels[0]);
            }
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back();
        }

        private void ClearPanels()
        {
            foreach (var mercPanel in _panels)
            {
                mercPanel.OnSelected -= PanelOnSelected;
                _panelsPool.Put(mercPanel.gameObject, false);
            }
            _panels.Clear();
        }

        /// <summary>
        /// Order matters: on a mission pick, a training mercenary is sent to the dialog before the
        /// general state check below can refuse it.
        /// </summary>
        private void PanelOnSelected(string mercId)
        {
            var merc = _mercenaries.Get(mercId);

            if (_filter == Filter.SelectForMission && merc.State == MercenaryState.Training)
            {
                _mercToSelectAfterDialog = mercId;
                UI.Chain<ConfirmDialogWindow>().Invoke(v =>
                {
                    v.Configure(ConfirmCancelTrainingDialog, "ui.dialog.confirm_canceltraining");
                }).Show();
                
                return;
            }
            
            // For a mission, any state other than None is refused with an error sound. For any
            // filter, a cloning member is refused the same way.
            if (_filter == Filter.SelectForMission && merc.State != MercenaryState.None)
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                return;
            }
            
            if (merc.State == MercenaryState.Cloning)
            {
                SoundController.Instance.PlayUiSound(SoundsStorage.Instance.EmptyAttack);
                return;
            }

            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick);
            _closeCallback?.Invoke(_mercenaries.Get(mercId));
            _selectedMercenary = null;
        }
        
        /// <summary>
        /// On Yes, the remembered mercenary's training is cancelled before the callback receives
        /// it. Any other option leaves it training and calls nothing.
        /// </summary>
        private void ConfirmCancelTrainingDialog(ConfirmDialogWindow.Option obj)
        {            
            if (obj == ConfirmDialogWindow.Option.Yes)
            {
                _selectedMercenary = _mercenaries.Get(_mercToSelectAfterDialog);
                MercenarySystem.CancelTraining(_selectedMercenary);
                _closeCallback?.Invoke(_selectedMercenary);
                _selectedMercenary = null;
            }
        }

        /// <summary>
        /// When a boss entry exists, the tutorial message is shown. The boss is deleted only if
        /// more than one entry remains; for example, a count of 3 deletes it while a count of 1
        /// keeps it.
        /// </summary>
        private void CheckBossStatus()
        {
            if (MercenarySystem.IsBossExist(_mercenaries))
            {
                TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.all_mercs_down",
                                                   null, "ui.triggerdialog.jane");
                
                if (_mercenaries.Values.Count > 1)
                {
                    MercenarySystem.DeleteBoss(_mercenaries, _magnumCargo, _spaceTime);
                }
            }
        }
    }
}
