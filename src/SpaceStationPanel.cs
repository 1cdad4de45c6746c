/*
 * Drives a map button for a single station. Initialize stores the shared mission, faction and time
 * state, the station and a click callback. It then sets the localized name and applies the
 * starting status. Each frame, Update recomputes the station status and restyles the panel only
 * when that status changes. Select and Diselect forward highlighting to the inner CommonButton and
 * show or hide a station tooltip. Pointer hover shares that tooltip through the _showTooltip flag.
 * Initialize has to run before Update, Select or the hover handlers, because all of them read the
 * stored state.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SpaceStationPanel : Navigable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image _factionIcon;

        [SerializeField]
        private Image _notifiactionBorder;

        [SerializeField]
        private FactionVersusIcon _factionVersusIcon;

        [SerializeField]
        private TextMeshProUGUI _stationNameLabel;

        [SerializeField]
        private CommonButton _button;

        [SerializeField]
        private StationPanelVisualWrapper _visualWrapper;

        private Missions _missions;

        private Factions _factions;

        private SpaceTime _spaceTime;

        /// <summary>
        /// Tracks whether this panel currently has a tooltip open, so selection and hover neither
        /// rebuild it twice nor hide another panel's tooltip.
        /// </summary>
        private bool _showTooltip;

        private Action<Station> _onClicked;

        private Station _station;

        /// <summary>
        /// Holds the last status applied by RefreshStatus, which lets Update skip restyling when
        /// nothing changed.
        /// </summary>
        private StationStatus _prevStatus;

        public Station Station => _station;

        public override void Select()
        {
            // Interactability is forced on only around the Select call and then restored, so the
            // clickable state set by RefreshStatus survives selection.
            var prev = _button.IsInteractable;
            _button.SetInteractable(true);
            _button.Select();
            _button.SetInteractable(prev);

            // If hover already opened the tooltip, selection does not rebuild it.
            if (_showTooltip == false)
            {
                _showTooltip = true;
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildStationTooltip(_station,
                    StationSystem.GetStationStatus(_missions, _factions, _spaceTime, _station), _missions.Get(_station.Id));
            }
        }

        public override void Diselect()
        {
            var prev = _button.IsInteractable;
            _button.SetInteractable(true);
            _button.Diselect();
            _button.SetInteractable(prev);

            // The tooltip is hidden only if this panel opened it.
            if (_showTooltip)
            {
                _showTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
        }

        public override void EvaluateConfirm()
        {
            _button.EvaluateConfirm();
        }

        public void DoTutorialBlink()
        {
            _notifiactionBorder.gameObject.SetActive(true);
        }

        public void Initialize(Missions missions, Factions factions, SpaceTime spaceTime, Station station,
            Action<Station> onClicked)
        {
            _missions = missions;
            _factions = factions;
            _spaceTime = spaceTime;
            _station = station;
            _onClicked = onClicked;
            OnLangChanged();
            // Seeding _prevStatus here means the first Update does not repeat this refresh unless
            // the status has moved since.
            _prevStatus = StationSystem.GetStationStatus(missions, factions, spaceTime, _station);
            RefreshStatus(_prevStatus);
        }

        public void RefreshStatus(StationStatus status)
        {
            var stationFaction = Data.Factions.GetRecord(_station.OwnerFactionId).Descriptor;
            // Clicks are allowed for every status except these three.
            _button.SetInteractable(status != StationStatus.NotExists &&
                                    status != StationStatus.LockedAfterCapture &&
                                    status != StationStatus.NoReputationToVisit);
            var faction = _factions.Get(_station.OwnerFactionId);
            // Both icons are reset to their default visibility first, and the case branches below
            // then override them.
            _factionVersusIcon.gameObject.SetActive(false);
            _factionIcon.gameObject.SetActive(true);
            switch (status)
            {
                // Locked and low-reputation stations show the owner's icon tinted red with red
                // panel visuals, or hide the icon and log a warning if the faction has no small
                // icon.
                case StationStatus.LockedAfterCapture:
                case StationStatus.NoReputationToVisit:
                    if (stationFaction.SmallIcon == null)
                    {
                        Debug.LogWarning($"Couldn't find small icon for fraction {_station.OwnerFactionId}");
                        _factionIcon.gameObject.SetActive(false);
                    }
                    else
                    {
                        _factionIcon.sprite = stationFaction.SmallIcon;
                        UIHelper.SetNativeSizeX100(_factionIcon);
                        _factionIcon.color = Colors.Red;
                    }

                    _visualWrapper.MakeRed();
                    break;

                // During a mission the versus icon, built from the station's mission, replaces the
                // single faction icon.
                case StationStatus.Mission:
                    _factionVersusIcon.Initialize(_factions, _missions.Get(_station.Id));
                    _factionVersusIcon.gameObject.SetActive(true);
                    _factionIcon.gameObject.SetActive(false);
                    _visualWrapper.MakeMission();
                    break;

                case StationStatus.Peaceful:
                    // Reputation bands: above 25 gives light green, below the global trade minimum
                    // gives light red, and anything else gives green. For example, a reputation of
                    // 30 takes the light green branch before the trade check is reached.
                    if (faction.PlayerReputation > 25)
                    {
                        _visualWrapper.MakeLightGreen();
                    }
                    else if (faction.PlayerReputation < Data.Global.TradeMinReputationToExchange)
                    {
                        _visualWrapper.MakeLightRed();
                    }
                    else
                    {
                        _visualWrapper.MakeGreen();
                    }

                    if (stationFaction.SmallIcon == null)
                    {
                        Debug.LogWarning($"Couldn't find small icon for fraction {_station.OwnerFactionId}");
                        _factionIcon.gameObject.SetActive(false);
                    }
                    else
                    {
                        _factionIcon.sprite = faction.Record.Descriptor.SmallIcon;
                        UIHelper.SetNativeSizeX100(_factionIcon);
                        _factionIcon.color = Colors.GetFactionColorByReputation(faction.PlayerReputation);
                    }

                    break;

                // Any other status leaves the panel's visuals as they were, with only the button
                // state and default icon visibility updated.
                default:
                    break;
            }
        }

        public void OnLangChanged()
        {
            // The localization key is built from the station id.
            _stationNameLabel.text = Localization.Get("station." + _station.Id + ".shortname");
            Localization.ActualizeFontAndSize(_stationNameLabel);
        }

        public void OnTextSizeChanged()
        {
            Localization.ActualizeFontAndSize(_stationNameLabel);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _showTooltip = true;
            // Hover always rebuilds the tooltip with a freshly computed status and marks it as
            // owned by this panel.
            SingletonMonoBehaviour<TooltipFactory>.Instance.BuildStationTooltip(_station, StationSystem.GetStationStatus(_missions, _factions, _spaceTime, _station), _missions.Get(_station.Id));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The null check covers calls made during OnDisable, when the tooltip singleton may no
            // longer exist.
            if (SingletonMonoBehaviour<TooltipFactory>.Instance != null && _showTooltip)
            {
                _showTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
        }

        private void Awake()
        {
            _button.OnClick += ButtonOnClick;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Disabling closes any tooltip this panel opened and clears the tutorial highlight
            // that DoTutorialBlink turned on.
            OnPointerExit(null);
            _notifiactionBorder.gameObject.SetActive(false);
        }

        private void Update()
        {
            // The status is polled every frame because it depends on missions, factions and time
            // changing elsewhere.
            var status = StationSystem.GetStationStatus(_missions, _factions, _spaceTime, _station);
            if (status != _prevStatus)
            {
                _prevStatus = status;
                RefreshStatus(status);
            }
        }

        private void ButtonOnClick(CommonButton obj, int clickCount)
        {
            // The click count is ignored; every click reports the station to the callback.
            _onClicked.Invoke(_station);
        }
    }
}
