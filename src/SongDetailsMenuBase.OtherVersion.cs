/*
 * Base class for song detail pages, with T as the concrete page type so the static Show and Hide
 * reach the single MenuPage<T> instance. Show creates that instance, fills the title, challenge
 * visuals and owner button from the song, opens the page and reports to analytics. Subclasses
 * supply tab buttons that call ShowChords, ShowFretmap or ShowLeaderboards through ShowTab. Each
 * of these builds its tab view once from a prefab under TabContent and reuses it, and
 * ReloadCoroutine then adjusts the banner for whichever tab is current.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class SongDetailsMenuBase<T> : TabbedMenuPage<T>
	where T : SongDetailsMenuBase<T>
{
	public Text Title;
	public SongChords ChordsPrefab;
	public SongFretmap FretmapPrefab;
	public SongLeaderboard LeaderboardPrefab;

	public ChallengeBackground ChallengeBackground;
	public ChallengeColoring ChallengeColoring;

	public PublicProfileAccessControl OwnerButton;

	private SongChords chordsInstance;
	private SongFretmap fretmapInstance;
	private SongLeaderboard leaderboardInstance;

	#region Properties

	public Song SongData { get; private set; }
	public bool OpenedFromPublicProfile { get; set; }
	#endregion

	public static void Show( Song songData, string windowId )
	{
		MenuPage<T>.CreateInstance( null );
		MenuPage<T>.Instance.ShowInstance( songData );

		SongAnalytics.SongDetailsOpened( songData, windowId );
	}
	protected virtual void ShowInstance( Song songData )
	{
		// This is reset on every show, so a caller opening the page from a public profile must set
		// it to true after Show returns.
		OpenedFromPublicProfile = false;
		Populate( songData );
		Open();
	}

	public static void Hide()
	{
		if( MenuPage<T>.Instance == null )
		{
			return;
		}

		MenuPage<T>.Instance.Close();
	}

	#region Implementation

	private void Populate( Song songData )
	{
		this.SongData = songData;

		this.Title.text = this.SongData.Title.ToUpper();

		this.ChallengeBackground.Populate( SongData.WeeklyChallenge );
		this.ChallengeColoring.Populate( SongData.WeeklyChallenge );

		if( this.OwnerButton != null )
		{
			this.OwnerButton.Initialize( songData.OwnerData, Analytics.Source.SongDetails, null, PublicProfileAccessControl.DeactivateReaction.DeactivateGameObject, false );
		}
	}

	protected override IEnumerator ReloadCoroutine( Action showAction )
	{
		yield return base.ReloadCoroutine( showAction );

		// The banner and the instrument background flag stay on for every tab except the
		// leaderboard, and they are also on when no leaderboard view exists yet.
		bool shouldDeactivate = this.leaderboardInstance == null || this.CurrentTab != this.leaderboardInstance.gameObject;

		this.ChallengeBackground.BannerImage.gameObject.SetActive( shouldDeactivate );

		this.GetComponentInChildren<InstrumentBackground>( true ).SetInstrumentsBackgroundType( shouldDeactivate );
	}

	protected void ShowChords()
	{
		if( this.chordsInstance == null )
		{
			this.chordsInstance = InstantiateExtensions.InstantiateAndPrepare( this.TabContent.gameObject, this.ChordsPrefab );
		}

		// The view is re-initialized on each selection so that a reused view shows the current
		// song.
		this.chordsInstance.Initialize( this.SongData );

		this.CurrentTab = this.chordsInstance.gameObject;
	}

	protected void ShowFretmap()
	{
		if( this.fretmapInstance == null )
		{
			this.fretmapInstance = InstantiateExtensions.InstantiateAndPrepare( this.TabContent.gameObject, this.FretmapPrefab );
		}

		this.fretmapInstance.Initialize( this.SongData );

		this.CurrentTab = this.fretmapInstance.gameObject;
	}

	protected void ShowLeaderboards( LeaderboardType selectedLeaderboardType )
	{
		if( this.leaderboardInstance == null )
		{
			this.leaderboardInstance = InstantiateExtensions.InstantiateAndPrepare( this.TabContent.gameObject, this.LeaderboardPrefab );
		}

		this.leaderboardInstance.Initialize( this.SongData, selectedLeaderboardType );
		this.CurrentTab = this.leaderboardInstance.gameObject;
	}
	#endregion
}
