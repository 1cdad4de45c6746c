using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Pool;

namespace MELLAFEN
{
    /// <summary>
    /// Owns the state list, the state machine and the maneuver machine of one Monster, and routes
    /// game events and movement or attack requests from them to the map, the creatures and the
    /// Monster itself.
    /// </summary>
    public class AiBehaviour
    {
        //METHODS
        // --------------------------------------------------------------------------------
        //CONSTANTS AND STATICS
        static bool[,] _obstaclesPositionsCache;
        static bool[,] _dangerousObjsPosCache;
        static bool[,] _invincibleObstaclesCache;
        /// <summary>
        /// Squared cell distance used by GetNextPosToTarget to choose between the two pathfinder
        /// calls. 64 means a radius of 8 cells around the player.
        /// </summary>
        public static int BEST_PATHFINDER_RADIUS_SQR = 64;
        public static double ADDITIONAL_MONSTER_WEIGHT = 500;
        public static double ADDITIONAL_OBSTACLES_WEIGHT = 100;
        public static double DANGEROUS_OBSTACLES_WEIGHT = 999;
        
        //SECTION Injects

        [Inject(false)] private readonly TurnController _turnController;
        [Inject(false)] private readonly MapGrid _mapGrid;
        [Inject(false)] private readonly MapRenderer _mapRenderer;
        [Inject(false)] private readonly MapController _mapController;
        [Inject(false)] private readonly MapObstacles _mapObstacles;
        [Inject(false)] private readonly Creatures _creatures;
        [Inject(false)] private readonly QmorphosController _qmorphos;
        [Inject(false)] private readonly AiVisionCalculator _aiVisionCalculator;
        [Inject(false)] private readonly MapEntities _mapEntities;
        [Inject(false)] private readonly Pathfinder _pathfinder;
        //SECTION_END
        //FIELDS
        
        [Save] private bool _hasEnemyTarget = false;
        [Save] private AiTargetType _targetType = AiTargetType.Creature;
        [Save] private CellPosition _lastSeeTargetPosition = new CellPosition(-1, -1);
        /// <summary>
        /// Set through SetEndlessHunt or restored from save. It is ORed into IsEndlessHunt, so when
        /// it is true the hunt is on whatever the preset and the qmorphos stage say.
        /// </summary>
        [Save] private bool _endlessHunt = false;
        /// <summary>
        /// Only copied to and from AIInGameValues, so it survives a save and load.
        /// </summary>
        [Save] private bool _qmorphosStageChanged = false;

        /// <summary>
        /// Rolled once in the constructor against the preset's AvoidMineChance and saved. It is not
        /// recomputed on load.
        /// </summary>
        [Save] private bool _avoidMines;
        
        /// <summary>
        /// One flag per HazardType value, indexed by casting the enum to int, so it relies on those
        /// values running from 0 to Length-1. True means the creature walks on that hazard without
        /// fear.
        /// </summary>
        [Save] private bool[] _passableDangerMap = new bool[Enum.GetValues(typeof(HazardType)).Length];
        /// <summary>
        /// UniqueIds of obstacles handed to SelectTarget(MapObstacle), added once each. Any entry
        /// changes ValidTargetsMask from 1 to 3.
        /// </summary>
        [Save] private List<int> _obstaclesToKillIds = new();

        [Save] public bool DefenseOnly;
        AIVision _vision;

        /// <summary>
        /// Index into _aiStates of the last entered state, or -1 before any state is entered. It is
        /// saved, and both ConfigureStartState and SetInGameValues use it to re-enter that state,
        /// so the order of _aiStates must be the same on every build of the AI.
        /// </summary>
        [Save] private int _currentStateId = -1;
        [Save] public bool CanMigrate;
        /// <summary>
        /// Registration order matters twice: the saved _currentStateId indexes this list, and every
        /// First or TryGetState lookup returns the earliest state of a matching type, subclasses
        /// included.
        /// </summary>
        [Save] private List<AIState> _aiStates = new List<AIState>();
        /// <summary>
        /// The default instance is replaced by CreateAiManeuverMachine. Maneuvers added before that
        /// replacement are lost, so the factory call must come first.
        /// </summary>
        [Save] private AIManeuverMachine _aiManeuverMachine = new AIManeuverMachine();
        /// <summary>
        /// Not saved. Its states, transitions and branchings are rebuilt by the configuring code
        /// each time, and only the current state index is restored.
        /// </summary>
        private AIStateMachine _aiStateMachine = new AIStateMachine();
        /// <summary>
        /// Entry state marked through AddState or TryAddState with the first-state flag.
        /// ConfigureStartState falls back on it when no saved index exists.
        /// </summary>
        AIState _firstState;

        /// <summary>
        /// Scratch buffer for FirearmSystem.GetAverageHits. SetFireMode clears it before each fire
        /// mode so that one evaluation does not see the path of another.
        /// </summary>
        private BallisticPath _pathCache = new BallisticPath();
        /// <summary>
        /// Scratch list of candidate neighbour cells reused by MoveToRandomPos. It is cleared at
        /// the start of each call.
        /// </summary>
        private List<MapCell> _cellCache = new List<MapCell>();

        //PROPERTIES
        // --------------------------------------------------------------------------------
        public IReadOnlyAIVision Vision => _vision;
        /// <summary>
        /// Set by ConfigureMonster, which both constructors paths and Initialize run before
        /// anything reads it.
        /// </summary>
        public Monster Monster { get; private set; }

        /// <summary>
        /// ai_id Base AI name in data.xml. Options
        ///  BaseRuzzer
        ///  BaseFlycers
        ///  BasePirate
        ///  RuzzerCultist
        /// </summary>
        [Save] public string AiPresetId { get; private set; }

        /// <summary>
        /// When false, ProcessActionPoint asks the state machine not to transition, SendEvent lets
        /// only the current state react, and the damage callbacks return early. StayInCells clears
        /// it, and nothing in this class sets it back to true.
        /// </summary>
        [Save] public bool AllowTransitions = true;

        /// <summary>
        /// The current state must allow door attacks, and so must at least one of: the preset's
        /// door opening, the preset's melee door attack, or the current qmorphos stage.
        /// </summary>
        bool CanMeleeAttackDoor => _aiStateMachine.CurrentState.CanMeleeAttackDoor && 
                                   (AiPreset.CanOpenDoor || 
                                    AiPreset.CanMeleeAttackDoor || 
                                    _qmorphos.Now.CanMeleeAttackDoor);

        /// <summary>
        /// Built by SetPassMask from the preset, flight ability and random rolls. The movement
        /// helpers pass it to MapGrid.IsPassable.
        /// </summary>
        public ObstacleType DefaultPassMask { get; private set; }
        public AiPresetRecord AiPreset { get; private set; }
        public QmorphosController QmorphosController => _qmorphos;
        public bool AvoidMines => _avoidMines;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads (preset is Hunt and the qmorphos stage
        /// hunts) or _endlessHunt.
        /// </summary>
        public bool IsEndlessHunt => AiPreset.EndlessHuntBehave == EndlessHuntBehave.Hunt && _qmorphos.Now.EndlessHunt || _endlessHunt;
        public bool IgnoreStun => _aiStateMachine.CurrentState.IgnoreStun;
        public bool IsSleeping => _aiStateMachine.CurrentState is Sleep;
        public bool CanBeTraitor => AiPreset.CanBeTraitor && _aiStateMachine.CurrentState.CanBeTraitor;
        public bool CanBeBackstabbed => _aiStateMachine.CurrentState.CanBeBackstabbed;
        [Save] private Dictionary<AITimerType, AITimer> _anyTimers = new Dictionary<AITimerType, AITimer>();
        [Save] private Dictionary<AITimerType, AITimer> _timers = new Dictionary<AITimerType, AITimer>();
        public string StateDebugName => _aiStateMachine.CurrentState.Name;
        public string ManeuverDebugName => _aiManeuverMachine.CurrentManeuver.Name;
        public IEnumerable<AIStateMachine.TransitionInfo> LastTransitions => _aiStateMachine.TransitionInfos;
        public string StateUIName => _aiStateMachine.CurrentState.UIName;
        public AIState CurrentState => _aiStateMachine.CurrentState;
        public bool[] PassableDangerMap => _passableDangerMap;
        /// <summary>
        /// Returns 3 while any obstacle id is queued in _obstaclesToKillIds, otherwise 1.
        /// </summary>
        public int ValidTargetsMask => _obstaclesToKillIds.Count > 0 ? 3 : 1;
        public IReadOnlyList<int> ObstaclesToKillIds => _obstaclesToKillIds;

        //METHODS
        // --------------------------------------------------------------------------------
        public AiBehaviour()
        {
            
        }
        
        /// <summary>
        /// AiPresetId is set before ConfigureMonster because that call looks up AiPreset by it, and
        /// the mine and terrain rolls below both read the preset.
        /// </summary>
        public AiBehaviour(Monster monster, string aiPresetId)
        {
            AiPresetId = aiPresetId;
            
            ConfigureMonster(monster);
            
            // The roll falls in [Epsilon, 1], so a chance of 0 never sets the flag and a chance of
            // 1 always does. For example, a chance of 0.3 with a roll of 0.25 sets it.
            _avoidMines = UnityEngine.Random.Range(Mathf.Epsilon, 1f) <= AiPreset.AvoidMineChance;
            
            ConfigureDangerAvoidance();
        }

        /// <summary>
        /// Call this before any TryAddManeuver, because it replaces the maneuver machine and drops
        /// maneuvers already added to the old one.
        /// </summary>
        public void CreateAiManeuverMachine(AIFactory aiFactory)
        {
            _aiManeuverMachine = aiFactory.CreateAIManeuverMachine();
        }

        /// <summary>
        /// Runs after the states, maneuvers, transitions and timers are registered. Entering the
        /// start state last means the StateEntered handlers are already subscribed, so the state
        /// index and the timers see that first entry.
        /// </summary>
        public void Initialize(Monster monster)
        {
            ConfigureMonster(monster);
            
            InitializeStateMachine();
            
            SetPassMask();
            
            // Vision is created after the state machine is initialized, and ProcessActionPoint and
            // the grenade check need it to exist.
            _vision = SingletonMonoBehaviour<CreatureFactory>.Instance.CreateAIVision(this);
            
            ConfigureStartState();
            
        }

        /// <summary>
        /// Starts with every hazard marked passable, then gives each hazard listed in the preset
        /// its own roll. A roll above the avoid chance keeps the hazard passable. For example, with
        /// a chance of 0.7, a roll of 0.9 keeps it passable and a roll of 0.5 marks it as avoided.
        /// </summary>
        private void ConfigureDangerAvoidance()
        {
            _passableDangerMap
                = new bool[Enum.GetValues(typeof(HazardType))
                    .Length]; // true for all terrains where the creature has no fear of and false for every other

            for (var i = 0; i < _passableDangerMap.Length; i++)
            {
                _passableDangerMap[i] = true;
            }
            
            foreach (var avoidDangerTerrainChance in AiPreset.AvoidDangerTerrainChances)
            {
                var terrainType = avoidDangerTerrainChance.Key;
                var terrainChance = avoidDangerTerrainChance.Value;

                _passableDangerMap[(int)terrainType] = UnityEngine.Random.Range(Mathf.Epsilon, 1f) > terrainChance;
            }
        }

        /// <summary>
        /// Picks the start state in priority order: the saved index, which on a loaded game resumes
        /// the saved state; then the registered first state; then, with an error logged, the first
        /// state in the list. The last case throws if no state was added.
        /// </summary>
        private void ConfigureStartState()
        {
            if (_currentStateId != -1)
            {
                var state = _aiStates[_currentStateId];
                _aiStateMachine.SetState(state, true);
                return;
            }
            if (_firstState == null)
            {
                UnityEngine.Debug.LogError("No First State Registered!");
                _aiStateMachine.SetState(_aiStates[0]); 
                return;
            }
            _aiStateMachine.SetState(_firstState);
        }

        public string GetStateDebugInfo()
        {
            return _aiStateMachine.CurrentState.GetDebugInfo();
        }

        /// <summary>
        /// The list position taken here becomes this state's saved index, so registration order
        /// must not change between builds. Marking a state as first replaces any earlier first
        /// state.
        /// </summary>
        public void AddState<TState>(AIFactory aiFactory, bool isFirst = false) where TState : AIState
        {
            var state = aiFactory.CreateAIState<TState>();
            _aiStates.Add(state);
            if (isFirst)
            {
                _firstState = state;
            }
        }

        /// <summary>
        /// Adds the state only if no state of that type, or of a subclass, is already registered.
        /// The entry flag is ignored when nothing is added.
        /// </summary>
        public bool TryAddState<TState>(AIFactory aIFactory, bool isEntryState = false) where TState : AIState
        {
            if(!_aiStates.Any(state => state is TState))
            {
                AddState<TState>(aIFactory, isEntryState);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reuses an existing maneuver of this type or creates one through the factory, then adds
        /// the state as eligible if that state is registered. An unregistered state is silently
        /// skipped, so register states first. Returns true only when a new maneuver was created.
        /// </summary>
        public bool TryAddManeuver<TManeuver, TState>(AIFactory aiFactory) where TManeuver : AIManeuver where TState : AIState
        { 
            bool hasAdded = false;
            if(!_aiManeuverMachine.TryGetMeneuver<TManeuver>(out var meneuver))
            {
                meneuver = aiFactory.CreateAIManeuver<TManeuver>();
                hasAdded = true;
            }
            if(TryGetState<TState>(out var state1))
            {
                meneuver.ElligbleStates.Add(state1);
            }
            _aiManeuverMachine.AddManeuver(meneuver);
            return hasAdded;
        }

        /// <summary>
        /// Same as the single-state overload, with two eligible state types checked in turn.
        /// </summary>
        public bool TryAddManeuver<TManeuver, TState, TState2>(AIFactory aiFactory) where TManeuver : AIManeuver where TState : AIState where TState2 : AIState
        {
            bool hasAdded = false;
            if(!_aiManeuverMachine.TryGetMeneuver<TManeuver>(out var meneuver))
            {
                meneuver = aiFactory.CreateAIManeuver<TManeuver>();
                hasAdded = true;
            }
            if(TryGetState<TState>(out var state1))
            {
                meneuver.ElligbleStates.Add(state1);
            }
            if(TryGetState<TState2>(out var state2))
            {
                meneuver.ElligbleStates.Add(state2);
            }
            _aiManeuverMachine.AddManeuver(meneuver);
            return hasAdded;
        }

        /// <summary>
        /// Rebuilt on every Initialize, so the random rolls here are made again after a load. These
        /// rolls are separate from the ones made for _avoidMines and _passableDangerMap.
        /// </summary>
        public void SetPassMask()
        {
            DefaultPassMask = ObstacleType.None;
            DefaultPassMask |= AiPreset.CanOpenDoor ? ObstacleType.BlockedDoor : ObstacleType.None;
            // The Door bit uses the same three sources as CanMeleeAttackDoor, minus the current
            // state's own permission.
            DefaultPassMask |= AiPreset.CanOpenDoor || AiPreset.CanMeleeAttackDoor || _qmorphos.Now.CanMeleeAttackDoor ? ObstacleType.Door : ObstacleType.None;
            DefaultPassMask |= Monster.CreatureData.CanFly ? ObstacleType.Obj : ObstacleType.None;
            // A roll above AvoidMineChance adds the Mine bit. For example, with a chance of 0.25,
            // a roll of 0.6 adds it and a roll of 0.2 does not.
            DefaultPassMask |= UnityEngine.Random.Range(Mathf.Epsilon, 1f) > AiPreset.AvoidMineChance ? ObstacleType.Mine : ObstacleType.None;
            DefaultPassMask |= ObstacleType.Unexplored; // always block unexplored terrain
            DefaultPassMask |= ObstacleType.Fire; // always block fire
            DefaultPassMask |= ObstacleType.Toxic; // always block toxic
            DefaultPassMask |= ObstacleType.PlayerAlly; // always block shooting into alleys
            DefaultPassMask |= ObstacleType.Player; // always block shooting in(not necessarily blocking movement) player
            DefaultPassMask |= ObstacleType.OneWayCorridor; // i so hate one way maps lol

            // Each hazard in the preset gets a new roll. Only a roll at or below its chance
            // removes the matching Fire or Toxic bit that was set unconditionally above.
            foreach (var avoidDangerTerrainChance in AiPreset.AvoidDangerTerrainChances)
            {
                var terrainType = avoidDangerTerrainChance.Key;
                var terrainChance = avoidDangerTerrainChance.Value;

                // HazardType.None has no matching mask bit, so it is skipped before it can use up
                // a roll.
                if (terrainType is HazardType.None)
                {
                    continue;
                }

                if (UnityEngine.Random.Range(Mathf.Epsilon, 1f) > terrainChance)
                {
                    continue;
                }

                // Only Fire and Toxic map to mask bits. Any other hazard type leaves the mask as
                // it is.
                switch (terrainType)
                {
                    case HazardType.Fire:
                        DefaultPassMask &= ~ObstacleType.Fire;
                        break;
                    case HazardType.Toxic:
                        DefaultPassMask &= ~ObstacleType.Toxic;
                        break;
                }
            }
        }

        /// <summary>
        /// Same as the single-state overload, with three eligible state types checked in turn.
        /// </summary>
        public bool TryAddManeuver<TManeuver, TState, TState2, TState3>(AIFactory aiFactory) where TManeuver : AIManeuver where TState : AIState where TState2 : AIState where TState3 : AIState
        {
            bool hasAdded = false;
            if(!_aiManeuverMachine.TryGetMeneuver<TManeuver>(out var meneuver))
            {
                meneuver = aiFactory.CreateAIManeuver<TManeuver>();
                hasAdded = true;
            }
            if(TryGetState<TState>(out var state1))
            {
                meneuver.ElligbleStates.Add(state1);
            }
            if(TryGetState<TState2>(out var state2))
            {
                meneuver.ElligbleStates.Add(state2);
            }
            if(TryGetState<TState3>(out var state3))
            {
                meneuver.ElligbleStates.Add(state3);
            }
            _aiManeuverMachine.AddManeuver(meneuver);
            return hasAdded;
        }

        /// <summary>
        /// Same as the single-state overload, with four eligible state types checked in turn.
        /// </summary>
        public bool TryAddManeuver<TManeuver, TState, TState2, TState3, TState4>(AIFactory aiFactory) where TManeuver : AIManeuver where TState : AIState where TState2 : AIState where TState3 : AIState where TState4 : AIState
        {
            bool hasAdded = false;
            if(!_aiManeuverMachine.TryGetMeneuver<TManeuver>(out var meneuver))
            {
                meneuver = aiFactory.CreateAIManeuver<TManeuver>();
                hasAdded = true;
            }
            if(TryGetState<TState>(out var state1))
            {
                meneuver.ElligbleStates.Add(state1);
            }
            if(TryGetState<TState2>(out var state2))
            {
                meneuver.ElligbleStates.Add(state2);
            }
            if(TryGetState<TState3>(out var state3))
            {
                meneuver.ElligbleStates.Add(state3);
            }
            if(TryGetState<TState4>(out var state4))
            {
                meneuver.ElligbleStates.Add(state4);
            }
            _aiManeuverMachine.AddManeuver(meneuver);
            return hasAdded;
        }

        /// <summary>
        /// Same as the single-state overload, with five eligible state types checked in turn.
        /// </summary>
        public bool TryAddManeuver<TManeuver, TState, TState2, TState3, TState4, TState5>(AIFactory aiFactory) where TManeuver : AIManeuver where TState : AIState where TState2 : AIState where TState3 : AIState where TState4 : AIState where TState5 : AIState
        {
            bool hasAdded = false;
            if(!_aiManeuverMachine.TryGetMeneuver<TManeuver>(out var meneuver))
            {
                meneuver = aiFactory.CreateAIManeuver<TManeuver>();
                hasAdded = true;
            }
            if(TryGetState<TState>(out var state1))
            {
                meneuver.ElligbleStates.Add(state1);
            }
            if(TryGetState<TState2>(out var state2))
            {
                meneuver.ElligbleStates.Add(state2);
            }
            if(TryGetState<TState3>(out var state3))
            {
                meneuver.ElligbleStates.Add(state3);
            }
            if(TryGetState<TState4>(out var state4))
            {
                meneuver.ElligbleStates.Add(state4);
            }
            if(TryGetState<TState5>(out var state5))
            {
                meneuver.ElligbleStates.Add(state5);
            }
            _aiManeuverMachine.AddManeuver(meneuver);
            return hasAdded;
        }
        /// <summary>
        /// Same as the single-state overload, with six eligible state types checked in turn.
        /// </summary>
        public bool TryAddManeuver<TManeuver, TState, TState2, TState3, TState4, TState5, TState6>(AIFactory aiFactory) where TManeuver : AIManeuver where TState : AIState where TState2 : AIState where TState3 : AIState where TState4 : AIState where TState5 : AIState where TState6 : AIState
        {
            bool hasAdded = false;
            if(!_aiManeuverMachine.TryGetMeneuver<TManeuver>(out var meneuver))
            {
                meneuver = aiFactory.CreateAIManeuver<TManeuver>();
                hasAdded = true;
            }
            if(TryGetState<TState>(out var state1))
            {
                meneuver.ElligbleStates.Add(state1);
            }
            if(TryGetState<TState2>(out var state2))
            {
                meneuver.ElligbleStates.Add(state2);
            }
            if(TryGetState<TState3>(out var state3))
            {
                meneuver.ElligbleStates.Add(state3);
            }
            if(TryGetState<TState4>(out var state4))
            {
                meneuver.ElligbleStates.Add(state4);
            }
            if(TryGetState<TState5>(out var state5))
            {
                meneuver.ElligbleStates.Add(state5);
            }
            if(TryGetState<TState6>(out var state6))
            {
                meneuver.ElligbleStates.Add(state6);
            }
            _aiManeuverMachine.AddManeuver(meneuver);
            return hasAdded;
        }

        /// <summary>
        /// Type test against every registered state, so a subclass of TState also counts as a
        /// match.
        /// </summary>
        public bool HasState<TState>()
        {
            foreach(var state in _aiStates)
            {
                if(state is TState)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the earliest registered state assignable to TState. When none is found, the out
        /// value is null.
        /// </summary>
        public bool TryGetState<TState>(out TState aiState) where TState : AIState
        {
            foreach (var state in _aiStates)
            {
                if (state is TState result)
                {
                    aiState = result;
                    return true;
                }
            }
            aiState = default;
            return false;
        }

        /// <summary>
        /// Switches to the first state of the type directly through the state machine, whether or
        /// not AllowTransitions is set. Does nothing when no such state is registered.
        /// </summary>
        public void SetState<TState>() where TState : AIState
        {
            foreach (var state in _aiStates)
            {
                if(state is TState aiState)
                {
                    _aiStateMachine.SetState(aiState, false, "Manual set");
                    return;
                }
            }
        }

        /// <summary>
        /// Both state types must already be registered: Enumerable.First throws
        /// InvalidOperationException when no state matches.
        /// </summary>
        public void AddTransition<TFromState, TToState>(AIStateMachine.TransitionCondition condition, string debugName = null) where TFromState : AIState where TToState : AIState
        {
            var fromState = _aiStates.First(state => state is TFromState);
            var toState = _aiStates.First(state => state is TToState);
            _aiStateMachine.AddTransition(fromState, toState, condition, debugName);
        }

        /// <summary>
        /// Adds a transition to TToState that is checked from any current state. TToState is not
        /// constrained, but it must match a registered state or First throws.
        /// </summary>
        public void AddAnyTransition<TToState>(AIStateMachine.TransitionCondition condition, string debugName = null)
        {
            var toState = _aiStates.First(state => state is TToState);
            _aiStateMachine.AddAnyTransition(toState, condition, debugName);
        }

        /// <summary>
        /// Same as the plain any-transition, with the excepted state passed on so the machine can
        /// leave it out.
        /// </summary>
        public void AddAnyTransition<TToState, TExceptionState>(AIStateMachine.TransitionCondition condition, string debugName = null)
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            _aiStateMachine.AddAnyTransition(toState, condition, debugName, excState);
        }

        /// <summary>
        /// Same as the plain any-transition, with two excepted states.
        /// </summary>
        public void AddAnyTransition<TToState, TExceptionState, TExceptionState2>(AIStateMachine.TransitionCondition condition, string debugName = null)
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            _aiStateMachine.AddAnyTransition(toState, condition, debugName, excState, excState2);
        }

        /// <summary>
        /// Same as the plain any-transition, with three excepted states.
        /// </summary>
        public void AddAnyTransition<TToState, TExceptionState, TExceptionState2, TExceptionState3>(AIStateMachine.TransitionCondition condition, string debugName = null)
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            var excState3 = _aiStates.First(state => state is TExceptionState3);
            _aiStateMachine.AddAnyTransition(toState, condition, debugName, excState, excState2, excState3);
        }

        /// <summary>
        /// Same as the plain any-transition, with four excepted states.
        /// </summary>
        public void AddAnyTransition<TToState, TExceptionState, TExceptionState2, TExceptionState3, TExceptionState4>(AIStateMachine.TransitionCondition condition, string debugName = null)
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            var excState3 = _aiStates.First(state => state is TExceptionState3);
            var excState4 = _aiStates.First(state => state is TExceptionState4);
            _aiStateMachine.AddAnyTransition(toState, condition, debugName, excState, excState2, excState3, excState4);
        }

        /// <summary>
        /// Same as the plain any-transition, with five excepted states.
        /// </summary>
        public void AddAnyTransition<TToState, TExceptionState, TExceptionState2, TExceptionState3, TExceptionState4, TExceptionState5>(AIStateMachine.TransitionCondition condition, string debugName = null)
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            var excState3 = _aiStates.First(state => state is TExceptionState3);
            var excState4 = _aiStates.First(state => state is TExceptionState4);
            var excState5 = _aiStates.First(state => state is TExceptionState5);
            _aiStateMachine.AddAnyTransition(toState, condition, debugName, excState, excState2, excState3, excState4, excState5);
        }

        /// <summary>
        /// Event-driven counterpart of AddTransition. The condition is checked when an event of
        /// eventType reaches TryTransitionByEvent while TFromState is current.
        /// </summary>
        public void AddEventTransition<TFromState, TToState>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TFromState : AIState where TToState : AIState
        {
            var fromState = _aiStates.First(state => state is TFromState);
            var toState = _aiStates.First(state => state is TToState);
            _aiStateMachine.AddEventTransition(fromState, toState, eventType, condition, debugName);
        }

        /// <summary>
        /// Event-driven any-transition to TToState, triggered by events of eventType.
        /// </summary>
        public void AddEventAnyTransition<TToState>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TToState : AIState
        {
            var toState = _aiStates.First(state => state is TToState);
            _aiStateMachine.AddEventAnyTransition(toState, eventType, condition, debugName);
        }

        /// <summary>
        /// Event any-transition with one excepted state. Every type must be registered or First
        /// throws.
        /// </summary>
        public void AddEventAnyTransition<TToState, TExceptionState>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TToState : AIState where TExceptionState : AIState
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            _aiStateMachine.AddEventAnyTransition(toState, eventType, condition, debugName, excState);
        }

        /// <summary>
        /// Event any-transition with two excepted states.
        /// </summary>
        public void AddEventAnyTransition<TToState, TExceptionState, TExceptionState2>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TToState : AIState where TExceptionState : AIState where TExceptionState2 : AIState
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            _aiStateMachine.AddEventAnyTransition(toState, eventType, condition, debugName, excState, excState2);
        }

        /// <summary>
        /// Event any-transition with three excepted states.
        /// </summary>
        public void AddEventAnyTransition<TToState, TExceptionState, TExceptionState2, TExceptionState3>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TToState : AIState where TExceptionState : AIState where TExceptionState2 : AIState where TExceptionState3 : AIState
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            var excState3 = _aiStates.First(state => state is TExceptionState3);
            _aiStateMachine.AddEventAnyTransition(toState, eventType, condition, debugName, excState, excState2, excState3);
        }

        /// <summary>
        /// Event any-transition with four excepted states.
        /// </summary>
        public void AddEventAnyTransition<TToState, TExceptionState, TExceptionState2, TExceptionState3, TExceptionState4>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TToState : AIState where TExceptionState : AIState where TExceptionState2 : AIState where TExceptionState3 : AIState where TExceptionState4 : AIState
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            var excState3 = _aiStates.First(state => state is TExceptionState3);
            var excState4 = _aiStates.First(state => state is TExceptionState4);
            _aiStateMachine.AddEventAnyTransition(toState, eventType, condition, debugName, excState, excState2, excState3, excState4);
        }

        /// <summary>
        /// Event any-transition with five excepted states.
        /// </summary>
        public void AddEventAnyTransition<TToState, TExceptionState, TExceptionState2, TExceptionState3, TExceptionState4, TExceptionState5>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TToState : AIState where TExceptionState : AIState where TExceptionState2 : AIState where TExceptionState3 : AIState where TExceptionState4 : AIState where TExceptionState5 : AIState
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            var excState3 = _aiStates.First(state => state is TExceptionState3);
            var excState4 = _aiStates.First(state => state is TExceptionState4);
            var excState5 = _aiStates.First(state => state is TExceptionState5);
            _aiStateMachine.AddEventAnyTransition(toState, eventType, condition, debugName, excState, excState2, excState3, excState4, excState5);
        }
        /// <summary>
        /// Event any-transition with six excepted states.
        /// </summary>
        public void AddEventAnyTransition<TToState, TExceptionState, TExceptionState2, TExceptionState3, TExceptionState4, TExceptionState5, TExceptionState6>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TToState : AIState where TExceptionState : AIState where TExceptionState2 : AIState where TExceptionState3 : AIState where TExceptionState4 : AIState where TExceptionState5 : AIState where TExceptionState6 : AIState
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            var excState3 = _aiStates.First(state => state is TExceptionState3);
            var excState4 = _aiStates.First(state => state is TExceptionState4);
            var excState5 = _aiStates.First(state => state is TExceptionState5);
            var excState6 = _aiStates.First(state => state is TExceptionState6);
            _aiStateMachine.AddEventAnyTransition(toState, eventType, condition, debugName, excState, excState2, excState3, excState4, excState5, excState6);
        }
        /// <summary>
        /// Event any-transition with seven excepted states.
        /// </summary>
        public void AddEventAnyTransition<TToState, TExceptionState, TExceptionState2, TExceptionState3, TExceptionState4, TExceptionState5, TExceptionState6, TExceptionState7>(AIStateMachine.EventTransitionCondition condition, AIEventType eventType, string debugName = null) where TToState : AIState where TExceptionState : AIState where TExceptionState2 : AIState where TExceptionState3 : AIState where TExceptionState4 : AIState where TExceptionState5 : AIState where TExceptionState6 : AIState where TExceptionState7 : AIState
        {
            var toState = _aiStates.First(state => state is TToState);
            var excState = _aiStates.First(state => state is TExceptionState);
            var excState2 = _aiStates.First(state => state is TExceptionState2);
            var excState3 = _aiStates.First(state => state is TExceptionState3);
            var excState4 = _aiStates.First(state => state is TExceptionState4);
            var excState5 = _aiStates.First(state => state is TExceptionState5);
            var excState6 = _aiStates.First(state => state is TExceptionState6);
            var excState7 = _aiStates.First(state => state is TExceptionState7);
            _aiStateMachine.AddEventAnyTransition(toState, eventType, condition, debugName, excState, excState2, excState3, excState4, excState5, excState6, excState7);
        }

        /// <summary>
        /// Registers a branching from TFromState and returns a configurator for chaining its target
        /// transitions. The configurator resolves targets against this same state list, so every
        /// target must be registered by the time it is added.
        /// </summary>
        public BranchingConfigurator AddBranching<TFromState>(AIStateMachine.TransitionCondition condition) where TFromState : AIState
        {
            var state = _aiStates.First(s => s is TFromState);
            return new BranchingConfigurator(_aiStateMachine.AddBranching(state, condition), _aiStates);
        }
        
        /// <summary>
        /// Event version of AddBranching, keyed on aiEventType.
        /// </summary>
        public EventBranchingConfigurator AddEventBranching<TFromState>(AIEventType aiEventType, AIStateMachine.EventTransitionCondition condition) where TFromState : AIState
        {
            var state = _aiStates.First(s => s is TFromState);
            return new EventBranchingConfigurator(_aiStateMachine.AddEventBranching(state, aiEventType, condition), _aiStates);
        }

        /// <summary>
        /// Links the maneuver machine, subscribes the enter and exit handlers, and then initializes
        /// states, timers and maneuvers with this behaviour in that order. Every call adds another
        /// pair of handler subscriptions.
        /// </summary>
        public void InitializeStateMachine()
        {
            _aiStateMachine.Initialize(_aiManeuverMachine);
            _aiStateMachine.StateEntered += OnAiStateEntered;
            _aiStateMachine.StateExited += OnAiStateExited;
            foreach (var state in _aiStates)
            {
                state.Initialize(this);
            }
            foreach(var timer in _timers.Values)
            {
                timer.Initialize(this);
            }

            _aiManeuverMachine.Initialize(this);
        }

        /// <summary>
        /// Runs on each state entry: records the index used for saving, then starts the timers tied
        /// to the new state.
        /// </summary>
        private void OnAiStateEntered(AIState aiState)
        {
            SetStateIndex(aiState);
            EnterTimers(aiState);
        }

        private void SetStateIndex(AIState aiState)
        {
            // IndexOf gives -1 for a state that is not in the list.
            _currentStateId = _aiStates.IndexOf(aiState);
        }

        /// <summary>
        /// Only timers whose eligible set contains the entered state get OnEnter.
        /// </summary>
        private void EnterTimers(AIState aiState)
        {
            foreach(var timer in _timers.Values)
            {
                if(!timer.ElligbleStates.Contains(aiState))
                {
                    continue;
                }
                timer.OnEnter(aiState);
            }
        }

        private void OnAiStateExited(AIState aiState)
        {
            ExitTimers(aiState);
        }

        /// <summary>
        /// Mirror of EnterTimers. Timers eligible for the state being left get OnExit.
        /// </summary>
        private void ExitTimers(AIState aiState)
        {
            foreach(var timer in _timers.Values)
            {
                if(!timer.ElligbleStates.Contains(aiState))
                {
                    continue;
                }
                timer.OnExit();
            }
        }

        /// <summary>
        /// Gives the migration target to the IdleMigrate state, then switches to it through
        /// SetState. This happens even when AllowTransitions is false.
        /// </summary>
        public void DemandMigration(CellPosition position)
        {
            var state = (IdleMigrate)_aiStates.First(state => state is IdleMigrate);
            if (state == null)
            {
                return;
            }
            state.SetMigrationPosition(position);
            SetState<IdleMigrate>();
        }
        
        /// <summary>
        /// AiPreset is not saved, so it is looked up again from AiPresetId here. This is why
        /// Initialize calls this on loaded instances.
        /// </summary>
        public void ConfigureMonster(Monster monster)
        {
            Monster = monster;
            AiPreset = Data.AiPresets.GetRecord(AiPresetId);
        }

        /// <summary>
        /// Clears the vision cache first so that this tick's queries see the current map. Every
        /// registered state gets OnProcessActionPoint, not only the current one.
        /// </summary>
        public void ProcessActionPoint()
        {
            _vision.Clear(); //smart caching
            foreach(var state in _aiStates)
            {
                state.OnProcessActionPoint();
            }

            // Pre-step timer hooks for timers eligible in the state that was current before the
            // step.
            foreach(var timer in _timers.Values)
            {
                if(!timer.ElligbleStates.Contains(CurrentState))
                {
                    continue;
                }
                timer.ProcessBeforeState(CurrentState);
            }
            
            // Transitions are allowed only when AllowTransitions is true. CurrentState may be a
            // different state after this call.
            _aiStateMachine.ProcessActionPoint(AllowTransitions);
            
            // The post-step hooks read CurrentState again, so after a transition a timer can
            // receive ProcessAfterState for a state other than the one it was given before the
            // step.
            foreach(var timer in _timers.Values)
            {
                if(!timer.ElligbleStates.Contains(CurrentState))
                {
                    continue;
                }
                timer.ProcessAfterState(CurrentState);
            }

            // Clears the monster's processing flag once the whole tick has finished.
            Monster.IsProcessing = false;
        }

        /// <summary>
        /// Copies the allowed cells into the Idle state, so later changes to the caller's list have
        /// no effect. It then enters Idle and locks transitions, which keeps the monster in Idle
        /// until some caller sets AllowTransitions back to true.
        /// </summary>
        public void StayInCells(List<CellPosition> allowedCells)
        {
            var state = (Idle)_aiStates.First(state => state is Idle);
            if (state == null)
            {
                return;
            }

            state.AllowedCells = new List<CellPosition>(allowedCells);
            state.StayInAllowedCells = true;
            
            SetState<Idle>();
            AllowTransitions = false;
        }
        
        /// <summary>
        /// Restores the saved runtime values. If the saved follow target still exists,
        /// StartFollowing switches to FollowTarget, but the last line then re-enters the saved
        /// state index. The target stays set while the saved state wins. The saved index must be a
        /// valid index into _aiStates.
        /// </summary>
        public void SetInGameValues(AIInGameValues aiData)
        {
            _currentStateId = aiData.CurrentStateId;
            _endlessHunt = aiData.EndlessHunt;
            _qmorphosStageChanged = aiData.QmorphosStageChanged;
            _passableDangerMap = aiData.PassableDangerMap;
            _obstaclesToKillIds = new List<int>(aiData.ObstaclesToKillIds);
            TryGetState<FollowTarget>(out var followState);
            var followTarget = _creatures.GetCreature(aiData.FollowTargetId);
            if (followTarget != null)
            {
                StartFollowing(followTarget);
            }
            _aiStateMachine.SetState(_aiStates[_currentStateId]);
        }

        /// <summary>
        /// Clones the danger map and copies the obstacle list, so later changes at runtime do not
        /// change the returned snapshot. Reading LeaderTargetId needs a registered FollowTarget
        /// state.
        /// </summary>
        public AIInGameValues GetAllInGameValues()
        {
            TryGetState<FollowTarget>(out var followState);
            return new AIInGameValues
            {
                PassableDangerMap = (bool[])_passableDangerMap.Clone(),
                
                EndlessHunt = _endlessHunt,
                
                ObstaclesToKillIds = new List<int>(_obstaclesToKillIds),
                
                QmorphosStageChanged = _qmorphosStageChanged,
                
                CurrentStateId = _currentStateId,

                FollowTargetId = followState.LeaderTargetId
            };
        }

        /// <summary>
        /// | on two bools evaluates both sides and gives the same truth value as ||. The flag
        /// changes only for presets set to Hunt, or when force is true.
        /// </summary>
        public void SetEndlessHunt(bool value, bool force = false)
        {
            if (AiPreset.EndlessHuntBehave == EndlessHuntBehave.Hunt | force)
            {
                _endlessHunt = value;
            }
        }

        /// <summary>
        /// Sets the leader in the first FollowTarget state, then enters it. First throws when no
        /// such state is registered.
        /// </summary>
        public void StartFollowing(Creature creature)
        {
            var followState = (FollowTarget)_aiStates.First(state => state is FollowTarget);
            followState.SetFollowTarget(creature);
            SetState<FollowTarget>();
        }

        /// <summary>
        /// Clears the leader but leaves the current state unchanged.
        /// </summary>
        public void StopFollowing()
        {
            var followState = (FollowTarget)_aiStates.First(state => state is FollowTarget);
            followState.DeleteFollowTarget();
        }

        /// <summary>
        /// Dispatches on the target type. The 'as' casts give null when Value does not match, and
        /// any other target type is ignored.
        /// </summary>
        public void SelectTarget(AiTarget target)
        {
            switch(target.Type)
            {
                case AiTargetType.Creature:
                    SelectTarget(target.Value as Creature);
                    break;
                case AiTargetType.Obstacle:
                    SelectTarget(target.Value as MapObstacle);
                    break;
            }
        }

        /// <summary>
        /// Queues the obstacle id once, which also switches ValidTargetsMask to 3, then aims the
        /// Attack state at the obstacle and enters it.
        /// </summary>
        public void SelectTarget(MapObstacle obstacle)
        {
            var attackState = (Attack)_aiStates.First(aiState => aiState is Attack);
            if (attackState == null)
            {
                return;
            }
            if (!_obstaclesToKillIds.Contains(obstacle.UniqueId))
            {
                _obstaclesToKillIds.Add(obstacle.UniqueId);
            }
            attackState.SelectTarget(obstacle);
            SetState<Attack>();
        }

        /// <summary>
        /// Aims the first Attack state at the creature and enters it, bypassing AllowTransitions.
        /// </summary>
        public void SelectTarget(Creature creature)
        {
            var attackState = (Attack)_aiStates.First(aiState => aiState is Attack);
            if (attackState == null)
            {
                return;
            }
            attackState.SelectTarget(creature);
            SetState<Attack>();
        }

        /// <summary>
        /// The noise kind arrives as an int and is cast to NoiseType before it goes through
        /// SendEvent.
        /// </summary>
        public void PropagateNoise(CellPosition noiseSource, int noiseType)
        {
            var noiseEvent = new NoiseAIEvent(noiseSource, (NoiseType)noiseType);
            SendEvent(noiseEvent);
        }

        /// <summary>
        /// Wraps the gift and its cell in an event and sends it through SendEvent.
        /// </summary>
        public void PropagatePlayerItemGift(CellPosition giftPos, BasePickupItem gift)
        {
            var dropItemEvent = new PlayerDropItemAIEvent(giftPos, gift);
            SendEvent(dropItemEvent);
        }

        /// <summary>
        /// With isOut the monster leaves stasis straight into Idle; otherwise it enters the Stasis
        /// state.
        /// </summary>
        public void Stasis(bool isOut = false)
        {
            if (isOut)
            {
                SetState<Idle>();
                return;
            }
            SetState<Stasis>();
        }

        public void Eccolapse()
        {
            SetState<Eccolapsed>();
        }

        public void EccolapseBack()
        {
            SetState<EccolapseBack>();
        }

        /// <summary>
        /// The current state always reacts, even with transitions locked. Returns true only when
        /// the state machine made a transition for this event.
        /// </summary>
        public bool SendEvent(IAIEvent aiEvent)
        {
            CurrentState.ReactToEvent(aiEvent);
            if(!AllowTransitions)
            {
                return false;
            }
            return _aiStateMachine.TryTransitionByEvent(aiEvent);
        }

        /// <summary>
        /// Sends the qmorphos change through SendEvent, so states and event transitions can react
        /// to it.
        /// </summary>
        public void OnQmorphosStageChanged()
        {
            var qmorphosEvent = new QmorphosChangedAIEvent();
            SendEvent(qmorphosEvent);
        }

        /// <summary>
        /// Unlike SendEvent, this returns before building the event when transitions are locked, so
        /// the current state does not react to the dodge either.
        /// </summary>
        public void OnMissedDamage(Creature damageDealer, CellPosition damageSource)
        {
            if (!AllowTransitions)
            {
                return;
            }
            var damageEvent = new DamageDodgeAIEvent(damageSource, damageDealer);
            SendEvent(damageEvent);
        }

        /// <summary>
        /// Same gating as OnMissedDamage, for damage that landed.
        /// </summary>
        public void OnGainedDamage(Creature damageDealer, CellPosition damageSource)
        {
            if (!AllowTransitions)
            {
                return;
            }
            var damageEvent = new DamageAIEvent(damageSource, damageDealer);
            SendEvent(damageEvent);
        }

        /// <summary>
        /// Returns the nearest visible grenade whose explosion radius covers cellPosition, or null.
        /// The pooled list goes back to the pool in finally on every exit path.
        /// </summary>
        public BaseEntity GetClosestDangerousGrenade(CellPosition cellPosition)
        {
            var visibleEntities = CollectionPool<List<BaseEntity>, BaseEntity>.Get();
            try
            {
                Vision.GetVisibleEntities(visibleEntities);
                
                // Walks backwards so RemoveAt does not shift entries that have not been checked
                // yet.
                for (var i = visibleEntities.Count - 1; i >= 0; i--)
                {
                    if (visibleEntities[i] is not GrenadeEntity grenade)
                    {
                        visibleEntities.RemoveAt(i);
                        continue;
                    }
                    
                    var explosionId = grenade.GrenadeItem.Record<GrenadeRecord>().Explosion;
                    var radiusOfCollateral = Data.Explosions.GetRecord(explosionId).Parameters.Radius;
                    // Squared distances avoid a square root. For example, with radius 3 the limit
                    // is 9: a grenade at squared distance 10 is dropped and one at 9 is kept.
                    if (CellPosition.DistanceSquared(visibleEntities[i].Position, cellPosition) > radiusOfCollateral * radiusOfCollateral)
                    {
                        visibleEntities.RemoveAt(i);
                    }
                }

                if (visibleEntities.Count == 0)
                {
                    return null;
                }
                
                return visibleEntities.GetMinItem(entity => CellPosition.DistanceSquared(entity.Position, cellPosition));
            }
            finally
            {
                CollectionPool<List<BaseEntity>, BaseEntity>.Release(visibleEntities);
            }
        }

        /// <summary>
        /// Steps one cell away from position. It tries the straight-away direction first, then the
        /// neighbours one and two places either side of it in the clockwise ring, left before right
        /// each time. Side steps count only if they increase the squared distance from position.
        /// Returns MoveToPosition's result, or false when no step qualifies.
        /// </summary>
        public bool TryMoveAway(CellPosition position, out bool wasMove, out bool wasAttack, bool forceInstantMove = false, bool canDestroyObstacles = false, bool canAttackAllies = false, bool canAttackEnemies = true)
        {
            // Local function for wrapping index around (circularly)
            int GetWrappedIndex(int index, int length)
            {
                // C# % keeps the dividend's sign, so the length is added before the second %. With
                // length 8, index -1 gives (-1 + 8) % 8 = 7.
                return (index % length + length) % length;
            }

            // Evaluate distance squared once
            var monsterPosition = Monster.CreatureData.Position;
            // Baseline that a side step has to beat. The straight-away step is taken without this
            // check.
            var monstDistSqr = CellPosition.DistanceSquared(position, monsterPosition);

            // Calculate the direction away from the target
            var dirAway = position.CalcDirection(Monster.CreatureData.Position);

            // Passability is always measured from the monster's own cell. CanMoveTo captures this
            // cell.
            var currentCell = _mapGrid.GetCell(Monster.CreatureData.Position);

            // Helper local function to check if moving to a given cell is valid
            bool CanMoveTo(Direction direction)
            {
                var posToMove = currentCell.Position.ChangePositionByDir(direction);
                var cellToMove = _mapGrid.GetCell(posToMove);

                return cellToMove != null && _mapGrid.IsPassable(currentCell, cellToMove, DefaultPassMask);
            }

            // Initial values
            wasMove = false;
            wasAttack = false;

            // Direction away from target
            var posAway = Monster.CreatureData.Position.ChangePositionByDir(dirAway);
            var cellAway = _mapGrid.GetCell(posAway);
            if (cellAway != null && _mapGrid.IsPassable(currentCell, cellAway, DefaultPassMask))
            {
                return MoveToPosition(
                    posAway.X, posAway.Y,
                    ref wasMove, ref wasAttack,
                    forceInstantMove, canDestroyObstacles, canAttackAllies, canAttackEnemies);
            }

            // Clockwise and counter-clockwise directions
            var clockWiseDirections = CellPosition.ClockWiseDirections;
            int dirAwayIndex = Array.IndexOf(clockWiseDirections, dirAway);

            var oneLeftDir = clockWiseDirections[GetWrappedIndex(dirAwayIndex - 1, clockWiseDirections.Length)];
            var oneRightDir = clockWiseDirections[GetWrappedIndex(dirAwayIndex + 1, clockWiseDirections.Length)];

            // 1. Try moving in adjacent clockwise and counter-clockwise directions
            var canMoveOneLeft = CanMoveTo(oneLeftDir);
            var posOneLeft = Monster.CreatureData.Position.ChangePositionByDir(oneLeftDir);

            var canMoveOneRight = CanMoveTo(oneRightDir);
            var posOneRight = Monster.CreatureData.Position.ChangePositionByDir(oneRightDir);

            if (canMoveOneLeft && monstDistSqr < CellPosition.DistanceSquared(posOneLeft, position))
            {
                return MoveToPosition(
                    posOneLeft.X, posOneLeft.Y,
                    ref wasMove, ref wasAttack,
                    forceInstantMove, canDestroyObstacles, canAttackAllies, canAttackEnemies);
            }

            if (canMoveOneRight && monstDistSqr < CellPosition.DistanceSquared(posOneRight, position))
            {
                return MoveToPosition(
                    posOneRight.X, posOneRight.Y,
                    ref wasMove, ref wasAttack,
                    forceInstantMove, canDestroyObstacles, canAttackAllies, canAttackEnemies);
            }

            // 2. Try moving two steps clockwise and counter-clockwise directions
            var twoLeftDir = clockWiseDirections[GetWrappedIndex(dirAwayIndex - 2, clockWiseDirections.Length)];
            var twoRightDir = clockWiseDirections[GetWrappedIndex(dirAwayIndex + 2, clockWiseDirections.Length)];

            var canMoveTwoLeft = CanMoveTo(twoLeftDir);
            var posTwoLeft = Monster.CreatureData.Position.ChangePositionByDir(twoLeftDir);

            var canMoveTwoRight = CanMoveTo(twoRightDir);
            var posTwoRight = Monster.CreatureData.Position.ChangePositionByDir(twoRightDir);

            if (canMoveTwoLeft && monstDistSqr < CellPosition.DistanceSquared(posTwoLeft, position))
            {
                return MoveToPosition(
                    posTwoLeft.X, posTwoLeft.Y,
                    ref wasMove, ref wasAttack,
                    forceInstantMove, canDestroyObstacles, canAttackAllies, canAttackEnemies);
            }

            if (canMoveTwoRight && monstDistSqr < CellPosition.DistanceSquared(posTwoRight, position))
            {
                return MoveToPosition(
                    posTwoRight.X, posTwoRight.Y,
                    ref wasMove, ref wasAttack,
                    forceInstantMove, canDestroyObstacles, canAttackAllies, canAttackEnemies);
            }

            // No valid moves found
            return false;
        }


        /// <summary>
        /// Performs one step toward an adjacent target cell. It checks, in order: grenade
        /// avoidance, destroying an obstacle, passability, opening a closed door, attacking a door,
        /// moving into an empty cell, and attacking a creature. Returns true when an action was
        /// taken, and wasMove or wasAttack tell which kind.
        /// </summary>
        public bool MoveToPosition(
            int targetX, int targetY,
            ref bool wasMove, ref bool wasAttack,
            bool forceInstantMove = false,
            bool canDestroyObstacles = false,
            bool canAttackAllies = false,
            bool canAttackEnemies = true,
            bool avoidVisibleGrenades = false
        )
        {
            // Uses the current weapon when it is melee, or has no weapon record, and can attack.
            // Otherwise it falls back to the bare hands slot and then to the arm stump slot.
            BasePickupItem GetMeleeWeapon()
            {
                var weapon = Monster.CreatureData.Inventory.CurrentWeapon;

                var weaponComponent = weapon?.Comp<WeaponComponent>();

                var weaponRecord = weapon?.Record<WeaponRecord>();
                if (weaponRecord is null || weaponRecord.IsMelee)
                {
                    if (weaponComponent is { CanAttack: true })
                    {
                        return weapon;
                    }
                }

                return Monster.CreatureData.Inventory.BareHandsSlot.First ??
                       Monster.CreatureData.Inventory.ArmStumpSlot.First;
            }

            var currentCell = _mapGrid.GetCell(Monster.CreatureData.Position, false);
            // Visibility of the starting cell is captured before any move. It is later used to
            // decide whether the move can be instant.
            var wasSeen = currentCell.isSeen;
            var targetCell = _mapGrid.GetCell(targetX, targetY);
            wasMove = false;
            wasAttack = false;

            if (avoidVisibleGrenades)
            {
                if (GetClosestDangerousGrenade(targetCell.Position) is not null)
                {
                    return false;
                }
            }

            // if the target is own obstacle start destoying it instantly
            foreach (var obstacle in _mapObstacles.GetAll(targetX, targetY, false, true))
            {
                if (!canDestroyObstacles || obstacle == null || obstacle.Occupy == false ||
                    !obstacle.IsNeighbourCell(new CellPosition(targetX, targetY)))
                {
                    continue;
                }

                Monster.MeleeAttack(targetX, targetY, obstacle, GetMeleeWeapon(), !Monster.IsSeenByPlayer);

                return true;
            }

            if (targetCell == null || !_mapGrid.IsPassable(currentCell, targetCell, DefaultPassMask))
            {
                return false;
            }

            // A closed door is opened rather than attacked when the preset can open doors. This
            // counts as a move.
            if (targetCell.specialFlag == MapCellSpecialFlag.ClosedDoor && AiPreset.CanOpenDoor)
            {
                wasMove = true;
                PlayerInteractionSystem.OpenDoorAsAI(_mapGrid, _creatures, _mapObstacles, _turnController, targetX,
                    targetY);
                return true;
            }
            
            // open door check and murder the door check
            if (targetCell.IsDoor)
            {
                if (!CanMeleeAttackDoor)
                {
                    return false;
                }
                
                wasMove = true;
                var door = _mapObstacles.Get<Door>(targetX, targetY);

                var instaMurder = forceInstantMove ||
                                  (!Monster.IsSeenByPlayer && !_mapGrid.GetCell(door.Position).isSeen);
                Monster.MeleeAttackDoor(door.Door, instaMurder, GetMeleeWeapon());

                return true;
            }

            // An empty cell is simply entered. The move is instant when forced, or when neither
            // the start cell nor the target cell is seen.
            var creature = _creatures.GetCreature(targetX, targetY);
            if (creature == null)
            {
                wasMove = true;
                Monster.Move(targetX, targetY, forceInstantMove || !wasSeen && !targetCell.isSeen);
                return true;
            }

            if (creature != null)
            {
                var isAlly = creature.IsAlly(Monster);
                // & binds tighter than ||, so this reads (enemy and enemies allowed) or (preset
                // ignores allies and allies allowed). For example, an ally target with both ally
                // flags true is attacked, and the monster becomes a traitor.
                if (!isAlly & canAttackEnemies || AiPreset.IgnoreAllies & canAttackAllies)
                {
                    wasAttack = true;
                    Monster.MeleeAttack(targetX, targetY, creature, GetMeleeWeapon(), !Monster.IsSeenByPlayer);
                    
                    if (isAlly)
                    {
                        Monster.BecameTraitor();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An obstacle counts as dangerous when it explodes on destruction, is a barrel, or is a
        /// liquid bank holding toxic liquid.
        /// </summary>
        private bool IsObstacleDangerous(MapObstacle obstacle)
        {
            return obstacle.HasComponent<ExplosionOnDestroy>()
                   || obstacle.HasComponent<Barrel>()
                   || (obstacle.HasComponent<LiquidBank>() &&
                       obstacle.GetComponent<LiquidBank>().LiquidType == LiquidType.Toxic);
        }

        /// <summary>
        /// Moves to a random passable neighbour, using cells that are not dangerous whenever at
        /// least one exists. The three flags set or clear their mask bits explicitly, so the
        /// DefaultPassMask value for those bits does not matter.
        /// </summary>
        public bool MoveToRandomPos(
            bool canWalkOnMonsters = false, 
            bool ignoreDangerousTerrain = false,
            bool canWalkOnPlayer = false)
        {
            var passMask = DefaultPassMask;
            if (ignoreDangerousTerrain)
            {
                passMask |= MapCell.HazardousObstacles;
            }
            else
            {
                passMask &= ~MapCell.HazardousObstacles;
            }

            if (canWalkOnMonsters)
            {
                passMask |= ObstacleType.Monster;
            }
            else
            {
                passMask &= ~ObstacleType.Monster;
            }

            if (canWalkOnPlayer)
            {
                passMask |= ObstacleType.Player;
            }
            else
            {
                // SetPassMask always sets the Player bit, so it is cleared here unless
                // canWalkOnPlayer is set.
                passMask &= ~ObstacleType.Player;
            }

            _cellCache.Clear();
            var monsterCell = Monster.CreatureData.Position;
            
            var oldCell = _mapGrid.GetCell(monsterCell);
            
            _mapGrid.GetAdjacentCells(oldCell, _cellCache);
            
            for (var i = _cellCache.Count - 1; i >= 0; i--)
            {
                var cell = _cellCache[i];
                // Closed doors are dropped even when they are passable, so a random step never
                // tries to open one.
                if (!_mapGrid.IsPassable(oldCell, cell, passMask) || cell.specialFlag  == MapCellSpecialFlag.ClosedDoor)
                {
                    _cellCache.RemoveAt(i);
                }
            }

            if (_cellCache.Count == 0)
            {
                return false;
            }

            // Dangerous cells are removed only when a safe one exists. For example, with 3
            // candidates of which 1 is dangerous the pick is among 2; if all 3 are dangerous the
            // pick is among all 3.
            if (_cellCache.Any(cell => !cell.IsDangerous()))
            {
                // removing dangerous cells options, if there are any
                for (var i = _cellCache.Count - 1; i >= 0; i--)
                {
                    var cell = _cellCache[i];
                    if (cell.IsDangerous())
                    {
                        _cellCache.RemoveAt(i);
                    }
                }
            }

            var posToMove = _cellCache.GetRandomItem();
            Monster.Move(posToMove.X, posToMove.Y);
            return true;
        }
        
        

        /// <summary>
        /// Writes the next cell toward targetPos into x and y, and leaves them untouched on
        /// failure. Creature and entity flags are refreshed first. For an obstacle target, the
        /// target cell's blocking flag is lifted so a path can end on it, and it is restored before
        /// either return.
        /// </summary>
        public bool GetNextPosToTarget(ref int x, ref int y, CellPosition targetPos, bool targetIsObstacle, ObstacleType passMask, AiTarget aiTarget = default)
        {

            CreatureSystem.RefreshMonstersAndEntitiesFlags(_mapGrid, _creatures, _mapEntities, targetPos, Monster);
            var targetCell = _mapGrid.GetCell(targetPos);
            var saveTargetFlag = targetCell.IsObjBlockPass;
            if (targetIsObstacle)
            {
                targetCell.IsObjBlockPass = false;
            }
            
            MapCell nextCellCache;
            CellPosition playerPosition = _creatures.Player.CreatureData.Position;
            var distanceFromMonsterToPlayerSqrMagnitude = playerPosition.DistanceSquared(Monster.CreatureData.Position);
            var distanceFromTargetToPlayerSqrMagnitude = targetPos.DistanceSquared(playerPosition);

            // When either the monster or the target is more than 8 cells from the player,
            // TryGetNextPos runs with the monster and target context. Otherwise
            // TryGetAccurateNextPos runs. For example, a monster 6 cells right and 6 cells down
            // from the player is at 72 > 64 and takes the first path.
            if (distanceFromMonsterToPlayerSqrMagnitude > BEST_PATHFINDER_RADIUS_SQR ||
                distanceFromTargetToPlayerSqrMagnitude > BEST_PATHFINDER_RADIUS_SQR)
            {
                MapCell resultCell = null;
                var currentCell = _mapGrid.GetCell(Monster.CreatureData.Position);
                var targetCellLocal = _mapGrid.GetCell(targetPos);
                var result = _pathfinder.TryGetNextPos(currentCell, targetCellLocal, passMask, out resultCell, Monster, aiTarget);
                if (!result)
                {
                    // If no path is found, the search runs once more with the hazardous bits added
                    // to the mask.
                    passMask |= MapCell.HazardousObstacles;
                    result = _pathfinder.TryGetNextPos(currentCell, targetCellLocal, passMask, out resultCell, Monster, aiTarget);
                }

                if (result)
                {
                    x = resultCell.X;
                    y = resultCell.Y;
                }

                targetCell.IsObjBlockPass = saveTargetFlag;
                return result;
            }

            MapCell originCell;
            MapCell targetCell2;
            bool flag;
            originCell = _mapGrid.GetCell(Monster.CreatureData.Position);
            targetCell2 = _mapGrid.GetCell(targetPos);
            flag = _pathfinder.TryGetAccurateNextPos(originCell, targetCell2, passMask, out nextCellCache);
            if (!flag)
            {
                // Same hazard-tolerant retry for the accurate pathfinder.
                passMask |= MapCell.HazardousObstacles;
                flag = _pathfinder.TryGetAccurateNextPos(originCell, targetCell2, passMask,
                    out nextCellCache);
            }

            if (flag)
            {
                x = nextCellCache.X;
                y = nextCellCache.Y;
            }
            targetCell.IsObjBlockPass = saveTargetFlag;
            return flag;
        }

        /// <summary>
        /// Drops cached vision only when the facing actually changed.
        /// </summary>
        public void OnChangedDirection(bool hasDelta)
        {
            if (hasDelta)
            {
                _vision.Clear();
            }
        }
        
        /// <summary>
        /// Shoots only with a ranged weapon that is unbroken and can attack, and only when rays
        /// trace clear both ways. It then faces the target, picks a fire mode, and fires. The shot
        /// is instant when neither the monster nor the target cell is seen.
        /// </summary>
        public bool TryShoot(CellPosition targetPos, bool useBestFireMode = true)
        {
            var weapon = Monster.CreatureData.Inventory.CurrentWeapon;
            var weaponComponent = weapon?.Comp<WeaponComponent>();
            var weaponBreakable = weapon?.Comp<BreakableItemComponent>();

            var weaponRecord = weapon?.Record<WeaponRecord>();
            if (weaponRecord is null || weaponRecord.IsMelee ||  weaponBreakable.IsBroken || !weaponComponent.CanAttack)
            {
                return false;
            }
            
            if(!ShootTargetReachable(Monster.CreatureData.Position, targetPos))
            {
                return false;
            }

            Monster.ChangeDirection(targetPos, true, false, true);
            
            var targetCell = _mapGrid.GetCell(targetPos);
            var instantAction = !Monster.IsSeenByPlayer && !targetCell.isSeen;
            
            SetFireMode(targetPos, useBestFireMode);
            Monster.Shoot(targetPos.X, targetPos.Y, instantAction);
            return true;
        }

        /// <summary>
        /// Tries each of the weapon's fire modes in turn and leaves the one with the most average
        /// hits, or the fewest when isBest is false. Strict comparisons keep the earlier mode on
        /// ties; for example, hits of 1.2, 2.5 and 2.5 pick the second. With no fire modes listed,
        /// the original mode stays.
        /// </summary>
        private void SetFireMode(CellPosition targetPos, bool isBest)
        {
            var weapon = Monster.CreatureData.Inventory.CurrentWeapon;
            var record = weapon.Record<WeaponRecord>();
            var weaponComponent = weapon.Comp<WeaponComponent>();
            var oldFiremode = weaponComponent.CurrentFireMode;
            float firemodeEfficiency = isBest ? float.MinValue : float.MaxValue;
            foreach (var firerModeStr in record.Firemodes)
            {
                var newFiremode = Data.Firemodes.GetRecord(firerModeStr);
                weaponComponent.CurrentFireMode = newFiremode;
                _pathCache.Clear();
                var averageHits = FirearmSystem.GetAverageHits(_mapRenderer, _mapGrid, Monster, _pathCache, weapon, targetPos);
                if (isBest)
                {
                    if (firemodeEfficiency < averageHits)
                    {
                        firemodeEfficiency = averageHits;
                        oldFiremode = newFiremode;
                    }
                }
                else
                {
                    if (firemodeEfficiency > averageHits)
                    {
                        firemodeEfficiency = averageHits;
                        oldFiremode = newFiremode;
                    }
                }
            }
            weaponComponent.CurrentFireMode = oldFiremode;
        }

        /// <summary>
        /// The ray must reach the target from the shooter and also reach the shooter from the
        /// target.
        /// </summary>
        public bool ShootTargetReachable(CellPosition shooterPos, CellPosition target)
        {
            return RaycastShoot(shooterPos, target) && RaycastShoot(target, shooterPos);
        }

        /// <summary>
        /// Steps the ray cell by cell. It fails on a missing or non-floor cell, or on an ally
        /// standing in the line unless the preset ignores allies or the ally can serve as cover.
        /// Reaching the target succeeds before its occupant is checked, and the shooter's own cell
        /// is skipped. A ray that completes without reaching the target fails.
        /// </summary>
        bool RaycastShoot(CellPosition shooterPos, CellPosition targetPos)
        {
            var ray = VisionRayMath.CreateRay(_mapGrid,
                shooterPos.X,
                shooterPos.Y,
                targetPos.X,
                targetPos.Y,
                0.15);

            while (!ray.IsCompleted)
            {
                VisionRayMath.Step(ref ray);

                var rayCellPos = ray.CurrentPosition;
                var rayCell = _mapGrid.GetCell(rayCellPos);

                if (rayCell is not { IsFloorSurfaceType: true })
                {
                    return false;
                }

                if (rayCellPos.Equals(targetPos))
                {
                    return true;
                }

                if (!rayCellPos.Equals(shooterPos))
                {
                    var creature = _creatures.GetCreature(rayCellPos.X, rayCellPos.Y);
                    if (creature != null &&
                        Monster.IsAlly(creature) &&
                        !AiPreset.IgnoreAllies &&
                        !FirearmSystem.CanMonsterBeAllyCover(Monster, creature)
                       )
                    {
                        return false;
                    }
                }
                
            }

            return false;
        }

        /// <summary>
        /// Looks the timer up by its type key and returns it as read-only. The out value is null
        /// when it is missing.
        /// </summary>
        public bool TryGetTimer(AITimerType timerType, out IReadOnlyAITimer aiTimer)
        {
            bool contains = _timers.TryGetValue(timerType, out AITimer timer);
            aiTimer = timer;
            return contains;
        }
        /// <summary>
        /// Creates the timer and passes no states to AddTimer, so that call leaves its
        /// ElligbleStates as they are.
        /// </summary>
        public void TryAddAnyTimer<TTimer>(AIFactory aiFactory) where TTimer : AITimer
        {
            if(!_anyTimers.Keys.Any(timer => timer is TTimer)) //we dont want it to repeat adding a timer
            {
                var timer = aiFactory.CreateAITimer<TTimer>();
                AddTimer(timer);
            }
        }

        /// <summary>
        /// The state types must be registered, because First throws. AddTimer keys by TimerType, so
        /// a timer with the same TimerType replaces the earlier one.
        /// </summary>
        public void TryAddTimer<TTimer, TState>(AIFactory aiFactory) where TTimer : AITimer where TState : AIState
        {
            if(!_timers.Keys.Any(timer => timer is TTimer)) //we dont want it to repeat adding a timer
            {
                var timer = aiFactory.CreateAITimer<TTimer>();
                var state = _aiStates.First(s => s is TState);
                AddTimer(timer, state);
            }
        }
        /// <summary>
        /// Two-state version of TryAddTimer.
        /// </summary>
        public void TryAddTimer<TTimer, TState1, TState2>(AIFactory aiFactory) where TTimer : AITimer where TState1 : AIState where TState2 : AIState
        {
            if(!_timers.Keys.Any(timer => timer is TTimer)) //we dont want it to repeat adding a timer
            {
                var timer = aiFactory.CreateAITimer<TTimer>();
                var state1 = _aiStates.First(s => s is TState1);
                var state2 = _aiStates.First(s => s is TState2);
                AddTimer(timer, state1, state2);
            }
        }
        /// <summary>
        /// Three-state version of TryAddTimer.
        /// </summary>
        public void TryAddTimer<TTimer, TState1, TState2, TState3>(AIFactory aiFactory) where TTimer : AITimer where TState1 : AIState where TState2 : AIState where TState3 : AIState
        {
            if(!_timers.Keys.Any(timer => timer is TTimer)) //we dont want it to repeat adding a timer
            {
                var timer = aiFactory.CreateAITimer<TTimer>();
                var state1 = _aiStates.First(s => s is TState1);
                var state2 = _aiStates.First(s => s is TState2);
                var state3 = _aiStates.First(s => s is TState3);
                AddTimer(timer, state1, state2, state3);
            }
        }
        /// <summary>
        /// Four-state version of TryAddTimer.
        /// </summary>
        public void TryAddTimer<TTimer, TState1, TState2, TState3, TState4>(AIFactory aiFactory) where TTimer : AITimer where TState1 : AIState where TState2 : AIState where TState3 : AIState where TState4 : AIState
        {
            if(!_timers.Keys.Any(timer => timer is TTimer)) //we dont want it to repeat adding a timer
            {
                var timer = aiFactory.CreateAITimer<TTimer>();
                var state1 = _aiStates.First(s => s is TState1);
                var state2 = _aiStates.First(s => s is TState2);
                var state3 = _aiStates.First(s => s is TState3);
                var state4 = _aiStates.First(s => s is TState4);
                AddTimer(timer, state1, state2, state3, state4);
            }
        }

        /// <summary>
        /// Five-state version of TryAddTimer.
        /// </summary>
        public void TryAddTimer<TTimer, TState1, TState2, TState3, TState4, TState5>(AIFactory aiFactory) where TTimer : AITimer where TState1 : AIState where TState2 : AIState where TState3 : AIState where TState4 : AIState where TState5 : AIState
        {
            if(!_timers.Keys.Any(timer => timer is TTimer)) //we dont want it to repeat adding a timer
            {
                var timer = aiFactory.CreateAITimer<TTimer>();
                var state1 = _aiStates.First(s => s is TState1);
                var state2 = _aiStates.First(s => s is TState2);
                var state3 = _aiStates.First(s => s is TState3);
                var state4 = _aiStates.First(s => s is TState4);
                var state5 = _aiStates.First(s => s is TState5);
                AddTimer(timer, state1, state2, state3, state4, state5);
            }
        }

        /// <summary>
        /// The dictionary indexer overwrites any timer with the same TimerType. The eligible set is
        /// replaced only when states are given, and duplicates collapse in the HashSet.
        /// </summary>
        private void AddTimer(AITimer timer, params AIState[] aIStates)
        {
            _timers[timer.TimerType] = timer;
            if(aIStates.Length > 0)
            {
                timer.ElligbleStates = aIStates.ToHashSet();
            }
        }

        /// <summary>
        /// Fluent helper from AddBranching. Each AddTransition resolves the target type in the
        /// shared state list and returns this builder, so calls can chain.
        /// </summary>
        public class BranchingConfigurator
        {
            private AIStateMachine.IReadOnlyBranching _branching;
            private List<AIState> _aiStates;

            public BranchingConfigurator(AIStateMachine.IReadOnlyBranching branching, List<AIState> aiStates)
            {
                _branching = branching;
                _aiStates = aiStates;
            }

            public BranchingConfigurator AddTransition<ToState>(AIStateMachine.TransitionCondition transitionCondition, string debugName = null) where ToState : AIState
            {
                var toState = _aiStates.First(s => s is ToState);
                _branching.AddTransition(toState, transitionCondition, debugName);
                return this;
            }
        }

        /// <summary>
        /// Event counterpart of BranchingConfigurator, returned by AddEventBranching. Each
        /// AddEventTransition resolves its target type the same way and returns the builder for
        /// chaining.
        /// </summary>
        public class EventBranchingConfigurator
        {
            private AIStateMachine.IReadOnlyEventBranching _eventBranching;
            private List<AIState> _aiStates;

            public EventBranchingConfigurator(AIStateMachine.IReadOnlyEventBranching branching, List<AIState> aiStates)
            {
                _eventBranching = branching;
                _aiStates = aiStates;
            }

            public EventBranchingConfigurator AddEventTransition<ToState>(AIStateMachine.EventTransitionCondition transitionCondition, string debugName = null) where ToState : AIState
            {
                var toState = _aiStates.First(s => s is ToState);
                _eventBranching.AddEventTransition(toState, transitionCondition, debugName);
                return this;
            }
        }
    }
}
