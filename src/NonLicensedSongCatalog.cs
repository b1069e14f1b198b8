/// <summary>
/// The songs the onboarding's song choice offers without a licence, one for each genre.
/// </summary>
public static class NonLicensedSongCatalog
{
    /// <summary>One offered song: the genre it stands for, its title and artist, its cover image and the
    /// audio of its preview.</summary>
    public class NonLicensedSongWrapper
    {
        public Genre Genre { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string ImageUrl { get; set; }

        public string AudioUrl { get; set; }
    }
}
