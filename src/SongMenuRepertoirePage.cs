/*
 * Subclass of the song menu page whose Show opens the MySongs entry.
 */
using Analysis;
using UnityEngine;

public class SongMenuRepertoirePage : SongMenuPage
{
    public static void Show()
    {
        SongMenuPage.Show(SongPageType.MySongs);
    }
}
