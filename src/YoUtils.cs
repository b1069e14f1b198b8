/// <summary>
/// Helpers of the menu screens. RemoveModalScreenBackButtonHandler: the modal screens open now
/// (PrivarenMenuManager's menus shown over the pages) stop answering the back button, as a
/// full-screen video is about to take the screen (PrivarenMoviePlayer).
/// </summary>
public static class YoUtils
{
    public static void RemoveModalScreenBackButtonHandler()
    {
        PrivarenMenuManager manager = SingletonBehaviour<PrivarenMenuManager>.Instance;
        if (manager == null)
        {
            return;
        }
        foreach (PrivarenMenu menu in manager.GetInstantiatedMenus().Values)
        {
            if (menu.State == PrivarenMenu.eState.Opening || menu.State == PrivarenMenu.eState.Opened)
            {
                menu.OnBackButtonPressed = null;
            }
        }
    }
}
