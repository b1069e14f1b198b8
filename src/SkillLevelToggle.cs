/// <summary>
/// Round toggle carrying a SkillLevel value, with all behaviour inherited.
/// </summary>
public class SkillLevelToggle : RoundToggle<SkillLevel>
{

}
