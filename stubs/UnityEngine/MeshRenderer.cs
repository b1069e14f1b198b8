// Stand-in for UnityEngine.MeshRenderer (the Unity engine's mesh drawing component): a Renderer that draws nothing here.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
