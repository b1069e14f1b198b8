/*
 * Drives one tile in the genre or song picker. Initialize fills the labels and badges from either
 * a task song or a playlist entry, and wires both buttons to callbacks that report the tile's
 * Genre. SetImage shows the downloaded cover, and SetSelection animates the highlight. Playback
 * state is not kept here: IsPlaying and Progress pass straight through to the preview button, so
 * the owning page drives them.
 */
using System;
using Ui;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Networking;

public class GenreSelectionItem : MonoBehaviour
{
	private const float SelectionDelay = 0.25f;

	private const string ArtistLabelFormat = "<size=18>made famous by</size>\n<b>{0}</b>";

	[SerializeField]
	private Text titleLabel;

	[SerializeField]
	private Text artistLabel;

	[SerializeField]
	private RawImage rawImage;

	[SerializeField]
	private Button songButton;

	[SerializeField]
	private GameObject selectionIcon;

	[SerializeField]
	private Image selectionBorder;

	[SerializeField]
	private SongPreviewListenButton songListenButton;

	[SerializeField]
	private GameObject premiumPlusIcon;

	[SerializeField]
	private GameObject freeIcon;

	/// <summary>
	/// The click delegates read this field when they fire, not the genre passed at setup, so a
	/// later change to it changes what gets reported.
	/// </summary>
	public MusicGenreName Genre;

	public bool IsPlaying
	{
		get
		{
			return songListenButton.IsPlaying;
		}
		set
		{
			songListenButton.IsPlaying = value;
		}
	}

	public float Progress
	{
		get
		{
			return songListenButton.Progress;
		}
		set
		{
			songListenButton.Progress = value;
		}
	}

	public string AudioUrl { get; private set; }

	public void Initialize(SingleTaskSongData taskSongData, MusicGenreName genre, Action<MusicGenreName> onItemSelected, Action<MusicGenreName> onPreviewSelected, bool onboarding = false)
	{
		Genre = genre;
		AudioUrl = taskSongData.SongPreviewAudioLink.AudioURL;
		titleLabel.text = taskSongData.Title;
		// Licensed songs get the small 'made famous by' line above a bold artist name; unlicensed
		// ones show the bare artist name.
		artistLabel.text = (taskSongData.SongMeta.IsLicensed ? string.Format("<size=18>made famous by</size>\n<b>{0}</b>", taskSongData.Artist) : taskSongData.Artist);
		// During onboarding neither badge shows; otherwise exactly one of premium or free appears,
		// chosen by IsLicensed.
		premiumPlusIcon.SetActive(!onboarding && taskSongData.SongMeta.IsLicensed);
		freeIcon.SetActive(!onboarding && !taskSongData.SongMeta.IsLicensed);
		songButton.onClick.AddListener(delegate
		{
			onItemSelected(Genre);
		});
		songListenButton.GetComponent<Button>().onClick.AddListener(delegate
		{
			onPreviewSelected(Genre);
		});
	}

	public void Initialize(PlaylistResponse.PlaylistData data, Action<MusicGenreName> onItemSelected, Action<MusicGenreName> onPreviewSelected)
	{
		Genre = data.Genre;
		AudioUrl = data.AudioUrl;
		titleLabel.text = data.Title;
		artistLabel.text = string.Format("<size=18>made famous by</size>\n<b>{0}</b>", data.Artist);
		premiumPlusIcon.SetActive(false);
		freeIcon.SetActive(false);
		songButton.onClick.AddListener(delegate
		{
			onItemSelected(Genre);
		});
		songListenButton.GetComponent<Button>().onClick.AddListener(delegate
		{
			onPreviewSelected(Genre);
		});
	}

	public void SetImage(Texture2D texture)
	{
		if (texture == null)
		{
			// A null texture means there is no image for this genre, so the whole tile is hidden
			// rather than shown blank.
			base.gameObject.SetActive(false);
		}
		else
		{
			rawImage.texture = texture;
		}
	}

	public void SetSelection(bool isSelected)
	{
		// The border fades to full alpha when selected and to zero otherwise; the icon gets its
		// punch only when turning on.
		float to = ((!isSelected) ? 0 : 1);
		selectionBorder.DOFade(to, 0.25f);
		selectionIcon.SetActive(isSelected);
		if (isSelected)
		{
			selectionIcon.transform.DOPunchScale(new Vector3(0.25f, 0.25f, 0f), 0.25f, 10);
		}
	}

	public void StopPreview()
	{
		IsPlaying = false;
		Progress = 0f;
	}
}
