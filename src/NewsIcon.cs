/*
 * Displays one news event in the news strip as a small icon. Its background and symbol show
 * whether any faction involved is one the player subscribes to, and hover or navigation selection
 * shows a localized description as a tooltip. Initialize stores the event and the game services,
 * builds the tooltip text through OnLangChanged, and picks the symbol by news type. The text is
 * rebuilt whenever the language changes while the icon is active. Clicking or confirming sets the
 * game clock to normal speed unless the player is travelling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class NewsIcon : Navigable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// _bg switches between three sprites: yellow when subscribed, normal otherwise, and white
        /// while hovered or selected.
        /// </summary>
        [SerializeField] private Image _bg;
        [SerializeField] private Image _icon;

        [SerializeField] private Sprite _normalBg;
        [SerializeField] private Sprite _yellowBg;
        [SerializeField] private Sprite _whiteBg;

        /// <summary>
        /// Symbols for the non-mission news types, each in a plain and a yellow subscribed variant;
        /// mission news take their symbols from mission descriptors instead.
        /// </summary>
        [SerializeField] private Sprite _factionStrategySprite;
        [SerializeField] private Sprite _factionStrategyYellowSprite;
        [SerializeField] private Sprite _factionDestroyedSprite;
        [SerializeField] private Sprite _factionDestroyedYellowSprite;
        [SerializeField] private Sprite _statisticsSprite;
        [SerializeField] private Sprite _statisticsYellowSprite;

        /// <summary>
        /// Set by Initialize; it picks the yellow variants and the background that OnPointerExit
        /// restores.
        /// </summary>
        private bool _isSubscribed;
        /// <summary>
        /// Built by OnLangChanged rather than on each hover, because it needs several localization
        /// lookups and replacements.
        /// </summary>
        private string _tooltipText;
        /// <summary>
        /// True while this icon holds the shared simple-text tooltip open.
        /// </summary>
        private bool _showedTooltip;
        private List<string> _subscribedFactions;
        private SpaceTime _spaceTime;
        private TravelMetadata _travelMetadata;
        private Stations _stations;
        /// <summary>
        /// Public so Newsline can match icons to events and clear it before returning an icon to
        /// its pool; a null value makes OnLangChanged skip the rebuild.
        /// </summary>
        public NewsEvent NewsEvent { get; set; }

        public override void Select()
        {
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
        }

        /// <summary>
        /// Navigation confirm does the same as a click, except that it plays no click sound.
        /// </summary>
        public override void EvaluateConfirm()
        {
            if (!_travelMetadata.IsInTravel)
            {
                _spaceTime.TimeScale = TimeScale.X1;
            }
        }

        /// <summary>
        /// Newsline calls this again on existing icons to refresh subscription state. The fields
        /// must be assigned before OnLangChanged runs, because it reads the event, the stations and
        /// the subscribed list.
        /// </summary>
        public void Initialize(SpaceTime spaceTime, TravelMetadata travelMetadata, NewsEvent newsEvent, Stations stations,
            bool isSubscribed, List<string> subscribedFactions)
        {
            NewsEvent = newsEvent;
            _stations = stations;
            _spaceTime = spaceTime;
            _travelMetadata = travelMetadata;
            _isSubscribed = isSubscribed;
            _subscribedFactions = subscribedFactions;
            // This is the resting background; OnPointerExit restores the same choice later.
            _bg.sprite = _isSubscribed ? _yellowBg : _normalBg;

            // Builds the tooltip text now, so the tooltip is ready on the first hover even if the
            // language never changes.
            OnLangChanged();

            // Mission news share one symbol per mission type, whether they report a start, a
            // success or a failure, read from that ProceduralMissionType's descriptor. For
            // example, EspionageEndFail uses the Espionage descriptor's subscribed or unsubscribed
            // sprite. A news type with no case here keeps the previous sprite.
            switch (newsEvent.NewsType)
            {
                case NewsType.ConquestStart:
                case NewsType.ConquestEndGood:
                case NewsType.ConquestEndFail:
                    var missionDescriptor =
                        ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.RaiderCapture)
                            .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor.NewsSubscribedSprite
                        : missionDescriptor.NewsUnsubscribedSprite;
                    break;
                case NewsType.EliminationStart:
                case NewsType.EliminationEndGood:
                case NewsType.EliminationEndFail:
                    var missionDescriptor1 =
                        ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Elimination)
                            .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor1.NewsSubscribedSprite
                        : missionDescriptor1.NewsUnsubscribedSprite;
                    break;
                case NewsType.EspionageStart:
                case NewsType.EspionageEndGood:
                case NewsType.EspionageEndFail:
                    var missionDescriptor2 =
                        ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Espionage)
                            .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor2.NewsSubscribedSprite
                        : missionDescriptor2.NewsUnsubscribedSprite;
                    break;
                case NewsType.SabotageStart:
                case NewsType.SabotageEndGood:
                case NewsType.SabotageEndFail:
                    var missionDescriptor3 =
                        ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Sabotage)
                            .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor3.NewsSubscribedSprite
                        : missionDescriptor3.NewsUnsubscribedSprite;
                    break;
                case NewsType.DefenseStart:
                case NewsType.DefenseEndGood:
                case NewsType.DefenseEndFail:
                    var missionDescriptor4 =
                        ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Defense)
                            .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor4.NewsSubscribedSprite
                        : missionDescriptor4.NewsUnsubscribedSprite;
                    break;
                case NewsType.RitualStart:
                case NewsType.RitualEndGood:
                case NewsType.RitualEndFail:
                    var missionDescriptor5 = ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Ritual)
                        .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor5.NewsSubscribedSprite
                        : missionDescriptor5.NewsUnsubscribedSprite;
                    break;
                case NewsType.RobberyStart:
                case NewsType.RobberyEndGood:
                case NewsType.RobberyEndFail:
                    var missionDescriptor6 = ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Robbery)
                        .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor6.NewsSubscribedSprite
                        : missionDescriptor6.NewsUnsubscribedSprite;
                    break;
                case NewsType.InfiltrationStart:
                case NewsType.InfiltrationEndGood:
                case NewsType.InfiltrationEndFail:
                    var missionDescriptor7 =
                        ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Infiltration)
                            .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor7.NewsSubscribedSprite
                        : missionDescriptor7.NewsUnsubscribedSprite;
                    break;
                case NewsType.ControlStart:
                case NewsType.ControlEndGood:
                case NewsType.ControlEndFail:
                    var missionDescriptor8 = ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Control)
                        .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor8.NewsSubscribedSprite
                        : missionDescriptor8.NewsUnsubscribedSprite;
                    break;
                case NewsType.EscortStart:
                case NewsType.EscortEndGood:
                case NewsType.EscortEndFail:
                    var missionDescriptor9 = ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Escort)
                        .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor9.NewsSubscribedSprite
                        : missionDescriptor9.NewsUnsubscribedSprite;
                    break;
                case NewsType.CounterattackStart:
                case NewsType.CounterattackEndGood:
                case NewsType.CounterattackEndFail:
                    var missionDescriptor10 =
                        ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Counterattack)
                            .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor10.NewsSubscribedSprite
                        : missionDescriptor10.NewsUnsubscribedSprite;
                    break;
                case NewsType.SecurityStart:
                case NewsType.SecurityEndGood:
                case NewsType.SecurityEndFail:
                    var missionDescriptor11 = ((ProcMissionDescriptor) Data.ProcMissions.Get(ProceduralMissionType.Security)
                        .ContentDescriptor);
                    _icon.sprite = _isSubscribed
                        ? missionDescriptor11.NewsSubscribedSprite
                        : missionDescriptor11.NewsUnsubscribedSprite;
                    break;
                // The remaining types use this component's serialized sprites.
                case NewsType.FactionStatusChange:
                    _icon.sprite = _isSubscribed ? _factionStrategyYellowSprite : _factionStrategySprite;
                    break;
                case NewsType.StatisticsPower:
                case NewsType.StatisticsTech:
                    _icon.sprite = _isSubscribed ? _statisticsYellowSprite : _statisticsSprite;
                    break;
                case NewsType.FactionDestroyed:
                    _icon.sprite = _isSubscribed ? _factionDestroyedYellowSprite : _factionDestroyedSprite;
                    break;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The white background marks hover or navigation focus regardless of subscription.
            _bg.sprite = _whiteBg;

            // The guard stops repeated enter calls, such as Select after a pointer hover, from
            // opening the tooltip twice.
            if (!_showedTooltip)
            {
                _showedTooltip = true;
                TooltipFactory.Instance.ShowSimpleTextTooltip(_tooltipText);
                // The colour is set after the tooltip has been opened with this icon's text.
                TooltipFactory.Instance.SetSimpleTextTooltipColor(Colors.AltGreen);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Restores the resting background chosen in Initialize.
            _bg.sprite = _isSubscribed ? _yellowBg : _normalBg;

            if (_showedTooltip)
            {
                _showedTooltip = false;
                TooltipFactory.Instance.HideSimpleTextTooltip();
            }
        }

        /// <summary>
        /// Subscribing in Awake and unsubscribing in OnDestroy keeps the handler attached for the
        /// object's whole life, including while it sits inactive.
        /// </summary>
        private void Awake()
        {
            Localization.Instance.OnLangChanged += OnLangChanged;
        }

        private void OnDestroy()
        {
            Localization.Instance.OnLangChanged -= OnLangChanged;
        }

        private void OnLangChanged()
        {
            // Skips icons with no event and inactive objects; such an icon keeps its old text
            // until Initialize runs again.
            if (NewsEvent == null || !gameObject.activeSelf)
            {
                return;
            }

            // The localization key ends in the news type's enum name, for example
            // ui.newsline.RitualStart. Its text holds the placeholders replaced below.
            _tooltipText = FormatHelper.ConvertBrToNewLine(Localization.Get(
                $"ui.newsline.{NewsEvent.NewsType}"));

            switch (NewsEvent.NewsType)
            {
                case NewsType.ConquestStart:
                case NewsType.ConquestEndGood:
                case NewsType.ConquestEndFail:
                case NewsType.EliminationStart:
                case NewsType.EliminationEndGood:
                case NewsType.EliminationEndFail:
                case NewsType.EspionageStart:
                case NewsType.EspionageEndGood:
                case NewsType.EspionageEndFail:
                case NewsType.SabotageStart:
                case NewsType.SabotageEndGood:
                case NewsType.SabotageEndFail:
                case NewsType.DefenseStart:
                case NewsType.DefenseEndGood:
                case NewsType.DefenseEndFail:
                case NewsType.RitualStart:
                case NewsType.RitualEndGood:
                case NewsType.RitualEndFail:
                case NewsType.RobberyStart:
                case NewsType.RobberyEndGood:
                case NewsType.RobberyEndFail:
                case NewsType.InfiltrationStart:
                case NewsType.InfiltrationEndGood:
                case NewsType.InfiltrationEndFail:
                case NewsType.ControlStart:
                case NewsType.ControlEndGood:
                case NewsType.ControlEndFail:
                case NewsType.EscortStart:
                case NewsType.EscortEndGood:
                case NewsType.EscortEndFail:
                case NewsType.CounterattackStart:
                case NewsType.CounterattackEndGood:
                case NewsType.CounterattackEndFail:
                case NewsType.SecurityStart:
                case NewsType.SecurityEndGood:
                case NewsType.SecurityEndFail:
                    // For mission news, Parameters[0] is a station id and Factions holds at least
                    // two ids: Factions[0] fills the beneficiary placeholder and Factions[1] fills
                    // the victim placeholder. Station and space object names are coloured green
                    // here. A faction name turns yellow when it appears in the subscribed list and
                    // green otherwise.
                    _tooltipText = _tooltipText.Replace("%STATION_NAME%",
                        FormatHelper.WrapInColor(
                            Localization.Get($"station.{NewsEvent.Parameters[0]}.name"), Colors.Green));
                    // The space object is found through the station record, so Stations must know
                    // the station id.
                    var stationId = _stations.Get(NewsEvent.Parameters[0]).SpaceObjectId;
                    _tooltipText = _tooltipText.Replace("%SPACEOBJECT_NAME%",
                        FormatHelper.WrapInColor(
                            Localization.Get($"spaceobject.{stationId}.name"), Colors.Green));
                    _tooltipText = _tooltipText.Replace("%BENEFICIARY_NAME%",
                        FormatHelper.WrapInColor(
                            Localization.Get($"faction.{NewsEvent.Factions[0]}.name"),
                            _subscribedFactions.IndexOf(NewsEvent.Factions[0]) == -1 ? Colors.Green : Colors.Yellow));
                    _tooltipText = _tooltipText.Replace("%VICTIM_NAME%",
                        FormatHelper.WrapInColor(Localization.Get($"faction.{NewsEvent.Factions[1]}.name"),
                            _subscribedFactions.IndexOf(NewsEvent.Factions[1]) == -1 ? Colors.Green : Colors.Yellow));
                    break;
                case NewsType.FactionStatusChange:
                    // Parameters[0] identifies a strategy that FormatHelper.GetStrategyName turns
                    // into a name. It is passed as the format argument after the beneficiary
                    // placeholder has been replaced.
                    var strategiText =
                        FormatHelper.WrapInColor(FormatHelper.GetStrategyName(NewsEvent.Parameters[0]), Colors.Green);
                    _tooltipText = _tooltipText.Replace("%BENEFICIARY_NAME%",
                        FormatHelper.WrapInColor(
                            Localization.Get($"faction.{NewsEvent.Factions[0]}.name"),
                            _subscribedFactions.IndexOf(NewsEvent.Factions[0]) == -1 ? Colors.Green : Colors.Yellow));
                    _tooltipText = FormatHelper.SafeFormat(_tooltipText, strategiText);
                    break;
                case NewsType.StatisticsPower:
                case NewsType.StatisticsTech:
                    _tooltipText = _tooltipText.Replace("%BENEFICIARY_NAME%",
                        FormatHelper.WrapInColor(Localization.Get($"faction.{NewsEvent.Factions[0]}.name"),
                            _subscribedFactions.IndexOf(NewsEvent.Factions[0]) == -1 ? Colors.Green : Colors.Yellow));
                    // For statistics news, the raw Parameters[0] value is coloured green and
                    // inserted as the format argument.
                    _tooltipText = FormatHelper.SafeFormat(_tooltipText,
                        FormatHelper.WrapInColor(NewsEvent.Parameters[0], Colors.Green));
                    break;
                case NewsType.FactionDestroyed:
                    // The destroyed faction is the only one involved, so it sits in Factions[0]
                    // and is coloured green without the subscription check.
                    _tooltipText = _tooltipText.Replace("%VICTIM_NAME%",
                        FormatHelper.WrapInColor(
                            Localization.Get($"faction.{NewsEvent.Factions[0]}.name"), Colors.Green));
                    break;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // The tooltip is shared, so this hides it only if this icon showed it. Resetting the
            // flag lets the next enter show it again after the icon is re-enabled.
            if (_showedTooltip)
            {
                TooltipFactory.Instance.HideSimpleTextTooltip();
            }

            _showedTooltip = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // While travelling, clicks do nothing at all, not even the click sound.
            if (_travelMetadata.IsInTravel)
            {
                return;
            }

            // Sets the clock to X1 whatever speed it had before.
            _spaceTime.TimeScale = TimeScale.X1;
            SoundController.Instance.PlayUiSound(SoundsStorage.Instance.ButtonClick, false, 0f);
        }
    }
}
