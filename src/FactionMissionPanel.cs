/*
 * A list entry for a mission. It shows the faction versus icon and the name of the space object at
 * the mission's station. Hovering or navigation selection builds a station tooltip from the
 * station's status and mission, and clicking or confirming raises Clicked with the station id.
 * Initialize must run first, because every handler reads the stored systems and station id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
	public class FactionMissionPanel : Navigable, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
	{
		[SerializeField]
		private FactionVersusIcon _factionVersusIcon;

		[SerializeField]
		private TextMeshProUGUI _spaceObjectName;

		[SerializeField]
		private CommonHover _commonHover;

		private Missions _missions;

		private Factions _factions;

		private Stations _stations;

		private SpaceTime _spaceTime;

		private bool _showedTooltip;

		private string _stationId;

		public event Action<string> Clicked = (string a) => { };

		public override void Select()
		{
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
			Clicked(_stationId);
		}

		public void Initialize(Missions missions, Factions factions, Stations stations, SpaceTime spaceTime, Mission mission)
		{
			_missions = missions;
			_factions = factions;
			_stations = stations;
			_spaceTime = spaceTime;
			_stationId = mission.StationId;
			_factionVersusIcon.Initialize(factions, mission);
			// A linear search for the station whose id matches the mission's. If none matches, the
			// name text keeps its previous content.
			foreach (Station value in _stations.Values)
			{
				if (value.Id == mission.StationId)
				{
					_spaceObjectName.text = FormatHelper.FirstLetterToUpperCase(Localization.Get("spaceobject." + value.SpaceObjectId + ".name"));
					break;
				}
			}
			Localization.ActualizeFontAndSize(_spaceObjectName);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			Station arg = _stations.Get(_stationId);
			// _showedTooltip stops a second tooltip from being built when both pointer entry and
			// navigation selection fire.
			if (!_showedTooltip)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.BuildStationTooltip(arg, StationSystem.GetStationStatus(_missions, _factions, _spaceTime, arg), _missions.Get(arg.Id, false));
				_showedTooltip = true;
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (_showedTooltip)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
			}
			_showedTooltip = false;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			OnPointerExit(null);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// The click sound plays only on this path; EvaluateConfirm raises Clicked without it.
			SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
			Clicked(_stationId);
		}
	}
}
