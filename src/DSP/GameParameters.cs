namespace DSP
{
    /// <summary>
    /// Game-wide switches read by the audio side. PracticeModeImprovements, a remote feature that is
    /// off unless turned on, starts a practice loop exactly at its start instead of with a lead-in.
    /// </summary>
    public class GameParameters
    {
        static GameParameters instance;

        public static GameParameters Instance
        {
            get { return instance ?? (instance = new GameParameters()); }
        }

        public bool PracticeModeImprovements { get; set; }
    }
}
