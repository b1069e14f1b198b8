// Stand-in for UnityEngine.Video.VideoSource (where the Unity engine's VideoPlayer reads its video from).
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }
}
