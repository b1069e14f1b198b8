/*
 * Page that reports opening as finished at once and destroys its instance when closed; Show also
 * resets two static flags once the page is open.
 */
#pragma warning disable 1591
public class InitialMenuPage : MenuPage<InitialMenuPage>
{
    public static void Show()
    {
        CreateInstance();
        Instance.Open();

        // Runs after Open, so the flags are reset only once the page is showing.
        CleanUpStaticVariables();
    }

    protected override void Open()
    {
        base.Open();
        OpenFinished();
    }

    public static void Hide()
    {
        // Does nothing when no instance exists.
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    protected override void Close()
    {
        base.Close();
        DestroyInstance();
    }

    private static void CleanUpStaticVariables()
    {
        SREEPbf.FirstSession = false;
        AuthAttributionMenuPage.Attributed = false;
    }
}
