using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

///<summary>
/// A widget showing the score (and maybe highscore) value for a song.
///</summary>
public class ScoreWidget : MonoBehaviour {

	private const float AnimationDuration = 0.6f;

	#region Inspector Variables
	[SerializeField] private CanvasGroup canvasGroup = null;
	[SerializeField] private ScoreCounterView scoreCounter = null;
	[SerializeField] private GameObject[] scoreObjects = null;
	[SerializeField] private GameObject[] highscoreObjects = null;
	[SerializeField] private Text highscoreLabel = null;
	[SerializeField] private Text scoreIncreaseLabel = null;
	[SerializeField] private SongEndNewScoreIcon newHighscoreIcon = null;
	#endregion

	#region Private variables
	private Sequence tweenSequence = null;
	#endregion


	///<summary>
	/// Initializes the Score widget with the provided song score, highscore and score increase.
	/// If the provided song score is null, the score is hidden and only the highscore is shown.
	/// The score will be counted up to the new total score.
	///</summary>
	public void Initialize(int? songScore, int highscore, TimeSpan elapsedTime) {
		// Score objects stay hidden until the delayed callback in AnimateScore turns them on, so a
		// null score never shows them.
		SetScoreActive(false);
		SetHighscoreActive(highscore > 0);
		highscoreLabel.text = highscore.ToString();
		newHighscoreIcon.gameObject.SetActive(false);

		AnimateScore(songScore, highscore, elapsedTime);
	}


	///<summary>
	/// Hides the score widget, making it completely transparent.
	///</summary>
	public void Hide() {
		canvasGroup.alpha = 0.0f;
		canvasGroup.blocksRaycasts = false;
	}


	private void Start() {
		Hide();
	}


	private void OnDisable() {
		// If the widget is hidden, we need to forcefully complete the tween, otherwise the onComplete
		// callbacks will never be called and the ScoreCounterView will never be enabled
		if (tweenSequence != null) {
			// Completing with callbacks also fires the delayed reveal, so the counter and icon end
			// up in their final state.
			tweenSequence.Complete(true);
		}
	}


	///<summary>
	/// Shows the added score as a popup, count to the the new highscore and plays the new highscore icon,
	/// after the score popup is done.
	///</summary>
	private void AnimateScore(int? songScore, int highscore, TimeSpan elapsedTime) {
		Hide();

		// A score equal to the previous best is not a new highscore; a null score never is.
		bool isHighscore = songScore != null && songScore.Value > highscore;

		// The gain is shown only when a previous best exists, e.g. best 120 and score 150 gives
		// "+30"; a first score shows no gain.
		scoreIncreaseLabel.text = highscore > 0 && isHighscore
				? string.Format("+{0}", songScore.Value - highscore)
				: string.Empty;

		// Killing without completing skips the old fade's callbacks, so a repeated call restarts
		// from the hidden state.
		if (tweenSequence != null) {
			tweenSequence.Kill(false);
		}
		tweenSequence = DOTween.Sequence();
		tweenSequence.Append(canvasGroup.DOFade(1.0f, AnimationDuration)
													.OnComplete(() => canvasGroup.blocksRaycasts = true));

		if(songScore != null) {
			// Prepends run in reverse order, so the interval added below comes first: wait
			// elapsedTime, then reveal and count, then fade in.
			tweenSequence.PrependCallback(() => {
				SetScoreActive(true);
				// Counts from 0 up to the song score.
				scoreCounter.CountToValue(songScore.Value, 0);
				newHighscoreIcon.gameObject.SetActive(isHighscore);
				if(isHighscore)
					newHighscoreIcon.Show(1.4f);
			});
			tweenSequence.PrependInterval((float)elapsedTime.TotalSeconds);
		}
	}


	private void SetScoreActive(bool active) {
		foreach (GameObject obj in scoreObjects) {
			obj.SetActive(active);
		}
	}


	private void SetHighscoreActive(bool active) {
		foreach (GameObject obj in highscoreObjects) {
			obj.SetActive(active);
		}
	}
}
