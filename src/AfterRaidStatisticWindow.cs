/*
 * Builds the after-mission summary: a caption naming the mission, labels for the beneficiary and
 * victim factions, a stat panel per changed value from each faction's snapshot, and the mission's
 * example reward items. Configure stores the mercenary, mission and inventory flag, then fills
 * labels, stats and rewards in that order, all of which read _mission. Stat panels come from
 * _itemPropertiesPool and are recorded in _usedPropertyPanels so that OnDisable can return them.
 * The proceed button leaves either to AfterRaidScreen, configured with the stored mercenary, or to
 * SpaceHudScreen, depending on the stored flag.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN;

[UIView(GameLoopGroup.Space, false, false)]
public class AfterRaidStatisticWindow : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _caption;

    [SerializeField]
    private TextMeshProUGUI _beneficiarLabel;

    [SerializeField]
    private TextMeshProUGUI _victimLabel;

    [SerializeField]
    private TextMeshProUGUI _rewardLabel;

    [SerializeField]
    private CommonButton _proceedButton;

    [SerializeField]
    private Pool _itemPropertiesPool;

    [SerializeField]
    private RectTransform _benificiaryContent;

    [SerializeField]
    private RectTransform _victimContent;

    [SerializeField]
    private RewardsGrid _rewardsGrid;

    /// <summary>
    /// Holds every panel that AddPanelToBlock has taken from the pool. OnDisable puts each one back
    /// and empties the list, so a later Configure starts with no panels left from the previous
    /// mission.
    /// </summary>
    private readonly List<TooltipProperty> _usedPropertyPanels = new();

    /// <summary>
    /// Faction registry, used for the victim faction lookup and for building the mission name.
    /// </summary>
    [Inject]
    private readonly Factions _factions;

    private Mercenary _mercenary;

    private Mission _mission;

    /// <summary>
    /// Set by Configure and read only when proceed is clicked, where it picks the next screen.
    /// </summary>
    private bool _shouldShowInventory;

    public void Configure(Mercenary mercenary, Mission mission, FactionStatsSnapshot beneficiarySnapshot,
        FactionStatsSnapshot victimSnapshot, bool shouldShowInventory)
    {
        // The fields must be assigned before the three setup calls below, because each of them
        // reads _mission.
        _mercenary = mercenary;
        _mission = mission;
        _shouldShowInventory = shouldShowInventory;
        SetupLabels();
        SetupFactionStats(beneficiarySnapshot, victimSnapshot);
        HandleRewards();
    }

    private void Awake()
    {
        // Subscribed once for the component's lifetime, so configuring again does not add a second
        // handler.
        _proceedButton.OnClick += OnProceedButtonClicked;
    }

    private void OnDisable()
    {
        // References to the configured data are dropped whenever the window is hidden.
        _mercenary = null;
        _mission = null;

        foreach (var panel in _usedPropertyPanels)
        {
            // Panels go back to the shared pool, so the content roots hold no stale panels on the
            // next show.
            _itemPropertiesPool.Put(panel.gameObject, true);
        }
        _usedPropertyPanels.Clear();
    }

    private void HandleRewards()
    {
        // The grid is cleared first so icons from an earlier configuration do not pile up;
        // EndItemIconsBlock is called after the last icon is added.
        _rewardsGrid.ClearItems();
        
        foreach (var item in _mission.RewardItemsExample)
        {
            _rewardsGrid.AddItemIcon(item);
        }        
        _rewardsGrid.EndItemIconsBlock();
    }

    private void SetupFactionStats(FactionStatsSnapshot beneficiarySnapshot, FactionStatsSnapshot victimSnapshot)
    {
        // Victim's current PlayerReputation drives the trade-break panel, shown only when it is
        // below zero and PlayerReputation minus the snapshot Reputation is at least zero. For
        // example, current -5 with snapshot -10 gives -5 - (-10) = 5, so the panel shows; current
        // -5 with snapshot -2 gives -3, so it does not.
        var victimFaction = _factions.Get(_mission.VictimFactionId);

        // Story missions skip the procedural record lookup, so they never get the station panel;
        // procedural missions show it only when their record has CapturesStationOnWin.
        if (_mission.IsStoryMission == false)
        {
            ProcMissionRecord procMission = Data.ProcMissions.Get(_mission.ProcMissionType);

            // Each call adds at most one panel, in call order, under its root. The text argument
            // is built even when the condition fails. Int Power shows when nonzero, while float
            // TechLevel and Reputation show when their absolute value is at least Mathf.Epsilon,
            // so a 0.0 change is hidden.
            InitializePanelIf(
                _benificiaryContent, 
                () => procMission.CapturesStationOnWin,
                ItemPropertyType.StationsCount,
                FormatHelper.WrapInColor(Localization.Get($"station.{_mission.StationId}.name"), Colors.White).ToUpper());
        }

        // power 
        InitializePanelIf(
            _benificiaryContent,
            () => beneficiarySnapshot.Power != 0,
            ItemPropertyType.Power,
            FormatHelper.FormatIntStringValue(beneficiarySnapshot.Power));

        // tech level
        InitializePanelIf(
            _benificiaryContent,
            () => Math.Abs(beneficiarySnapshot.TechLevel) >= Mathf.Epsilon,
            ItemPropertyType.Technology,
            FormatHelper.FormatFloatStringValue(beneficiarySnapshot.TechLevel));

        // reputation
        InitializePanelIf(
            _benificiaryContent,
            () => Math.Abs(beneficiarySnapshot.Reputation) >= Mathf.Epsilon,
            ItemPropertyType.Reputation,
            FormatHelper.FormatFloatStringValue(beneficiarySnapshot.Reputation));

        // trade break
        InitializePanelIf(
            _victimContent,
            () => victimFaction.PlayerReputation < 0f && victimFaction.PlayerReputation - victimSnapshot.Reputation >= 0f,
            ItemPropertyType.StationStatus,
            FormatHelper.WrapInColor(Localization.Get("ui.label.status_tradebreak"), Colors.LightRed));

        // power difference
        InitializePanelIf(
            _victimContent,
            () => victimSnapshot.Power != 0,
            ItemPropertyType.Power,
            FormatHelper.FormatIntStringValue(victimSnapshot.Power));

        // tech level difference
        InitializePanelIf(
            _victimContent,
            () => Math.Abs(victimSnapshot.TechLevel) >= Mathf.Epsilon,
            ItemPropertyType.Technology,
            FormatHelper.FormatFloatStringValue(victimSnapshot.TechLevel));

        // reputation difference
        InitializePanelIf(
            _victimContent,
            () => Math.Abs(victimSnapshot.Reputation) >= Mathf.Epsilon,
            ItemPropertyType.Reputation,
            FormatHelper.FormatFloatStringValue(victimSnapshot.Reputation));
    }

    /// <summary>
    /// Initializing of property panel if some condition passes.
    /// In other case ignoring of initializing.
    /// </summary>
    /// <param name="panelRoot">Root of panel that containes property.</param>
    /// <param name="condition">Condition in Func.</param>
    /// <param name="type">Type of property.</param>
    /// <param name="text">Property value.</param>
    private void InitializePanelIf(RectTransform panelRoot, Func<bool> condition, ItemPropertyType type, string text)
    {
        // The condition is evaluated once, synchronously, at the moment of the call.
        if (condition())
        {
            // Because AddPanelToBlock appends the panel as the last sibling, panels appear in the
            // order the conditions pass.
            var propertyPanel = AddPanelToBlock(panelRoot);
            propertyPanel.Initialize(type, text, TooltipProperty.ComprasionType.None, null);
        }
    }

    private void SetupLabels()
    {
        // The mission name is colored white inside the localized template, and then the first
        // letter of the whole caption is also colored white.
        string captionTemplate = Localization.Get("ui.caption.missionstatistic");
        string missionName = MissionSystem.GetMissionName(_factions, _mission);
        string caption = FormatHelper.SafeFormat(
            captionTemplate, FormatHelper.WrapInColor(missionName, Colors.White));

        _caption.text = FormatHelper.ColorFirstLetter(caption, Colors.White);
        // Faction names come from the "faction.{id}.name" localization key, are wrapped in green
        // and are upper-cased after wrapping.
        _beneficiarLabel.text = FormatHelper.SafeFormat(
            Localization.Get("ui.missionstatistic.beneficiar"),
            FormatHelper.WrapInColor(
                Localization.Get($"faction.{_mission.BeneficiaryFactionId}.name"), Colors.Green
                ).ToUpper()
            );
        _victimLabel.text = FormatHelper.SafeFormat(
            Localization.Get("ui.missionstatistic.victim"),
            FormatHelper.WrapInColor(
                Localization.Get($"faction.{_mission.VictimFactionId}.name"), Colors.Green
                ).ToUpper()
            );

        _rewardLabel.text = FormatHelper.SafeFormat(
            Localization.Get("ui.missionstatistic.reward"),
            FormatHelper.WrapInColor(Localization.Get("ui.caption.magnum"), Colors.White).ToUpper()
            );
        
        // Font and size are refreshed only after all four texts have been assigned.
        Localization.ActualizeFontAndSize(_beneficiarLabel);
        Localization.ActualizeFontAndSize(_victimLabel);
        Localization.ActualizeFontAndSize(_rewardLabel);
        Localization.ActualizeFontAndSize(_caption);
    }

    private TooltipProperty AddPanelToBlock(RectTransform rect)
    {
        // The pooled object must carry a TooltipProperty. The panel is recorded right away so
        // OnDisable can return it even if later steps change.
        var panel = _itemPropertiesPool.Take().GetComponent<TooltipProperty>();
        _usedPropertyPanels.Add(panel);
        panel.gameObject.SetActive(true);
        panel.SetNameColor(Colors.White);
        // SetParent with false keeps the panel's local layout values rather than its world
        // position.
        panel.transform.SetParent(rect, false);
        panel.transform.SetAsLastSibling();
        return panel;
    }

    private void OnProceedButtonClicked(CommonButton _, int __)
    {
        // The mercenary is copied into a local so the chained Configure still receives it if
        // hiding this window runs OnDisable and clears the field first.
        var mercenary = _mercenary;
        if (_shouldShowInventory)
        {
            UI
                .Chain<AfterRaidScreen>()
                .Invoke(v => v.Configure(mercenary))
                .HideAll()
                .Show();
            return;
        }
        
        UI
            .Chain<SpaceHudScreen>()
            .HideAll()
            .Show();
    }
}
