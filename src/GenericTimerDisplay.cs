/*
 * A Text component that counts down or up once a second and shows total hours, minutes and seconds
 * between optional prefix and suffix strings. Begin starts a UniRx timer that fires at once and
 * then every second. Each tick checks whether the timer has finished, shows or hides the object,
 * writes the text and steps the span. The object is hidden from Awake on, so it appears only while
 * a timer runs.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class GenericTimerDisplay : Text
{
	public enum TimerType
	{
		CountDown,
		CountUp
	}

	private IDisposable ticking;
	
	//  INTERFACE  ///////////////////////////////////////////////////////////////

	public bool IsRunning { get; private set; }

	/// <summary>
	/// Sets the and starts the timer
	/// </summary>
	/// <param name="endTime">End time.</param>
	/// <param name="timerType">Timer type.</param>
	/// <param name="beginningText">Beginning text.</param>
	/// <param name="endingText">Ending text.</param>
	/// <param name="action">Action, that is triggered when the timer has reached the end, passing null (default) will 
	/// just deactivate the object.</param>
	public void Begin(DateTime endTime, TimerType timerType = TimerType.CountDown, string beginningText = null, string endingText = null, Action action = null)
	{
		Begin(endTime - DateTime.Now, timerType, beginningText, endingText, action);
	}

	public void Begin(TimeSpan endTimeSpan, TimerType timerType = TimerType.CountDown, string beginningText = null, string endingText = null, Action action = null)
	{
		var startTimeSpan = endTimeSpan;
		var timeScale = TimeSpan.FromSeconds(-1);
		var pulseTime = TimeSpan.FromSeconds(1);
		Func<TimeSpan, bool> isFinished = dt => dt <= TimeSpan.Zero;

		switch (timerType)
		{
			case TimerType.CountUp:
				endTimeSpan = TimeSpan.Zero;
				timeScale = TimeSpan.FromSeconds(1);
				// Counting up restarts from zero and finishes when the requested span is reached.
				isFinished = dt => dt >= startTimeSpan;
				break;
		}

		// A span that has already finished, such as an end time in the past when counting down,
		// leaves the object hidden.
		gameObject.SetActive(!isFinished(endTimeSpan));

		Disposable.SafeDispose(ref ticking);
		ticking = Observable.Timer(TimeSpan.Zero, pulseTime).Subscribe(x =>
		{
			var finished = isFinished(endTimeSpan);
			gameObject.SetActive(!finished);
			
			if (finished)
			{
				Stop();
				if (action != null)
				{
					action();
				}
			}

			// Written even on the finishing tick, after Stop and the callback. Days are folded
			// into hours, so 1 day 2 hours shows as 26.
			text = string.Format("{0}{1:D2}:{2:D2}:{3:D2}{4}", beginningText, endTimeSpan.Days * 24 + endTimeSpan.Hours, endTimeSpan.Minutes, endTimeSpan.Seconds, endingText);
			endTimeSpan += timeScale;
		}).AddTo(this);

		IsRunning = true;
	}

	public void Stop()
	{
		Disposable.SafeDispose(ref ticking);
		IsRunning = false;
	}
	
	public void Clear()
	{
	    text = string.Empty;
	    gameObject.SetActive(false);
	}
	
	//  Monobehaviours  /////////////////////////////////////////////////////////

	protected override void Awake ()
	{
		base.Awake();
		
		gameObject.SetActive(false);
	}	
}
