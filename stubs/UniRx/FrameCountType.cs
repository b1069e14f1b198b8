// Stand-in for UniRx.FrameCountType: which point of each frame the frame-counting operators count
// (the dispatcher's Update, or the end of the frame).
namespace UniRx
{
    public enum FrameCountType
    {
        Update,
        EndOfFrame,
    }
}
