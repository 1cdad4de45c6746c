/*
 * Lets the player pick a new strategy for one faction from a scrolling list of pooled panels.
 * Configure stores the faction, builds the caption and rebuilds the list. The list has one panel
 * for each entry of the global proxy-company strategy list, skipping the faction's current
 * strategy. The window listens to a panel's click only while that panel is on the list. A click
 * forces the chosen strategy onto the stored faction and raises OnManualCloseWindow, so Configure
 * must run before any panel can be clicked.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class SelectFactionStrategyWindow : MonoBehaviour, IProcessable
    {
        [SerializeField] private TextMeshProUGUI _factionName;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private Transform _panelsRoot;
        [SerializeField] private Pool _panelsPool;

        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly MagnumProgression _magnumProgression;
        private Faction _faction;

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check even when nobody
        /// has subscribed.
        /// </summary>
        public event Action OnManualCloseWindow = () => { };

        private List<SelectStrategyPanel> _panels = new List<SelectStrategyPanel>();

        public void Process(out bool interruptProcessing)
        {
            // Hands processing to the factions screen, and its interrupt flag is passed straight
            // back to the caller.
            UI.Get<FactionsScreen>().Process(out interruptProcessing);
        }

        public void Configure(Faction faction)
        {
            _faction = faction;
            _factionName.text = Localization.Get($"faction.{faction.Id}.name").ColorFirstLetter(Colors.White);
            var proxy = _magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId;
            if (proxy == faction.Id)
            {
                _factionName.text += $" ({Localization.Get("ui.label.magnum_proxy")})";
            }

            Localization.ActualizeFontAndSize(_factionName, TextContext.WindowCaption);
            InitPanels();
        }

        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
        }

        private void OnEnable()
        {
            // Vector2.up is (0, 1), which scrolls the list back to its top each time the window is
            // shown.
            _scrollRect.normalizedPosition = Vector2.up;
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            OnManualCloseWindow();
        }

        private void FreePanels()
        {
            foreach (var oldPanel in _panels)
            {
                // Unsubscribing before the panel goes back to the pool matters because AddPanel
                // subscribes again when the panel is reused. Without it, one click would run
                // OnPanelClicked twice and apply the strategy twice.
                oldPanel.OnClicked -= OnPanelClicked;
                _panelsPool.Put(oldPanel.gameObject);
            }

            _panels.Clear();
        }


        private SelectStrategyPanel AddPanel()
        {
            var panel = _panelsPool.Take().GetComponent<SelectStrategyPanel>();
            panel.transform.SetParent(_panelsRoot, false);
            panel.transform.SetAsLastSibling();
            panel.OnClicked += OnPanelClicked;
            _panels.Add(panel);
            return panel;
        }


        private void InitPanels()
        {
            FreePanels();

            foreach (var strategyId in Data.Global.ProxyCompanyStrategiesList)
            {
                if(_faction.CurrentStrategy==strategyId)
                    continue;

                AddPanel().Initialize(strategyId);
            }
        }


        private void OnPanelClicked(SelectStrategyPanel panel)
        {
            QuestlineSystem.ForceApplyStrategy(_spaceTime, _faction, panel.StrategyId);
            OnManualCloseWindow();
        }
    }
}
