/*
 * Creates, removes, saves and loads the program-wide components held in the injected State.
 * CreateGlobalComponents must run before DeserializeGlobalComponents, because loading fills the
 * instances already in state rather than creating new ones. Saving writes one JSON array entry per
 * component under "Components". Loading indexes that array by type, fills each component through
 * LoadJSON, then runs the BackwardCompatibilitySystem passes over the loaded data.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
	[RegisterInState]
	public class ComponentsLayout
	{
		[InjectState]
		private readonly State _state;

		/// <summary>
		/// Builds every global component and hands each to _state.Resolve. SpaceTime is created
		/// first because Stations, MagnumCargo and SpaceTickTimers take it as a constructor
		/// argument. StationSystem.Create also needs a StationFactory already present in state.
		/// initContent is passed to the faction, station and cargo creators; loading a save passes
		/// false where that content will come from JSON. InitDepartments runs last, after all
		/// components are resolved.
		/// </summary>
		public void CreateGlobalComponents(bool initContent = true)
		{
			SpaceTime spaceTime = SpaceTimeSystem.Create();
			_state.Resolve(spaceTime);
			_state.Resolve(Difficulty.Create());
			ItemsPrices itemsPrices = new ItemsPrices();
			MagnumProjects magnumProjects = new MagnumProjects();
			Mercenaries mercenaries = new Mercenaries();
			MagnumProgression magnumProgression = new MagnumProgression();
			Factions factions = FactionSystem.Create(initContent);
			Stations stations = StationSystem.Create(_state.Get<StationFactory>(), itemsPrices, factions, magnumProgression, spaceTime, initContent);
			Missions missions = new Missions();
			Shippings shippings = new Shippings();
			TravelMetadata travelMetadata = new TravelMetadata();
			MagnumCargo magnumCargo = MagnumCargoSystem.Create(spaceTime, initContent);
			News news = new News();
			RaidMetadata raidMetadata = new RaidMetadata();
			Statistics statistics = new Statistics();
			StoryTriggers storyTriggers = StorySystem.Create();
			FactionCachedData factionsCache = new FactionCachedData();
			SpaceTickTimers spaceTickTimers = new SpaceTickTimers(spaceTime);
			MonsterTransfer monsterTransfer = new MonsterTransfer();
			CombatLog combatLog = new CombatLog();
			_state.Resolve(itemsPrices);
			_state.Resolve(mercenaries);
			_state.Resolve(factions);
			_state.Resolve(stations);
			_state.Resolve(missions);
			_state.Resolve(shippings);
			_state.Resolve(travelMetadata);
			_state.Resolve(magnumCargo);
			_state.Resolve(news);
			_state.Resolve(raidMetadata);
			_state.Resolve(statistics);
			_state.Resolve(storyTriggers);
			_state.Resolve(magnumProjects);
			_state.Resolve(factionsCache);
			_state.Resolve(magnumProgression);
			_state.Resolve(spaceTickTimers);
			_state.Resolve(monsterTransfer);
			_state.Resolve(combatLog);
			magnumProgression.InitDepartments();
		}

		/// <summary>
		/// Removes the same twenty component types that CreateGlobalComponents resolves, in a
		/// different order.
		/// </summary>
		public void RemoveGlobalComponents()
		{
			_state.Remove<Difficulty>();
			_state.Remove<SpaceTime>();
			_state.Remove<ItemsPrices>();
			_state.Remove<Mercenaries>();
			_state.Remove<Factions>();
			_state.Remove<Stations>();
			_state.Remove<Missions>();
			_state.Remove<Shippings>();
			_state.Remove<TravelMetadata>();
			_state.Remove<MagnumProgression>();
			_state.Remove<MagnumCargo>();
			_state.Remove<News>();
			_state.Remove<RaidMetadata>();
			_state.Remove<Statistics>();
			_state.Remove<StoryTriggers>();
			_state.Remove<MagnumProjects>();
			_state.Remove<FactionCachedData>();
			_state.Remove<SpaceTickTimers>();
			_state.Remove<MonsterTransfer>();
			_state.Remove<CombatLog>();
		}

		/// <summary>
		/// Writes the saved components in a fixed order. FactionCachedData is not written, so after
		/// a load it keeps the state it was created with. UserMods is written, but
		/// DeserializeGlobalComponents does not load it into a component.
		/// </summary>
		public void SerializeGlobalComponents(JSONNode rootNode)
		{
			JSONArray components = rootNode["Components"].AsArray;
			AddComponentToJSON<Difficulty>(components);
			AddComponentToJSON<SpaceTime>(components);
			AddComponentToJSON<MagnumProjects>(components);
			AddComponentToJSON<ItemsPrices>(components);
			AddComponentToJSON<Mercenaries>(components);
			AddComponentToJSON<Factions>(components);
			AddComponentToJSON<Stations>(components);
			AddComponentToJSON<Missions>(components);
			AddComponentToJSON<Shippings>(components);
			AddComponentToJSON<TravelMetadata>(components);
			AddComponentToJSON<MagnumProgression>(components);
			AddComponentToJSON<MagnumCargo>(components);
			AddComponentToJSON<News>(components);
			AddComponentToJSON<RaidMetadata>(components);
			AddComponentToJSON<Statistics>(components);
			AddComponentToJSON<StoryTriggers>(components);
			AddComponentToJSON<SpaceTickTimers>(components);
			AddComponentToJSON<MonsterTransfer>(components);
			AddComponentToJSON<CombatLog>(components);
			AddComponentToJSON<UserMods>(components);
		}

		/// <summary>
		/// Each array entry must hold a "Type" string naming a type in the assembly that defines
		/// DungeonBuilder, plus a "Content" node. Dictionary.Add throws if two entries name the
		/// same type. It also throws if a name resolves to no type, because the key would then be
		/// null.
		/// </summary>
		public void DeserializeGlobalComponents(JSONNode jsonNode)
		{
			JSONArray components = jsonNode["Components"].AsArray;
			Dictionary<Type, JSONNode> typesToNodes = new Dictionary<Type, JSONNode>();

			foreach (JSONNode child in components.Children)
			{
				Type type = typeof(DungeonBuilder).Assembly.GetType(child["Type"]);
				typesToNodes.Add(type, child["Content"]);
			}

			InitGlobalComponent<Difficulty>(typesToNodes);
			InitGlobalComponent<SpaceTime>(typesToNodes);
			InitGlobalComponent<MagnumProjects>(typesToNodes);
			InitGlobalComponent<ItemsPrices>(typesToNodes);
			InitGlobalComponent<Mercenaries>(typesToNodes);
			InitGlobalComponent<Factions>(typesToNodes);
			InitGlobalComponent<Stations>(typesToNodes);
			InitGlobalComponent<Missions>(typesToNodes);
			InitGlobalComponent<Shippings>(typesToNodes);
			InitGlobalComponent<TravelMetadata>(typesToNodes);
			InitGlobalComponent<MagnumProgression>(typesToNodes);
			InitGlobalComponent<MagnumCargo>(typesToNodes);
			InitGlobalComponent<News>(typesToNodes);
			InitGlobalComponent<RaidMetadata>(typesToNodes);
			InitGlobalComponent<Statistics>(typesToNodes);
			InitGlobalComponent<StoryTriggers>(typesToNodes);
			InitGlobalComponent<SpaceTickTimers>(typesToNodes);
			InitGlobalComponent<MonsterTransfer>(typesToNodes);
			InitGlobalComponent<CombatLog>(typesToNodes);

			// The compatibility passes run only after every component has loaded, since each pass
			// reads several of them together.
			var magnumProjects = _state.Get<MagnumProjects>();
			var magnumProgression = _state.Get<MagnumProgression>();
			var magnumCargo = _state.Get<MagnumCargo>();
			var spaceTime = _state.Get<SpaceTime>();
			BackwardCompatibilitySystem.RefundAndResetMagnumProjects(magnumProjects, magnumProgression, magnumCargo, spaceTime);
			BackwardCompatibilitySystem.PopulateWithNewFactions(_state.Get<Factions>());
			BackwardCompatibilitySystem.PopulateWithNewStations(_state.Get<StationFactory>(), _state.Get<Stations>(), _state.Get<Factions>(), _state.Get<ItemsPrices>(), _state.Get<MagnumProgression>(), _state.Get<SpaceTime>());
			BackwardCompatibilitySystem.PopulateWithReverseMissions(_state.Get<MissionFactory>(), _state.Get<Missions>());
			BackwardCompatibilitySystem.FixJupiterBramfatura(_state.Get<Stations>(), _state.Get<Missions>(), _state.Get<RaidMetadata>());
		}

		/// <summary>
		/// Serializes whatever instance _state currently holds for T. DeserializeGlobalComponents
		/// expects the resulting node to carry "Type" and "Content".
		/// </summary>
		private void AddComponentToJSON<T>(JSONArray arr) where T : class
		{
			arr.Add(SaveToJSON.CreateNode(_state.Get<T>()));
		}

		/// <summary>
		/// If the component is missing from state, or has no node in the save, the method only logs
		/// an error. The component is left as it was and loading carries on.
		/// </summary>
		private void InitGlobalComponent<T>(Dictionary<Type, JSONNode> typesToNodes) where T : class
		{
			T globalComponent = _state.Get<T>();
			if (globalComponent is not null)
			{
				if (!typesToNodes.TryGetValue(typeof(T), out var value))
				{
					Debug.LogError($"Failed init {typeof(T)}, no node in json.");
				}
				else
				{
					globalComponent.LoadJSON(value);
				}
			}
			else
			{
				Debug.LogError($"Failed load {typeof(T)} from json, no in state.");
			}
		}
	}
}
