// Stand-in for DG.Tweening.Plugins.Core.PathCore.Path: a path for path tweens; only its namespace is imported by the game, no path tween is made.
namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
    }
}
