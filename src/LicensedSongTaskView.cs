/*
 * Shows a song task as a row with its song title, artist, thumbnail and premium marker, drawn
 * after the base row's Populate. The locked state is shown with a fader object instead of the base
 * opacity change. The thumbnail address is chosen from the song data and loaded through
 * ProfileImageLoader, and the callback then shows either the texture or a placeholder.
 */
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

/// <summary>
/// Expects a SongTask, since Populate casts without checking.
/// </summary>
public class LicensedSongTaskView : GuidedMissionTaskView
{
    /// <summary>
    /// For example, a licensed song by "Artist" shows as "&lt;size=22&gt;MADE FAMOUS
    /// BY&lt;/size&gt; Artist".
    /// </summary>
    private const string ArtistLabelFormat = "<size=22>MADE FAMOUS BY</size> {0}";

    [SerializeField]
    private Text artistLabel;

    [SerializeField]
    private RawImage thumbnailImage;

    [SerializeField]
    private Image placeholderImage;

    [SerializeField]
    private GameObject premiumIcon;

    [SerializeField]
    private GameObject faderObject;

    protected override void Populate()
    {
        base.Populate();

        var songTask = (SongTask)Task;
        var songData = songTask.SongData;
        // This replaces the title the base Populate set, bold or skill-test text included.
        Title.text = songData.Title;
        artistLabel.text = songData.SongMeta.IsLicensed ? string.Format(ArtistLabelFormat, songData.Artist) : songData.Artist;

        DownloadThumbnailImage(songData);

        // The premium marker shows only for a licensed song that isn't a free song task.
        premiumIcon.SetActive(songData.SongMeta.IsLicensed && !songTask.IsFreeSongTask);
    }

    protected override void SetLocked()
    {
        faderObject.SetActive(Task.IsLocked);
    }

    private void DownloadThumbnailImage(Song songData)
    {
        // Priority: the song's own ThumbnailUrl; otherwise the shared cover for non-user songs;
        // otherwise a genre cover from the user song's tags; with no tags, the Rock cover.
        var imageUrl = string.Empty;
        if (!string.IsNullOrEmpty(songData.ThumbnailUrl))
        {
            imageUrl = songData.ThumbnailUrl;
        }
        else if (!songData.IsUserSong)
        {
            imageUrl = CloudTagCoverImageSnapshot.GetPrivarenSongTagCoverImageUrl();
        }
        else if (songData.Tags != null && songData.Tags.Count > 0)
        {
            var prominentGenre = CloudTagCoverImageSnapshot.GetGenreTag(songData.Tags);
            imageUrl = CloudTagCoverImageSnapshot.GetGenreTagCoverImageUrl(prominentGenre);
        }
        else
        {
            imageUrl = CloudTagCoverImageSnapshot.GetGenreTagCoverImageUrl(CloudTagCoverImageSnapshot.GenreTag.Rock);
        }

        ProfileImageLoader.LoadProfileImage(imageUrl, texture =>
        {
            // The image can arrive after this row was destroyed.
            if (this == null)
            {
                return;
            }

            if (!IsValidTexture(texture))
            {
                // A bad texture is removed from the cache so a later load can try again, and the
                // row shows a grey tint with the placeholder.
                ProfileImageLoader.RemoveFromCache(imageUrl);
                thumbnailImage.color = Colors.Grey5;
                placeholderImage.gameObject.SetActive(true);
            }
            else
            {
                thumbnailImage.color = Color.white;
                thumbnailImage.texture = texture;
                placeholderImage.gameObject.SetActive(false);
            }
        });
    }

    private bool IsValidTexture(Texture2D texture)
    {
        // A null texture, or one with zero width or height, counts as invalid.
        return texture != null && texture.height > 0 && texture.width > 0;
    }
}
