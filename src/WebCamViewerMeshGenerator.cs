/*
 * Builds a flat rounded-rectangle mesh for the webcam viewer and maps the texture onto it with a
 * centred crop. SetUpMesh computes the visible texture rectangle, then fills 20 vertices as four
 * five-point corner arcs. It wires them into an 18-triangle fan from vertex 0 and writes the
 * arrays into the MeshFilter's mesh. The fixed-size arrays are reused between calls, and after the
 * first call the existing mesh is overwritten instead of a new one being created.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class WebCamViewerMeshGenerator : MonoBehaviour
{
    private const float CornerArcAngle = 90f;
    private const int NumberOfInnerCentres = 4;
    private const int NumberOfArcIterations = 5;
    private const int NumberOfVertices = 20;
    /// <summary>
    /// A fan over 20 perimeter vertices yields 20 - 2 = 18 triangles.
    /// </summary>
    private const int NumberOfTriangles = 18;
    private const int NumberOfVerticesPerTriangle = 3;
    
    private MeshFilter meshFilter;

    private bool meshWasInitialized;

    private readonly Vector3[] vertices = new Vector3[NumberOfVertices];

    private readonly Vector3[] normals = new Vector3[NumberOfVertices];

    private readonly Vector2[] textureCoords = new Vector2[NumberOfVertices];

    private readonly int[] triangles = new int[NumberOfTriangles * NumberOfVerticesPerTriangle];

    public Vector2 Size
    {
        get; private set;
    }

    private void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
    }

    public void SetUpMesh(Vector2 quadSize, Vector2 availableTextureSize, float roundness)
    {
        // Does nothing until Awake has cached the MeshFilter. Size is left unchanged in that case.
        if (meshFilter == null)
        {
            return;
        }
        
        Rect visibleTextureRect = CalculateVisibleTextureRect(quadSize, availableTextureSize);

        SetupVertices(quadSize, visibleTextureRect, roundness);
        SetupTriangles();
        SetupMesh();
        
        Size = quadSize;
    }

    private Rect CalculateVisibleTextureRect(Vector2 quadSize, Vector2 availableTextureSize)
    {
        float meshAspectRatio = quadSize.x / quadSize.y;
        float textureAspectRatio = availableTextureSize.x / availableTextureSize.y;

        Rect visibleTextureRect = new Rect(0f, 0f, 1f, 1f);
        
        // Quad 4x3 (ratio 1.333) on a 1920x1080 texture (1.778) takes this branch. Width becomes
        // 4*1080/(3*1920) = 0.75 and x becomes 0.125, cropping 12.5% off each side. A wider quad
        // crops the top and bottom instead.
        if (meshAspectRatio <= textureAspectRatio)
        {
            visibleTextureRect.width = quadSize.x * availableTextureSize.y / (quadSize.y * availableTextureSize.x);
            visibleTextureRect.x = (1f - visibleTextureRect.width) * 0.5f;
        }
        else
        {
            visibleTextureRect.height = quadSize.y * availableTextureSize.x / (quadSize.x * availableTextureSize.y);
            visibleTextureRect.y = (1f - visibleTextureRect.height) * 0.5f;
        }

        return visibleTextureRect;
    }

    private void SetupVertices(Vector2 quadSize, Rect visibleTextureRect, float roundness)
    {
        Vector2 halfSize = new Vector2(quadSize.x * 0.5f, quadSize.y * 0.5f);
        // Arc centres are inset from each edge by roundness.
        Vector2 roundedQuadSize = new Vector2(halfSize.x - roundness, halfSize.y - roundness);

        Vector3[] cornerInnerCentres =
        {
            new Vector3(roundedQuadSize.x, -roundedQuadSize.y, 0f),
            new Vector3(-roundedQuadSize.x, -roundedQuadSize.y, 0f),
            new Vector3(-roundedQuadSize.x, roundedQuadSize.y, 0f),
            new Vector3(roundedQuadSize.x, roundedQuadSize.y, 0f)
        };

        // Corner 0 (bottom right) sweeps from 360 to 270 degrees, corner 1 from 270 to 180, corner
        // 2 from 180 to 90, and corner 3 from 90 to 0, in steps of 22.5. The 20 points therefore
        // run round the outline in one direction.
        float startingAngle = CornerArcAngle * NumberOfInnerCentres;
        float arcAngleIncrement = -CornerArcAngle / (NumberOfArcIterations - 1);
        for (int i = 0; i < NumberOfInnerCentres; i++)
        {
            for (int j = 0; j < NumberOfArcIterations; j++)
            {
                float currentArcAngle = startingAngle + arcAngleIncrement * j;
                float currentArcAngleRadians = currentArcAngle * Mathf.Deg2Rad;

                Vector3 vertexPosition = new Vector3(
                    cornerInnerCentres[i].x + Mathf.Cos(currentArcAngleRadians) * roundness,
                    cornerInnerCentres[i].y + Mathf.Sin(currentArcAngleRadians) * roundness,
                    cornerInnerCentres[i].z);
            
                // The vertex's normalized position in the quad is remapped into the visible
                // texture rect, so the crop applies to every vertex.
                Vector2 textureCoord = new Vector2((vertexPosition.x + halfSize.x) / quadSize.x, (vertexPosition.y + halfSize.y) / quadSize.y);
                Vector2 modifiedTextureCoord = new Vector2(visibleTextureRect.xMin + visibleTextureRect.width * textureCoord.x, visibleTextureRect.yMin + visibleTextureRect.height * textureCoord.y);

                int index = i * NumberOfArcIterations + j;
                vertices[index] = vertexPosition;
                normals[index] = -Vector3.forward;
                textureCoords[index] = modifiedTextureCoord;
            }
            startingAngle -= CornerArcAngle;
        }
    }

    private void SetupTriangles()
    {
        // Produces (0,1,2), (0,2,3) and so on up to (0,18,19).
        for (int t = 0, v = 1; t < triangles.Length; t += 3, v++)
        {
            triangles[t] = 0;
            triangles[t + 1] = v;
            triangles[t + 2] = v + 1;
        }
    }

    private void SetupMesh()
    {
        // After the first call the existing mesh instance is reused. RecalculateNormals replaces
        // the normals assigned above.
        Mesh mesh = meshWasInitialized ? meshFilter.mesh : new Mesh();
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = textureCoords;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        mesh.RecalculateTangents();

        meshFilter.mesh = mesh;

        meshWasInitialized = true;
    }
}
