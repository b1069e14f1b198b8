/*
 * One song row: Initialize fills the labels, difficulty and rating from a Song, and each click
 * flips Selected and swaps the Add and Added buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AssignmentFormSongRow : MonoBehaviour
{
	public Text Title;
	public Text Artist;
	public Text UserName;
	public GameObject UserNameContainer;
	public Text PlayCount;
	public AccumulatingLevelDisplayController Difficulty;
	public RatingDisplay Rating;

	public Button AddButton;
	public Button AddedButton;
	
	public bool Selected { get; private set; }
	public Song Song { get; private set; }

	public void Initialize(Song song)
	{
		this.Song = song;
		Title.text = song.Title;
		Artist.text = song.Artist;
		UserName.text = song.OwnerUserName;

		// The owner line is hidden when the song has no owner name.
		this.UserNameContainer.SetActive (!string.IsNullOrEmpty(song.OwnerUserName));

		PlayCount.text = song.SongMeta.PlayCount.ToString();
		// Negative levels are clamped to 0 before the display is reset.
		Difficulty.Reset( Math.Max( song.Level, 0 ) );

		Rating.Initialize( song );
	}

	public void OnButtonClicked()
	{
		this.Selected = !this.Selected;
		
		AddButton.gameObject.SetActive(!this.Selected);
		AddedButton.gameObject.SetActive(this.Selected);
	}
}
