/*
 * Fades the right edge of a UI graphic's mesh when its content is too wide for its RectTransform.
 * ModifyMesh reads the vertex stream to find the mesh's horizontal extent. It then rewrites the
 * alpha of vertices in the last 40 units before the right edge, and leaves narrower content
 * untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class RectLimitedGradient : BaseMeshEffect
{
    private const float GradientWidth = 40f;

    [Range(0, 255)]
    public int LeftAlpha = 255;

    [Range(0, 255)]
    public int RightAlpha;

    private RectTransform rectTransform;

    private UIVertex vertex;

    private List<UIVertex> vertices = new List<UIVertex>();

    protected override void Awake()
    {
        base.Awake();
        rectTransform = transform as RectTransform;
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || vh.currentVertCount == 0)
        {
            return;
        }

        this.vertices.Clear();
        vh.GetUIVertexStream(this.vertices);

        float minX = this.vertices[0].position.x;
        float maxX = this.vertices[0].position.x;
        for (int i = 1; i < this.vertices.Count; i++)
        {
            float x = this.vertices[i].position.x;
            if (x > maxX)
            {
                maxX = x;
            }
            else if (x < minX)
            {
                minX = x;
            }
        }

        float width = maxX - minX;
        float optionsWidth = this.rectTransform.rect.width;

        // Content narrower than the rect minus the fade width fits, so no fade is applied; e.g.
        // with a rect 200 wide, a 150-wide mesh returns here and a 170-wide one does not.
        if (width <= optionsWidth - GradientWidth)
        {
            return;
        }

        float boundary = maxX - GradientWidth;

        for (int i = 0; i < vh.currentVertCount; ++i)
        {
            vh.PopulateUIVertex(ref this.vertex, i);

            if (this.vertex.position.x >= boundary)
            {
                // t is 0 at maxX and 1 at the boundary, so edge vertices get RightAlpha and those
                // 40 units in get LeftAlpha; the byte cast truncates, e.g. midway with defaults 0
                // and 255 gives 127.
                byte newAlpha = (byte)Mathf.Lerp(this.RightAlpha, this.LeftAlpha, (maxX - this.vertex.position.x) / 40f);
                this.vertex.color = new Color32(
                    this.vertex.color.r,
                    this.vertex.color.g,
                    this.vertex.color.b,
                    newAlpha);
            }

            vh.SetUIVertex(this.vertex, i);
        }
    }
}
