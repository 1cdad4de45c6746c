/*
 * Runs per-tick simulation by fetching components from State and passing them to stateless systems
 * in a fixed order. Tick_Dungeon drives combat on the map, Tick_Space advances the space layer,
 * and Tick_MainMenu does nothing. The GameLoopUpdate attribute tags methods with a group, an
 * execute order and an optional context name. Any property the chosen constructor leaves unset
 * keeps its default value.
 */
using System;

namespace MELLAFEN
{
	[AttributeUsage(AttributeTargets.Method)]
	public class GameLoopUpdate : Attribute
	{
		public GameLoopUpdate(GameLoopGroup group)
		{
			Group = group;
		}

		public GameLoopUpdate(GameLoopGroup group, GameLoopExecuteOrder executeOrder)
		{
			Group = group;
			ExecuteOrder = executeOrder;
		}

		public GameLoopUpdate(GameLoopGroup group, GameLoopExecuteOrder executeOrder, string name)
		{
			Group = group;
			ExecuteOrder = executeOrder;
			ExecuteContext = name;
		}

		public GameLoopGroup Group;
		public GameLoopExecuteOrder ExecuteOrder;
		public string ExecuteContext;
	}

	[RegisterInState]
	public class GameLoop
	{
		[InjectState]
		private readonly State _state;

		/// <summary>
		/// Projectiles move first, then tiles spread, then collisions are detected and hits
		/// resolved. Damage and on-hit effects are applied next, followed by handling of dead
		/// monsters and the tutorial check. CleanupSystem runs last, after every other system has
		/// seen the entities for this tick.
		/// </summary>
		public void Tick_Dungeon()
		{
			var entities = _state.Get<Entities>();
			var mapGrid = _state.Get<MapGrid>();
			var creatures = _state.Get<Creatures>();
			var mapObstacles = _state.Get<MapObstacles>();
			var fire = _state.Get<FireController>();
			var renderer = _state.Get<MapRenderer>();
			var statistics = _state.Get<Statistics>();
			var difficulty = _state.Get<Difficulty>();
			var mapController = _state.Get<MapController>();
			var itemsOnFloor = _state.Get<ItemsOnFloor>();
			var visibilities = _state.Get<Visibilities>();
			var mapEntities = _state.Get<MapEntities>();
			var raidMetadata = _state.Get<RaidMetadata>();
			var combatLog = _state.Get<CombatLog>();
			var turnController = _state.Get<TurnController>();
			var missions = _state.Get<Missions>();
			var storyTriggers = _state.Get<StoryTriggers>();

			BallisticSystem.Update(entities, mapGrid, creatures, mapObstacles);
			TileSpreadSystem.Update(entities, fire, creatures, renderer);
			CollisionSystem.Update(entities);
			HitResolveSystem.Update(entities, creatures, statistics, difficulty, mapGrid, renderer, mapObstacles);
			DamageSystem.Update(entities, creatures, mapGrid, mapController, fire, renderer, mapObstacles, itemsOnFloor, visibilities, mapEntities, raidMetadata, combatLog);
			OnHitEffectSystem.Update(entities, mapGrid, creatures, fire);
			CreatureSystem.ProcessExposeDeadMonsters(creatures);
			TutorialSystem.Update(turnController, creatures, missions, storyTriggers, raidMetadata);
			CleanupSystem.Update(entities);
		}


		/// <summary>
		/// OrbitRingsSystem and SpaceTimeSystem run before everything else, so every later system
		/// in the tick reads the updated SpaceTime. The FactionSystem steps form an ordered chain.
		/// The income delta is reset before tech level, parameters, strategy and status are
		/// updated. FactionsTick runs after stations have added items. Travel, shipping and world
		/// prices come last.
		/// </summary>
		public void Tick_Space()
		{
			var spaceTime = _state.Get<SpaceTime>();
			var travel = _state.Get<TravelMetadata>();
			var ss = _state.Get<Spaceship>();
			var spaceObjects = _state.Get<SpaceObjects>();
			var magnumCargo = _state.Get<MagnumCargo>();
			var mercs = _state.Get<Mercenaries>();
			var mp = _state.Get<MagnumProgression>();
			var magnumProjects = _state.Get<MagnumProjects>();
			var pf = _state.Get<PerkFactory>();
			var missions = _state.Get<Missions>();
			var stations = _state.Get<Stations>();
			var news = _state.Get<News>();
			var populationDebugData = _state.Get<PopulationDebugData>();
			var factions = _state.Get<Factions>();
			var itemsPrices = _state.Get<ItemsPrices>();
			var difficulty = _state.Get<Difficulty>();
			var shippings = _state.Get<Shippings>();
			var factionsCache = _state.Get<FactionCachedData>();
			var spaceTickTimers = _state.Get<SpaceTickTimers>();
			var storyTriggers = _state.Get<StoryTriggers>();
			var missionFactory = _state.Get<MissionFactory>();

			OrbitRingsSystem.Update(spaceTime, travel);
			SpaceTimeSystem.Update(spaceTime, travel, ss, spaceObjects);
			ItemExpireSystem.Update(magnumCargo, mercs, spaceTime);
			ItemProductionSystem.Update(magnumCargo, spaceTime);
			MagnumCargoSystem.Update(magnumCargo, mp, spaceTime);
			MagnumDevelopmentSystem.Update(magnumProjects, spaceTime, mercs);
			MercenarySystem.Update(mp, mercs, spaceTime, pf);
			MissionSystem.Update(missions, stations, news, spaceTime, populationDebugData, travel, factions, itemsPrices, mp, difficulty);
			NewsSystem.Update(news, stations, spaceTime);
			StationSystem.Update(stations, shippings, itemsPrices, mp, spaceTime, travel, populationDebugData, factions, factionsCache, spaceObjects, difficulty);
			FactionSystem.ResetIncomeDelta(spaceTime, factions, stations, spaceTickTimers);
			FactionSystem.TechLevelTick(spaceTime, factions, stations, spaceTickTimers, factionsCache);
			FactionSystem.RefreshParameters(news, factions, stations, spaceTime, travel);
			FactionSystem.StrategyUpdate(news, factions, stations, storyTriggers, spaceTime, travel, missions, missionFactory, mp, magnumCargo, mercs);
			FactionSystem.RefreshFactionStatus(stations, factions, news, spaceTime, travel, missions, difficulty);
			StationSystem.StationsAddItemsTick(spaceTime, factions, stations, spaceTickTimers);
			FactionSystem.FactionsTick(missionFactory, missions, stations, news, factions, spaceTime, spaceTickTimers, travel, factionsCache);
			TravelSystem.ProcessSpaceshipTravel(stations, factions, storyTriggers, spaceTime, ss, spaceObjects, travel);
			ShippingSystem.Update(stations, factions, shippings, itemsPrices, spaceTime);
			WorldPricesSystem.Update(stations, factions, itemsPrices, spaceTime, spaceTickTimers);
		}

		public void Tick_MainMenu()
		{
		}
	}
}
