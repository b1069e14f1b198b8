// Stand-in for UnityEngine.Resolution (the Unity engine's screen mode record): keeps its values.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", width, height, refreshRate); }
    }
}
