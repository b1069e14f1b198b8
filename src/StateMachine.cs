/*
 * Finite state machine keyed by struct state and transition IDs, with optional enter and exit
 * callbacks per state. AddState and AddTransition build the table, creating states without
 * callbacks for IDs not yet added, and the first state added through AddState becomes active.
 * DoTransition looks up the active state's mapping for a transition, then runs exit on the old
 * state and enter on the new one, in that order.
 */
using System;
using System.Collections.Generic;

public class StateMachine<StateType, TransitionType> where StateType : struct where TransitionType : struct
{
	private class State
	{
		private Dictionary<TransitionType, StateType> transitions;

		private Action stateEnterCallback;

		private Action stateExitCallback;

		public State()
		{
			transitions = new Dictionary<TransitionType, StateType>();
		}

		public void SetCallbacks(Action onEnter = null, Action onExit = null)
		{
			stateEnterCallback = onEnter;
			stateExitCallback = onExit;
		}

		public void AddTransition(TransitionType transition, StateType targetState)
		{
			// Dictionary.Add throws on a repeated transition, which is why the outer AddTransition
			// checks HasTransition first.
			transitions.Add(transition, targetState);
		}

		public StateType? GetTargetStateForTransition(TransitionType transition)
		{
			StateType targetState;
			if (transitions.TryGetValue(transition, out targetState))
			{
				return targetState;
			}
			return null;
		}

		public bool HasTransition(TransitionType transition)
		{
			return transitions.ContainsKey(transition);
		}

		public void Exit()
		{
			if (stateExitCallback != null)
			{
				stateExitCallback();
			}
		}

		public void Enter()
		{
			if (stateEnterCallback != null)
			{
				stateEnterCallback();
			}
		}
	}

	private readonly Dictionary<StateType, State> states;

	public StateType? ActiveState;

	public StateMachine()
	{
		states = new Dictionary<StateType, State>();
	}

	public void AddState(StateType stateId, Action onEnter = null, Action onExit = null, bool makeActive = false)
	{
		// Becoming active here does not run the enter callback. Calling AddState again for an
		// existing ID replaces its callbacks.
		if (makeActive || !ActiveState.HasValue)
		{
			ActiveState = stateId;
		}
		State state;
		if (!states.TryGetValue(stateId, out state))
		{
			state = new State();
			states.Add(stateId, state);
		}
		state.SetCallbacks(onEnter, onExit);
	}

	public void AddTransition(StateType fromState, TransitionType transition, StateType toState)
	{
		State state;
		if (!states.TryGetValue(fromState, out state))
		{
			state = new State();
			states.Add(fromState, state);
		}
		// The first mapping for a transition wins, and later ones from the same state are ignored.
		// Missing states are created without callbacks, and ActiveState is not set here.
		if (!state.HasTransition(transition))
		{
			if (!states.ContainsKey(toState))
			{
				states.Add(toState, new State());
			}
			state.AddTransition(transition, toState);
		}
	}

	public void DoTransition(TransitionType transition)
	{
		State state;
		// ActiveState.Value throws if no state was ever added through AddState.
		states.TryGetValue(ActiveState.Value, out state);
		if (!state.HasTransition(transition))
		{
			// An unmapped transition changes nothing and runs no callbacks. A transition to the
			// same state runs exit and then enter on it.
			return;
		}
		StateType? targetState = state.GetTargetStateForTransition(transition);
		if (targetState.HasValue)
		{
			// Exit runs while ActiveState is still the old state, and Enter runs after it changes.
			state.Exit();
			ActiveState = targetState;
			states.TryGetValue(targetState.Value, out state);
			state.Enter();
		}
	}
}
