/*
 * Task slides for the mission held in MissionManager.CurrentMission. The static Show methods set
 * that mission, and Open rebuilds the slides whenever it differs from the mission already shown.
 * Completion progress updates through an observable mission reference. Closing or destroying the
 * page clears MissionManager.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;

public class MissionMenuPage : TaskListMenuPage<MissionMenuPage>
{
    /// <summary>
    /// Its change callback refreshes the progress indicator, so completion rate display follows the
    /// referenced mission.
    /// </summary>
    ObservableReference<Mission> missionProperty;

    #region Public properties
    public Mission Mission
    {
        get { return missionProperty.Value; }
    }
    #endregion Public properties

    #region Lifecycle
    protected override void Awake()
    {
        base.Awake();
        missionProperty = new ObservableReference<Mission>(CompletionRateUpdated);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        missionProperty.Value = null;

        // Clean up the task player UI if we are not going back to a singing task
        MissionManager.Clear();
    }

    protected override void Close()
    {
        // Forgotten before base.Close shows the page beneath again: the task of these slides is not its task.
        MissionManager.Clear();
        base.Close();
    }

    protected override void Open()
    {
        base.Open();
        // Refresh must run first so Mission and the slides reflect MissionManager.CurrentMission.
        Refresh();

        // Setup the Mission asset to know about the current task index when animating
        MissionManager.CurrentTask = Mission.GetTask(slides.CurrentPage);
    }
    #endregion Lifecycle

    #region Public methods
    public void GoToNextTaskToPlay(Task task)
    {
        // Advances only when the given task is the one on the visible slide; a task finished
        // elsewhere leaves the slides alone.
        if(Mission.IndexOfTask(task) != slides.CurrentPage)
        {
            return;
        }

        int indexOfNextTaskToPlay = Mission.GetNextTaskIndex();
        // A negative index means no task remains to play.
        if (indexOfNextTaskToPlay < 0)
        {
            return;
        }

        slides.NavigateToPage(indexOfNextTaskToPlay, true);
    }
    #endregion Public methods

    #region Utility methods
    void Refresh()
    {
        // Rebuilding happens only when the current mission changed, so reopening for the same
        // mission keeps its slides and position.
        if (Mission != MissionManager.CurrentMission)
        {
            slides.Clear();
            missionProperty.Value = MissionManager.CurrentMission;

			if (Mission == null) {
				return;
			}

            UpdateUI();

            // After a delay of 1, moves without animation to the next task to play, overriding the
            // position UpdateUI chose; nothing happens when no task remains.
            CoroutineExtensions.SafelyStartDelayedCoroutine(this, 1, () =>
            {
                int nextTaskIndex = Mission.GetNextTaskIndex();
                if (nextTaskIndex >= 0)
                {
                    slides.NavigateToPage(nextTaskIndex, false);
                }
            });
        }
    }

    void UpdateUI()
    {
		if (Mission == null) {
			return;
		}

        Populate(Mission.Tasks);

        // Starts on the current task's slide. It falls back to the first slide when there is no
        // current mission or task, or when the task is not in this mission (IndexOf gives -1).
        int indexOfCurrentTask = MissionManager.CurrentMission != null && MissionManager.CurrentTask != null
            ? MissionManager.CurrentMission.Tasks.IndexOf(MissionManager.CurrentTask)
            : 0;

        indexOfCurrentTask = indexOfCurrentTask == -1
            ? 0
            : indexOfCurrentTask;

        slides.NavigateToPage(indexOfCurrentTask, false);

        heading.text = Mission.Title.ToUpper();
        CompletionRateUpdated();
    }

    void CompletionRateUpdated()
    {
        progressIndicator.SetProgressPercentage(Mission.CompletionRate);
    }
    #endregion Utility methods

    #region Static methods
    public static void Show(Mission mission)
    {
        // Set before the page opens so that Open's Refresh picks up this mission.
        MissionManager.CurrentMission = mission;
        AnalyticsHelper.UpdateMission(mission);
        PrivarenSettings.LastMissionClicked = mission.Id;

        Show();
    }

    public static void Show(string missionId)
    {
        Mission mission = Syllabi.CurrentSyllabus.GetMission(missionId);

        // An unknown id logs a warning and opens nothing.
        if (mission == null)
        {
            Debug.LogWarningFormat("[MissionMenuPage] Couldn't get mission {0} from current Syllabus", missionId);
            return;
        }

        Show(mission);
    }
    #endregion Static methods
}
