/*
 * Shows the bramfatura name for one space object and lets the player start an invasion mission
 * there. Initialize must run first: it stores the object id that the name lookup and the click
 * handler both read, and it picks which of the two buttons is visible. The click handler is wired
 * once in Awake, while language and text-size listeners are attached only while the window is
 * enabled. Pressing the invasion button builds a procedural mission, replaces any missions on the
 * target station with it, and opens the raid preparation screen.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
	public class SpaceBramfaturaWindow : MonoBehaviour
	{
		public void Initialize(string spaceObjectId)
		{
			_spaceObjectId = spaceObjectId;
			// Called directly so the name is filled in even when the window is already enabled and
			// no language event arrives.
			OnLangChanged();
			// Any id containing "saturn" gets the not-available button and hides the invasion
			// button, so the click handler cannot be reached for it.
			if (_spaceObjectId.Contains("saturn"))
			{
				_notAvailableButton.gameObject.SetActive(true);
				_invasionButton.gameObject.SetActive(false);
			}
			else
			{
				_notAvailableButton.gameObject.SetActive(false);
				_invasionButton.gameObject.SetActive(true);
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		private void OnLangChanged()
		{
			_spaceObjectName.text = Localization.Get("spaceobject." + _spaceObjectId + ".bramfatura.name").ToUpper();
			Localization.ActualizeFontAndSize(_spaceObjectName, TextContext.None);
		}

		private void Awake()
		{
			_invasionButton.OnClick += InvasionButtonOnClick;
		}

		/// <summary>
		/// Each subscription here is undone in OnDisable, so a hidden window gets no language or
		/// text-size callbacks.
		/// </summary>
		private void OnEnable()
		{
			Singleton<Localization>.Instance.OnLangChanged += new Action(OnLangChanged);
			SingletonMonoBehaviour<GameSettings>.Instance.OnLargeTextChanged += new Action(OnLargeTextOptionChanged);
		}

		private void OnDisable()
		{
			Singleton<Localization>.Instance.OnLangChanged -= new Action(OnLangChanged);
			SingletonMonoBehaviour<GameSettings>.Instance.OnLargeTextChanged -= new Action(OnLargeTextOptionChanged);
		}

		private void OnLargeTextOptionChanged()
		{
			Localization.ActualizeFontAndSize(_spaceObjectName, TextContext.None);
		}

		private void InvasionButtonOnClick(CommonButton arg1, int arg2)
		{
			// Clicks are ignored while a travel is under way.
			if (_travelMetadata.IsInTravel)
			{
				return;
			}
			SpaceObjectRecord record = Data.SpaceObjects.GetRecord(_spaceObjectId, true);
			string bramfaturaId = record.BramfaturaId;
			// The target is the first station in this bramfatura that has no space object id.
			Station station = _stations.Values.FirstOrDefault((Station s) => s.BramfaturaId == bramfaturaId && string.IsNullOrEmpty(s.SpaceObjectId));
			// The invasion always sets faction "Magnum" against whichever faction owns the chosen
			// station.
			Faction faction = _factions.Get("Magnum", true);
			Faction faction2 = _factions.Get(station.OwnerFactionId, true);
			Mission invasion = _missionFactory.CreateProceduralMission(ProceduralMissionType.BramfaturaInvasion, station, faction, faction2);
			// Clears every existing mission on the station before adding the invasion, so the
			// invasion is the only mission listed for it.
			_missions.Values.RemoveAll((Mission m) => m.StationId == station.Id);
			_missions.Values.Add(invasion);
			UI.BackToDefault();
			UI.Chain<PrepareRaidScreen>().Invoke(delegate(PrepareRaidScreen v)
			{
				v.Configure(invasion, false);
			}).HideAll(null)
				.Show(true);
		}

		[SerializeField]
		private TextMeshProUGUI _spaceObjectName;

		[SerializeField]
		private CommonButton _invasionButton;

		[SerializeField]
		private CommonButton _notAvailableButton;

		[Inject(false)]
		private readonly TravelMetadata _travelMetadata;

		[Inject(false)]
		private readonly MissionFactory _missionFactory;

		[Inject(false)]
		private readonly Stations _stations;

		[Inject(false)]
		private readonly Factions _factions;

		[Inject(false)]
		private readonly Missions _missions;

		private string _spaceObjectId;
	}
}
