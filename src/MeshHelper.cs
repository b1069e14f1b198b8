/*
 * Builds meshes for drawing lines: GenerateSegments turns a polyline into a fixed-width ribbon in
 * the XY plane, and GenerateStripe triangulates caller-given vertices as a strip. Both share
 * FillTriangles, which expects the vertices to come in pairs, one on each side of the strip.
 */
using System;
using UnityEngine;

public class MeshHelper
{
    public MeshHelper()
    {
    }

    public static Mesh GenerateSegments(Vector3[] points, float width)
    {
        int segmentCount = points.Length;

        Vector3[] vertices = new Vector3[2 * segmentCount];        
        Vector2[] uvs = new Vector2[vertices.Length];

        // Two vertices per point, so N points make N-1 quads of two triangles each; 3 points give
        // 6 vertices and 4 triangles, or 12 indices.
        int indexCount = (segmentCount - 1) * 2;

        int[] triangles = new int[indexCount * 3];

        Mesh lineMesh = new Mesh();

        FillVerticesAndUVs(points, segmentCount, width, ref vertices, ref uvs);
        FillTriangles(triangles);

        lineMesh.vertices = vertices;
        lineMesh.uv = uvs;
        lineMesh.triangles = triangles;

        return lineMesh;
    }

    public static Mesh GenerateStripe(Vector3[] vertices)
    {
        int segmentCount = vertices.Length;
        Vector2[] uv = new Vector2[vertices.Length];
        float v = 1f;

        // N vertices give N-2 triangles, so 4 vertices give 2; at least 2 vertices are needed for
        // a valid array size.
        int indexCount = (segmentCount-2);

        int[] triangles = new int[indexCount*3];

        Mesh mesh = new Mesh();


        // UV
        for(int i=0; i<segmentCount; ++i)
        {
            uv[i] = new Vector2(0.5f, v);
            // V alternates 1, 0, 1, and so on, so even-indexed vertices map to the top edge and
            // odd ones to the bottom, matching the pairing in FillVerticesAndUVs.
            v = 1f - v;
        }

        FillTriangles(triangles);

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;

        return mesh;
    }

    private static void FillVerticesAndUVs(Vector3[] points, int segmentCount, float width, ref Vector3[] vertices, ref Vector2[] uvs)
    {
        Vector3 viewDir = new Vector3(0.0f, 0.0f, 1.0f);

        int index = 0;
        // Per each segment
        for (int segmentIndex = 0; segmentIndex < segmentCount; ++segmentIndex)
        {
            // The tangent spans the neighbours on each side, clamped at the ends, so interior
            // points follow the averaged direction and end points use their single adjacent
            // segment.
            int previous = segmentIndex - 1;
            if (previous < 0)
                previous = 0;

            int next = segmentIndex + 1;
            if (next >= segmentCount)
                next = segmentIndex;

            // Crossing the +Z axis with the tangent gives a perpendicular in the XY plane; if both
            // neighbours coincide, the vector is zero and the ribbon collapses to width zero
            // there.
            Vector3 to = (Vector3.Cross(viewDir, (points[next] - points[previous])));
            to.Normalize();

            Vector3 addition = 0.5f * width * to;

            vertices[index] = points[segmentIndex] + addition;
            uvs[index] = new Vector2(0.5f, 1f);
            ++index;

            vertices[index] = points[segmentIndex] - addition;
            uvs[index] = new Vector2(0.5f, 0f);
            ++index;
        }
    }

    private static void FillTriangles(int[] triangles)
    {
        // Each pattern covers one quad between vertex pairs (0,1) and (2,3), as triangles 1-0-2
        // and 2-3-1; the offset then advances by one pair.
        int[] trianglePattern = new int[] { 1, 0, 2, 2, 3, 1 };

        int indexInPattern = 0;
        int segmentIndexOffset = 0;

        for (int i = 0; i < triangles.Length; ++i)
        {
            triangles[i] = trianglePattern[indexInPattern] + segmentIndexOffset;

            ++indexInPattern;
            if (indexInPattern == trianglePattern.Length)
            {
                indexInPattern = 0;
                segmentIndexOffset += 2;
            }
        }
    }
}
