/*
 * Builds the list of reminder options and passes it to the base menu with a prompt. It then
 * applies the first option straight away, so a delay is stored before any click, and each later
 * click overwrites it.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Menu of reminder delays; the chosen option's Value becomes the delay stored on
/// DailyLesson.ScheduledReminder.
/// </summary>
public class DailyLessonSchedulingMenu : DailyLessonChoiceMenu<SchedulingOption, DailyLessonSchedulingToggleButton>
{
	#region implemented abstract members of DailyLessonChoiceMenu

	public override void Initialize()
	{
		List<SchedulingOption> optionsList = GetSchedulingOptions();
		// An empty list gives a null default, and then no delay is applied at startup.
		SchedulingOption defaultOption = optionsList.Count > 0 ? optionsList[0] : null;

		Initialize(optionsList, "Would you like to be reminded to take your next lesson?", defaultOption);

		if (defaultOption != null)
		{
			OnOptionClicked(defaultOption);
		}
	}

	protected override void OnOptionClicked(SchedulingOption schedulingOption)
	{
		DailyLesson.ScheduledReminder = GetTimeUntilReminder(schedulingOption.Value);
	}
	#endregion

	private List<SchedulingOption> GetSchedulingOptions()
	{
		List<SchedulingOption> options = new List<SchedulingOption>();

		options.Add(new SchedulingOption(1, "Tomorrow"));
		options.Add(new SchedulingOption(2, "In two days"));
		options.Add(new SchedulingOption(0, "No, thanks"));
		// The debug entry is added only in development mode, after the three fixed entries.
		if (PrivarenSettings.DevelopmentMode)
		{
			options.Add(new SchedulingOption(-1, "In 1 minute (debug)"));
		}

		return options;
	}

	/// <summary>
	/// Non-negative values count days and negative values count minutes: 2 gives two days, 0 gives
	/// zero, -1 gives one minute.
	/// </summary>
	private static TimeSpan GetTimeUntilReminder(int value)
	{
		if (value >= 0)
		{
			return TimeSpan.FromDays(value);
		}
		
		return TimeSpan.FromMinutes(Math.Abs(value));
	}

}
