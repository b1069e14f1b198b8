using UnityEngine;

/// <summary>
/// Builds the mesh of a target funnel from its outline: the points come in pairs (upper limit,
/// lower limit) along time, and each two neighbouring pairs make a quad of two triangles.
/// </summary>
public static class FunnelGenerator
{
    public static Mesh CreateMesh(Vector3[] points)
    {
        var quads = points.Length / 2 - 1;
        var triangles = new int[quads > 0 ? quads * 6 : 0];
        for (int i = 0; i < quads; i++)
        {
            int upper = 2 * i;
            triangles[6 * i] = upper;
            triangles[6 * i + 1] = upper + 2;
            triangles[6 * i + 2] = upper + 1;
            triangles[6 * i + 3] = upper + 1;
            triangles[6 * i + 4] = upper + 2;
            triangles[6 * i + 5] = upper + 3;
        }

        var mesh = new Mesh();
        mesh.vertices = points;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
