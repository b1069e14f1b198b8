/*
 * Turns per-frame keyboard state into two events: Escape raises BackPressed, and any new key or
 * mouse press raises KeyPressed with the characters typed that frame. Tick must run once per
 * frame, as Zenject does for bound ITickable types, because Input.GetKeyDown and Input.anyKeyDown
 * are only true on the frame of the press.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Zenject;

public class InputManager: LegacySingleton<InputManager>, IInputManager, ITickable
{
	// Unity likes to call this for new Inputs even when the scene called DontDestroyOnLoad
	// but doesn't store the new input manager as the instance
	public InputManager()
    {
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private System.Action backPressed;

    public event System.Action BackPressed
    {
	    add
	    {
		    System.Action action;
		    // Lock-free subscribe: read the current delegate, build the combined one, and swap it
		    // in only if no other thread changed the field meanwhile; otherwise retry with the
		    // value CompareExchange returned.
		    var previousDelegate = backPressed;
		    do
		    {
			    action = previousDelegate;
			    var combinedDelegate = (System.Action)System.Delegate.Combine(action, value);
			    previousDelegate = System.Threading.Interlocked.CompareExchange(ref backPressed, combinedDelegate, action);
		    } while (previousDelegate != action);
	    }
	    remove
	    {
		    System.Action action;
		    var previousDelegate = backPressed;
		    do
		    {
			    action = previousDelegate;
			    // Same retry loop as add; Delegate.Remove leaves the list as it was when value is
			    // not subscribed.
			    var combinedDelegate = (System.Action)System.Delegate.Remove(action, value);
			    previousDelegate = System.Threading.Interlocked.CompareExchange(ref backPressed, combinedDelegate, action);
		    } while (previousDelegate != action);
	    }
    }

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private System.Action<string> keyPressed;

	public event System.Action<string> KeyPressed
	{
		add
		{
			System.Action<string> action;
			var previousDelegate = keyPressed;
			do
			{
				action = previousDelegate;
				var combinedDelegate = (System.Action<string>)System.Delegate.Combine(action, value);
				previousDelegate = System.Threading.Interlocked.CompareExchange(ref keyPressed, combinedDelegate, action);
			} while (previousDelegate != action);
		}
		remove
		{
			System.Action<string> action;
			var previousDelegate = keyPressed;
			do
			{
				action = previousDelegate;
				var combinedDelegate = (System.Action<string>)System.Delegate.Remove(action, value);
				previousDelegate = System.Threading.Interlocked.CompareExchange(ref keyPressed, combinedDelegate, action);
			} while (previousDelegate != action);
		}
	}

	public void Tick()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
			backPressed?.Invoke();
        }

        // Escape also sets anyKeyDown, so it raises both events in the same frame; a mouse click
        // or a key with no character passes an empty string.
        if (Input.anyKeyDown)
        {
			keyPressed?.Invoke(Input.inputString);
        }
    }

	/// <summary>
	/// Raises BackPressed from code, reaching the same handlers as an Escape press.
	/// </summary>
	public void TriggerBack()
	{
		backPressed?.Invoke();
    }
}
