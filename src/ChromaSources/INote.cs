// The game's note interface for the chroma analysis (ChromaSources).
namespace ChromaSources
{
    public interface INote
    {
        /// <summary>Onset in quarter notes from the start of the measure.</summary>
        float Onset { get; }

        /// <summary>Duration in quarter notes.</summary>
        float Duration { get; }

        /// <summary>1 for a sounding note, 0 for a rest.</summary>
        float Amplitude { get; }

        PitchClass PitchClass { get; }
    }
}
