/*
 * Opens the song menu page at the home page type.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class SongMenuHomePage : SongMenuPage
{
    public static void Show()
    {
        Show(SongPageType.Home);
    }
}
