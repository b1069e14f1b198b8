/*
 * Hint shown at an exercise event that tells the player what to play. Show fills the text from the
 * exercise song's expected frets, places the bubble for piano or tablature, and starts a looping
 * bounce. While open, the page follows the exercise audio track and pauses the bounce when
 * playback pauses.
 */
using DG.Tweening;
using LanleTor;
using UnityEngine;
using UnityEngine.UI;

public class AutoPauseHint : AnimatedMenuPage<AutoPauseHint>
{
	public Text Text;
	public RectTransform BackgroundTransform;
	public RectTransform AnimationTransform;

	/// <summary>
	/// Indexed by the string number taken from the fret data; the ukulele list has four entries.
	/// </summary>
	private static readonly string[] thicknessStringNames = { "thinnest", "2nd-thinnest", "3rd-thinnest", "3rd-thickest", "2nd-thickest", "thickest" };
	private static readonly string[] ukeSpecificStringNames = { "bottom", "2nd from the bottom", "2nd from the top", "top" };

	private static readonly Vector2 TablaturePosition = new Vector2(-127f, -318f);
	private static readonly Vector2 PianoPosition = new Vector2(-250f, -238f);

	private int currentEventId;
	private Sequence animationSequence;

	protected override void Awake()
	{
		base.Awake();

		animationSequence = DOTween.Sequence();
		animationSequence.Append(this.AnimationTransform.DOAnchorPos(new Vector2(0, 20), 0.6f).SetEase(Ease.OutSine));
		animationSequence.Append(this.AnimationTransform.DOAnchorPos(Vector2.zero, 0.3f).SetEase(Ease.InSine));
		// -1 makes the sequence loop forever: rise 20 units in 0.6 s, then fall back in 0.3 s.
		animationSequence.SetLoops(-1);
	}

	public static void Show(int aEventNumber)
	{
		CreateInstance();
		Instance.ShowInstance(aEventNumber);
	}

	private void ShowInstance(int aEventNumber)
	{
		// A repeated call for the event already being shown leaves the hint untouched.
		if (Visible.Value && currentEventId == aEventNumber)
		{
			return;
		}

		currentEventId = aEventNumber;
		this.Text.text = GetNoteText(aEventNumber);
		BackgroundTransform.anchoredPosition = ProfileManager.CurrentInstrument == Instrument.Piano ? PianoPosition : TablaturePosition;
		animationSequence.Play();
		Open();
	}

	protected override void Open()
	{
		base.Open();
		
		// Subscribed on open and removed on close, so the bounce follows playback only while the
		// hint is shown.
		LanleTor.Instance.GetExerciseAudioTrack().PlaybackStateChanged += OnPlaybackStatusChanged;
	}

	protected override void Close()
	{
		base.Close();

		LanleTor.Instance.GetExerciseAudioTrack().PlaybackStateChanged -= OnPlaybackStatusChanged;
	}

	private void OnPlaybackStatusChanged(PlaybackState aState)
	{
		if (aState == PlaybackState.Paused)
		{
			animationSequence.Pause();
		}
		else
		{
			animationSequence.Play();
		}
	}

	public static void Hide()
	{
		if (AutoPauseHint.Instance == null)
		{
			return;
		}

		AutoPauseHint.Instance.Close();
	}

	private static string GetThicknessStringName(int aString)
	{
		return ProfileManager.CurrentInstrument == Instrument.Ukulele ? AutoPauseHint.ukeSpecificStringNames[aString] : thicknessStringNames[aString];
	}

	private static string GetNoteText(int aEventNumber)
	{
		var song = LanleTor.Instance.GetExerciseSong();

		if (song.ShouldUseChord(aEventNumber))
		{
			return "Play the chord";
		}

		IFrets expectedFrets = song[aEventNumber];
		int foundString = -1;
		int foundFret = -1;

		// A negative fret marks an unplayed string, and a second played string returns early. For
		// example, frets -1, 3, -1 give string 1 and fret 3, which on guitar reads "Play the
		// 2nd-thinnest string, fret 3".
		for (int i = 0; i < expectedFrets.Length; i++)
		{
			if (expectedFrets[i] < 0)
			{
				continue;
			}

			if (foundFret >= 0)
			{
				return "Play the notes";
			}

			foundFret = expectedFrets[i];
			foundString = i;
		}

		if (ProfileManager.CurrentInstrument == Instrument.Piano)
		{
			return "Play the note";
		}

		string res;
		// For ukulele events 1 and 2 the position comes after the word "string", e.g. "Play the
		// string top, open".
		if (ProfileManager.CurrentInstrument == Instrument.Ukulele && (aEventNumber == 1 || aEventNumber == 2))
		{
			res = "Play the string " + GetThicknessStringName(foundString) + ", ";
		}
		else
		{
			res = "Play the " + GetThicknessStringName(foundString) + " string, ";
		}

		if (foundFret == 0)
		{
			res += "open";
		}
		else
		{
			res += "fret " + foundFret;
		}

		return res;
	}
}
