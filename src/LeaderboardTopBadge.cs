/*
 * Shows a rank badge for a leaderboard position. SetRank stores the player count and hides the
 * badge when there are fewer than 20 players or the position falls outside the top 20 percent.
 * Otherwise it picks the top 1, 5, 10 or 20 percent sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardTopBadge : MonoBehaviour
{
	const int ScoresMinLimit = 20;

	[SerializeField]
	Image BadgeImage;
	[SerializeField]
	Sprite BadgeTop1;
	[SerializeField]
	Sprite BadgeTop5;
	[SerializeField]
	Sprite BadgeTop10;
	[SerializeField]
	Sprite BadgeTop20;

	int totalPlayers;

	public void SetRank(int position, int playerCount)
	{
		// Must be set before the checks below, since GetPercentile reads it.
		totalPlayers = playerCount;

		if(playerCount < ScoresMinLimit || position <= 0 || position > GetPercentile(ScoresMinLimit))
		{
			gameObject.SetActive(false);
			return;
		}

		if(position <= GetPercentile(1))
		{
			BadgeImage.sprite = BadgeTop1;
		}
		else if (position <= GetPercentile(5))
		{
			BadgeImage.sprite = BadgeTop5;
		}
		else if(position <= GetPercentile(10))
		{
			BadgeImage.sprite = BadgeTop10;
		}
		else
		{
			BadgeImage.sprite = BadgeTop20;
		}

		gameObject.SetActive(true);
	}

	int GetPercentile(int percentile)
	{
		// Rounds up, so with 50 players the top 1 percent is position 1 (0.5 becomes 1) and the
		// top 20 percent ends at position 10.
		return Mathf.CeilToInt(totalPlayers * percentile / 100f);
	}
}
