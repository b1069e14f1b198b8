/*
 * Skill test view titled by level, so Level 3 gives "Unlock Level 3".
 */
#pragma warning disable 0649
public class HomeSkillTestMissionView : HomeMissionViewBase
{
    protected override void Populate(bool skipAnimation)
    {
        base.Populate(skipAnimation);

        title.text = "Unlock Level " + Mission.Level;
    }
}
