/*
 * Drives an AI through its states. Transitions are registered for a source state or for any state,
 * optionally keyed by an AIEventType, and are tried in the order they were added; the first whose
 * check passes calls SetState. ProcessActionPoint follows ordinary transitions until none fires,
 * then lets the AIManeuverMachine take the action point, and asks the current state to process it
 * only if no maneuver ran. TryTransitionByEvent does the same for event transitions. The last few
 * state changes are kept as TransitionInfo for debug logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public class AIStateMachine
    {
        /// <summary>
        /// Capacity given to LimitedQueue for the transition history.
        /// </summary>
        private const int MAX_TRANSITION_INFOS_LENGTH = 6;
        /// <summary>
        /// In one pass, attempts reaches 21 on the 21st successive transition, and that pass then
        /// logs an error and stops changing state.
        /// </summary>
        private const int MAX_CHANGE_STATE_ATTEMPTS = 20;

        private AIManeuverMachine _aiManeuverMachine;
        /// <summary>
        /// Event type, then source state, maps to the list of event transitions tried for that
        /// pair, in the order they were added.
        /// </summary>
        private Dictionary<AIEventType, Dictionary<AIState, List<IEventTransition>>> _eventTransitions = new Dictionary<AIEventType, Dictionary<AIState, List<IEventTransition>>>();
        /// <summary>
        /// Checked before _eventTransitions for every event, so an any-state event transition takes
        /// priority over a state-specific one.
        /// </summary>
        private Dictionary<AIEventType, List<IEventTransition>> _eventAnyTransitions = new Dictionary<AIEventType, List<IEventTransition>>();
        private Dictionary<AIState, List<ITransition>> _transitions = new Dictionary<AIState, List<ITransition>>();
        /// <summary>
        /// Tried before the current state's own list in TryChangeState, so these take priority.
        /// </summary>
        private List<ITransition> _anyTransitions = new List<ITransition>();

        /// <summary>
        /// States whose ProcessActionPoint ran during the current ProcessActionPoint call; it is
        /// used only to log when a state is processed twice.
        /// </summary>
        private List<AIState> _visitedStatesCache = new List<AIState>();
        private LimitedQueue<TransitionInfo> _transitionInfos = new LimitedQueue<TransitionInfo>(MAX_TRANSITION_INFOS_LENGTH);
        /// <summary>
        /// Null until the first SetState call, so an initial state must be set before
        /// ProcessActionPoint, which calls methods on it.
        /// </summary>
        public AIState CurrentState { get; private set; }
        public IEnumerable<TransitionInfo> TransitionInfos => _transitionInfos;

        /// <summary>
        /// On the first SetState, StateExited receives null because there is no previous state.
        /// </summary>
        public event Action<AIState> StateExited;
        public event Action<AIState> StateEntered;

        public void Initialize(AIManeuverMachine aiManeuverMachine)
        {
            _aiManeuverMachine = aiManeuverMachine;
        }

        /// <summary>
        /// The list for fromState is created on first use, and the order of calls sets the order in
        /// which transitions are tried.
        /// </summary>
        public void AddTransition(AIState fromState, AIState toState, TransitionCondition condition, string debugName = null)
        {
            if (!_transitions.ContainsKey(fromState))
            {
                _transitions[fromState] = new List<ITransition>();
            }

            _transitions[fromState].Add(new Transition(toState, condition, debugName));
        }

        public void AddAnyTransition(AIState toState, TransitionCondition condition, string debugName = null)
        {
            _anyTransitions.Add(new Transition(toState, condition, debugName));
        }

        /// <summary>
        /// The exception states are copied into the transition, which never fires while
        /// CurrentState is one of them.
        /// </summary>
        public void AddAnyTransition(AIState toState, TransitionCondition condition, string debugName, params AIState[] exceptions)
        {
            _anyTransitions.Add(new Transition(toState, condition, exceptions.ToList(), debugName));
        }

        public void AddEventTransition(AIState fromState, AIState toState, AIEventType eventType, EventTransitionCondition condition, string debugName)
        {
            if (!_eventTransitions.ContainsKey(eventType))
            {
                _eventTransitions[eventType] = new Dictionary<AIState, List<IEventTransition>>();
            }

            if (!_eventTransitions[eventType].ContainsKey(fromState))
            {
                _eventTransitions[eventType][fromState] = new List<IEventTransition>();
            }

            _eventTransitions[eventType][fromState].Add(new EventTransition(toState, condition, debugName));
        }

        public void AddEventAnyTransition(AIState toState, AIEventType eventType, EventTransitionCondition condition, string debugName)
        {
            if (!_eventAnyTransitions.ContainsKey(eventType))
            {
                _eventAnyTransitions[eventType] = new List<IEventTransition>();
            }
            
            _eventAnyTransitions[eventType].Add(new EventTransition(toState, condition, debugName));
        }

        public void AddEventAnyTransition(AIState toState, AIEventType eventType, EventTransitionCondition condition, string debugName, params AIState[] exceptions)
        {
            if (!_eventAnyTransitions.ContainsKey(eventType))
            {
                _eventAnyTransitions[eventType] = new List<IEventTransition>();
            }

            _eventAnyTransitions[eventType].Add(new EventTransition(toState, condition, exceptions.ToList(), debugName));
        }

        /// <summary>
        /// Returns the branching so the caller can add its target transitions afterwards; in
        /// fromState's list it keeps the position at which it was added.
        /// </summary>
        public IReadOnlyBranching AddBranching(AIState fromState, TransitionCondition condition)
        {
            if (!_transitions.ContainsKey(fromState))
            {
                _transitions[fromState] = new List<ITransition>();
            }

            var result = new Branching(condition);
            _transitions[fromState].Add(result);
            return result;
        }

        public IReadOnlyEventBranching AddEventBranching(AIState fromState, AIEventType eventType, EventTransitionCondition condition)
        {
            if (!_eventTransitions.ContainsKey(eventType))
            {
                _eventTransitions[eventType] = new Dictionary<AIState, List<IEventTransition>>();
            }

            if (!_eventTransitions[eventType].ContainsKey(fromState))
            {
                _eventTransitions[eventType][fromState] = new List<IEventTransition>();
            }

            var result = new EventBranching(condition);
            _eventTransitions[eventType][fromState].Add(result);
            return result;
        }

        /// <summary>
        /// Order of steps: OnExit on the old state, StateExited, the swap, OnEnter or
        /// OnReturnEnter, StateEntered, then the history entry. OnReturnEnter receives no event.
        /// SetState itself does not compare with the current state; Transition and EventTransition
        /// skip a target equal to CurrentState.
        /// </summary>
        public void SetState(AIState state, bool returnEnter = false, string transitionName = null, IAIEvent aiEvent = null)
        {
            var previousState = CurrentState;
            CurrentState?.OnExit();
            StateExited?.Invoke(CurrentState);

            CurrentState = state;
            if (returnEnter)
            {
                state.OnReturnEnter();
            }
            else
            {
                state.OnEnter(aiEvent);
            }
            StateEntered?.Invoke(state);

            // FromState is "NONE" for the first state; TransitionName is null when SetState is
            // called without a name.
            var transitionInfo = new TransitionInfo
            {
                FromState = previousState == null ? "NONE" : previousState.Name,
                ToState = CurrentState.Name,
                TransitionName = transitionName
            };
            _transitionInfos.Enqueue(transitionInfo);
        }

        /// <summary>
        /// Fires at most one transition and returns true if it did. Any-state event transitions go
        /// first, then those registered for the current state under this event type, and the new
        /// state is not checked for further transitions here.
        /// </summary>
        public bool TryTransitionByEvent(IAIEvent aiEvent)
        {
            if (_eventAnyTransitions.ContainsKey(aiEvent.EventType))
            {
                foreach (var transition in _eventAnyTransitions[aiEvent.EventType])
                {
                    if (transition.TryChangeState(this, aiEvent))
                    {
                        return true;
                    }
                }
            }

            if (!_eventTransitions.ContainsKey(aiEvent.EventType) || !_eventTransitions[aiEvent.EventType].ContainsKey(CurrentState))
            {
                return false;
            }

            foreach (var transition in _eventTransitions[aiEvent.EventType][CurrentState])
            {
                if (transition.TryChangeState(this, aiEvent))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each pass first fires ordinary transitions until none matches, if transitions are
        /// allowed. A maneuver that takes the action point then ends the call; otherwise the
        /// current state processes it. A false result starts another pass, but a later pass in
        /// which no transition fires, or any later pass when transitions are disallowed, logs an
        /// error and returns, because rerunning the same state would fail again. Example: state A
        /// returns false, a transition fires to B, and B returns true, so the call makes two
        /// passes.
        /// </summary>
        public void ProcessActionPoint(bool allowTransitions)
        {
            _visitedStatesCache.Clear();

            // Starts true so the first pass can never take either error exit.
            var canBeProcessedProperly = true;

            do
            {
                if (allowTransitions)
                {
                    var attempts = 0;
                    var states = CollectionPool<List<AIState>, AIState>.Get();
                    var changedState = false;
                    while (TryChangeState())
                    {
                        states.Add(CurrentState);
                        changedState = true;
                        attempts++;
                        if (attempts > MAX_CHANGE_STATE_ATTEMPTS)
                        {
                            Debug.LogError("AI cannot stop at state!");
                            break;
                        }
                    }

                    CollectionPool<List<AIState>, AIState>.Release(states);

                    // Only reached on a pass after a failed one: no transition fired, so the state
                    // that already failed would run again.
                    if (!changedState && !canBeProcessedProperly)
                    {
                        Debug.LogError("AI didn't spent AP but can't change state. Last State: " + CurrentState.Name);
                        return;
                    }
                }
                else if (!canBeProcessedProperly)
                {
                    Debug.LogError("AI didn't spent AP but can't change state. Last State: " + CurrentState.Name);
                    return;
                }

                // A maneuver used the action point, so state processing and any further passes are
                // skipped.
                if (_aiManeuverMachine.TryUseManeuver())
                {
                    break;
                }

                canBeProcessedProperly = CurrentState.ProcessActionPoint();

                // A repeated state is only logged, with the recent transition history; processing
                // goes on.
                if (_visitedStatesCache.Contains(CurrentState))
                {
                    Debug.LogError("AI entered visited state! " + CurrentState.Name);
                    foreach (var transitionInfo in _transitionInfos)
                    {
                        Debug.Log(transitionInfo);
                    }
                }
                _visitedStatesCache.Add(CurrentState);

            } while (!canBeProcessedProperly);
        }

        /// <summary>
        /// Tries every any-state transition, then the current state's list, and fires at most one;
        /// ProcessActionPoint calls it repeatedly to follow chains of transitions.
        /// </summary>
        public bool TryChangeState()
        {
            foreach (var transition in _anyTransitions)
            {
                if (transition.TryChangeState(this))
                {
                    return true;
                }
            }

            if (!_transitions.TryGetValue(CurrentState, out var stateTransitions))
            {
                return false;
            }

            foreach (var transition in stateTransitions)
            {
                if (transition.TryChangeState(this))
                {
                    return true;
                }
            }

            return false;
        }

        private interface IEventTransition
        {
            bool TryChangeState(AIStateMachine aiStateMachine, IAIEvent aiEvent);
            bool CheckCondition(AIStateMachine aiStateMachine, IAIEvent aiEvent);
        }

        private interface ITransition
        {
            bool TryChangeState(AIStateMachine aiStateMachine);
            bool CheckCondition(AIStateMachine aIStateMachine);
        }

        /// <summary>
        /// isTransitioning is false for a plain check and true when SetState follows the check.
        /// Inside a Branching, the target conditions always receive false, and only the branching's
        /// own condition receives true.
        /// </summary>
        public delegate bool TransitionCondition(AIState fromState, AIState toState, bool isTransitioning);
        public delegate bool EventTransitionCondition(IAIEvent aiEvent, AIState fromState, AIState toState, bool isTransitioning);

        /// <summary>
        /// A single target with its condition. A target equal to the current state, or a current
        /// state among ExceptionStates, is rejected before Condition is invoked, so Condition is
        /// not called in those cases.
        /// </summary>
        private class Transition : ITransition
        {
            public readonly AIState ToState;
            public readonly TransitionCondition Condition;
            public readonly List<AIState> ExceptionStates;
            public readonly string DebugName;

            public Transition(AIState toState, TransitionCondition condition, string debugName)
            {
                ToState = toState;
                Condition = condition;
                ExceptionStates = new List<AIState>();
                DebugName = debugName;
            }

            public Transition(AIState toState, TransitionCondition condition, List<AIState> exceptionStates, string debugName)
            {
                ToState = toState;
                Condition = condition;
                ExceptionStates = new List<AIState>(exceptionStates);
                DebugName = debugName;
            }

            /// <summary>
            /// This plain check is the one Branching uses on its targets; only TryChangeState
            /// passes true.
            /// </summary>
            public bool CheckCondition(AIStateMachine aiStateMachine)
            {
                return CheckCondition(aiStateMachine, false);
            }

            private bool CheckCondition(AIStateMachine aiStateMachine, bool isTransitioning = false)
            {
                return ToState != aiStateMachine.CurrentState
                    && !ExceptionStates.Contains(aiStateMachine.CurrentState)
                    && Condition.Invoke(aiStateMachine.CurrentState, ToState, isTransitioning);
            }

            public bool TryChangeState(AIStateMachine aiStateMachine)
            {
                if (CheckCondition(aiStateMachine, true))
                {
                    aiStateMachine.SetState(ToState, false, DebugName);
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Works like Transition, but passes the event to the condition and on to the target's
        /// OnEnter.
        /// </summary>
        private class EventTransition : IEventTransition
        {
            public readonly AIState ToState;
            public readonly EventTransitionCondition Condition;
            public readonly List<AIState> ExceptionStates;
            public readonly string DebugName;

            public EventTransition(AIState toState, EventTransitionCondition condition, string debugName)
            {
                ToState = toState;
                Condition = condition;
                ExceptionStates = new List<AIState>();
                DebugName = debugName;
            }

            public EventTransition(AIState toState, EventTransitionCondition condition, List<AIState> exceptionStates, string debugName)
            {
                ToState = toState;
                Condition = condition;
                ExceptionStates = new List<AIState>(exceptionStates);
                DebugName = debugName;
            }

            public bool CheckCondition(AIStateMachine aiStateMachine, IAIEvent aiEvent)
            {
                return CheckCondition(aiStateMachine, aiEvent, false);
            }

            private bool CheckCondition(AIStateMachine aiStateMachine, IAIEvent aiEvent, bool isTransitioning = false)
            {
                return ToState != aiStateMachine.CurrentState
                    && !ExceptionStates.Contains(aiStateMachine.CurrentState)
                    && Condition.Invoke(aiEvent, aiStateMachine.CurrentState, ToState, isTransitioning);
            }

            public bool TryChangeState(AIStateMachine aiStateMachine, IAIEvent aiEvent)
            {
                if (CheckCondition(aiStateMachine, aiEvent, true))
                {
                    aiStateMachine.SetState(ToState, false, DebugName, aiEvent);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Picks the first added target whose own check passes and fires it only if the shared
        /// Condition also accepts that target. When the shared condition rejects the first match,
        /// later targets are not tried.
        /// </summary>
        private class EventBranching : IEventTransition, IReadOnlyEventBranching
        {
            public readonly EventTransitionCondition Condition;
            public readonly List<EventTransition> _eventTransitions = new List<EventTransition>();
            public readonly List<AIState> ExceptionStates;

            public EventBranching(EventTransitionCondition condition)
            {
                Condition = condition;
                ExceptionStates = new List<AIState>();
            }

            public EventBranching(EventTransitionCondition condition, List<AIState> exceptionStates, string debugName)
            {
                Condition = condition;
                ExceptionStates = new List<AIState>(exceptionStates);
            }

            public void AddEventTransition(AIState toState, EventTransitionCondition condition, string debugName)
            {
                var transition = new EventTransition(toState, condition, debugName);
                _eventTransitions.Add(transition);
            }

            public bool TryChangeState(AIStateMachine aiStateMachine, IAIEvent aiEvent)
            {
                if (CheckCondition(aiStateMachine, aiEvent, out var transition, true))
                {
                    // The target's own name is recorded, because the branching has none of its
                    // own.
                    aiStateMachine.SetState(transition.ToState, false, transition.DebugName, aiEvent);
                    return true;
                }
                return false;
            }

            public bool CheckCondition(AIStateMachine aiStateMachine, IAIEvent aiEvent)
            {
                return CheckCondition(aiStateMachine, aiEvent, out var transition);
            }

            private bool CheckCondition(AIStateMachine aiStateMachine, IAIEvent aiEvent, out EventTransition chosenTransition, bool isTransitioning = false)
            {
                if (ExceptionStates.Contains(aiStateMachine.CurrentState))
                {
                    chosenTransition = null;
                    return false;
                }

                EventTransition transition = null;
                foreach (var eventTransition in _eventTransitions)
                {
                    if (eventTransition.CheckCondition(aiStateMachine, aiEvent))
                    {
                        transition = eventTransition;
                        break;
                    }
                }

                if (transition == null)
                {
                    chosenTransition = null;
                    return false;
                }
                if (Condition.Invoke(aiEvent, aiStateMachine.CurrentState, transition.ToState, isTransitioning))
                {
                    chosenTransition = transition;
                    return true;
                }

                chosenTransition = null;
                return false;
            }
        }

        /// <summary>
        /// Groups several targets under one shared condition, in a source state's list of
        /// transitions.
        /// </summary>
        private class Branching : ITransition, IReadOnlyBranching
        {
            public readonly TransitionCondition Condition;
            public readonly List<AIState> ExceptionStates;
            private readonly List<Transition> _transitions = new List<Transition>();

            public Branching(TransitionCondition condition)
            {
                Condition = condition;
                ExceptionStates = new List<AIState>();
            }

            public Branching(TransitionCondition condition, List<AIState> exceptionStates)
            {
                Condition = condition;
                ExceptionStates = new List<AIState>(exceptionStates);
            }

            public bool TryChangeState(AIStateMachine aiStateMachine)
            {
                if (CheckCondition(aiStateMachine, out var transition, true))
                {
                    aiStateMachine.SetState(transition.ToState, false, transition.DebugName);
                    return true;
                }

                return false;
            }

            public void AddTransition(AIState toState, TransitionCondition transitionCondition, string debugName = null)
            {
                var transition = new Transition(toState, transitionCondition, debugName);
                _transitions.Add(transition);
            }

            public bool CheckCondition(AIStateMachine aiStateMachine)
            {
                return CheckCondition(aiStateMachine, out var transition);
            }

            /// <summary>
            /// Example: targets B (its condition false) and C (its condition true), and a shared
            /// condition that rejects C. C is chosen, the shared check fails, and the method
            /// returns false without looking further.
            /// </summary>
            private bool CheckCondition(AIStateMachine aiStateMachine, out Transition chosenTransition, bool isTransitioning = false)
            {
                if (ExceptionStates.Contains(aiStateMachine.CurrentState))
                {
                    chosenTransition = null;
                    return false;
                }

                Transition transition = null;
                foreach (var branchingTransition in _transitions)
                {
                    if (branchingTransition.CheckCondition(aiStateMachine))
                    {
                        transition = branchingTransition;
                        break;
                    }
                }

                if (transition == null)
                {
                    chosenTransition = null;
                    return false;
                }
                if (Condition.Invoke(aiStateMachine.CurrentState, transition.ToState, isTransitioning))
                {
                    chosenTransition = transition;
                    return true;
                }

                chosenTransition = null;
                return false;
            }
        }

        /// <summary>
        /// Exposes only AddTransition, so callers of AddBranching can add targets but cannot check
        /// or fire the branching.
        /// </summary>
        public interface IReadOnlyBranching
        {
            public void AddTransition(AIState toState, TransitionCondition transitionCondition, string debugName = null);
        }

        public interface IReadOnlyEventBranching
        {
            public void AddEventTransition(AIState toState, EventTransitionCondition condition, string debugName);
        }

        /// <summary>
        /// One history entry; ToString gives "From -&gt; To: Name", the form logged when a state is
        /// processed twice.
        /// </summary>
        public struct TransitionInfo
        {
            public string FromState;
            public string ToState;
            public string TransitionName;

            public override string ToString()
            {
                return $"{FromState} -> {ToState}: {TransitionName}";
            }
        }
    }
}
