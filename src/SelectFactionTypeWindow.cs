/*
 * Lets the player move one faction to a different alliance, chosen from pooled panels built by
 * Configure. The list holds every alliance record except the faction's current one and the record
 * with id "Hexarchy". Choosing a panel rewrites the faction's alliance and faction type. It then
 * rebuilds the cached faction relations and each station's consumable items, and finally raises
 * OnManualCloseWindow. Panel pooling, the caption with its proxy suffix and the scroll reset work
 * as in SelectFactionStrategyWindow.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class SelectFactionTypeWindow : MonoBehaviour, IProcessable
    {
        [SerializeField] private TextMeshProUGUI _factionName;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private Transform _panelsRoot;
        [SerializeField] private Pool _panelsPool;

        [Inject] private readonly MagnumProgression _magnumProgression;
        [Inject] private readonly FactionCachedData _factionsCachedData;
        [Inject] private readonly ItemsPrices _itemsPrices;
        [Inject] private readonly Stations _stations;
        [Inject] private readonly Factions _factions;
        private Faction _faction;
        public event Action OnManualCloseWindow = () => { };

        private List<SelectFactionTypePanel> _panels = new List<SelectFactionTypePanel>();

        public void Process(out bool interruptProcessing)
        {
            UI.Get<FactionsScreen>().Process(out interruptProcessing);
        }

        public void Configure(Faction faction)
        {
            _faction = faction;
            _factionName.text = Localization.Get($"faction.{faction.Id}.name").ColorFirstLetter(Colors.White);
            var proxy = _magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId;
            // When this faction is the one set as proxy on the ProxyCorpDepartment, a localized
            // proxy label is appended in parentheses after its name.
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
                oldPanel.OnClicked -= OnPanelClicked;
                _panelsPool.Put(oldPanel.gameObject);
            }

            _panels.Clear();
        }


        private SelectFactionTypePanel AddPanel()
        {
            var panel = _panelsPool.Take().GetComponent<SelectFactionTypePanel>();
            panel.transform.SetParent(_panelsRoot, false);
            // Moving each new panel to the end keeps the on-screen order the same as the order of
            // the alliance records.
            panel.transform.SetAsLastSibling();
            panel.OnClicked += OnPanelClicked;
            _panels.Add(panel);
            return panel;
        }


        private void InitPanels()
        {
            FreePanels();
            var alliances = Data.Alliances;

            

            foreach (var r in alliances.Records)
            {
                if (_faction.CurrentAlliance == r.Id)
                {
                    continue;
                }
                if (r.Id=="Hexarchy")
                    continue;
                AddPanel().Initialize(r);
            }
        }


        private void OnPanelClicked(SelectFactionTypePanel panel)
        {
            // The alliance is written first because the record lookup on the next line reads it
            // back from the faction.
            _faction.CurrentAlliance = panel.AllianceId;
            var alliance = Data.Alliances.GetRecord(_faction.CurrentAlliance);
            // The faction type is reset to the new alliance's default, so the type always matches
            // the alliance just chosen.
            _faction.FactionType = alliance.DefaultFactionType;
            // Relations are recached only after both fields have changed, so the cache sees the
            // new alliance and type. The stations are then refreshed one by one against the
            // updated factions.
            CacheSystem.CacheFactionRelations(_factionsCachedData, _factions);

            foreach (var station in _stations.Values)
            {
                StationSystem.RefreshConsumableItems(_itemsPrices, _magnumProgression, _factions, station);
            }

            OnManualCloseWindow();
        }
    }
}
