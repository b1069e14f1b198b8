/*
 * Fills a top-ranked slot with a name, a score and a medal color, and switches on the emitter only
 * when the entry belongs to the current user.
 */
using UnityEngine;
using UnityEngine.UI;

public class SongLeaderboardTopItem : MonoBehaviour
{
    public Image Image;
    public Text Name;
    public Text Score;
    public SpaceEmitter Emitter;

    public void Initialize(LeaderboardApi.HighscoreEntry highscore)
    {
        Name.text = highscore.User.Username;
        Score.text = highscore.Score.ToString();
        var color = GetColor(highscore.Rank);
        Image.color = color;
        Name.color = color;
        Emitter.gameObject.SetActive(highscore.User.Username == ProfileManager.Instance.Current.Username);
    }

    /// <summary>
    /// Ranks 1, 2 and 3 get gold, silver and bronze; any other rank, including 0 or a negative one,
    /// gets white.
    /// </summary>
    public static Color GetColor(int rank)
    {
        switch (rank)
        {
            case 1:
                return Colors.Badges.Gold;
            case 2:
                return Colors.Badges.Silver;
            case 3:
                return Colors.Badges.Bronze;
            default:
                return Color.white;
        }
    }
}
