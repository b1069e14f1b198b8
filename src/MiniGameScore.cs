/*
 * Shows the score or repeat count with an icon and an optional suffix such as " of 8" or " / 8".
 * General logic and lick logic both drive it through reset, add and maximum events. Add raises the
 * count at once but updates the label only after a short animation delay. In most cases the label
 * shows one more than the stored score, so it shows the item in progress rather than the items
 * completed.
 */
using UnityEngine;
using System.Collections;

public class MiniGameScore : MonoBehaviour 
{
	public UILabel scoreText;		// Text that shows the current score
	public UISprite icon;			// Icon in front of the score text
	public Animation numberAnimation;
	public UISprite[] stars;		// Stars below score when earning score

	public Font boldFont;
	
	public int totalAmountOfNotes;

	private int score;				// The current score
	private string extraString;		// For example: " of 8" to show that you need 8 notes
	/// <summary>
	/// maxScore stays 0 until SetExtraText runs, so in Practice, Once and Round modes the raw score
	/// is shown until a maximum arrives.
	/// </summary>
	private int maxScore;

	private void Awake()
	{
		MiniGameGeneralLogic.OnScore_Reset += Reset;
		MiniGameGeneralLogic.OnScore_Add += Add;
		MiniGameGeneralLogic.OnSetMaxScore += SetExtraText;

		MiniGameLickLogic.OnResetRepeats += Reset;
		MiniGameLickLogic.OnSetMaxRepeats += SetExtraText;
		MiniGameLickLogic.OnAddRepeats += Add;
	}

	private void OnDestroy()
	{
		MiniGameGeneralLogic.OnScore_Reset -= Reset;
		MiniGameGeneralLogic.OnScore_Add -= Add;
		MiniGameGeneralLogic.OnSetMaxScore -= SetExtraText;

		MiniGameLickLogic.OnResetRepeats -= Reset;
		MiniGameLickLogic.OnSetMaxRepeats -= SetExtraText;
		MiniGameLickLogic.OnAddRepeats -= Add;
	}

	private void Start()
	{
		Init();

		if(MiniGameMain.syllabus == Instrument.Piano && MiniGameMain.gameType == MiniGame.Content.Lick_Play)
		{
			scoreText.fontSize = 70;
			// The bold font is optional; without one, only the size changes.
			if(boldFont != null)
				scoreText.trueTypeFont = boldFont;
		}
	}

	private void Init()
	{
		if(MiniGameMain.gameType == MiniGame.Content.Lick_Play)
		{
			icon.gameObject.SetActive(true);
			icon.transform.localPosition = new Vector3(114f, -115f, 0f);
			icon.spriteName = "iconRepeats";
			icon.width = 100;
			icon.height = 100;
			// Returning early keeps the instrument switch below from replacing the repeats icon.
			return;
		}
		else
		{
			icon.gameObject.SetActive(true);
			icon.width = 128;
			icon.height = 128;

			switch (MiniGameMain.syllabus)
			{
				case Instrument.Guitar:
				case Instrument.Bass:
				case Instrument.Ukulele:
					icon.spriteName = "IconChordDiagrams";
					break;
					
				case Instrument.Piano:
					icon.spriteName = "iconPianoChord";
					break;

				default:
					icon.spriteName = "IconChordDiagrams";
					break;
			}
		}
	}

	private void Reset()
	{
		Set(0);
	}

	private void SetExtraText(int maxScore)
	{
		this.maxScore = maxScore;

		if(MiniGameMain.gameType == MiniGame.Content.Lick_Play)
		{
			// Lick_Play always uses " of N", whatever the game mode.
			extraString = " of " + maxScore;
		}
		else
		{
			switch (MiniGameMain.gameMode)
			{
				case MiniGame.GameMode.None:
				case MiniGame.GameMode.Combo:
					extraString = string.Empty;
					break;

				case MiniGame.GameMode.Practice:
				case MiniGame.GameMode.Once:
				case MiniGame.GameMode.Round:
					extraString = " / " + maxScore;
					break;

				default:
					extraString = string.Empty;
					break;
			}
		}
	}

	private void Set(int value)
	{
		score = value;

		switch (MiniGameMain.gameMode)
		{
			case MiniGame.GameMode.None:
			case MiniGame.GameMode.Combo:
			default:
				if(MiniGameMain.gameType == MiniGame.Content.Lick_Play)
					scoreText.text = score + 1 + extraString; // We need this to react on the next beat
				else
					scoreText.text = score + extraString;
				break;

			case MiniGame.GameMode.Practice:
			case MiniGame.GameMode.Once:
			case MiniGame.GameMode.Round:
				// Make sure we don't add too many score (can happen at the end, when we want to show "Finish")
				if(score + 1 <= maxScore)
					scoreText.text = score + 1 + extraString;
				else
					scoreText.text = score + extraString;
				break;

		}
	}

	private void Add()
	{
		score ++;
		// Set reads score only after the delay, so two quick Adds both display the final count.
		StartCoroutine("AddScore");
	}

	private IEnumerator AddScore()
	{
		numberAnimation.Play("ScoreAdd");
		yield return new WaitForSeconds(0.1f);
		Set(score);
	}
}
