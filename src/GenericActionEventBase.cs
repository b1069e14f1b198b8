using System;
using System.Collections.Generic;

/// <summary>
/// The generic actions of an interactive-video event (its GenericActionData), as
/// InteractiveVideoEventActionConverter.ConvertGeneric takes them from the events: the action
/// strings the page processes (InteractiveVideoMenuPage.ProcessAction) and the absolute video times
/// at which the event pauses.
/// </summary>
public class GenericActionEventBase
{
	public List<TimeSpan> PauseTimes { get; set; }

	public List<string> Actions { get; set; }
}
