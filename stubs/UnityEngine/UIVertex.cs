// Stand-in for UnityEngine.UIVertex (one vertex of the Unity engine's UI meshes): keeps position, colour and uv.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;

        // The engine's default vertex: at the origin, white and opaque.
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255), uv0 = Vector2.zero };
    }
}
