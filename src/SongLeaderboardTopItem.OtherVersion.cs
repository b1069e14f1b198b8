/*
 * Fills one top leaderboard slot with a name, a score and a color based on rank, and supplies that
 * rank-to-color mapping to leaderboard rows.
 */
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SongLeaderboardTopItem : MonoBehaviour
{
    public Image Image;
    public Text Name;
    public Text Score;
    public SpaceEmitter Emitter;

    public void Initialize(LeaderboardRequest.Highscore highscore) {
        Name.text = highscore.User.Username;
        Score.text = highscore.Score.ToString();
        var color = GetColor(highscore.Rank);
        Image.color = color;
        Name.color = color;
        // The emitter is active only on the current user's slot.
        Emitter.gameObject.SetActive(highscore.User.Username == ProfileManager.Instance.Current.Username);
    }

    /// <summary>
    /// Ranks 1, 2 and 3 map to gold, silver and bronze; any other rank, including 0, maps to white.
    /// </summary>
    public static Color GetColor(int rank) {
        switch (rank) {
            case 1:
                return Palette.Medal.Gold;
            case 2:
                return Palette.Medal.Silver;
            case 3:
                return Palette.Medal.Bronze;
        }

        return Palette.White;
    }
}
