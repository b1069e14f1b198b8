using System.Collections.Generic;
using UnityEngine;

namespace Privaren.Analysis.Algorithms
{
  public static class Dijkstra
  {
    /// <summary>
    /// Kept sorted by descending distance so the nearest vertex is at the end and Dequeue is O(1);
    /// Add is a linear scan.
    /// </summary>
    public class VertexPriorityQueue
    {
      private readonly List<Vertex> vertices;

      public VertexPriorityQueue(int capacity = 0)
      {
        vertices = new List<Vertex>(capacity);
      }

      public void Add(Vertex vertex)
      {
        bool flag = false;
        int count = vertices.Count;
        for (int i = 0; i < count; i++)
        {
          if (vertices[i].Distance < vertex.Distance)
          {
            // Inserts before the first smaller distance, so equal distances keep their existing
            // order.
            vertices.Insert(i, vertex);
            flag = true;
            break;
          }
        }
        if (!flag)
        {
          vertices.Add(vertex);
        }
      }

      /// <summary>
      /// Appending to the end bypasses sorting; this is only correct while the vertex is the
      /// nearest or every distance is equal.
      /// </summary>
      public void AddWithHighestPriority(Vertex vertex)
      {
        vertices.Add(vertex);
      }

      public bool Empty()
      {
        return vertices.Count == 0;
      }

      public bool Contains(Vertex vertex)
      {
        return vertices.Contains(vertex);
      }

      public void UpdateVertexInQueue(Vertex vertex)
      {
        // Remove matches with Equals, which for this class is reference equality.
        vertices.Remove(vertex);
        Add(vertex);
      }

      public Vertex Dequeue()
      {
        int num = vertices.Count - 1;
        Vertex result = vertices[num];
        vertices.RemoveAt(num);
        return result;
      }
    }

    public class Vertex
    {
      public readonly object Data;

      public List<Edge> Edges { get; set; }

      public float Distance { get; set; }

      public Vertex Previous { get; set; }

      /// <summary>
      /// Vertices are expected to be compared for reference equality.
      /// Optionally, each vertex may be associated with a piece of data, which may be accessed via
      /// the <see cref="Data"/> property or retrieved from search results via the
      /// <see cref="Vertex.Data"/> property.
      /// </summary>
      /// <param name="data">
      /// The data to associate this vertex with, which can later be accessed via the
      /// the <see cref="Data"/> property.
      /// </param>
      public Vertex(object data = null)
      {
        Data = data;
        Distance = float.MaxValue;
        Previous = null;
        Edges = new List<Edge>();
      }

      /// <summary>
      /// Add a new outgoing edge to another vertex.
      /// </summary>
      public void AddEdge(Vertex toVertex, float distance)
      {
        Edges.Add(new Edge(toVertex, distance));
      }
    }

    public class Edge
    {
      public readonly Vertex ToVertex;

      public readonly float Distance;

      public Edge(Vertex toVertex, float distance)
      {
        if (distance < 0f)
        {
          throw new System.ArgumentException("Edges support currently only non-negative weights");
        }
        Distance = distance;
        ToVertex = toVertex;
      }
    }

    public static List<Vertex> FindShortestPath(Vertex source, Vertex target, List<Vertex> vertices)
    {
      int count = vertices.Count;
      VertexPriorityQueue vertexPriorityQueue = new VertexPriorityQueue(count);
      for (int i = 0; i < count; i++)
      {
        Vertex vertex = vertices[i];
        vertex.Previous = null;
        vertex.Distance = float.MaxValue;
        // The source is kept out here and appended last with distance 0, so it is dequeued first;
        // every other vertex sits at MaxValue.
        if (vertex != source)
        {
          vertexPriorityQueue.AddWithHighestPriority(vertex);
        }
      }
      source.Distance = 0f;
      vertexPriorityQueue.AddWithHighestPriority(source);
      while (!vertexPriorityQueue.Empty())
      {
        Vertex vertex2 = vertexPriorityQueue.Dequeue();
        // Stops once the target is settled; the remaining distances may not be final.
        if (vertex2 == target)
        {
          break;
        }
        int count2 = vertex2.Edges.Count;
        for(int k = 0; k < count2; k++)
        {
          Edge edge = vertex2.Edges[k];
          Vertex toVertex = edge.ToVertex;
          // Vertices already dequeued are final and must not be relaxed again; Contains is a
          // linear scan.
          if (!vertexPriorityQueue.Contains(toVertex))
          {
            continue;
          }
          // A vertex left at MaxValue yields MaxValue plus the weight, which never lowers a
          // distance, so unreachable vertices stay untouched.
          float num = vertex2.Distance + edge.Distance;
          if (num < toVertex.Distance)
          {
            toVertex.Distance = num;
            toVertex.Previous = vertex2;
            vertexPriorityQueue.UpdateVertexInQueue(toVertex);
          }
        }
      }
      return BuildPath(source, target);
    }

    private static List<Vertex> BuildPath(Vertex source, Vertex target)
    {
      List<Vertex> list = new List<Vertex>();
      list.Add(target);
      Vertex vertex = target;
      while (vertex.Previous != null)
      {
        vertex = vertex.Previous;
        list.Add(vertex);
      }
      list.Reverse();
      // If the walk back does not end at the source, the target is unreachable and an empty list
      // is returned. A source-equals-target call returns just the source.
      if (list.Count == 0 || list[0] != source)
      {
        return new List<Vertex>();
      }
      return list;
    }
  }
}
