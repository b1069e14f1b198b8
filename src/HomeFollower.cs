/// <summary>
/// Goes to the home page or the syllabus, as ShowHome decides.
/// </summary>
public class HomeFollower : Follower
{
    public HomeFollower()
    {
    }

    public override void Follow()
    {
        ShowHome();
    }
}
