/*
 * Draws a guitar, bass or ukulele fretboard as UI and, while the exercise audio plays, marks the
 * frets of upcoming exercise events with coloured dots. Show keeps one shared instance and chooses
 * the string count, fret count and inlay table for the instrument. Initialize then rebuilds the
 * inlays, fret numbers, fret lines and strings and fetches the song and the audio track. Each
 * frame, UpdateVisibleEvents adds dots for the next few events. It grows and fades them in as
 * their start nears and returns them to pools once their display time ends. FretToPos turns a
 * string and fret into the board coordinates that every element uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;
using Drasaren.WelEvaluator;

public class Fretboard : MonoBehaviour
{
	public GameObject nutRight;
	public GameObject nutLeft;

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

	private readonly List<Image> inlayImages = new List<Image>();
	private readonly List<Text> fretNumbers = new List<Text>();
	private readonly List<Image> stringImages = new List<Image>();
	private readonly List<Image> fretImages = new List<Image>();

	/// <summary>
	/// This is how many upcoming events get dots at once; chord area events are not counted. It is
	/// also how many events back the dot growth for an event starts.
	/// </summary>
	private const int LookAhead = 3;
	/// <summary>
	/// An event stays visible for at most 250 ms after its start, even if it lasts longer.
	/// </summary>
	private static TimeSpan maxEventDisplayTime = new TimeSpan(0, 0, 0, 0, 250);

	private static Fretboard instance;

	private float deltaY;
	private float boardWidth;

	private int lastFret;

	private readonly List<VisibleEvent> visibleEvents = new List<VisibleEvent>();

	private ExerciseSong exerciseSong;
	private ExerciseAudioTrack exerciseAudioTrack;

	/// <summary>
	/// Each entry is a string coordinate (x) and a fret number (y) passed to FretToPos. Two entries
	/// with y = 12 give a double inlay that shares one fret number.
	/// </summary>
	private static Vector2[] guitarInlayPositions = new Vector2[]
	{
		new Vector2(3.5f, 3f),
		new Vector2(3.5f, 5f),
		new Vector2(3.5f, 7f),
		new Vector2(3.5f, 9f),
		new Vector2(2.5f, 12f),
		new Vector2(4.5f, 12f),
	};

	private static Vector2[] bassInlayPositions = new Vector2[]
	{
		new Vector2(2.5f, 3f),
		new Vector2(2.5f, 5f),
		new Vector2(2.5f, 7f),
		new Vector2(2.5f, 9f),
		new Vector2(3.5f, 12f),
		new Vector2(1.5f, 12f),
	};

	private static Vector2[] ukuleleInlayPositions = new Vector2[]
	{
		new Vector2(2.5f, 5f),
		new Vector2(2.5f, 7f),
		new Vector2(2.5f, 10f),
	};

	public static void Show(bool doShow, Instrument instrument = default(Instrument))
	{
		if (doShow)
		{
			// Repeated calls with doShow true reuse the existing instance and only rebuild it.
			if (instance == null)
				instance = Instantiate(SingletonBehaviour<PrefabLinks>.Instance.FretboardCanvas).GetComponent<Fretboard>();

			int stringCount;
			int visibleFretCount;
			Vector2[] inlayPositions;
			switch (instrument)
			{
			case Instrument.Guitar:
				stringCount = 6;
				visibleFretCount = 13;
				inlayPositions = guitarInlayPositions;
				break;
			case Instrument.Bass:
				stringCount = 4;
				visibleFretCount = 13;
				inlayPositions = bassInlayPositions;
				break;
			case Instrument.Ukulele:
				stringCount = 4;
				visibleFretCount = 12;
				inlayPositions = ukuleleInlayPositions;
				break;
			default:
				// Any instrument other than the three listed throws before anything is built.
				throw new Exception("Invalid instrument for fretboard: " + instrument);
			}
			instance.Initialize(visibleFretCount, stringCount, inlayPositions);

		}
		else if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	public void Update()
	{
		UpdateVisibleEvents();
	}

	private void Initialize(int fretCount, int stringCount, Vector2[] inlayPositions)
	{
		// Clearing first keeps repeated Show calls from piling up copies.
		Clear();

		// set nut
		if (UserData.LeftHandedMode.Value)
		{
			nutRight.SetActive(true);
			nutLeft.SetActive(false);
		}
		else
		{
			nutRight.SetActive(false);
			nutLeft.SetActive(true);
		}
			

		//create inlays
		float fretWidth = RectTransformExtensions.GetWidth(FretModel.rectTransform);

		float stringHeight = RectTransformExtensions.GetHeight(StringModel.rectTransform);
		deltaY = Background.rectTransform.rect.height / stringCount;
		boardWidth = Background.rectTransform.rect.width;

		// FretToPos scales by lastFret, so it must be set before the inlays and frets below are
		// placed.
		lastFret = fretCount;

		for (int i = 0; i < inlayPositions.Length; i++)
		{
			// The first inlay reuses the model object itself and the later ones are copies. Clear
			// relies on this when it leaves the models alive.
			Image inlay = i > 0 ? UIUtils.InstantiateAndPrepare<Image>(InlaysLayer, InlayModel, false) : InlayModel;
			inlayImages.Add(inlay);
			// set the inlay to the right positions
			if (!UserData.MirroredMode)
				inlay.rectTransform.anchoredPosition = FretToPos(inlayPositions[i].x, inlayPositions[i].y - 0.5f);
			else
				inlay.rectTransform.anchoredPosition = FretToPos((inlayPositions[i].x * -1 + 1), inlayPositions[i].y - 0.5f);

			// fret number only on first of two inlays
			if (i == 0 || (int) inlayPositions[i].y != (int) inlayPositions[i - 1].y)
			{
				Text fretNumber = i > 0 ? UIUtils.InstantiateAndPrepare<Text>(InlaysLayer, FretNumberModel, false) : FretNumberModel;
				fretNumbers.Add(fretNumber);
				fretNumber.text = inlayPositions[i].y.ToString();
				// The label takes its x from the inlay and its y from the model, which keeps every
				// number on one row.
				fretNumber.rectTransform.anchoredPosition = new Vector2(inlay.rectTransform.anchoredPosition.x, FretNumberModel.rectTransform.anchoredPosition.y);
			}
		}

		// With 13 visible frets this draws 12 fret lines at frets 1 to 12. The anchors stretch
		// each line over the full height, and the offsets centre it at fretPosX with width
		// fretWidth.
		for (int currentFret = 1; currentFret < fretCount; currentFret++)
		{
			Image fret = currentFret > 1 ? UIUtils.InstantiateAndPrepare<Image>(InlaysLayer, FretModel, false) : FretModel;
			fretImages.Add(fret);
			float fretPosX = FretToPos(0, currentFret).x;
			// Set it static mode and size by parent. (0 to 0 + width on each axis of parent scaling)
			fret.rectTransform.anchorMin = new Vector2(0, 0);
			fret.rectTransform.anchorMax = new Vector2(0, 1);
			fret.rectTransform.offsetMin = new Vector2(fretPosX - fretWidth / 2, 0);
			fret.rectTransform.offsetMax = new Vector2(fretPosX + fretWidth / 2, 0);
		}

		// instantiate strings
		for (int currentString = 0; currentString < stringCount; currentString++)
		{
			Image String = currentString > 0 ? UIUtils.InstantiateAndPrepare<Image>(StringsLayer, StringModel, false) : StringModel;
			stringImages.Add(String);
			// Each string sits in the middle of its own band. For example, with a height of 120
			// and 6 strings, deltaY is 20 and the strings lie at 10, 30, ..., 110.
			float posY = (currentString + 0.5f) * deltaY;

			String.rectTransform.anchorMin = new Vector2(0, 0);
			String.rectTransform.anchorMax = new Vector2(1, 0);
			String.rectTransform.offsetMin = new Vector2(0, posY - stringHeight / 2);
			String.rectTransform.offsetMax = new Vector2(0, posY + stringHeight / 2);
		}

		exerciseSong = LanleTor.DI.GetExerciseSong();
		exerciseAudioTrack = LanleTor.DI.GetExerciseAudioTrack();
	}

	private Vector2 FretToPos(float fretString, float fretNumber)
	{
		// Uses equal-temperament spacing: fret n lies at 1 - 2^(-n/12) of the scale length.
		// Dividing by the value for lastFret maps that fret to boardWidth. For example, with
		// lastFret 12 (0.5), fret 6 (≈0.293) lands at ≈0.586 × boardWidth.
		float xCoordinate = 1 - 1 / Mathf.Pow(2, fretNumber / 12f);
		float lastPositionX = 1 - 1 / Mathf.Pow(2, lastFret / 12f);

		if (!UserData.LeftHandedMode.Value)
			xCoordinate = (xCoordinate / lastPositionX) * boardWidth;
		else
			xCoordinate = ((xCoordinate - lastPositionX) / lastPositionX) * boardWidth * -1;

		float yCoordinate;
		if (!UserData.MirroredMode)
			yCoordinate = (fretString - 0.5f) * deltaY;
		else
			yCoordinate = (fretString - stringImages.Count - 0.5f) * deltaY * -1;

		return new Vector2(xCoordinate, yCoordinate);
	}

	private bool IsEventVisible(int eventId)
	{
		for (int i = 0; i < visibleEvents.Count; i++)
		{
			VisibleEvent evt = visibleEvents[i];
			if (evt.EventIndex == eventId)
				return true;
		}
		return false;
	}


	

	private void UpdateVisibleEvents()
	{
		// When playback is not running, dots are neither added nor updated, so they stay as they
		// are.
		if (exerciseAudioTrack.PlaybackState != PlaybackState.Playing)
			return;

		// add new visible events to show
		// next is lookAhead ahead of this one
		int nextEvent = exerciseSong.GetNextStartingEventIndex();
		int eventsShown = 0;
		int evtId = nextEvent;
		while (eventsShown < LookAhead)
		{
			if (!exerciseSong.IsValidEventIndex(evtId))
				break;

			ExerciseEventType eventType = exerciseSong[evtId].Type;
			if (eventType.IsChordAreaEvent())
			{
				// A chord area event is skipped without counting toward LookAhead.
				evtId++;
				continue;
			}

			// Counting comes before the visibility check, so events already shown still use up
			// LookAhead slots.
			eventsShown++;

			if (IsEventVisible(evtId))
			{
				evtId++;
				continue;
			}

			ReadonlyArray<sbyte> frets = exerciseSong[evtId].Frets;
			ReadonlyArray<sbyte> fingers = exerciseSong[evtId].Fingers;

			List<FretboardDot> dots = listPool.Reserve();
			for (int currentString = 0; currentString < frets.Length; currentString++)
			{
				sbyte fret = frets[currentString];
				// A value of -1 marks a string with no dot. Frets past the last visible fret are
				// not drawn.
				if (fret != -1 && fret <= lastFret)
				{
					FretboardDot dot = DotPool.GetFromPool().GetComponent<FretboardDot>();
					dot.transform.SetParent(DotsLayer.transform);
					dot.gameObject.SetActive(true);
					// String index 0 maps to the highest string coordinate. Fret - 0.5 centres the
					// dot inside the fret space, so fret 0 falls just before the nut.
					dot.GetComponent<RectTransform>().anchoredPosition = FretToPos(stringImages.Count - currentString, fret - 0.5f);
					dot.Filler.color = FingerColors.GetFingerColor(fingers[currentString]);
					dot.StringNum = currentString;
					dot.FretNum = fret;
					dots.Add(dot);
				}
			}
			visibleEvents.Add(new VisibleEvent
			{
				EventIndex = evtId,
				Dots = dots,
			});
			evtId++;
		}

		TimeSpan now = exerciseAudioTrack.CurrentPlaybackPositionInAir;
		for (int i = 0; i < visibleEvents.Count; i++)
		{
			VisibleEvent evt = visibleEvents[i];
			int eventIndex = evt.EventIndex;
			List<FretboardDot> dots = evt.Dots;

			// removeAfter is the time when all not-yet-removed events should get removed
			TimeSpan removeAfter = exerciseSong[eventIndex].Time.End;
			TimeSpan removeBefore = exerciseSong[eventIndex].Time.Start + maxEventDisplayTime;
			// The event is removed at the earlier of its end and start + 250 ms. For example,
			// start 1.0 s and end 2.0 s give 1.25 s.
			TimeSpan removeTime = removeAfter < removeBefore ? removeAfter : removeBefore;


			// A position earlier than the last update means playback went backwards. All events
			// are dropped then, and the add loop above rebuilds them on a later frame.
			if (now < lastUpdate || now > removeTime)
			{
				// remove this visible event
				for (int d = 0; d < dots.Count; d++)
				{
					FretboardDot dot = dots[d];
					dot.gameObject.SetActive(false);
					DotPool.ReturnToPool(dot.gameObject);
				}
				dots.Clear();
				listPool.Return(dots);
				visibleEvents.RemoveAt(i);
				// Stepping back after RemoveAt keeps the next event from being skipped.
				i--;
				continue;
			}


			// update each dot
			TimeSpan nextEventStart = exerciseSong[eventIndex].Time.Start;

			// the start of the event LookAhead events earlier, or the beginning of the exercise if there was none
			int prevEventIndex = eventIndex - LookAhead;
			TimeSpan prevTick;
			if (prevEventIndex >= 0)
			{
				prevTick = exerciseSong[prevEventIndex].Time.Start;
			}
			else // first event of exercise
			{
				prevTick = TimeSpan.Zero;
			}

			// The value is the fraction of time passed from prevTick to the event start, cubed.
			// For example, with prevTick 0 s, start 2 s and now 1 s, it is 0.5³ = 0.125, used for
			// both alpha and scale.
			float zoom = (float)(now - prevTick).ToSeconds() / (float)(nextEventStart - prevTick).ToSeconds();
			zoom = Mathf.Clamp(zoom, 0f, 1f);
			zoom = zoom * zoom * zoom;

			for (int d = 0; d < dots.Count; d++)
			{
				FretboardDot dot = dots[d];
				GraphicExtensions.ApplyAlpha(dot.GetComponent<Image>(), zoom);
				// Once the start is reached, the dot jumps from full size to 1.25 scale.
				dot.transform.localScale = Vector3.one * (zoom < 1 ? zoom : 1.25f);
			}
		}

		// Stored so the next frame can detect a backward jump. It changes only while playing.
		lastUpdate = now;
	}
	private TimeSpan lastUpdate = TimeSpan.Zero;


	/// <summary>
	/// Pairs an event index with the pooled list of its dots.
	/// </summary>
	private struct VisibleEvent
	{
		public int EventIndex;
		public List<FretboardDot> Dots;
	}

	/// <summary>
	/// Dot lists are reused from this pool, and each one is emptied before it goes back.
	/// </summary>
	private readonly ObjectPool<List<FretboardDot>> listPool = new ObjectPool<List<FretboardDot>>(8, true);

	/// <summary>
	/// DestroyImmediate removes the copies before Initialize rebuilds them in the same frame. The
	/// models are kept for reuse, and already destroyed entries are skipped.
	/// </summary>
	private void Clear()
	{
		// clear instantiated inlays
		foreach (Image inlay in inlayImages)
		{
			if (inlay != InlayModel && inlay != null)
				DestroyImmediate(inlay.gameObject);
		}
		foreach (Text fretNumber in fretNumbers)
		{
			if (fretNumber != FretNumberModel && fretNumber != null)
				DestroyImmediate(fretNumber.gameObject);
		}
		foreach (Image fret in fretImages)
		{
			if (fret != FretModel && fret != null)
				DestroyImmediate(fret.gameObject);
		}
		foreach (Image String in stringImages)
		{
			if (String != StringModel && String != null)
				DestroyImmediate(String.gameObject);
		}

		inlayImages.Clear();
		fretNumbers.Clear();
		fretImages.Clear();
		stringImages.Clear();
	}
}
