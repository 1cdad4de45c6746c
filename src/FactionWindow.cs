/*
 * Shows a faction's overview window: caption, portrait, strategy and type, five stat panels, a
 * subscription toggle, the missions where the faction is beneficiary or victim, and an optional
 * capture button. Configure stores the faction and rebuilds everything from the injected Stations,
 * Missions and Factions state. Most button clicks only raise events, so the owner can open the
 * description, technology, strategy or type windows. Mission panels and placeholder panels come
 * from two pools and go back before each rebuild. Awake records the missions block's original
 * position and height, and RefreshCaptureButton shifts the block relative to those values on every
 * enable.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class FactionWindow : MonoBehaviour, IProcessable
    {
        public event Action<string> OnFactionSubscribeStatusChanged = _ => { };
        public event Action<string> OnMissionClicked = _ => { };
        public event Action OnManualCloseWindow = () => { };
        public event Action OnShowTechnologyWindow = () => { };
        public event Action OnShowDescriptionWindow = () => { };
        public event Action OnShowSelectStrategyWindow = () => { };
        public event Action OnShowSelectFactionTypeWindow = () => { };

        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private PortraitView _portraitView;

        [SerializeField] private FactionTypeIcon _factionTypeIcon;
        [SerializeField] private FactionStatPanel _stationsStatPanel;
        [SerializeField] private FactionStatPanel _powerStatPanel;
        [SerializeField] private FactionStatPanel _techLevelStatPanel;
        [SerializeField] private FactionStatPanel _reputationStatPanel;
        [SerializeField] private FactionStatPanel _diplomacyStatPanel;

        [SerializeField] private CommonButton _closeButton;
        [SerializeField] private CommonButton _subscribeButton;
        [SerializeField] private CommonButton _infoButton;
        [SerializeField] private CommonButton _techButton;
        [SerializeField] private CommonButton _captureFactionButton;

        [SerializeField] private Transform _beneficiaryMissionsRoot;
        [SerializeField] private Transform _victimMissionsRoot;
        [SerializeField] private Pool _missionsPool;
        [SerializeField] private Pool _fakeMissionsPool;
        [SerializeField] private ScrollRect _missionsScrollRect;
        [SerializeField] private ResizableVerticalLayoutGroup[] _verticalLayoutGroups;
        [SerializeField] private RectTransform _missionsContent;
        [SerializeField] private RectTransform _missionsViewport;
        [SerializeField] private RectTransform _missionsBlock;
        [SubInject, SerializeField] private FactionStrategyPanel _factionStrategyPanel;

        [Inject] private readonly MagnumProgression _magnumProgression;
        [Inject] private readonly Factions _factions;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly Stations _stations;
        [Inject] private readonly SpaceTime _spaceTime;

        /// <summary>
        /// Real mission panels, kept so their Clicked handlers can be removed when they return to
        /// the pool.
        /// </summary>
        private List<FactionMissionPanel> _missionPanels = new List<FactionMissionPanel>();
        /// <summary>
        /// Placeholder objects used only to pad the two mission columns.
        /// </summary>
        private List<GameObject> _fakeMissionPanels = new List<GameObject>();
        private Faction _faction;

        /// <summary>
        /// Original height and local Y of the missions block, captured in Awake so each layout
        /// starts from them instead of adding offsets on top of earlier ones.
        /// </summary>
        private float _defaultMissionsHeight;
        private float _defaultMissionsY;

        public void Process(out bool interruptProcessing)
        {
            UI.Get<FactionsScreen>().Process(out interruptProcessing);
        }

        public void Configure(Faction faction)
        {
            _faction = faction;
            _missionsScrollRect.normalizedPosition = Vector2.up;
            _caption.text = FormatHelper.ColorFirstLetter(Localization.Get($"faction.{faction.Id}.name"), Colors.White);
            var proxyCorp = _magnumProgression.GetDepartment<ProxyCorpDepartment>();
            if (proxyCorp.ProxyFactionId == faction.Id)
            {
                _caption.text += " (" + Localization.Get("ui.label.magnum_proxy") + ")";
            }

            _portraitView.gameObject.SetActive(false);
            _portraitView.SetPortrait(faction.Portrait);
            _portraitView.gameObject.SetActive(true);

            _factionStrategyPanel.Initialize(faction);

            _factionTypeIcon.Initialize(faction, proxyCorp.ProxyFactionId == faction.Id);
            _stationsStatPanel.Initialize(faction);
            _powerStatPanel.Initialize(faction);
            _techLevelStatPanel.Initialize(faction);
            _reputationStatPanel.Initialize(faction);
            _diplomacyStatPanel.Initialize(faction);

            var stationCount = 0;

            // Stations are counted by owner id, since only the total is displayed.
            foreach (var station in _stations.Values)
            {
                if (station.OwnerFactionId != faction.Id)
                {
                    continue;
                }

                stationCount++;
            }

            _stationsStatPanel.ConfigureValue(stationCount.ToString());

            // Weekly deltas are floored before the prefix is applied, so -1.5 becomes -2 and 2.9
            // becomes 2.
            var powerWeeklyDelta = Mathf.FloorToInt(faction.PowerDelta.LastWeek);

            var powerDelta = FormatHelper.AddPlusPrefix(powerWeeklyDelta);
            _powerStatPanel.ConfigureValue(_faction.Power.ToString(), powerDelta);

            var techWeeklyDelta = Mathf.FloorToInt(faction.TechExpDelta.LastWeek);

            var techDelta = FormatHelper.AddPlusPrefix(techWeeklyDelta);
            _techLevelStatPanel.ConfigureValue(_faction.CurrentTechLevel.ToString(), techDelta);

            var reputation = Mathf.RoundToInt(faction.PlayerReputation);
            // The plus sign depends on the raw value, not the rounded one: 0.3 shows as +0, while
            // -2.6 shows as -3.
            _reputationStatPanel.ConfigureValue(faction.PlayerReputation > 0 ? $"+{reputation}" : reputation.ToString());

            _diplomacyStatPanel.ConfigureValue("-");

            Localization.ActualizeFontAndSize(_caption, TextContext.WindowCaption);

            // RefreshSubscribeStatus and the mission loop below read _faction, so it has to be
            // assigned first, as it is above.
            RefreshSubscribeStatus();
            // Returns the panels from any previous Configure before new ones are taken.
            FreePanels();

            var beneficiaryMissionsCount = 0;
            var victimMissionsCount = 0;

            foreach (var mission in _missions.Values)
            {
                // Because of the else, a mission that names the faction as both beneficiary and
                // victim is listed only under beneficiary.
                if (mission.BeneficiaryFactionId == faction.Id)
                {
                    beneficiaryMissionsCount++;
                    AddPanel(mission, _beneficiaryMissionsRoot);
                }
                else if (mission.VictimFactionId == faction.Id)
                {
                    victimMissionsCount++;
                    AddPanel(mission, _victimMissionsRoot);
                }
            }

            // Placeholders pad the columns to at least seven rows. With 2 beneficiary and 10
            // victim missions, this loop runs i from 2 to 9 and adds 8 placeholders, and the next
            // loop runs from 7 to 7 and adds none.
            for (int i = Mathf.Min(7, beneficiaryMissionsCount); i < Mathf.Max(7, victimMissionsCount); i++)
            {
                AddFakeMissionPanel(_beneficiaryMissionsRoot);
            }

            for (int i = Mathf.Min(7, victimMissionsCount); i < Mathf.Max(7, beneficiaryMissionsCount); i++)
            {
                AddFakeMissionPanel(_victimMissionsRoot);
            }

            // The content is never shorter than the viewport. Only when a column reaches seven
            // entries are the layout groups measured and the largest height used.
            var delta = _missionsViewport.sizeDelta.y;

            if (beneficiaryMissionsCount >= 7 || victimMissionsCount >= 7)
            { 
                foreach (var layoutGroup in _verticalLayoutGroups)
                {
                    delta = Mathf.Max(delta, layoutGroup.ManualCalculateContentSize());
                }
            }

            _missionsContent.sizeDelta = new Vector2(_missionsContent.sizeDelta.x, delta);

            // Set again after the content height changes, so the list starts at its top.
            _missionsScrollRect.normalizedPosition = Vector2.up;
        }

        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
            _subscribeButton.OnClick += SubscribeButtonOnClick;
            _infoButton.OnClick += ShowFullFactionDescription;
            _techButton.OnClick += TechButtonOnClick;
            _captureFactionButton.OnClick += CaptureFactionButtonOnClick;
            _factionStrategyPanel.OnClick += StrategyPanelOnClick;
            _factionTypeIcon.OnClick += FactionTypeOnClick;

            // Read once here, before RefreshCaptureButton first moves the block.
            _defaultMissionsHeight = _missionsBlock.sizeDelta.y;
            _defaultMissionsY = _missionsBlock.localPosition.y;
        }

        private void OnEnable()
        {
            // The capture button and the missions block layout are recalculated each time the
            // window is shown, using the _faction that Configure set beforehand.
            RefreshCaptureButton();
        }

        private void OnDisable()
        {
            // Because the faction is cleared here, Configure must be called again before the
            // window is reopened.
            _faction = null;
            _portraitView.gameObject.SetActive(false);
        }

        private void FreePanels()
        {
            foreach (var panel in _missionPanels)
            {
                panel.Clicked -= MissionPanelOnClicked;
                _missionsPool.Put(panel.gameObject);
            }

            _missionPanels.Clear();

            foreach (var panel in _fakeMissionPanels)
            {
                _fakeMissionsPool.Put(panel);
            }

            _fakeMissionPanels.Clear();
        }

        private void AddPanel(Mission mission, Transform root)
        {
            var panel = _missionsPool.Take().GetComponent<FactionMissionPanel>();
            // Passing true keeps the world position while reparenting; SetAsLastSibling then
            // appends the panel in mission iteration order.
            panel.transform.SetParent(root, true);
            panel.transform.SetAsLastSibling();
            panel.Clicked += MissionPanelOnClicked;
            panel.Initialize(_missions, _factions, _stations, _spaceTime, mission);
            _missionPanels.Add(panel);
        }

        private void AddFakeMissionPanel(Transform root)
        {
            var gameObject = _fakeMissionsPool.Take();
            gameObject.transform.SetParent(root, true);
            gameObject.transform.SetAsLastSibling();
            _fakeMissionPanels.Add(gameObject);
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            OnManualCloseWindow();
        }

        private void SubscribeButtonOnClick(CommonButton obj, int clickCount)
        {
            // Toggles membership: a subscribed faction is removed and any other is added. Then the
            // label, the HUD newsline and the questlines are refreshed, and listeners are told
            // which faction changed.
            if (_factions.SubscribedFactions.IndexOf(_faction.Id) != -1)
            {
                _factions.SubscribedFactions.Remove(_faction.Id);
            }
            else
            {
                _factions.SubscribedFactions.Add(_faction.Id);
            }

            RefreshSubscribeStatus();

            UI.Get<SpaceHudScreen>().Newsline.RefreshAllEvents();
            UI.Get<SpaceHudScreen>().Questlines.Refresh();

            OnFactionSubscribeStatusChanged(_faction.Id);
        }

        private void RefreshSubscribeStatus()
        {
            var proxyCorp = _magnumProgression.GetDepartment<ProxyCorpDepartment>();
            var isUnfollowing = _factions.SubscribedFactions.IndexOf(_faction.Id) != -1;
            // The proxy faction never shows a subscribe button. For other factions, the label
            // offers unsubscribe when the faction is already in the list.
            _subscribeButton.gameObject.SetActive(proxyCorp.ProxyFactionId != _faction.Id);
            _subscribeButton.ChangeLabel(isUnfollowing ? "ui.label.unsubscribe" : "ui.label.subscribe");
        }

        private void MissionPanelOnClicked(string obj)
        {
            OnMissionClicked(obj);
        }

        private void ShowFullFactionDescription(CommonButton obj, int clickCount)
        {
            OnShowDescriptionWindow();
        }

        private void TechButtonOnClick(CommonButton arg1, int arg2)
        {
            OnShowTechnologyWindow();
        }

        private void CaptureFactionButtonOnClick(CommonButton arg1, int arg2)
        {
            // After the capture mission is spawned, re-running Configure rebuilds the caption,
            // stats and mission columns from current state, and then the capture button is
            // evaluated again.
            _magnumProgression.GetDepartment<ProxyCorpDepartment>().SpawnFactionCaptureMission(_faction.Id);   
            Configure(_faction);
            RefreshCaptureButton();
        }

        private void StrategyPanelOnClick()
        {
            // Strategy selection opens only for the proxy faction; clicks for other factions do
            // nothing.
            if (_magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId == _faction.Id)
            {
                OnShowSelectStrategyWindow();
            }
        }
        
        private void FactionTypeOnClick()
        {
            // The type window also requires ProxyCompanyChangeType to be set.
            if (_magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId == _faction.Id &&  _magnumProgression.ProxyCompanyChangeType)
            {
                OnShowSelectFactionTypeWindow();
            }
        }

        private void RefreshCaptureButton()
        {
            var canCaptureFaction = false;

            var captureFactionButtonRect = _captureFactionButton.transform as RectTransform;
            var proxyCorp = _magnumProgression.GetDepartment<ProxyCorpDepartment>();

            // The button appears only when the department exists and it allows capturing this
            // faction.
            if (_magnumProgression.HasProxyCompanyDepartment && proxyCorp.CanCaptureFaction(_faction))
            {
                canCaptureFaction = true;
            }
            
            _captureFactionButton.gameObject.SetActive(canCaptureFaction);

            var missionsPos = _missionsBlock.localPosition;

            if (canCaptureFaction)
            {
                // The block moves up and shrinks by the button height plus 3. With a button 40
                // high, a default Y of -100 and a height of 500, the block gets Y -57 and height
                // 457.
                var buttonSize = 3f + captureFactionButtonRect.sizeDelta.y;
                missionsPos.y = _defaultMissionsY + buttonSize;
                _missionsBlock.localPosition = missionsPos;
                _missionsBlock.sizeDelta = new Vector2(_missionsBlock.sizeDelta.x, _defaultMissionsHeight - buttonSize);
            }
            else
            {
                missionsPos.y = _defaultMissionsY;
                _missionsBlock.localPosition = missionsPos;
                _missionsBlock.sizeDelta = new Vector2(_missionsBlock.sizeDelta.x, _defaultMissionsHeight);
            }

            // When the button is shown but the faction has no mission spots left, the button stays
            // visible but becomes non-interactive and shows the unavailable label.
            var hasNoMissionSpots = canCaptureFaction && !proxyCorp.HasSpotsForMission(_faction);

            _captureFactionButton.SetInteractable(!hasNoMissionSpots);

            if (hasNoMissionSpots)
            {
                _captureFactionButton.ChangeLabel("ui.label.capture_faction_unavailable");
            }
            else
            {
                _captureFactionButton.ChangeLabel("ui.label.capture_faction");
            }
        }
    }
}
