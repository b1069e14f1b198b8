/*
 * A finite state machine keyed by struct values, where each state maps transitions to target
 * states and may have enter and exit callbacks. States come from AddState or are created
 * implicitly by AddTransition. The first state given to AddState becomes active unless another is
 * forced. DoTransition follows the active state's transition by exiting it, switching ActiveState
 * and entering the target.
 */
using System;
using System.Collections.Generic;

public class FiniteStateMachine<StateType, TransitionType> where StateType : struct where TransitionType : struct
{
    // --------------------------------
    // Private state
    // --------------------------------

    private class State
    {
        private Dictionary<TransitionType, StateType> transitions;
        private Action stateEnterCallback;
        private Action stateExitCallback;

        public State()
        {
            this.transitions = new Dictionary<TransitionType, StateType>();
        }

        /// <summary>
        /// Replaces both callbacks, so an omitted one is cleared; re-adding a state without
        /// callbacks removes them.
        /// </summary>
        public void SetCallbacks(Action onEnter = null, Action onExit = null)
        {
            this.stateEnterCallback = onEnter;
            this.stateExitCallback = onExit;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate transition, which is why the machine's
        /// AddTransition checks HasTransition first.
        /// </summary>
        public void AddTransition(TransitionType transition, StateType targetState)
        {
            transitions.Add(transition, targetState);
        }

        public StateType? GetTargetStateForTransition(TransitionType transition)
        {
            if (transitions.ContainsKey(transition)) {
                StateType newState;
                this.transitions.TryGetValue(transition, out newState);
                return newState;
            }
            return null;
        }

        public bool HasTransition(TransitionType transition)
        {
            return transitions.ContainsKey(transition);
        }

        public void Exit()
        {
            if (stateExitCallback != null) {
                stateExitCallback();
            }
        }

        public void Enter()
        {
            if (stateEnterCallback != null) {
                stateEnterCallback();
            }
        }
    }

    private readonly Dictionary<StateType, State> states;

    // --------------------------------
    // Public
    // --------------------------------

    public StateType? ActiveState;

    public FiniteStateMachine()
    {
        states = new Dictionary<StateType, State>();
    }

    public void AddState(StateType state, Action onEnter = null, Action onExit = null, bool forceSetAsActive = false)
    {
        // First added state is set as active state by default
        if (forceSetAsActive || !ActiveState.HasValue) {
            ActiveState = state;
        }

        State stateObject;
        if (states.ContainsKey(state)) {
            states.TryGetValue(state, out stateObject);
            stateObject.SetCallbacks(onEnter, onExit);
        } else {
            stateObject = new State();
            stateObject.SetCallbacks(onEnter, onExit);
            states.Add(state, stateObject);
        }
    }


    /// <summary>
    /// Creates missing states with no callbacks and leaves ActiveState untouched. The first target
    /// registered for a transition is kept, and later ones are ignored.
    /// </summary>
    public void AddTransition(StateType fromState, TransitionType transition, StateType targetState)
    {
        State stateObject;

        // Make sure the state is added.
        if (!states.TryGetValue(fromState, out stateObject)) {
            stateObject = new State();
            states.Add(fromState, stateObject);
        }

        // Overridden transitions are not allowed.
        if (stateObject.HasTransition(transition)) {
            return;
        }

        if (!states.ContainsKey(targetState)) {
            states.Add(targetState, new State());
        }
        stateObject.AddTransition(transition, targetState);
    }

    /// <summary>
    /// ActiveState must have a value, otherwise reading .Value throws. Only AddState or direct
    /// assignment sets it. A transition the active state lacks is ignored, and a self-transition
    /// runs that state's exit and then its enter callback.
    /// </summary>
    public void DoTransition(TransitionType transition)
    {
        State currentState;
        states.TryGetValue(ActiveState.Value, out currentState);

        if (currentState.HasTransition(transition) == false) {
            return;
        }

        StateType? transitionTarget = currentState.GetTargetStateForTransition(transition);

        if (transitionTarget.HasValue) {
            currentState.Exit();
            ActiveState = transitionTarget;
            states.TryGetValue(transitionTarget.Value, out currentState);
            currentState.Enter();
        }
    }
}
