// Stand-in for UnityEngine.UI.Outline: a Shadow drawn four times around the graphic.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int count = verts.Count;
            Vector2 d = effectDistance;
            ApplyShadow(verts, effectColor, 0, count, d.x, d.y);
            ApplyShadow(verts, effectColor, 0, count, d.x, -d.y);
            ApplyShadow(verts, effectColor, 0, count, -d.x, d.y);
            ApplyShadow(verts, effectColor, 0, count, -d.x, -d.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
