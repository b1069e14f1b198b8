/*
 * One selectable song card on the onboarding song page. Either Initialize overload fills its
 * labels, badges and preview URL from a licensed or non-licensed song. It hooks the card and
 * preview buttons to callbacks that report the card's Genre. The owner then sets the cover,
 * selection state and preview playback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class OnboardingSongMenuItem : MonoBehaviour
{
    private const float SelectionDelay = 0.25f;

    /// <summary>
    /// Applied only to licensed songs; other songs show the artist name as plain text.
    /// </summary>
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
    /// The click handlers read this field at click time, so changing it later changes what they
    /// report.
    /// </summary>
    public Genre Genre;

    public string AudioUrl { get; private set; }

    public bool IsPlaying { get { return songListenButton.IsPlaying; } set { songListenButton.IsPlaying = value; } }

    public float Progress { get { return songListenButton.Progress; } set { songListenButton.Progress = value; } }

    public void Initialize(Song licensedSong, Genre genre, Action<Genre> onClicked, Action<Genre> onSongPreviewButtonClicked)
    {
        Genre = genre;
        AudioUrl = licensedSong.SongPreviewAudioLink.AudioURL;

        titleLabel.text = licensedSong.Title;
        artistLabel.text = licensedSong.SongMeta.IsLicensed ? string.Format(ArtistLabelFormat, licensedSong.Artist) : licensedSong.Artist;
        premiumPlusIcon.SetActive(licensedSong.SongMeta.IsLicensed);
        freeIcon.SetActive(!licensedSong.SongMeta.IsLicensed);

        // Listeners are added, never removed, so calling Initialize twice on one card fires each
        // callback twice.
        songButton.onClick.AddListener(() =>
        {
            onClicked(Genre);
        });

        songListenButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            onSongPreviewButtonClicked(Genre);
        });
    }

    public void Initialize(NonLicensedSongCatalog.NonLicensedSongWrapper nonLicensedSong, Action<Genre> onClicked, Action<Genre> onSongPreviewButtonClicked)
    {
        Genre = nonLicensedSong.Genre;
        AudioUrl = nonLicensedSong.AudioUrl;

        titleLabel.text = nonLicensedSong.Title;
        artistLabel.text = nonLicensedSong.Artist;
        // Non-licensed songs show neither the premium nor the free badge.
        premiumPlusIcon.SetActive(false);
        freeIcon.SetActive(false);

        songButton.onClick.AddListener(() =>
        {
            onClicked(Genre);
        });

        songListenButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            onSongPreviewButtonClicked(Genre);
        });
    }

    public void SetImage(Texture2D texture)
    {
        // A missing texture hides the whole card rather than showing an empty image.
        if (texture == null)
        {
            gameObject.SetActive(false);
            return;
        }

        rawImage.texture = texture;
    }

    public void SetSelection(bool selected)
    {
        // The border fades to full or zero alpha over 0.25 s. Selecting also punches the icon's
        // scale by 0.25 on x and y for 0.25 s.
        var alpha = selected ? 1 : 0;
        selectionBorder.DOFade(alpha, SelectionDelay);

        selectionIcon.SetActive(selected);

        if (selected)
        {
            selectionIcon.transform.DOPunchScale(new Vector3(SelectionDelay, SelectionDelay), SelectionDelay);
        }
    }

    public void StopPreview()
    {
        // The preview button's playing flag and progress are reset together, so the card shows as
        // stopped from the start.
        IsPlaying = false;
        Progress = 0;
    }
}
