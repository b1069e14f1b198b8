/*
 * List row showing one song's title, artist, owner, play count, difficulty and rating, with the
 * same add/added toggle as the mission row. The title goes through CryptographyHelper.PurgeGuid
 * before it is shown.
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

	public SongData Song { get; private set; }

	public void Initialize(SongData song)
	{
		Song = song;
		Title.text = CryptographyHelper.PurgeGuid(song.Title, false);
		Artist.text = song.Artist;
		UserName.text = song.OwnerUsername;
		// The owner line is hidden when the owner name is null or empty.
		UserNameContainer.SetActive(!string.IsNullOrEmpty(song.OwnerUsername));
		PlayCount.text = song.PlayCount.ToString();
		// Negative levels are clamped to 0 before display.
		Difficulty.Reset(Math.Max(song.Level, 0), true);
		Rating.Initialize(song);
	}

	public void OnButtonClicked()
	{
		Selected = !Selected;
		AddButton.gameObject.SetActive(!Selected);
		AddedButton.gameObject.SetActive(Selected);
	}
}
