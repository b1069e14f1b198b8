/// <summary>
/// Extension checks on a song: which kind of audio link it has, and whether to offer the chord
/// trainer before playing.
/// </summary>
public static class SongItemExtensions {
	public static bool IsYouTubeSong(this Song song) {
		return song != null && song.SongAudioLink != null && song.SongAudioLink.AudioUrlType == AudioLinkData.UrlType.YouTube;
	}

	public static bool IsInteractiveVideoSong(this Song song) {
		return song != null && song.SongAudioLink != null && song.SongAudioLink.AudioUrlType == AudioLinkData.UrlType.InteractiveVideo;
	}
		
	public static bool ShouldShowPreSongChordTrainer(this Song song) {

		if (!song.Instrument.IsValidForChordTrainer()) {
			return false;
		}

		if (!FeatureToggles.PreSongChordTrainer) {
			return false;
		}

		if (song.IsExcludedFromChordTrainer()) {
			return false;
		}

		// Songs at level 0 are excluded; this is reached only after the instrument, toggle and
		// exclusion checks pass.
		return song.Level >= 1;
	}
}
