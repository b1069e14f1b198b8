// The game's time signature interface (numerator/denominator of a measure).
namespace MusicScore
{
    public interface ITimeSignature
    {
        int Numerator { get; }

        int Denominator { get; }
    }
}
