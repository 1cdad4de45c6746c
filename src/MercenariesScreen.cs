/*
 * Builds the mercenary roster screen for the space phase, with one pooled panel per mercenary. On
 * every enable it first returns the old panels to the pool. It then runs the boss check, which can
 * show a tutorial message and remove the boss, and only after that builds the new panels. That
 * order means the panels reflect the roster as the check left it. An empty roster shows a
 * placeholder; otherwise every panel is registered for navigation and the first one is focused.
 * Clicking an icon on a panel hides this screen and opens the arsenal, class or augmentation
 * screen for that mercenary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class MercenariesScreen : MonoBehaviour
    {
        [SerializeField]
        private CommonButton _backButton;
        [SerializeField]
        private Transform _panelsRoot;
        [SerializeField]
        private Pool _panelsPool;
        [SerializeField]
        private GameObject _noAvailableMercsPanel;
        [SerializeField]
        private ScrollRect _scrollRect;

        /// <summary>
        /// Panels in the order they were built, which follows _mercenaries.Values.
        /// </summary>
        private readonly List<MercenaryPanel> _panels = new();
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly StoryTriggers _storyTriggers;
        [Inject] private readonly MagnumCargo _magnumCargo;
        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly MagnumProgression _magnumSpaceship;
        [Inject] private readonly Mercenaries _mercenaries;

        private void Awake()
        {
            _backButton.OnClick += BackButtonOnClick;
        }

        private void OnEnable()
        {
            ClearPanels();
            // Runs before the loop, so any change it makes to _mercenaries shows up in the panels
            // built below.
            CheckBossStatus();
            
            foreach (var mercenary in _mercenaries.Values)
            {
                var panelObj = _panelsPool.Take();
                var panel = panelObj.GetComponent<MercenaryPanel>();
                panel.transform.SetParent(_panelsRoot, false);
                // Puts each panel after those already placed, so the on-screen order matches
                // iteration order even for reused pool objects.
                panel.transform.SetAsLastSibling();
                _panels.Add(panel);
                // The profile record is looked up by the mercenary's ProfileId.
                panel.Initialize(_spaceTime, mercenary, Data.MercenaryProfiles.GetRecord(mercenary.ProfileId), MercenaryPanel.Mode.StateIconsSelectable);
                // Removed again in ClearPanels before the panel returns to the pool.
                panel.OnIconSelected += PanelOnIconSelected;
            }

            // The placeholder is shown only when no mercenary produced a panel.
            _noAvailableMercsPanel.SetActive(_panels.Count == 0);
            _scrollRect.normalizedPosition = Vector2.up;

            // Guards the _panels[0] access below, which needs at least one panel.
            if (_panels.Count > 0)
            {
                foreach (var panel in _panels)
                {
                    UI.Navigation.RegisterElement(panel);
                }
                UI.Navigation.Select(_panels[0].GetFocus);
            }
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back(true);
        }

        private void ClearPanels()
        {
            foreach (var panel in _panels)
            {
                panel.OnIconSelected -= PanelOnIconSelected;
                // The handler is detached first, so a pooled panel never calls into this screen
                // after reuse.
                _panelsPool.Put(panel.gameObject, false);
            }
            _panels.Clear();
        }

        private void PanelOnIconSelected(Mercenary merc, MercenaryPanel.IconSelected icon)
        {
            // Each handled icon hides this screen, configures the target screen with the chosen
            // mercenary, shows it and names this screen through Fallback. Icon values with no case
            // do nothing.
            switch (icon)
            {
                case MercenaryPanel.IconSelected.Backpack:
                    UI.Hide<MercenariesScreen>();
                    UI.Chain<ArsenalScreen>().Invoke(v =>
                    {
                        v.Configure(merc, false);
                    }).Show().Fallback<MercenariesScreen>();
                    break;
                case MercenaryPanel.IconSelected.Class:
                    UI.Hide<MercenariesScreen>();
                    UI.Chain<SelectClassScreen>().Invoke(v =>
                    {
                        v.Configure(merc);
                    }).Show().Fallback<MercenariesScreen>();
                    break;
                case MercenaryPanel.IconSelected.Implants:
                    UI.Hide<MercenariesScreen>();
                    UI.Chain<AugmentationScreen>().Invoke(v =>
                    {
                        v.Configure(merc);
                    }).Show().Fallback<MercenariesScreen>();
                    break;
            }
        }

        private void CheckBossStatus()
        {
            // Does nothing unless a boss is present among the mercenaries.
            if (MercenarySystem.IsBossExist(_mercenaries) == false)
            {
                return;
            }

            // The tutorial message is shown whenever a boss is present, whether or not it is then
            // deleted.
            TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.all_mercs_down", null, "ui.triggerdialog.jane");
            
            // The boss is removed only when others remain; a boss alone (count 1) stays, while a
            // boss plus two others (count 3) is deleted.
            if (_mercenaries.Values.Count > 1)
            {
                MercenarySystem.DeleteBoss(_mercenaries, _magnumCargo, _spaceTime);
            }
        }
    }
}
