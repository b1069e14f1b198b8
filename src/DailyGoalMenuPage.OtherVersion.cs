using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Provides configuration logic for the daily goal menu page.
/// </summary>
public class DailyGoalMenuPage : TopMenuPage<DailyGoalMenuPage>
{
#region // Constants

    /// <summary>
    /// The number of bars to use when displaying a weekly graph.
    /// </summary>
    private const int WeeklyBarCount = 7;

    /// <summary>
    /// The number of bars to use when displaying a monthly graph.
    /// </summary>
    private const int MonthlyBarCount = 28;

    /// <summary>
    /// The value each bar should take when it's set to zero.
    /// </summary>
    private const float MinBarValue = 0.1f;

    /// <summary>
    /// The text shown when the user has not yet met their daily goal.
    /// </summary>
    private const string KeepPlayingText = "Keep playing to reach your goal!";

    /// <summary>
    /// The text shown when the user has met their daily goal.
    /// </summary>
    private const string GoalReachedTextPrefix = "Congrats! You’ve ";
    /// <summary>
    /// Prefix and suffix wrap a single verb ("reached", "doubled", "tripled") chosen in
    /// GetMotivationText.
    /// </summary>
    private const string GoalReachedTextSuffix = " the goal today.";

    /// <summary>
    /// The text shown when the user has easily exceeded their daily goal.
    /// </summary>
    private const string GoalExceededText = "Wow, that’s a lot of stars – awesome playing!";
#endregion
#region // Inspector

    /// <summary>
    /// The button manager responsible for the buttons that navigate to other pages on the
    /// main menu.
    /// </summary>
    public MenuButtonManager ButtonManager;

    /// <summary>
    /// Graph for showing the number of stars gained over time.
    /// </summary>
    public DailyGoalGraph DailyGoalGraph;

    /// <summary>
    /// The dial displaying the number of stars gained today.
    /// </summary>
    public DailyGoalDial DailyGoalDial;

    /// <summary>
    /// The text that shows the motivational phrase about the daily goal.
    /// </summary>
    public Text MotivationText;

    /// <summary>
    /// The text showing the highscore in stars gained.
    /// </summary>
    public Text HighscoreText;
#endregion
#region // Fields

    /// <summary>
    /// Helps us know when it's safe to re-enable the "Week" and "Month" buttons.
    /// This flag is set to true when we change the graph, but before it's refreshed
    /// due to an event such as navigating back from a subpage, so we can skip the 
    /// change next time. This flag is set to false as soon as we've performed a
    /// skip.
    /// </summary>
    private bool skipSetupGraph;
#endregion
#region Menu Page Functions

    /// <summary>
    /// Called when the pages is becoming visible.
    /// </summary>
    protected override void Open()
    {
        base.Open();
        Analytics.TrackEvent("Daily Goal Accessed", "Menu");

        Initialize();

        // Reset the notification indicator on the Menu button
        // to let the user know we've cared since last time!
        NotificationHandler.NotificationCount = 0;
    }
#endregion
#region // Implementation

    /// <summary>
    /// Initializes the page.
    /// </summary>
    public void Initialize()
    {
        // Cleared first because the metrics arrive asynchronously, so old values would otherwise
        // show until they do.
        this.MotivationText.text = string.Empty;
        this.HighscoreText.text = string.Empty;
        SetupGraph(WeeklyBarCount);
    }

    /// <summary>
    /// Asynchronously sets up the graph with the given display mode and updated data.
    /// </summary>
    /// <param name="dayCount"> The number of days to display the graph for.</param>
    public void SetupGraph(int dayCount)
    {
        // The flag is raised by SetupButtons when the buttons are first added, so exactly one
        // following call is swallowed and the data just loaded is not requested again.
        if (skipSetupGraph)
        {
            skipSetupGraph = false;
            return;
        }

        // Shows a blank graph of dayCount bars while the request is pending. UpdateBarGraph sizes
        // its arrays from DailyGoalGraph.BarCount, not from dayCount.
        DailyGoalGraph.SetupGraph((string)null, new string[dayCount], new float[dayCount], (Color[])null);
        Metrics.Get<MetricsTargetDisplay>(Metrics.Variables.Stars, OnDailyGoalLogLoaded, false);
    }

    /// <summary>
    /// Called when the data required by the graph has been received.
    /// Updates the UI.
    /// </summary>
    private void OnDailyGoalLogLoaded(MetricsTargetDisplay goalLog)
    {
        // Unity's overloaded == is true for a destroyed object, so this catches the page being
        // destroyed before the callback runs.
        if (this == null)
        {
            // This scene was probably unloaded before our metrics responded, so just cancel
            return;
        }

        UpdateBarGraph(goalLog);
        this.DailyGoalDial.Initialize(goalLog.Current.Count, goalLog.Current.Goal);
        this.MotivationText.text = GetMotivationText(goalLog.Current.TimesReached);

        // Without Stats the highscore text keeps its previous value, which is empty after
        // Initialize.
        if (goalLog.Stats != null)
        {
            this.HighscoreText.text = goalLog.Stats.Highscore.ToString();
        }

        SetupButtons();
    }


    /// <summary>
    /// Updates the bar graph with new metrics.
    /// </summary>
    /// <param name="goalLog">The API logs of the goal and the times it was reached.</param>
    private void UpdateBarGraph(MetricsTargetDisplay goalLog)
    {
        // GetRange throws if Log holds fewer than BarCount entries. The reverse puts the first Log
        // entry at lastIndex, the rightmost bar; in weekly mode Log[0] becomes days[6].
        var days = goalLog.Log.GetRange(0, DailyGoalGraph.BarCount);
        days.Reverse();

        var areGoalsMet = new bool[DailyGoalGraph.BarCount];
        var barValues = new float[DailyGoalGraph.BarCount];
        var labelTexts = new string[DailyGoalGraph.BarCount];
        var labeledMonths = new System.Collections.Generic.List<int>();

        int lastIndex = DailyGoalGraph.BarCount - 1;
        // Walking from the last bar backwards anchors the monthly labels to it. With 28 bars,
        // labels land on indices 27, 20, 13 and 6.
        for (int i = lastIndex; i >= 0; i--)
        {
            areGoalsMet[i] = days[i].Completion >= 1;
            barValues[i] = days[i].GetPercentGoalReached(goalLog.Current.Goal);

            if (DailyGoalGraph.BarCount == WeeklyBarCount)
            {
                labelTexts[i] = days[i].WeekDay;
            }
            else
            {
                // Every 7 days, label the presumed start of the week
                if ((lastIndex - i) % WeeklyBarCount == 0)
                {
                    string label = days[i].Date.Day.ToString();

                    // Take note of this month in case it gets repeated in the period
                    if (labeledMonths.Contains(days[i].Date.Month) == false)
                    {
                        label += " " + days[i].Date.ToString("MMM");
                        labeledMonths.Add(days[i].Date.Month);
                    }

                    labelTexts[i] = label;
                }
            }

        }

        this.DailyGoalGraph.UpdateScale(goalLog.Current.Goal, days.Max(day => day.Count));

        // The last bar is only highlighted when it has progress; -1 highlights none.
        int currentDayIndex = barValues[lastIndex] > 0 ? lastIndex : -1;
        this.DailyGoalGraph.UpdateBarValues(barValues, areGoalsMet, true, currentDayIndex);
        this.DailyGoalGraph.UpdateLabelTexts(labelTexts, lastIndex);
    }

    /// <summary>
    /// Adds the week/month graph buttons if they're not already added.
    /// </summary>
    private void SetupButtons()
    {
        // Buttons are built once; later loads keep the existing radio group.
        if (ButtonManager.Buttons.Count > 0)
        {
            // Already added
            return;
        }

        skipSetupGraph = true;

        var buttons = new System.Collections.Generic.List<ButtonConfig>();

        var groupConfig = new MenuButtonConfig.Radio
        (
            string.Empty,
            new MenuButtonConfig.Button("Week", () => SetupGraph(WeeklyBarCount)),
            new MenuButtonConfig.Button("Month", () => SetupGraph(MonthlyBarCount))
        );

        buttons.Add(groupConfig);

        ButtonManager.ReplaceButtons(buttons.ToArray());
    }

    /// <summary>
    /// Gets the text to display spurring the user on to meet and exceed their goal.
    /// </summary>
    /// <param name="timesReached">The number of times the user has reached their goal.</param>
    private string GetMotivationText(int timesReached)
    {
        // Four or more, and any negative count, fall to the default text.
        switch (timesReached)
        {
            case 0:
                return KeepPlayingText;

            case 1:
                return GoalReachedTextPrefix + "reached" + GoalReachedTextSuffix;

            case 2:
                return GoalReachedTextPrefix + "doubled" + GoalReachedTextSuffix;

            case 3:
                return GoalReachedTextPrefix + "tripled" + GoalReachedTextSuffix;

            default:
                return GoalExceededText;
        }
    }
#endregion
}
