/*
 * Task view for a song task that shows a song title, an artist line, a premium mark and a
 * downloaded cover thumbnail. It keeps the base view's setup and then overrides the title. Locking
 * is shown with a fader rather than by recolouring.
 */
using UnityEngine;
using UnityEngine.UI;

public class LicensedSongTaskView : GuidedMissionTaskView
{
    /// <summary>
    /// Rich-text size tag shrinks the lead-in in front of the artist name.
    /// </summary>
    private const string ArtistLabelFormat = "<size=22>MADE FAMOUS BY</size> {0}";

    [SerializeField] private Text artistLabel;
    [SerializeField] private RawImage thumbnailImage;
    [SerializeField] private Image placeholderImage;
    [SerializeField] private GameObject premiumIcon;
    [SerializeField] private GameObject faderObject;

    protected override void Populate()
    {
        base.Populate();

        // Runs after base.Populate, so the song title here replaces any title the base set.
        fNVXEbf songTask = (fNVXEbf)Task;
        Song songData = songTask.SongData;

        Title.text = songData.Title;
        artistLabel.text = songData.SongMeta.IsLicensed
            ? string.Format(ArtistLabelFormat, songData.Artist)
            : songData.Artist;
        DownloadThumbnailImage(songData);

        // The premium mark shows only for licensed songs that are not free tasks.
        premiumIcon.SetActive(songData.SongMeta.IsLicensed && !songTask.IsFreeSongTask);
    }

    protected override void SetLocked()
    {
        // Replaces the base colouring entirely: a locked task is only covered by the fader.
        faderObject.SetActive(Task.IsLocked);
    }

    private void DownloadThumbnailImage(Song songData)
    {
        string url;

        // A song's own thumbnail comes first. Songs that are not user songs then get a fixed
        // cover, and user songs get a genre cover based on their tags.
        if (!string.IsNullOrEmpty(songData.ThumbnailUrl))
        {
            url = songData.ThumbnailUrl;
        }
        else if (!songData.IsUserSong)
        {
            url = CloudTagCoverImageSnapshot.GetPrivarenSongTagCoverImageUrl();
        }
        else
        {
            CloudTagCoverImageSnapshot.GenreTag genre;

            if (songData.Tags != null && songData.Tags.Count > 0)
                genre = CloudTagCoverImageSnapshot.cGdaHee(songData.Tags);
            else
                genre = CloudTagCoverImageSnapshot.GenreTag.Rock;

            url = CloudTagCoverImageSnapshot.GetGenreTagCoverImageUrl(genre);
        }

        ProfileImageLoader.LoadProfileImage(url, texture =>
        {
            // The load can finish after this view is destroyed; Unity then reports it as null.
            if (this == null)
                return;

            if (!IsValidTexture(texture))
            {
                // The bad texture is dropped from the cache so a later load fetches it again, and
                // the grey placeholder shows meanwhile.
                ProfileImageLoader.RemoveFromCache(url);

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
        // Null textures and textures with zero or negative width or height count as failed loads.
        return !(texture == null || texture.height <= 0 || texture.width <= 0);
    }
}
