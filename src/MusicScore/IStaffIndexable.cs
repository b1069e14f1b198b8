// The game's interface of measure elements that belong to one staff (0-based index).
namespace MusicScore
{
    public interface IStaffIndexable
    {
        int Staff { get; }
    }
}
