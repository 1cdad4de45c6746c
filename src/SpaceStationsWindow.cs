/*
 * Lists the stations orbiting one space object as pooled panels and sends a click on a panel to
 * the matching screen. Initialize rebuilds the panel list each time: old panels go back to the
 * pool, then one panel is taken for each matching station. Language and text-size events are
 * received only while the window is enabled. They relabel the header and forward the change to
 * every live panel. A click opens an existing mission, a fast-trade screen or raid preparation,
 * depending on the checks in StationSelected.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
	public class SpaceStationsWindow : MonoBehaviour
	{
		public IEnumerable<SpaceStationPanel> SpaceStationPanels
		{
			get
			{
				return this._panels;
			}
		}

		public void Initialize(string spaceObjectId, bool allowClicks)
		{
			_spaceObjectId = spaceObjectId;
			_allowClicks = allowClicks;
			foreach (SpaceStationPanel spaceStationPanel in this._panels)
			{
				// Panels from the previous call are returned before the list is cleared. Repeated
				// Initialize calls therefore reuse pooled objects instead of piling up panels.
				_panelsPool.Put(spaceStationPanel.gameObject, false);
			}
			this._panels.Clear();
			OnLangChanged();
			foreach (Station station in _stations.Values)
			{
				// The double negative keeps only stations whose SpaceObjectId equals the requested
				// id.
				if (!(station.SpaceObjectId != spaceObjectId))
				{
					SpaceStationPanel component = _panelsPool.Take().GetComponent<SpaceStationPanel>();
					component.transform.SetParent(_panelsRoot, false);
					// Moving each panel to the end keeps panels in the same order as the Stations
					// collection.
					component.transform.SetAsLastSibling();
					component.Initialize(_missions, _factions, _spaceTime, station, new Action<Station>(StationSelected));
					// The status is computed right after Initialize, so a new panel never shows
					// the state of the station it held before.
					component.RefreshStatus(StationSystem.GetStationStatus(_missions, _factions, _spaceTime, component.Station));
					this._panels.Add(component);
				}
			}
			// Shows how many panels were built. For example, three matching stations give "3", and
			// none gives "0".
			_stationsCount.text = this._panels.Count.ToString();
			Localization.ActualizeFontAndSize(_stationsCount, TextContext.None);
		}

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

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Clicks do nothing when Initialize was given allowClicks false, or during travel.
		/// </summary>
		private void StationSelected(Station station)
		{
			if (!_allowClicks || _travelMetadata.IsInTravel)
			{
				return;
			}
			// A mission is looked up by the station record id. If one exists, it takes priority
			// over a plain station visit.
			Mission mission = _missions.Get(station.Record.Id, false);
			if (mission != null)
			{
				if (mission.IsBlocked)
				{
					MissionSystem.HandleBlockedMission(mission);
					return;
				}
				UI.BackToDefault();
				UI.Chain<PrepareRaidScreen>().Invoke(delegate(PrepareRaidScreen v)
				{
					v.Configure(mission, false);
				}).HideAll(null)
					.Show(true);
				return;
			}
			bool flag;
			// The out flag blocks fast trade. When it is true, the visit always goes to raid
			// preparation, even with the FastTrade setting on. When CanVisitStation returns false,
			// nothing opens.
			if (StorySystem.CanVisitStation(_storyTriggers, _factions, station, out flag))
			{
				UI.BackToDefault();
				if (SingletonMonoBehaviour<GameSettings>.Instance.FastTrade && !flag)
				{
					UI.Chain<FastTradeScreen>().Invoke(delegate(FastTradeScreen v)
					{
						v.Configure(station);
					}).HideAll(null)
						.Show(true);
					return;
				}
				UI.Chain<PrepareRaidScreen>().Invoke(delegate(PrepareRaidScreen v)
				{
					v.Configure(station);
				}).HideAll(null)
					.Show(true);
			}
		}

		private void OnLangChanged()
		{
			// The header key depends on whether travel metadata reports being inside a bramfatura.
			// That chooses the bramfatura name or the orbit name for the same object id.
			_spaceObjectName.text = Localization.Get(_travelMetadata.IsInBramfatura ? ("spaceobject." + _spaceObjectId + ".bramfatura.name") : ("spaceobject." + _spaceObjectId + ".orbitname")).ToUpper();
			Localization.ActualizeFontAndSize(_spaceObjectName, TextContext.None);
			Localization.ActualizeFontAndSize(_stationsCount, TextContext.None);
			foreach (SpaceStationPanel spaceStationPanel in this._panels)
			{
				spaceStationPanel.OnLangChanged();
			}
		}

		private void OnLargeTextOptionChanged()
		{
			Localization.ActualizeFontAndSize(_spaceObjectName, TextContext.None);
			Localization.ActualizeFontAndSize(_stationsCount, TextContext.None);
			foreach (SpaceStationPanel spaceStationPanel in this._panels)
			{
				spaceStationPanel.OnTextSizeChanged();
			}
		}

		[SerializeField]
		private TextMeshProUGUI _spaceObjectName;

		[SerializeField]
		private TextMeshProUGUI _stationsCount;

		[SerializeField]
		private Pool _panelsPool;

		[SerializeField]
		private Transform _panelsRoot;

		/// <summary>
		/// Holds the panels currently taken from the pool, and is also what SpaceStationPanels
		/// returns.
		/// </summary>
		private readonly List<SpaceStationPanel> _panels = new List<SpaceStationPanel>();

		[Inject(false)]
		private readonly Factions _factions;

		[Inject(false)]
		private readonly Missions _missions;

		[Inject(false)]
		private readonly TravelMetadata _travelMetadata;

		[Inject(false)]
		private readonly Stations _stations;

		[Inject(false)]
		private readonly StoryTriggers _storyTriggers;

		[Inject(false)]
		private readonly SpaceTime _spaceTime;

		private string _spaceObjectId;

		private bool _allowClicks;
	}
}
