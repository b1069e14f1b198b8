using System;
using System.Collections.Generic;
using BestHTTP;

public partial class ScoringHandler
{
    /// <summary>
    /// Fetches the player's stored scores of the song (every part, as the server keeps them) and hands
    /// them on; null when the request failed.
    /// </summary>
    public void RetrieveScores(SongData song, Action<List<AbstractSongPlayInformation>> onLoaded)
    {
        var request = new ApiRequest("/scores", HTTPMethods.Post, null, true);
        request.AddParameter("songId", song.SongId);
        request.AddParameter("songPartIds", null);
        request.Execute<List<AbstractSongPlayInformation>>(response => onLoaded(response.IsSuccess ? response.Data : null));
    }
}
