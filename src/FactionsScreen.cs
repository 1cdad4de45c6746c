/*
 * Space-mode screen with two tabbed lists: enabled factions ordered by power and tradeable
 * consumable items ordered by price. It also shows the player's lifetime statistics and opens
 * faction or trade detail windows beside the lists. OnEnable rebuilds both lists from pooled
 * panels every time the screen is shown. Selecting a panel records _selectedFaction or
 * _selectedItemId, hides any open detail window and shows the matching one attached to this
 * screen's group. The Back key and the windows' close events funnel into TryToHide, which steps
 * back one layer at a time, and the tabs get a Down navigation link to the top panel of whichever
 * list is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space, false, false)]
    public class FactionsScreen : MonoBehaviour, IProcessable
    {
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private Image _blueCheckmark;
        [SerializeField] private HintTooltipHandler _blueMarkTooltipHandler;
        
        [SerializeField] private TooltipProperty _missionsCompleted;
        [SerializeField] private TooltipProperty _humansKilled;
        [SerializeField] private TooltipProperty _quasimorphsKilled;
        [SerializeField] private TooltipProperty _quasimorphBaronsKilled;
        [SerializeField] private TooltipProperty _playerDeathsCounter;
        [SerializeField] private TooltipProperty _allyKilledCounter;
        [SerializeField] private TooltipProperty _chipUnlockedCounter;
        [SerializeField] private TooltipProperty _totalIncomeCounter;
        [SerializeField] private TooltipProperty _amputationGetCounter;
        [SerializeField] private TooltipProperty _amputationDoneCounter;
        [SerializeField] private TooltipProperty _cannibalismCounter;

        [SerializeField] private ScrollRect _factionListScroll;
        [SerializeField] private ScrollRect _tradeListScroll;
        
        [SerializeField] private Sprite _approvedMark;
        [SerializeField] private Sprite _unapprovedMark;

        [SerializeField] private Pool _factionPanelsPool;
        [SerializeField] private Pool _tradePanelsPool;

        [SerializeField] private Transform _factionPanelsRoot;
        [SerializeField] private Transform _tradePanelsRoot;
        
        /// <summary>
        /// OnEnable always selects _tabs[0], so this array must not be empty.
        /// </summary>
        [SerializeField] private FactionsScreenInfoTab[] _tabs;
        [SerializeField] [SubInject] private SpacemodeTimePanel _spacemodeTimePanel;
        [SerializeField] [SubInject] private SpaceStationsWindow _spaceStationsWindow;

        [Inject] private readonly Factions _factions;
        [Inject] private readonly Stations _stations;
        [Inject] private readonly Statistics _statistics;
        [Inject] private readonly ItemsPrices _itemsPrices;
        [Inject] private readonly TravelMetadata _travelMetadata;
        [Inject] private readonly MagnumProgression _magnumProgression;

        /// <summary>
        /// Kept across window switches so that the sub-windows, and the FactionWindow reopened
        /// after them, are all configured for the same faction. It is cleared on every enable.
        /// </summary>
        private Faction _selectedFaction; 
        private readonly List<FactionPanel> _factionsPanels = new List<FactionPanel>();

        private string _selectedItemId;
        private readonly List<TradeItemPanel> _tradeItemsPanels = new List<TradeItemPanel>();

        /// <summary>
        /// Scratch list used only while OnEnable builds trade panels, to skip item IDs that already
        /// have a panel. It is emptied both before and after that pass.
        /// </summary>
        private readonly List<string> _itemsCache = new List<string>();

        /// <summary>
        /// interruptProcessing reports whether this screen consumed the input. The Newsline hotkey,
        /// checked only in keyboard-and-mouse mode, closes the whole screen, while Back steps back
        /// only one layer through TryToHide.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            interruptProcessing = false;
            var input = SingletonMonoBehaviour<InputController>.Instance;
            if (input.Mode == InputController.InputMode.KeyboardAndMouse)
            {
                if (input.IsKeyDown("Newsline", "Hotkeys"))
                {
                    UI.BackToDefault();
                    interruptProcessing = true;
                    return;
                }
            }

            if (input.IsKeyDown("Back", "UI"))
            {
                TryToHide();
                interruptProcessing = true;
                return;
            }
        }

        /// <summary>
        /// Deselects every tab except the chosen one, closes detail windows and scrolls both lists
        /// to the top, where normalized y is 1. It then aims the tabs' Down navigation at the top
        /// panel of whichever list is now active. For trade that panel is the last list element,
        /// because OnEnable reverses the sorted order on screen.
        /// </summary>
        private void TabOnOnSelected(FactionsScreenInfoTab obj)
        {
            foreach (FactionsScreenInfoTab tab in _tabs)
            {
                if (!tab.Equals(obj))
                {
                    tab.Select(false);
                    HideAllWindows();
                    _factionListScroll.normalizedPosition = Vector2.up;
                    _tradeListScroll.normalizedPosition = Vector2.up;
                }
            }

            if (_factionListScroll.gameObject.activeInHierarchy)
            {
                RefreshTabsTransitions(_factionsPanels.Count > 0 ?_factionsPanels[0] : null);
            }
            else if (_tradeListScroll.gameObject.activeInHierarchy)
            {
                RefreshTabsTransitions(_tradeItemsPanels.Count > 0 ? _tradeItemsPanels[_tradeItemsPanels.Count - 1] : null);
            }
            else
            {
                RefreshTabsTransitions(null);
            }
            
        }

        private void Awake()
        {
            _backButton.OnClick += BackButtonOnClick;
            
            foreach (FactionsScreenInfoTab tab in _tabs)
            {
                tab.OnSelected += TabOnOnSelected;
            }
        }

        /// <summary>
        /// Both FactionWindow mission clicks and TradeWindow station clicks are routed to
        /// FactionWindowOnMissionClicked. The four faction sub-windows share OnManualCloseWindow,
        /// which returns to FactionWindow through TryToHide.
        /// </summary>
        private void Start()
        {
            UI.Get<FactionWindow>().OnFactionSubscribeStatusChanged += OnFactionSubscribeStatusChanged;
            UI.Get<FactionWindow>().OnManualCloseWindow += OnManualCloseFactionWindow;
            UI.Get<FactionWindow>().OnMissionClicked += FactionWindowOnMissionClicked;
            UI.Get<FactionWindow>().OnShowDescriptionWindow += FactionWindowOnShowDescriptionWindow;
            UI.Get<FactionWindow>().OnShowTechnologyWindow += FactionWindowOnShowTechnologyWindow;
            UI.Get<FactionWindow>().OnShowSelectStrategyWindow += FactionWindowOnShowSelectStrategyWindow;
            UI.Get<FactionWindow>().OnShowSelectFactionTypeWindow += FactionWindowOnShowSelectFactionTypeWindow;
            UI.Get<FactionDescriptionWindow>().OnManualCloseWindow += OnManualCloseWindow;
            UI.Get<FactionTechnologyWindow>().OnManualCloseWindow += OnManualCloseWindow;
            UI.Get<SelectFactionStrategyWindow>().OnManualCloseWindow += OnManualCloseWindow;
            UI.Get<SelectFactionTypeWindow>().OnManualCloseWindow += OnManualCloseWindow;
            UI.Get<TradeWindow>().OnManualCloseWindow += OnManualCloseTradeWindow;
            UI.Get<TradeWindow>().OnStationClicked += FactionWindowOnMissionClicked;
        }

        private void OnEnable()
        {
            // All tabs are cleared first so that only the first tab ends up selected. Any
            // selection left from a previous visit is also dropped.
            foreach (FactionsScreenInfoTab tab in _tabs)
            {
                tab.Select(false);
            }

            _selectedFaction = null;
            _selectedItemId = null;

            _tabs[0].Select(true);

            // The checkmark sprite and its tooltip tag both follow whether the supporter pack is
            // available.
            bool blueFramesEnables = SteamWrapper.SUPPORTER_PACK_AVAILABLE;
            _blueCheckmark.sprite = blueFramesEnables ? _approvedMark : _unapprovedMark;
            _blueMarkTooltipHandler.SetTag(blueFramesEnables ? "ui.label.bluemark_enabled" : "ui.label.bluemark_disabled");

            InitStatisticView();
            _spaceStationsWindow.Initialize(_travelMetadata.CurrentSpaceObject, true);
            _spaceStationsWindow.Show();
            

            // Panels from the previous showing go back to the pool. Unsubscribing first keeps a
            // reused panel from calling FactionPanelOnSelected more than once.
            foreach (FactionPanel panel in _factionsPanels)
            {
                panel.OnSelected -= FactionPanelOnSelected;
                _factionPanelsPool.Put(panel.gameObject, false);
            }
            _factionsPanels.Clear();
            
            // Highest power comes first, and disabled factions get no panel. The subscribed flag
            // is membership in SubscribedFactions, and the third flag marks the proxy department's
            // faction.
            IEnumerable<Faction> factions = _factions.Values.OrderByDescending(f => f.Power);
            ProxyCorpDepartment proxyDepartment = _magnumProgression.GetDepartment<ProxyCorpDepartment>();
            foreach (Faction faction in factions)
            {
                if (_factions.IsEnabledFaction(faction))
                {
                    FactionPanel newFactionPanel = _factionPanelsPool.Take().GetComponent<FactionPanel>();
                    newFactionPanel.transform.SetParent(_factionPanelsRoot.transform, false);
                    newFactionPanel.transform.SetAsLastSibling();
                    newFactionPanel.Initialize(faction, _factions.SubscribedFactions.IndexOf(faction.Id) != -1, proxyDepartment.ProxyFactionId == faction.Id);
                    newFactionPanel.OnSelected += FactionPanelOnSelected;
                    _factionsPanels.Add(newFactionPanel);
                }
            }
            

            foreach (TradeItemPanel panel in _tradeItemsPanels)
            {
                panel.OnSelected -= TradeItemPanelOnSelected;
                _tradePanelsPool.Put(panel.gameObject, false);
            }
            _tradeItemsPanels.Clear();
            _itemsCache.Clear();
            
            // One panel is made per distinct consumable item across all stations. A station's
            // AdditionalPurchaseItemId is skipped only for that station. Example: station A sells
            // x and y, with y as its additional item, and station B sells y; x gets a panel from
            // A, and y gets one from B.
            foreach (Station station in _stations.Values)
            {
                foreach (string itemId in station.ConsumableItems.Keys)
                {
                    if (!_itemsCache.Contains(itemId) && itemId != station.AdditionalPurchaseItemId)
                    {
                        TradeItemPanel tradeItemPanel = _tradePanelsPool.Take().GetComponent<TradeItemPanel>();
                        tradeItemPanel.transform.SetParent(_tradePanelsRoot.transform, false);
                        tradeItemPanel.transform.SetAsLastSibling();
                        tradeItemPanel.Initialize(_itemsPrices, itemId);
                        tradeItemPanel.OnSelected += TradeItemPanelOnSelected;
                        _tradeItemsPanels.Add(tradeItemPanel);
                        _itemsCache.Add(itemId);
                    }
                }
            }
            _itemsCache.Clear();
            // The list is sorted by ascending price, then each panel in turn is moved to the
            // front, which reverses the order on screen. Prices 10, 20, 30 end up displayed as 30,
            // 20, 10, so the most expensive item is on top and is the last list element.
            _tradeItemsPanels.Sort(ItemPriceComparison);
            foreach (TradeItemPanel panel in _tradeItemsPanels)
            {
                panel.transform.SetAsFirstSibling();
            }
            
            // Assumes at least one enabled faction. The top faction panel gets focus and becomes
            // the tabs' Down target.
            UI.Navigation.Select(_factionsPanels[0]);
            RefreshTabsTransitions(_factionsPanels[0]);
        }

        private void Update()
        {
            // The time panel is not self-updating and is driven once per frame from here.
            _spacemodeTimePanel.ProcessUpdate();
        }

        /// <summary>
        /// Checks open windows from the deepest layer outward and closes only the first one found.
        /// Closing a faction sub-window reopens FactionWindow for _selectedFaction. Closing
        /// FactionWindow or TradeWindow clears panel highlights and returns focus to the panel that
        /// opened it. With nothing open, the screen itself is left via BackToDefault.
        /// </summary>
        private void TryToHide()
        {
            if (UI.IsShowing<FactionDescriptionWindow>())
            {
                UI.Hide<FactionDescriptionWindow>();
                UI.Chain<FactionWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
            }
            else if (UI.IsShowing<FactionTechnologyWindow>())
            {
                UI.Hide<FactionTechnologyWindow>();
                UI.Chain<FactionWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
            }
            else if (UI.IsShowing<SelectFactionStrategyWindow>())
            {
                UI.Hide<SelectFactionStrategyWindow>();
                UI.Chain<FactionWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
            }
            else if (UI.IsShowing<SelectFactionTypeWindow>())
            {
                UI.Hide<SelectFactionTypeWindow>();
                UI.Chain<FactionWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
            }
            else if (UI.IsShowing<FactionWindow>())
            {
                UI.Hide<FactionWindow>();
                UnselectPanels();
                FocusSelectedFactionPanel();
            }
            else if (UI.IsShowing<TradeWindow>())
            {
                UI.Hide<TradeWindow>();
                UnselectPanels();
                FocusSelectedTradePanel();
            }
            else
            {
                UI.BackToDefault();
            }
        }
        
        /// <summary>
        /// Called before a new detail window opens and on tab switches, so at most one of these
        /// windows remains visible.
        /// </summary>
        private void HideAllWindows()
        {
            UI.Hide<FactionDescriptionWindow>();
            UI.Hide<FactionTechnologyWindow>();
            UI.Hide<SelectFactionStrategyWindow>();
            UI.Hide<SelectFactionTypeWindow>();
            UI.Hide<TradeWindow>();
            UI.Hide<FactionWindow>();
        }

        private void UnselectPanels()
        {
            foreach (FactionPanel panel in _factionsPanels)
            {
                panel.Unselect();
            }

            foreach (TradeItemPanel panel in _tradeItemsPanels)
            {
                panel.Unselect();
            }
        }
        
        /// <summary>
        /// Focus is restored only when a faction is selected and its panel is still in the list;
        /// otherwise focus stays where it was.
        /// </summary>
        private void FocusSelectedFactionPanel()
        {
            foreach (FactionPanel panel in _factionsPanels)
            {
                if (_selectedFaction != null && panel.FactionId == _selectedFaction.Id)
                {
                    UI.Navigation.Select(panel);
                    break;
                }
            }
        }

        /// <summary>
        /// If no panel's ItemId matches the recorded item, focus is left unchanged.
        /// </summary>
        private void FocusSelectedTradePanel()
        {
            foreach (TradeItemPanel panel in _tradeItemsPanels)
            {
                if (panel.ItemId == _selectedItemId)
                {
                    UI.Navigation.Select(panel);
                    break;
                }
            }
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.BackToDefault();
        }
        
        /// <summary>
        /// Re-initializes only the panel whose faction changed, recomputing its subscribed and
        /// proxy flags. The extra true argument is passed only on this refresh path.
        /// </summary>
        private void OnFactionSubscribeStatusChanged(string factionId)
        {
            ProxyCorpDepartment proxyDepartment = _magnumProgression.GetDepartment<ProxyCorpDepartment>();
            foreach (FactionPanel faction in _factionsPanels)
            {
                if (faction.FactionId == factionId)
                {
                    faction.Initialize(_factions.Get(factionId), _factions.SubscribedFactions.IndexOf(factionId) != -1, proxyDepartment.ProxyFactionId == factionId, true);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Unlike OnManualCloseWindow, closing FactionWindow or TradeWindow by hand clears panel
        /// highlights before stepping back.
        /// </summary>
        private void OnManualCloseFactionWindow()
        {
            UnselectPanels();
            TryToHide();
        }

        private void OnManualCloseTradeWindow()
        {
            UnselectPanels();
            TryToHide();
        }
        
        private void OnManualCloseWindow()
        {
            TryToHide();
        }

        /// <summary>
        /// Each sub-window replaces FactionWindow instead of stacking on it; TryToHide later
        /// reopens FactionWindow for the same faction.
        /// </summary>
        private void FactionWindowOnShowTechnologyWindow()
        {
            UI.Hide<FactionWindow>();
            UI.Chain<FactionTechnologyWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
        }
        
        private void FactionWindowOnShowSelectStrategyWindow()
        {
            UI.Hide<FactionWindow>();
            UI.Chain<SelectFactionStrategyWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
        }
        
        private void FactionWindowOnShowSelectFactionTypeWindow()
        {
            UI.Hide<FactionWindow>();
            UI.Chain<SelectFactionTypeWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
        }
        
        /// <summary>
        /// Shared by faction missions and trade station clicks. It hides all views, opens the
        /// starmap with SpaceHudScreen as the fallback and preselects the station's space object as
        /// the destination.
        /// </summary>
        private void FactionWindowOnMissionClicked(string stationId)
        {
            Station selectedStation = _stations.Get(stationId);

            UI.Chain<StarmapScreen>().HideAll().Show().Fallback<SpaceHudScreen>().Invoke(a => { a.SelectDestination(selectedStation.SpaceObjectId); });
        }
        
        private void FactionWindowOnShowDescriptionWindow()
        {
            UI.Hide<FactionWindow>();
            UI.Chain<FactionDescriptionWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
        }

        /// <summary>
        /// Selection is exclusive: every other panel is unselected. Only the clicked one updates
        /// _selectedFaction and reopens FactionWindow, after any detail or sub-window has been
        /// closed.
        /// </summary>
        private void FactionPanelOnSelected(FactionPanel obj)
        {
            foreach (FactionPanel panel in _factionsPanels)
            {
                if (panel == obj)
                {
                    _selectedFaction = _factions.Get(obj.FactionId);
                    HideAllWindows();
                    UI.Chain<FactionWindow>().Invoke(v => v.Configure(_selectedFaction)).Show().AttachToGroup<FactionsScreen>();
                }
                else
                {
                    panel.Unselect();
                }
            }
        }
        
        /// <summary>
        /// Same exclusive selection for trade panels. The TradeWindow is configured from the
        /// captured panel's ItemId, which equals the newly recorded _selectedItemId.
        /// </summary>
        private void TradeItemPanelOnSelected(TradeItemPanel obj)
        {
            foreach (TradeItemPanel panel in _tradeItemsPanels)
            {
                if (panel == obj)
                {
                    _selectedItemId = obj.ItemId;
                    HideAllWindows();
                    UI.Chain<TradeWindow>().Invoke(v => v.Configure(panel.ItemId)).Show().AttachToGroup<FactionsScreen>();
                }
                else
                {
                    panel.Unselect();
                }
            }
        }

        /// <summary>
        /// Orders by ascending price; equal prices fall back to descending ordinal item ID because
        /// the arguments to String.Compare are swapped. Example: two panels priced 5 with IDs "a"
        /// and "b" give Compare("b","a") &gt; 0, so "b" sorts before "a". After OnEnable's
        /// reversal, "a" shows above "b".
        /// </summary>
        private int ItemPriceComparison(TradeItemPanel x, TradeItemPanel y)
        {
            if (x.CurrentPrice == y.CurrentPrice)
            {
                return String.Compare(y.ItemId, x.ItemId, StringComparison.Ordinal);
            }
            if (x.CurrentPrice < y.CurrentPrice)
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Fills each stat row with its counter converted to a string. Received amputations are the
        /// sum of battle amputations and self-amputations.
        /// </summary>
        private void InitStatisticView()
        {
            _missionsCompleted.Initialize(ItemPropertyType.MissionsComplete, _statistics.GetStatistic(StatisticType.TotalMissionsComplete).ToString());
            _playerDeathsCounter.Initialize(ItemPropertyType.PlayerDeathStat, _statistics.GetStatistic(StatisticType.PlayerDeath).ToString());
            _humansKilled.Initialize(ItemPropertyType.HumansKilled, _statistics.GetKillStatistic(CreatureClass.Human).ToString());
            _quasimorphsKilled.Initialize(ItemPropertyType.QuasimorphKilled, _statistics.GetKillStatistic(CreatureClass.Quasimorph).ToString());
            _quasimorphBaronsKilled.Initialize(ItemPropertyType.QuasimorphBaronsKilled, _statistics.GetKillStatistic(CreatureClass.QuasimorphBaron).ToString());
            _allyKilledCounter.Initialize(ItemPropertyType.AllyKilledStat, _statistics.GetStatistic(StatisticType.AllyKill).ToString());
            _chipUnlockedCounter.Initialize(ItemPropertyType.ChipUnlockedStat, _statistics.GetStatistic(StatisticType.ChipUnlock).ToString());
            _totalIncomeCounter.Initialize(ItemPropertyType.TotalIncomeStat, _statistics.GetStatistic(StatisticType.TotalIncome).ToString());
            _amputationGetCounter.Initialize(ItemPropertyType.AmputationGetStat, _statistics.GetSumOfStatistics(StatisticType.AmputationBattleGet, StatisticType.AmputationSelf).ToString());
            _amputationDoneCounter.Initialize(ItemPropertyType.AmputationDoneStat, _statistics.GetStatistic(StatisticType.AmputationBattleDone).ToString());
            _cannibalismCounter.Initialize(ItemPropertyType.CannibalismStat, _statistics.GetStatistic(StatisticType.Cannibalism).ToString());
        }

        /// <summary>
        /// Replaces rather than appends: every tab's custom transitions are cleared, and a Down
        /// link is added only when a target exists. Passing null therefore leaves the tabs with no
        /// custom Down transition.
        /// </summary>
        private void RefreshTabsTransitions(Navigable bottom)
        {
            foreach (FactionsScreenInfoTab tab in _tabs)
            {
                tab.ClearCustomTransitions();
                if(bottom != null)
                    tab.AddCustomTransition(Direction.Down, bottom);
            }
        }
    }
}
