using System;
using System.Collections.Generic;

/// <summary>
/// The songs the onboarding offers per genre for an instrument, asked of the server at
/// /onboarding/song_selection. The callback gets null when the request fails or no server answers.
/// </summary>
public static class OnboardingSongSelectionService
{
    public class OnboardingSongSelectionData
    {
        public List<NonLicensedSongCatalog.NonLicensedSongWrapper> Genres { get; set; }
    }

    public static void GetSongSelectionAsync(Instrument instrument, Action<OnboardingSongSelectionData> callback)
    {
        var request = new ApiRequest("/onboarding/song_selection", BestHTTP.HTTPMethods.Get);
        request.AddParameter("instrument", instrument.ApiString());
        request.Execute<OnboardingSongSelectionData>(response =>
            callback(response.IsSuccess && response.Data != null && response.Data.Genres != null ? response.Data : null));
    }
}
