/*
 * Menu page that lists videos from two sources: a server catalog fetched as JSON and cached on the
 * data handler, and the video keys already in the lesson task. One of two scroll viewports is
 * shown at a time, and the search text filters the visible list by case-insensitive substring.
 * Picking a video sets the handler's selection and opens a details page. That page's callback,
 * VideoChosen, creates the lesson video data, then either reports a key to the caller in
 * connection mode or opens the editor page. Show and ConnectWithVideo are the entry points; the
 * second sets flags so that cancelling reports back.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using BestHTTP;

public class VideoSelectionMenuPage : AnimatedMenuPage< VideoSelectionMenuPage >
{
	#region Constants
	private const float AnimationTime = 0.5f;

	private const string VideosOriginServerText = "Server";
	private const string VideosOriginLessonText = "Lesson";
	#endregion
	#region Inspector
	[SerializeField]	
	[Header("Videos")]
	private GameObject loadingIndicator;
	[SerializeField]
	private ScrollRect videosScrollRect;
	[SerializeField]
	private RectTransform viewportServerVideos;
	[SerializeField]
	private RectTransform viewportLessonVideos;
	[SerializeField]
	private RectTransform serverVideosListContent;
	[SerializeField]
	private RectTransform lessonVideosListContent;
	[SerializeField]
	private InputField inputSearch;
	[SerializeField]
	private ScrollListItem videoButtonPrefab;
	[SerializeField]
	private Text videoOriginText;
	#endregion
	#region Private Variables
	private VideoEditorDataHandler editorDataHandler;
	/// <summary>
	/// True only in connection mode. It is passed to the details page and checked by
	/// CloseVideoDetails.
	/// </summary>
	private bool showDetailsTimerOption = false;
	/// <summary>
	/// Chooses which list FilterVideos scans.
	/// </summary>
	private bool serverVideosActive = true;
	/// <summary>
	/// Button i stands for EditorData.Videos[i]. VideoSelected and FilterVideos rely on this order.
	/// </summary>
	private List< ScrollListItem > videosInServerList;
	private List< ScrollListItem > videosInLessonList;
	/// <summary>
	/// Called with a key, a length and a flag that is true on failure or cancel: (empty, 0, true)
	/// when the fetch fails, (empty, -1, true) on cancel, and (key, length, false) on a connection.
	/// </summary>
	private Action< string, float, bool > onVideoSelectionCallback;
	private bool isVideoConnection = false;
	#endregion

	#region MonoBehaviour Methods
	protected override void Awake()
	{
		base.Awake();

		videosInServerList = new List< ScrollListItem >();
		videosInLessonList = new List< ScrollListItem >();
	}
	#endregion
	#region Static Methods
	public static void Show( VideoEditorDataHandler dataHandler, Action< string, float, bool > onVideoSelectionCallback )
	{
		MenuPage< VideoSelectionMenuPage >.CreateInstance( null );
		// Cleared here because PrepareConnectWithVideo sets it and only this entry point resets
		// it.
		MenuPage< VideoSelectionMenuPage >.Instance.showDetailsTimerOption = false;
		MenuPage< VideoSelectionMenuPage >.Instance.ShowInstance( dataHandler, onVideoSelectionCallback );
	}

	public static void ConnectWithVideo( VideoEditorDataHandler dataHandler, Action< string, float, bool > onVideoConnectionCallback )
	{
		MenuPage< VideoSelectionMenuPage >.CreateInstance( null );
		MenuPage< VideoSelectionMenuPage >.Instance.PrepareConnectWithVideo( dataHandler, onVideoConnectionCallback );
	}
	#endregion

	#region Private Methods
	private void ShowInstance( VideoEditorDataHandler dataHandler, Action< string, float, bool > onVideoSelectionCallback )
	{
		this.onVideoSelectionCallback = onVideoSelectionCallback;

		Open();
		// Shown until PopulateVideos finishes building the server list.
		loadingIndicator.SetActive( true );

		editorDataHandler = dataHandler;

		// The catalog is fetched only while the handler has none; after that the cached data is
		// reused.
		if( editorDataHandler.EditorData == null )
		{
			GetVideosData();
		}
		else
		{
			PopulateVideos();
		}

		inputSearch.text = string.Empty;

		// Lesson buttons are rebuilt on every show. The lesson list is shown first whenever the
		// task already has videos.
		ClearLessonData();
		if( dataHandler.VideoTaskData.VideoData != null && dataHandler.VideoTaskData.VideoData.Count > 0 )
		{
			ShowLessonVideos();
			PopulateLessonVideos( dataHandler.VideoTaskData );			
		}
		else
		{
			ShowServerVideos();
		}
	}

	private void GetVideosData()
	{
		HTTPRequest request = new HTTPRequest( new Uri( "https://s3.amazonaws.com/privaren-public/InteractiveVideos/videosData.json" ),
		( req, response ) => {

			// On an unsuccessful or empty response, the caller gets the failure flag and the page
			// closes without building the list.
			if( !HTTPRequestExtensions.IsSuccessfulResponse( req ) || response.Data == null || response.Data.Length == 0 )
			{
				if( onVideoSelectionCallback != null )
					onVideoSelectionCallback( string.Empty, 0, true );
				
				Close();

				return;
			}

			// Storing the result on the handler lets later shows skip the fetch.
			editorDataHandler.EditorData = Newtonsoft.Json.JsonConvert.DeserializeObject<VideoEditorData>( response.DataAsText );

			PopulateVideos();
		} );

		request.Send();
	}

	private void ClearLessonData()
	{
		for( int i = 0; i < videosInLessonList.Count; i++ )
		{
			Destroy( videosInLessonList[ i ].gameObject );
		}

		videosInLessonList.Clear();
	}

	private void PopulateVideos()
	{
		// Old buttons are destroyed so the list again matches the catalog index for index.
		for( int i = 0; i < videosInServerList.Count; i++ )
		{
			Destroy( videosInServerList[ i ].gameObject );
		}

		videosInServerList.Clear();

		for( int i = 0; i < editorDataHandler.EditorData.Videos.Count; i++ )
		{
			var videoData = editorDataHandler.EditorData.Videos[ i ];

			var videoButton = serverVideosListContent.InstantiateUGUI< ScrollListItem >( videoButtonPrefab, false );
			Image image = videoButton.image;
			// The thumbnail arrives later. The image null check uses Unity's overloaded equality,
			// which is true once the button has been destroyed.
			RemoteTextureLoader.LoadTexture( videoData.ThumbnailUrl, false, texture => {
				
				if( texture != null && image != null )
				{
					Rect rect = new Rect( 0, 0, texture.width, texture.height );
					image.sprite = Sprite.Create( texture, rect, new Vector2(0.5f, 0.5f) );
					image.color = Color.white;
				}
			});

			Button buttonClick = videoButton.GetComponent< Button >();
			// The loop variable is copied so each listener keeps its own index instead of sharing
			// i.
			int index = i;
			buttonClick.onClick.AddListener( () => VideoSelected( index ) );
			videoButton.text.text = videoData.Name;

			videosInServerList.Add( videoButton );
		}

		loadingIndicator.SetActive( false );
	}

	private void PopulateLessonVideos( InteractiveVideoLuaTask luaTask )
	{
		videosInLessonList.Clear();

		for( int i = 0; i < luaTask.VideoData.Count; i++ )
		{
			// Buttons follow the dictionary's enumeration order.
			var videoData = luaTask.VideoData.ElementAt( i );
			AddLessonVideoButton( videoData.Key );
		}
	}

	private void AddLessonVideoButton( string videoKey )
	{
		var videoButton = lessonVideosListContent.InstantiateUGUI< ScrollListItem >( videoButtonPrefab, false );
		Image image = videoButton.image;
		image.color = Color.white;

		Button buttonClick = videoButton.GetComponent< Button >();
		buttonClick.onClick.AddListener( () => LessonVideoSelected( videoKey ) );
		// The label is the text after the key's last underscore, so "lesson_intro" shows "intro"
		// and a key with no underscore shows in full.
		videoButton.text.text = videoKey.Split( '_' ).Last();

		videosInLessonList.Add( videoButton );
	}
	#endregion
	#region Public Methods
	public void ShowServerVideos()
	{
		videosScrollRect.content = serverVideosListContent;
		videosScrollRect.viewport = viewportServerVideos;

		viewportLessonVideos.gameObject.SetActive( false );
		viewportServerVideos.gameObject.SetActive( true );

		videoOriginText.text = VideosOriginServerText;

		serverVideosActive = true;
		// Reapplies the current search to the newly shown list.
		if( inputSearch.text.Length > 0 )
			FilterVideos( inputSearch.text );
	}

	public void ShowLessonVideos()
	{
		videosScrollRect.content = lessonVideosListContent;
		videosScrollRect.viewport = viewportLessonVideos;

		viewportServerVideos.gameObject.SetActive( false );
		viewportLessonVideos.gameObject.SetActive( true );
		
		videoOriginText.text = VideosOriginLessonText;

		serverVideosActive = false;
		if( inputSearch.text.Length > 0 )
			FilterVideos( inputSearch.text );	
	}

	public void Search()
	{
		FilterVideos( inputSearch.text );
	}

	public void FilterVideos( string filter )
	{
		if( serverVideosActive )
		{
			for( int i = 0; i < editorDataHandler.EditorData.Videos.Count; i++ )
			{
				// Server videos are matched on their catalog name. The index check skips entries
				// that have no button.
				bool shouldDisplay = editorDataHandler.EditorData.Videos[ i ].Name.IndexOf( filter, StringComparison.OrdinalIgnoreCase ) > -1;
				if( i < videosInServerList.Count )
					videosInServerList[ i ].gameObject.SetActive( shouldDisplay );
			}
		}
		else
		{
			for( int i = 0; i < videosInLessonList.Count; i++ )
			{
				// Lesson videos are matched on the shown label, not the full key. For example,
				// "INT" matches "intro".
				bool shouldDisplay = videosInLessonList[ i ].text.text.IndexOf( filter, StringComparison.OrdinalIgnoreCase ) > -1;
				if( i < videosInLessonList.Count )
					videosInLessonList[ i ].gameObject.SetActive( shouldDisplay );				
			}
		}
	}

	public void VideoSelected( int index )
	{
		editorDataHandler.CurrentSelectedVideo = index;
		// Passes the server button's image so the details page can reuse its thumbnail; the lesson
		// path below passes null.
		VideoDetailsMenuPage.Show( editorDataHandler.EditorData.Videos[ index ], videosInServerList[ index ].image, showDetailsTimerOption, VideoChosen );
	}

	public void LessonVideoSelected( string videoKey )
	{
		// Maps the lesson key back to its catalog index so both paths select by index.
		int selectedVideoIndex = editorDataHandler.GetIndexForVideoKey( videoKey );
		editorDataHandler.CurrentSelectedVideo = selectedVideoIndex;
		VideoDetailsMenuPage.Show( editorDataHandler.EditorData.Videos[ selectedVideoIndex ], null, showDetailsTimerOption, VideoChosen );
	}

	public void CancelButtonPressed()
	{
		// The first press clears the search text; a press with empty text closes the page.
		if( inputSearch.text.Length > 0 )
		{
			inputSearch.text = string.Empty;
		}
		else
		{
			Close();
		}
	}

	public void VideoChosen( float videoLength )
	{
		// Outside connection mode, the chosen video becomes the one being edited. In connection
		// mode the edited video stays the same, so the key reported below is that video's key.
		if( !isVideoConnection )
		{
			editorDataHandler.CurrentVideoEdition = editorDataHandler.CurrentSelectedVideo;
		}

		// A button is added only when the handler reports newly created data, so choosing the same
		// video again adds no duplicate.
		bool isNewEdit = editorDataHandler.CreateLessonVideoData( videoLength );
		if( isNewEdit )
		{
			string currentKey = editorDataHandler.GetVideoKey();
			AddLessonVideoButton( currentKey );
		}

		if( isVideoConnection && onVideoSelectionCallback != null )
		{
			// The flag is reset before the callback and close, so the next selection follows the
			// normal path unless it is set again.
			isVideoConnection = false;
			VideoEditorVideo currentEditingVideo = editorDataHandler.GetCurrentEditionVideo();
			string currentEditingKey = editorDataHandler.GetVideoKey( currentEditingVideo );
			onVideoSelectionCallback( currentEditingKey, videoLength, false );
			Close();

			return;
		}

		isVideoConnection = false;
		VideoEditorMenuPage.Show( editorDataHandler );
		Close();
	}

	public void CloseVideoDetails()
	{
		// Only connection mode treats closing the details page as a cancel.
		if( showDetailsTimerOption )
		{
			CancelVideoConnection();
		}
	}

	public void CancelVideoConnection()
	{
		isVideoConnection = false;
		if( onVideoSelectionCallback != null )
		{
			// Reports a cancel with length -1. The callback is then dropped, so it fires at most
			// once per connection.
			onVideoSelectionCallback( string.Empty, -1f, true );
		}
		onVideoSelectionCallback = null;
	}

	public void PrepareConnectWithVideo( VideoEditorDataHandler dataHandler, Action< string, float, bool > onVideoConnectionCallback )
	{
		// Both flags are set before ShowInstance, so the details page gets the timer option and
		// VideoChosen reports back instead of opening the editor.
		showDetailsTimerOption = true;
		isVideoConnection = true;

		ShowInstance( dataHandler, onVideoConnectionCallback );
	}
	#endregion
}
