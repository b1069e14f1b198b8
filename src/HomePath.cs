/// <summary>
/// Shows the home page that the shared base-class home logic chooses.
/// </summary>
public class HomePath : DeepLinkPath
{
    public override void Follow(string origin)
    {
        ShowHome();
    }
}
