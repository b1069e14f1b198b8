/// <summary>The menu a song was played from, for the song and practice analytics.</summary>
public partial class SessionMetrics
{
    private static string menuPlayedFrom = "";

    /// <summary>The menu a song was played from: the type name of the page MenuManager opened last, "" before any.</summary>
    public static string GetMenuPlayedFrom()
    {
        return menuPlayedFrom;
    }

    private void Start()
    {
        MenuManager menus = SingletonBehaviour<MenuManager>.Instance;
        if (menus != null)
        {
            menus.MenuOpened += page => menuPlayedFrom = page.GetType().Name;
        }
    }
}
