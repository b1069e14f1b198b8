/// <summary>
/// Star count and gold flag for one part of a song task.
/// </summary>
public class SkillTestSyllabusDetailTaskPart
{
    public int Stars { set; get; }

    public bool Gold { set; get; }
}
