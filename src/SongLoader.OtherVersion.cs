/*
 * Loads a song's metadata through a coroutine and then opens the retry scene with it. LoadSong
 * starts the coroutine on the shared runner. The coroutine reuses the cached metadata when the
 * same id is asked for again; otherwise it waits for the webservice callback. The key and metadata
 * fields are the cache that the coroutine fills and OnSongLoaded reads.
 */
using System.Collections;

using UnityEngine;

public class SongLoader
{
	private string loadedSongKey;
	private SongMetadata loadedSongMetadata;

	public void LoadSong( string eventSongId, int songPart = 0 )
	{
		SingletonBehaviour< CoroutineRunner >.Instance.StartCoroutine( LoadSongFromParams( eventSongId, OnSongLoaded ) );
	}

	private IEnumerator LoadSongFromParams( string eventSongId, System.Action< bool > action )
	{
		if( loadedSongKey == eventSongId && loadedSongMetadata != null )
		{
			action.Invoke( true );
			yield break;
		}

		SongMetadata metadata = null;

		bool loaded = false;
		Webservice.LoadSongMetadata( eventSongId, songMetadata => { 
			loaded = true;
			metadata = songMetadata;
		});

		// Yields once per frame until the callback sets loaded, even if the callback returns null
		// metadata.
		while( !loaded )
		{
			yield return null;
		}

		if( metadata == null ) 
		{
			Debug.LogError( "Song load failed.");
			action.Invoke( false );
			yield break;
		}

		// The cache is updated only on success, so a failed load leaves the earlier song cached.
		loadedSongKey = eventSongId;
		loadedSongMetadata = metadata;
		action.Invoke( true );
	}

	/// <summary>
	/// Opens the scene from the cached metadata when the loaded flag reports success.
	/// </summary>
	private void OnSongLoaded( bool loaded )
	{
		if( !loaded || loadedSongMetadata == null )
		{
			Debug.LogError( "Song not loaded" );
			return;
		}

		SceneLoader.LoadRetryScene( loadedSongMetadata, null, false, false, false, false, SongSceneMode.Normal, false );
	}
}
