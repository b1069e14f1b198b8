/*
 * Draws an instrument fretboard on a UI canvas and animates finger dots for upcoming exercise
 * notes. Show creates or destroys one shared instance and calls Initialize, which clears earlier
 * clones, lays out inlays, fret numbers, vertical fret lines and horizontal string lines through
 * FretToPos, and caches the exercise song and audio track. Each frame, Update runs
 * UpdateVisibleEvents. That method adds dot groups for up to LookAhead displayable events ahead of
 * playback and fades and scales them in as each event's start nears. It returns dots and lists to
 * their pools once they expire or playback jumps backwards.
 */
using Drasaren;
using Drasaren.WelEvaluator;
using LanleTor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Fretboard : MonoBehaviour
{
    /// <summary>
    /// Number of displayable events (NoDetect and Unassigned excluded) counted from the next
    /// starting event; only these can receive dots.
    /// </summary>
    private const int LookAhead = 3;

    public Image Background;
    public GameObject InlaysLayer;
    public GameObject StringsLayer;
    public GameObject DotsLayer;
    public GameObject NamesLayer;
    public Image InlayModel;
    public Text FretNumberModel;
    public Image StringModel;
    public Image FretModel;

    public GameObjectPool DotPool;
    public GameObjectPool NamesPool;

    private static Fretboard instance;
    private readonly List<Image> inlayImages = new List<Image>();
    private readonly List<Text> fretNumbers = new List<Text>();
    private readonly List<Image> stringImages = new List<Image>();
    private readonly List<Image> fretImages = new List<Image>();

    /// <summary>
    /// Height of one string row: the background height divided by fretCount.
    /// </summary>
    private float deltaY;
    private float boardWidth;
    /// <summary>
    /// Fret that maps to the right edge of the board in FretToPos; it is set from stringCount, and
    /// dots on a higher fret are skipped.
    /// </summary>
    private int lastFret;
    private ExerciseSong exerciseSong;
    private ExerciseAudioTrack exerciseAudioTrack;
    /// <summary>
    /// Playback time from the previous frame; a smaller current time means playback moved back,
    /// which clears every visible dot.
    /// </summary>
    private TimeSpan lastUpdate = TimeSpan.Zero;
    /// <summary>
    /// Events that currently show dots, each with its pooled dot list; the IsEventVisible check
    /// keeps each index in here at most once.
    /// </summary>
    private readonly List<VisibleEvent> visibleEvents = new List<VisibleEvent>();
    private readonly ObjectPool<List<FretboardDot>> listPool = new ObjectPool<List<FretboardDot>>(8, true);
    /// <summary>
    /// Longest time a dot group stays after its event starts; shorter events vanish at their own
    /// end.
    /// </summary>
    private static TimeSpan maxEventDisplayTime = new TimeSpan(0,0,0,0,250);
    private struct VisibleEvent
    {
        public int EventIndex;
        public List<FretboardDot> Dots;
    }

    /// <summary>
    /// x is a string position (half values fall between strings) and y is the fret whose space
    /// holds the inlay; the two entries at fret 12 give the double dot.
    /// </summary>
    private static Vector2[] guitarInlayPositions = new Vector2[] { new Vector2(3.5f, 3), new Vector2(3.5f, 5), new Vector2(3.5f, 7), new Vector2(3.5f, 9), new Vector2(2.5f, 12), new Vector2(4.5f, 12) };
	private static Vector2[] bassInlayPositions = new Vector2[] { new Vector2(2.5f, 3), new Vector2(2.5f, 5), new Vector2(2.5f, 7), new Vector2(2.5f, 9), new Vector2(3.5f, 12), new Vector2(1.5f, 12) };
	private static Vector2[] ukuleleInlayPositions = new Vector2[] { new Vector2(2.5f, 5), new Vector2(2.5f, 7), new Vector2(2.5f, 10) };

	public static void Show(bool show, Instrument instrument = default(Instrument))
	{
		if (show)
		{
			if (instance == null)
			{
				// Created once from the prefab and then reused; later calls only re-run
				// Initialize, which clears the old layout first.
				instance = Instantiate(SingletonBehaviour<PrefabLinks>.Instance.FretboardCanvas)
					.GetComponent<Fretboard>();
			}
			int stringCount;
			int fretCount;
			Vector2[] inlayPositions;
			// fretCount sets the number of horizontal string lines and the row height; stringCount
			// sets the highest fret and the number of vertical fret lines.
			switch (instrument)
			{
				case Instrument.Guitar:
					fretCount = 6;
					stringCount = 13;
					inlayPositions = guitarInlayPositions;
					break;
				case Instrument.Bass:
					fretCount = 4;
					stringCount = 13;
					inlayPositions = bassInlayPositions;
					break;
				case Instrument.Ukulele:
					fretCount = 4;
					stringCount = 12;
					inlayPositions = ukuleleInlayPositions;
					break;
				default:
					throw new Exception("Invalid instrument for fretboard: " + instrument);
			}
			instance.Initialize(stringCount, fretCount, inlayPositions);
		}
		else if (instance != null)
		{
			// Hiding destroys the whole canvas, so the next Show builds a fresh instance.
			Destroy(instance.gameObject);
			instance = null;
		}
	}

    void Initialize(int stringCount, int fretCount, Vector2[] inlayPositions)
    {
        Clear();

        float fretWidth = FretModel.rectTransform.GetWidth();
        float stringWidth = StringModel.rectTransform.GetHeight();
        deltaY = Background.rectTransform.rect.height / fretCount;
        boardWidth = Background.rectTransform.rect.width;
        lastFret = stringCount;

        for (int i = 0; i < inlayPositions.Length; i++)
        {
            // The first element reuses the scene model itself and later ones are clones; Clear
            // destroys the clones but keeps the model.
            Image inlayImage = i > 0 ? InlaysLayer.InstantiateAndPrepare(InlayModel) : InlayModel;
            inlayImages.Add(inlayImage);
            // Subtracting 0.5 centers the inlay between fret y-1 and fret y.
            inlayImage.rectTransform.anchoredPosition = FretToPos(inlayPositions[i].x, inlayPositions[i].y - 0.5f);

            // One label per distinct fret, so the two fret-12 inlays share a single label placed
            // under the first of them.
            if (i == 0 || (int)inlayPositions[i].y != (int)inlayPositions[i - 1].y)
            {
                Text fretNumber = i > 0 ? InlaysLayer.InstantiateAndPrepare(FretNumberModel) : FretNumberModel;
                fretNumbers.Add(fretNumber);
                fretNumber.text = inlayPositions[i].y.ToString();
                fretNumber.rectTransform.anchoredPosition = new Vector2(inlayImage.rectTransform.anchoredPosition.x, FretNumberModel.rectTransform.anchoredPosition.y);
            }
        }

        // Vertical fret lines at frets 1 to stringCount-1, stretched over the full board height.
        for (int i = 1; i < stringCount; i++)
        {
            Image img = i > 1 ? InlaysLayer.InstantiateAndPrepare(FretModel) : FretModel;
            fretImages.Add(img);

			float fretX = FretToPos(0, i).x;
            img.rectTransform.anchorMin = new Vector2(0, 0);
            img.rectTransform.anchorMax = new Vector2(0, 1);
            img.rectTransform.offsetMin = new Vector2(fretX - fretWidth / 2, 0);
            img.rectTransform.offsetMax = new Vector2(fretX + fretWidth / 2, 0);
        }

        for (int i = 0; i < fretCount; i++)
        {
            Image img = i > 0 ? StringsLayer.InstantiateAndPrepare(StringModel) : StringModel;
            stringImages.Add(img);

            // Row i is centered at (i + 0.5) * deltaY, which matches FretToPos for stringNumber i
            // + 1.
            float stringY = (i + 0.5f) * deltaY;
            img.rectTransform.anchorMin = new Vector2(0, 0);
            img.rectTransform.anchorMax = new Vector2(1, 0);
            img.rectTransform.offsetMin = new Vector2(0, stringY - stringWidth / 2);
            img.rectTransform.offsetMax = new Vector2(0, stringY + stringWidth / 2);
        }

        exerciseSong = LanleTor.Instance.GetExerciseSong();
        exerciseAudioTrack = LanleTor.Instance.GetExerciseAudioTrack();
    }

    /// <summary>
    /// Equal-tempered spacing: fret n sits at 1 - 2^(-n/12) of the scale length, rescaled so
    /// lastFret lands on boardWidth. With lastFret 13, fret 12 gives 0.5 / 0.528, about 0.947 of
    /// the width.
    /// </summary>
    Vector2 FretToPos(float stringNumber, float fretNumber)
    {
        float x = 1 - 1 / Mathf.Pow(2f, fretNumber / 12);
        float xRelativeMax = 1 - 1 / Mathf.Pow(2f, lastFret / 12f);
        x = x / xRelativeMax * boardWidth;

        return new Vector2(x, (stringNumber - 0.5f) * deltaY);
    }

    bool IsEventVisible(int eventIndex)
    {
        for (int v = 0; v < visibleEvents.Count; v++)
		{
			if (visibleEvents[v].EventIndex == eventIndex)
				return true;
		}
        return false;
	}

    void UpdateVisibleEvents()
	{
		int firstEventIndex = exerciseSong.GetNextStartingEventIndex();

		int displayNotesCount = 0;
		// Stops after LookAhead displayable events or at the first invalid index; events that are
		// already shown still count toward the limit but get no new dots.
		for (int e = firstEventIndex; displayNotesCount < LookAhead; e++)
		{
            if (!exerciseSong.IsValidEventIndex(e))
                break;

			var eventType = exerciseSong[e].Type;
			if (eventType == ExerciseEventType.NoDetect || eventType == ExerciseEventType.Unassigned)
			{
				// No display
				continue;
			}
			displayNotesCount++;

			if (IsEventVisible(e))
			{
				continue;
			}

			var frets = exerciseSong[e].Frets;
			var fingers = exerciseSong[e].Fingers;

			var fbi = listPool.Reserve();

			// f is the string index; a fret of -1 means that string is not played.
			for (int f = 0; f < frets.Length; f++)
			{
				var fretNumber = frets[f];
				if (fretNumber == -1 || fretNumber > lastFret)
					continue;

				var go = DotPool.GetFromPool();
                FretboardDot fd = go.GetComponent<FretboardDot>();
				fd.transform.SetParent(DotsLayer.transform);
				fd.gameObject.SetActive(true);
				// String 0 is drawn on the top row (stringImages.Count), and fret - 0.5 centers
				// the dot in its fret space.
				fd.GetComponent<RectTransform>().anchoredPosition = FretToPos(stringImages.Count - f, fretNumber - 0.5f);
				fd.Filler.color = KeyboardFingerColor.FingeredPluckedStringNoteColor(fingers[f]);

				fd.StringNum = f;
				fd.FretNum = fretNumber;
				fbi.Add(fd);
			}

			visibleEvents.Add(new VisibleEvent
			{
				EventIndex = e,
				Dots = fbi
			});
        }

		var playbackTime = exerciseAudioTrack.CurrentPlaybackPositionInAir;
		for (int v = 0; v < visibleEvents.Count; v++)
		{
            int eventIndex = visibleEvents[v].EventIndex;
			List<FretboardDot> dots = visibleEvents[v].Dots;

			var end = exerciseSong[eventIndex].Time.End;
			var displayEndTime = exerciseSong[eventIndex].Time.Start + maxEventDisplayTime;

			var eventDisplayEndTime = end < displayEndTime ? end : displayEndTime;

			// Expires the group when playback jumped back or passed min(end, start + 250 ms);
			// decrementing v after RemoveAt keeps the loop from skipping the next entry.
			if (playbackTime < lastUpdate || playbackTime > eventDisplayEndTime)
			{
				for (int d = 0; d < dots.Count; d++)
				{
					var dot = dots[d];
					dot.gameObject.SetActive(false);
					DotPool.ReturnToPool(dot.gameObject);
				}
				dots.Clear();
				listPool.Return(dots);
				visibleEvents.RemoveAt(v);
				v--;
			}
			else
			{
				var eventDrawTime = exerciseSong[eventIndex].Time.Start;
				// The fade begins at the start of the event three indexes earlier, whatever its
				// type, or at zero near the song start.
				var lookbackEvenTime = eventIndex - 3;
				var lookbackTime = lookbackEvenTime >= 0
					? exerciseSong[lookbackEvenTime].Time.Start
					: TimeSpan.Zero;

				// Progress from the lookback time to the event start, clamped and then cubed so it
				// rises slowly: lookback 1.0 s, start 2.0 s and playback 1.5 s give 0.5, then
				// 0.125.
				var fade = (playbackTime - lookbackTime).ToSeconds() / (eventDrawTime - lookbackTime).ToSeconds();
				fade = Mathf.Clamp(fade, 0, 1);
				fade = fade * fade * fade;

				for (int d = 0; d < dots.Count; d++)
				{
					var dot = dots[d];
                    dot.GetComponent<Image>().SetAlpha(fade);
					// Dots grow with the fade and jump to 1.25 once playback reaches the event
					// start.
					dot.transform.localScale = Vector3.one * (fade < 1 ? fade : 1.25f);
				}
			}
		}

        // Stored for the backward-jump check on the next frame.
        lastUpdate = playbackTime;
    }

    /// <summary>
    /// Destroys the cloned layout objects but keeps the models so the next Initialize can reuse
    /// them; pooled dots are not touched here.
    /// </summary>
    void Clear()
    {
        foreach (var img in inlayImages)
        {
            if (img != InlayModel && img != null)
                DestroyImmediate(img.gameObject);
        }

        foreach (var text in fretNumbers)
        {
            if (text != FretNumberModel)
                DestroyImmediate(text.gameObject);
        }

        foreach (var img in fretImages)
        {
            if (img != FretModel)
                DestroyImmediate(img.gameObject);
        }

        foreach (var img in stringImages)
        {
            if (img != StringModel)
                DestroyImmediate(img.gameObject);
        }

        inlayImages.Clear();
        fretNumbers.Clear();
        fretImages.Clear();
        stringImages.Clear();
    }

    /// <summary>
    /// Relies on Initialize having already cached the song and audio track.
    /// </summary>
    public void Update()
	{
        UpdateVisibleEvents();
	}
}
