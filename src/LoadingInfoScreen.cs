/// <summary>
/// The loading screen shown while a page fetches its content; ShowInfoText shows it without a
/// title, heading or cancel button (the page hides it through GenericLoadingScreen once loaded).
/// </summary>
public static class LoadingInfoScreen
{
    public static void ShowInfoText()
    {
        GenericLoadingScreen.Show(string.Empty, string.Empty, false);
    }
}
