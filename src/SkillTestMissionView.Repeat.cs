/*
 * Shows a skill test row labelled with its level. The row switches to its complete view once the
 * mission is finished or the player's skill in its category reaches that level.
 */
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
        string level = "Level " + Mission.Level;
        IncompleteLevel.text = level;
        CompleteLevel.text = level;

        bool complete = Mission.CompletionRate >= 1.0f;
        bool unlocked = complete || SingletonBehaviour<ProfileManager>.Instance.Current.GetSkillLevel(Mission.Category) >= Mission.Level;

		// The completion animation plays only when the incomplete view was showing, so
		// already-complete rows do not replay it.
		if (animate && IncompleteRoot.activeSelf && complete) {
            CompletedAnimation.Play();
        }

        IncompleteRoot.SetActive(!unlocked);
		CompleteRoot.SetActive(unlocked);
    }

    protected void Update () {
        MissionRoot.SetActive(IsRectVisible());
    }
}
