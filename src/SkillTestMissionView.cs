using UnityEngine;
using UnityEngine.UI;

public class SkillTestMissionView : ClickableMissionViewBase {
    public GameObject MissionRoot;

    public GameObject IncompleteRoot;
    public Text IncompleteLevel;

    public GameObject CompleteRoot;
    public Text CompleteLevel;
    public AnimateOnEnable CompletedAnimation;

    protected override void Populate(bool animate) {
        base.Populate(animate);

        string text = "Level " + Mission.Level;
        IncompleteLevel.text = text;
        CompleteLevel.text = text;

        bool missionComplete = Mission.CompletionRate >= 1;

        // With a Level of 3, the row counts as complete once GetCategoryLevel for the category returns 3 or
        // more, even if CompletionRate is below 1.
        bool isComplete = missionComplete || SingletonBehaviour<ProfileManager>.Instance.Current.GetCategoryLevel(Mission.Category) >= Mission.Level;

        // Only a real completion seen while the incomplete root is showing animates. This is read
        // before the roots are switched below.
        if (animate && IncompleteRoot.activeSelf && missionComplete) {
            CompletedAnimation.Play();
        }

        IncompleteRoot.SetActive(!isComplete);
        CompleteRoot.SetActive(isComplete);
    }

    protected void Update() {
        // The whole mission root is hidden while the rect is not visible.
        MissionRoot.SetActive(IsRectVisible());
    }
}
