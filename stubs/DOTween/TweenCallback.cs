// Stand-in for DG.Tweening.TweenCallback: the callbacks of a tween (complete, update, kill, …).
namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
}
