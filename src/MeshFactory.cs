using UnityEngine;

public static class MeshFactory
{
    //This function creates a new Mesh for the given path and width, and returns the mesh reference.
    public static Mesh CreateStripMesh ( Vector3[] path, float width )
     {        
         const int lNCells = 2; // 2 vertices for each path point
         int lNPCells = path.Length;

         //--- Memory allocation
         Vector3[] lVert = new Vector3[lNPCells * lNCells];
         Vector2[] lUV   = new Vector2[lVert.Length];
         // Each gap between path points becomes a quad of two triangles. For example, 5 points
         // give 10 vertices, 8 triangles and 24 indices. An empty path makes the size negative and
         // throws.
         int lNTri       = ( lNPCells - 1 ) * 2;
         int[] lTri      = new int[ lNTri * 3 ];
         
         //--- Creating new Mesh
         Mesh msh = new Mesh ();
         // Vertices are written in left/right pairs (even index +offset, odd index -offset);
         // DTriangleMesh relies on this pairing.
         DMeshCreation ( path, lNPCells, width, ref lVert, ref lUV );
         DTriangleMesh ( ref lTri );  
                  
         // Assigning Mesh properties
         msh.vertices = lVert;
         msh.uv       = lUV;
         msh.triangles = lTri;
         return msh;
     }
    
    //This function creates a new Mesh for the given polygon, and returns the mesh reference.
    public static Mesh CreatePolygonMesh ( Vector3[] polygon )
     {            
         int lNPCells = polygon.Length;
         // Creating variable for uv. 
         Vector2[] lUV   = new Vector2[polygon.Length];
         
         float lDy = 1.0f;
         
         // substracting 2  will ensure 3 rd vertex for all possible values
         int lNTri  = lNPCells - 2;    
         // for 3 vertex of each triangle
         int[] lTri = new int[ lNTri * 3 ];
         
         Mesh msh = new Mesh ();
   
         // uv are being calculated supuosing the length of the polygon is 1 
         // Arbitrary value of 0.5f is assigned to the u which will not change as length of polygon=perpendicular width 
         for ( int i = 0; i < lNPCells; i++)
         {
             // V alternates 1, 0, 1, 0, so each vertex pair spans the texture's full height.
             lUV[i] =  new Vector2 ( 0.5f,lDy );
             lDy = 1 - lDy;                              
         }
         
        // Uses the same paired-strip indexing, so polygon vertices must come in alternating side
        // pairs. n vertices give n-2 triangles; fewer than two makes the array size negative and
        // throws.
        DTriangleMesh ( ref lTri );   
         
         // Assigning Mesh properties
         msh.vertices  = polygon;
         msh.uv        = lUV;
         msh.triangles = lTri;
         return msh;
     }
     
    //This function updates the mesh's path
    private static void DMeshCreation ( Vector3[] path, int count, float width, ref Vector3[] polygon, ref Vector2[] uv )
     {
         Vector3 lVec = new Vector3 ( 0.0f, 0.0f, 1.0f );   
         int j        = 0;
         for ( int i = 0; i < count; i++)
         {
             
             int prev = i - 1;
             if ( prev < 0 )
                 prev = 0;
             int next = i + 1;
             if ( next >= count )
                 next = i;
             
             // The direction runs from the previous to the next point. At either end the point
             // itself stands in for the missing neighbour. Crossing with +Z gives a perpendicular
             // in the XY plane; if both neighbours coincide it is zero and the pair collapses.
             Vector3 vDirIJK = Vector3.Cross ( lVec, path[next] - path[prev]);
             vDirIJK.Normalize();
             
             // Half the width goes to each side. For example, width 2 puts each vertex 1 unit from
             // the path.
             Vector3 lVwVariation = 0.5f * width * vDirIJK;
            
             polygon[j] = path[i] + lVwVariation;
             
             uv[j] =  new Vector2 ( 0.5f, 1.0f);
             j++;
             polygon[j] = path[i] - lVwVariation;
             uv[j] =  new Vector2 ( 0.5f, 0.0f);
             j++;
              
        }
     }
    
    // This method creates the proper triangles to match the right drawing order
    private static void DTriangleMesh ( ref int[] triangles )
     {
         //-- Refill triangles
         int[] lIdxTri = {1, 0, 2,    2, 3, 1 };
         int k = 0;
         int n = 0;
         
         for ( int i = 0 ; i < triangles.Length ; i++ )
        {
             
             // The six-index pattern is shifted by 2 per quad. Quad 0 uses vertices 0-3, and quad
             // 1 gives 3,2,4, 4,5,3. This order fixes the winding and so the visible face.
             triangles[i] = lIdxTri [k] + n;
             k++;
             if ( k == lIdxTri.Length )
             {
                 k = 0;
                 n = n + 2;
             }
         }
     }
}
