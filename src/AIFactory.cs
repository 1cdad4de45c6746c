/*
 * Builds AI states, maneuvers, timers and maneuver machines and hands each new object to
 * _state.Resolve before returning it. The constructor registers activators with LoadFromJSON so
 * that objects of these four types read from JSON are created by the same methods; the JSON node
 * passed in is ignored. Every creation path uses _state, so these methods work only once the state
 * has been injected into this factory.
 */
using System;
using SimpleJSON;

namespace MELLAFEN
{
    [RegisterInState]
    public class AIFactory
    {
        [InjectState] private readonly State _state;

        /// <summary>
        /// The AIManeuverMachine activator builds its object with new through
        /// CreateAIManeuverMachine, so the requested type is ignored for it.
        /// </summary>
        public AIFactory()
        {
            LoadFromJSON.AddCustomActivator(typeof(AIState), CreateAIStateFromJson);
            LoadFromJSON.AddCustomActivator(typeof(AITimer), CreateAITimerFromJson);
            LoadFromJSON.AddCustomActivator(typeof(AIManeuver), CreateAIManeuverFromJson);
            LoadFromJSON.AddCustomActivator(typeof(AIManeuverMachine), (t,n) => CreateAIManeuverMachine());
        }

        public object CreateAIState(Type aiStateType)
        {
            // Activator.CreateInstance needs a public parameterless constructor on aiStateType,
            // and this overload does not check the type against AIState the way the generic
            // overload's constraint does.
            object state = Activator.CreateInstance(aiStateType);
            _state.Resolve(state);
            return state;
        }

        public T CreateAIState<T>() where T : AIState
        {
            var state = (T) Activator.CreateInstance(typeof(T));
            _state.Resolve(state);
            return state;
        }
        private object CreateAIStateFromJson(Type arg1, JSONNode arg2)
        {
            return CreateAIState(arg1);
        }

        public object CreateAIManeuver(Type aiManeuverType)
        {
            object maneuver = Activator.CreateInstance(aiManeuverType);
            _state.Resolve(maneuver);
            return maneuver;
        }
        public T CreateAIManeuver<T>() where T : AIManeuver
        {
            var maneuver = (T) Activator.CreateInstance(typeof(T));
            _state.Resolve(maneuver);
            return maneuver;
        }
        private object CreateAIManeuverFromJson(Type arg1, JSONNode arg2) => CreateAIManeuver(arg1);

        public object CreateAITimer(Type aiTimerType)
        {
            object aiTimer = Activator.CreateInstance(aiTimerType);
            _state.Resolve(aiTimer);
            return aiTimer;
        }
        public T CreateAITimer<T>() where T : AITimer
        {
            T aiTimer = (T) Activator.CreateInstance(typeof(T));
            _state.Resolve(aiTimer);
            return aiTimer;
        }
        private object CreateAITimerFromJson(Type arg1, JSONNode arg2) => CreateAITimer(arg1);

        public AIManeuverMachine CreateAIManeuverMachine()
        {
            var aiManeuverMachine = new AIManeuverMachine();
            _state.Resolve(aiManeuverMachine);
            return aiManeuverMachine;
        }
    }
} 
