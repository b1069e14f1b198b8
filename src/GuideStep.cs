/*
 * Holds one guide step: its message, where the popup goes around the highlighted object, and an
 * optional action that runs before the step is shown.
 */
using UnityEngine;
using System;

public class GuideStep
{
	public string Message;
	public Position MessagePosition;
	public GameObject HighlightedObject;
	public Action Action { get; private set; }
	/// <summary>
	/// When true, the step runner waits 1.5 seconds after running Action before it highlights the
	/// object.
	/// </summary>
	public bool DelayActionInvoke;

	public GuideStep (string Message, GameObject gameObject, Position position = Position.Bottom, Action Action = null, bool delayActionInvoke = true)
    {
		this.Message = Message;
		this.HighlightedObject = gameObject;
		this.MessagePosition = position;
		this.Action = Action;
		this.DelayActionInvoke = delayActionInvoke;
	}

	public enum Position
	{
		Top,
		Bottom,
		Left,
		Right
	}
}
