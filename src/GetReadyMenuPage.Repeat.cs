/// <summary>
/// Opens a page showing a round number and a skill name: round 3 with "lead" shows "Round 3" and
/// "LEAD SKILLS". Hide does nothing when no instance exists, and the back button is ignored.
/// </summary>
public class GetReadyMenuPage : AnimatedMenuPage<GetReadyMenuPage>
{
	public UnityEngine.UI.Text RoundText;
	public UnityEngine.UI.Text SkillText;

	public static void Show(int round, string skill)
	{
		CreateInstance();
		Instance.ShowInstance(round, skill);
	}

	private void ShowInstance(int round, string skill)
	{
		RoundText.text = "Round " + round;
		SkillText.text = skill.ToUpper() + " SKILLS";
		Open();
	}

	public static void Hide()
	{
		if (Instance == null)
		{
			return;
		}
		Instance.Close();
	}

	public override void OnBackPressed()
	{
	}
}
