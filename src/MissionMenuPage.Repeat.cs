/*
 * A menu page showing the current mission's tasks as slides. Show stores the mission in
 * CurrentState before opening. Open then calls Refresh, which rebuilds the slides only when the
 * shown mission differs from CurrentState's, and sets CurrentState's task to the slide it landed
 * on. The mission sits in an observable reference created with CompletionRateUpdated as its
 * callback, and destroying the page clears both it and CurrentState.
 */
using Developer;
using Privaren.Mission;
using Privaren.Syllabi;
using Privaren.UiWidgets;
using Privaren.Update.Manifest;

public class MissionMenuPage : TaskListMenuPage<MissionMenuPage>
{
    private ObservableReference<DBWBAAA> missionProperty;

    public DBWBAAA Mission
    {
        get
        {
            return missionProperty.Value;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        missionProperty = new ObservableReference<DBWBAAA>(CompletionRateUpdated);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        missionProperty.Value = null;
        CurrentState.Clear();
    }

    protected override void Open()
    {
        PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");
        base.Open();

        Refresh();

        // This reads slides.CurrentPage after Refresh, so the task follows whatever page Refresh
        // navigated to.
        CurrentState.CurrentTask = Mission.GetTask(slides.CurrentPage);
    }

    public void GoToNextTaskToPlay(EGKTaBB task)
    {
        // The page advances only when the given task is the one on the visible slide, so a result
        // from another page does not move the carousel.
        if (Mission.IndexOfTask(task) != slides.CurrentPage)
        {
            return;
        }

        var nextIndex = Mission.GetNextTaskIndex();
        // A negative index means there is no next task, and the page stays where it is.
        if (nextIndex < 0)
        {
            return;
        }

        slides.NavigateToPage(nextIndex, animate: true);
    }

    public void Refresh()
    {
        // Comparing with CurrentState avoids rebuilding the slides when the page reopens for the
        // same mission.
        if (Mission != CurrentState.CurrentMission)
        {
            slides.Clear();
            missionProperty.Value = CurrentState.CurrentMission;

            if (Mission == null)
            {
                return;
            }

            UpdateUI();
            System.Action requestRefreshWhenReady = delegate
            {
                var nextIndex = Mission.GetNextTaskIndex();
                if (nextIndex < 0)
                {
                    return;
                }
                slides.NavigateToPage(nextIndex, animate: false);
            };
            // UpdateUI has already moved to the current task's page. This deferred call then
            // moves, without animation, to the page given by GetNextTaskIndex, if there is one.
            CoroutineExtensions.SafelyStartDelayedCoroutine(this, 1, requestRefreshWhenReady);
        }
    }

    private void UpdateUI()
    {
        if (Mission == null)
        {
            return;
        }

        Populate(Mission.Tasks);

        var index = 0;
        // If CurrentState's task is missing or not in the mission, the index stays or becomes 0,
        // so the first slide is used.
        if (CurrentState.CurrentMission != null && CurrentState.CurrentTask != null)
        {
            index = CurrentState.CurrentMission.Tasks.IndexOf(CurrentState.CurrentTask);
            if (index == -1)
            {
                index = 0;
            }
        }
        slides.NavigateToPage(index, animate: false);


        heading.text = Mission.Title.ToUpper();

        CompletionRateUpdated();
    }

    public void CompletionRateUpdated()
    {
        progressIndicator.SetProgressPercentage(Mission.CompletionRate);
    }

    public static void Show(DBWBAAA mission)
    {
        CurrentState.CurrentMission = mission;
        AnalyticsHelper.feBdeBf(mission);
        PrivarenSettings.LastMissionClicked = mission.Id;
        SimpleMenuPage<MissionMenuPage>.Show();
    }

    public static void Show(string missionId)
    {
        var mission = CurrentState.CurrentSyllabus.GetMission(missionId);
        // A missing mission only logs a warning, and Show(mission) is not reached.
        if (mission == null)
        {
            UnityEngine.Debug.LogWarningFormat("[MissionMenuPage] Couldn't get mission {0} from current Syllabus", missionId);
            return;
        }
        Show(mission);
    }
}
