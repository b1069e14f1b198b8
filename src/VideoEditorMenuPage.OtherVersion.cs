/*
 * Menu page where the selected video plays and event timings are set on up to three range sliders.
 * Show creates and opens the page, subscribes it to the data handler's created and deleted events,
 * starts the stream and opens the buttons page. Each time the video finishes preparing, colored
 * indicators are redrawn along a strip for the current video's stored events, placed by time.
 * SetupSliders picks which sliders appear from flags, and EventData reads their times back. A time
 * picker lets a start time be typed in for the slider that opened it.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class VideoEditorMenuPage : AnimatedMenuPage< VideoEditorMenuPage >
{
	#region Public Structs And Enums
	/// <summary>
	/// Snapshot of the sliders' times. Start and end come from the main slider, the draw range from
	/// the secondary slider, the loop range from the loop slider, and the pause times from the main
	/// slider.
	/// </summary>
	public struct SliderEventData
	{
		public float StartTime;
		public float EndTime;

		public float DrawStart;
		public float DrawEnd;

		public float LoopStart;
		public float LoopEnd;

		public List< float > PauseTimes;

		public SliderEventData( float startTime, float endTime, float drawStart, float drawEnd, 
			float loopStart, float loopDuration, List < float > pauseTimes )
		{
			StartTime = startTime;
			EndTime = endTime;

			DrawStart = drawStart;
			DrawEnd = drawEnd;

			LoopStart = loopStart;
			LoopEnd = loopDuration;

			PauseTimes = pauseTimes;
		}
	}

	/// <summary>
	/// Every member is its own bit, None included, with value 1 rather than 0, so SetupSliders
	/// tests each one with &amp; and they combine with |. For example, EventSlider | PauseHandler =
	/// 2 | 16 = 18 shows the main slider with pause handling enabled.
	/// </summary>
	[Flags]
	public enum SliderEnables
	{
		None = 1 << 0,
		EventSlider = 1 << 1,
		ListenSlider = 1 << 2,	
		LoopSlider = 1 << 3,
		PauseHandler = 1 << 4
	}
	#endregion
	#region Private Variables And Components
	[Header( "Video Components" )]
	[SerializeField]
	private Text labelCurrentEvent;
	[SerializeField]
	private RectTransform videoKnob;

	[Header( "Video Events Sliders" )]
	[SerializeField]
	private UIVideoPlayer uiVideoPlayer;
	[SerializeField]
	private BidirectionalSlider mainTimeSlider;
	[SerializeField]
	private BidirectionalSlider secondaryTimeSlider;
	[SerializeField]
	private BidirectionalSlider loopTimeSlider;
	[SerializeField]
	private GameObject timePickerPopup;
	[SerializeField]
	private InputField timePickerInput;

	[Header("Events Display")]
	[SerializeField]
	private RectTransform backgroundEvents;
	[SerializeField]
	private RectTransform eventIndicator;

	//DATA HANDLER
	private VideoEditorDataHandler editorDataHandler;
	/// <summary>
	/// The slider that opened the time picker. ShowTimePicker sets it and RegisterTimeManually
	/// clears it.
	/// </summary>
	private BidirectionalSlider timePickerSlider;

	/// <summary>
	/// Indicator i stands for event i of the current video. SetupEventIndicator and EventDeleted
	/// look indicators up by that index.
	/// </summary>
	private List< RectTransform > eventIndicatorRects;
	#endregion

	#region Properties
	public float CurrentPlaybackTime
	{
		get
		{
			return uiVideoPlayer.CurrentPlaybackTime.ToSeconds();
		}
	}

	public SliderEventData EventData
	{
		get
		{
			// Built fresh on each read from the sliders' current values.
			return new SliderEventData( mainTimeSlider.StartTime, mainTimeSlider.EndTime, 
				secondaryTimeSlider.StartTime, secondaryTimeSlider.EndTime,
				loopTimeSlider.StartTime, loopTimeSlider.EndTime, 
				mainTimeSlider.PauseTimes );
		}
	}
	#endregion
	#region Static Methods
	public static void Show( VideoEditorDataHandler dataHandler )
	{
		// The instance must exist before ShowInstance runs on it.
		MenuPage<VideoEditorMenuPage>.CreateInstance( null );
		MenuPage<VideoEditorMenuPage>.Instance.ShowInstance( dataHandler );
	}
	#endregion
	#region MonoBehaviours Methods
	protected override void Awake()
	{
		base.Awake();

		// Subscribed once in Awake, so the indicators are rebuilt every time a stream finishes
		// preparing.
		uiVideoPlayer.OnPrepareCompleted.AddListener( VideoPrepareCompleted );

		eventIndicatorRects = new List< RectTransform >();
	}
	#endregion

	#region Public Methods
	private void ShowInstance( VideoEditorDataHandler dataHandler )
	{
		editorDataHandler = dataHandler;
		// These subscriptions are removed in OnDestroy, which uses the editorDataHandler stored
		// here.
		editorDataHandler.OnEventCreated += EventCreated;
		editorDataHandler.OnEventDeleted += EventDeleted;

		Open();

		uiVideoPlayer.StreamURL = dataHandler.GetCurrentSelectedVideo().Url;
		uiVideoPlayer.OnPlayButtonPressed();

		VideoEditorButtonsMenuPage.Show( editorDataHandler );
	}

	public static void Hide()
	{
		// Acts only while the page is visible. After closing, it returns to the interactive video
		// editor page.
		if( MenuPage< VideoEditorMenuPage >.Visible.Value )
		{
			MenuPage< VideoEditorMenuPage >.Instance.Close();				
			InteractiveVideoEditorMenuPage.Show( true );
		}
	}
	protected override void OnDestroy ()
	{
		// Discards the buttons page that ShowInstance opened alongside this one.
		if( MenuPage< VideoEditorButtonsMenuPage >.Visible.Value )
		{
			MenuPage< VideoEditorButtonsMenuPage >.Instance.DiscardMenuPage();
		}

		uiVideoPlayer.OnPrepareCompleted.RemoveAllListeners();

		editorDataHandler.OnEventCreated -= EventCreated;
		editorDataHandler.OnEventDeleted -= EventDeleted;

		base.OnDestroy ();
	}

	public void VideoPrepareCompleted()
	{
		// Clears all indicators first, then appends one per event in order, so indicator indices
		// match event indices again.
		ClearIndicators();

		VideoEditorVideo currentVideo = editorDataHandler.GetCurrentSelectedVideo();
		string videoKey = editorDataHandler.GetVideoKey( currentVideo );
		LessonVideoData currentVideoData = editorDataHandler.GetCurrentLessonVideoData( videoKey );

		if( currentVideoData.Events != null )
		{
			for( int i=0; i < currentVideoData.Events.Count; i++  )
			{
				CreateEventIndicator();
				SetupEventIndicator( currentVideoData.Events[i].EventStart, currentVideoData.Events[i].EventEnd, i );
			}
		}
	}

	public void SetupSliders( SliderEnables enables, SliderEventData? data = null )
	{
		// With the None bit set, the label is hidden and the player may hide its controls again.
		// Otherwise playback pauses, control hiding is disabled and the video area press is
		// simulated.
		if( ( enables & SliderEnables.None ) == SliderEnables.None )
		{
			labelCurrentEvent.gameObject.SetActive( false );
			uiVideoPlayer.HideControlsDisabled = false;
		}
		else
		{
			uiVideoPlayer.OnPauseButtonPressed();
			uiVideoPlayer.HideControlsDisabled = true;
			uiVideoPlayer.OnVideoAreaPressed();
		}

		bool enablePausesHandler = ( enables & SliderEnables.PauseHandler ) == SliderEnables.PauseHandler;
		// The knob's current x position is passed to every slider that gets initialized.
		float knobPositionX = videoKnob.position.x;

		if( ( enables & SliderEnables.EventSlider ) == SliderEnables.EventSlider )
		{
			// Each enabled slider spans the whole video duration and takes preset times only when
			// data is given. A disabled slider is deactivated.
			mainTimeSlider.Initialize( uiVideoPlayer.VideoDuration.ToSeconds(), knobPositionX, enablePausesHandler );

			if( data.HasValue )
				mainTimeSlider.SetupSlider( data.Value.StartTime, data.Value.EndTime, data.Value.PauseTimes );
		}
		else
		{
			mainTimeSlider.gameObject.SetActive( false );
		}

		if( ( enables & SliderEnables.ListenSlider ) == SliderEnables.ListenSlider )
		{
			secondaryTimeSlider.Initialize( uiVideoPlayer.VideoDuration.ToSeconds(), knobPositionX, enablePausesHandler );

			// The secondary slider uses the draw range and the loop slider uses the loop range.
			// Only the main slider gets pause times.
			if( data.HasValue )	
				secondaryTimeSlider.SetupSlider( data.Value.DrawStart, data.Value.DrawEnd );
		}
		else
		{
			secondaryTimeSlider.gameObject.SetActive( false );
		}

		if( ( enables & SliderEnables.LoopSlider ) == SliderEnables.LoopSlider )
		{
			loopTimeSlider.Initialize( uiVideoPlayer.VideoDuration.ToSeconds(), knobPositionX, enablePausesHandler );

			if( data.HasValue )
				loopTimeSlider.SetupSlider( data.Value.LoopStart, data.Value.LoopEnd );
		}
		else
		{
			loopTimeSlider.gameObject.SetActive( false );
		}
	}

	public void SetCurrentEventText( string currentEventName )
	{
		labelCurrentEvent.text = string.Format("Current Event: {0}", currentEventName );
		labelCurrentEvent.gameObject.SetActive( true );
	}

	public void ShowTimePicker( BidirectionalSlider sliderOpeningPicker )
	{
		timePickerSlider = sliderOpeningPicker;
		ToggleTimePickerPopup();
	}

	public void ToggleTimePickerPopup()
	{
		// Toggles rather than opens, so calling ShowTimePicker while the popup is already open
		// closes it.
		timePickerPopup.SetActive( !timePickerPopup.activeSelf );
	}

	public void RegisterTimeManually()
	{
		// The text must parse as a float in the current culture; otherwise float.Parse throws
		// before the slider is cleared and the popup is toggled. Only the slider's start time is
		// set.
		timePickerSlider.SetSliderStartTime( float.Parse( timePickerInput.text ) );
		timePickerSlider = null;
		ToggleTimePickerPopup();
	}

	#region Events Indicator Methods
	public void EventCreated( float startTime, float endTime, int index )
	{
		// An index past the last indicator appends a new one; a lower index re-lays out the
		// existing indicator. For example, with 3 indicators, index 3 creates a fourth and index 1
		// repositions the second. Because each call appends at most one indicator, the index must
		// be no greater than the current count.
		if( index >= eventIndicatorRects.Count )
			CreateEventIndicator();

		SetupEventIndicator( startTime, endTime, index );
	}

	public void EventDeleted( int index )
	{
		// Destroy Indicator
		// Remove From Lists

		Destroy( eventIndicatorRects[ index ].gameObject );
		// Removing the entry shifts every later indicator down by one index.
		eventIndicatorRects.RemoveAt( index );
	}

	private void CreateEventIndicator()
	{
		// Instantiates a copy of the indicator template under the event strip.
		RectTransform rect = backgroundEvents.InstantiateUGUI< RectTransform >( eventIndicator, false );
		Image image = rect.GetComponent< Image >();
		image.color = CreateRandomColor();

		eventIndicatorRects.Add( rect );
	}

	private void SetupEventIndicator( float eventStart, float eventEnd, int eventIndex )
	{
		RectTransform rect = eventIndicatorRects.ElementAt ( eventIndex );
		float totalTime = uiVideoPlayer.VideoDuration.ToSeconds();
		// Scales seconds to strip pixels. For a 600 px strip and a 120 s video, that is 5 px/s, so
		// an event from 10 s to 22 s is inset 50 px from the left and is 60 px wide.
		float pixelPerSecond = backgroundEvents.rect.width / totalTime;

		float width = ( eventEnd - eventStart ) * pixelPerSecond ;

		rect.SetInsetAndSizeFromParentEdge( RectTransform.Edge.Left, pixelPerSecond * eventStart, width );
	}

	private Color CreateRandomColor()
	{
		// Averaging a random value with white's channel value of 1 keeps each channel between 0.5
		// and 1, giving light colors; for example, a random 0.2 becomes 0.6.
		float randomRed = ( UnityEngine.Random.Range( 0f, 1f ) + Color.white.r ) / 2f;
		float randomGreen = ( UnityEngine.Random.Range( 0f, 1f ) + Color.white.g ) / 2f;
		float randomBlue = ( UnityEngine.Random.Range( 0f, 1f ) + Color.white.b ) / 2f;

		return new Color( randomRed, randomGreen, randomBlue );
	}

	private void ClearIndicators()
	{
		for( int i=0; i < eventIndicatorRects.Count; i++ )
		{
			Destroy( eventIndicatorRects[ i ].gameObject );
		}

		eventIndicatorRects.Clear();
	}
	#endregion	
	#endregion
}
