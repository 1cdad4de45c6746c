/*
 * A row for one trading station. Initialize stores the game state objects and the station, fills
 * in the localized station and space object names, and colours the faction icon by player
 * reputation. Hovering or navigation selection builds a station tooltip from the current status
 * and mission. Leaving, deselecting or disabling hides it. Clicking or confirming raises Clicked
 * with the station id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TradeStationPanel : Navigable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI _stationName;
        [SerializeField] private TextMeshProUGUI _spaceObjectName;
        [SerializeField] private Image _icon;
        [SerializeField] private CommonHover _commonHover;
        
        private Missions _missions;
        private Factions _factions;
        private SpaceTime _spaceTime;
        private Station _station;
        
        /// <summary>
        /// Guards against building the tooltip twice, or hiding one this panel did not show.
        /// </summary>
        private bool _showTooltip;
        public event Action<string> Clicked = s => { };

        public override void Select()
        {
            // Navigation selection reuses the pointer handlers, so it looks and behaves like a
            // hover.
            OnPointerEnter(null);
            _commonHover.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
            _commonHover.OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            Clicked(_station.Id);
        }
        
        public void Initialize(Missions missions, Factions factions, SpaceTime spaceTime, Station station, Faction faction)
        {
            _missions = missions;
            _factions = factions;
            _spaceTime = spaceTime;
            _station = station;
            
            // The localization keys are built from the station id and the space object id.
            _stationName.text = Localization.Get($"station.{station.Id}.shortname");
            _spaceObjectName.text = Localization.Get($"spaceobject.{_station.SpaceObjectId}.name").FirstLetterToUpperCase();

            _icon.sprite = faction.Record.Descriptor.SmallIcon;
            UIHelper.SetNativeSizeX100(_icon);
            _icon.color = Colors.GetFactionColorByReputation(faction.PlayerReputation);
            
            Localization.ActualizeFontAndSize(_stationName, TextContext.None);
            Localization.ActualizeFontAndSize(_spaceObjectName, TextContext.None);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_showTooltip)
            {
                _showTooltip = true;
                // Reads the stored missions, factions, time and station, so Initialize must have
                // run first.
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildStationTooltip(_station, StationSystem.GetStationStatus(_missions, _factions, _spaceTime, _station), _missions.Get(_station.Id, false));
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_showTooltip)
            {
                _showTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Hides a shown tooltip if the panel is disabled while hovered.
            OnPointerExit(null);
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            // Only a pointer click plays the click sound; EvaluateConfirm raises Clicked silently.
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick, false, 0f);
            Clicked(_station.Id);
        }
    }
}
