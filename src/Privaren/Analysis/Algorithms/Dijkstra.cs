/*
 * Finds a shortest path between two vertices of a directed graph with non-negative edge weights.
 * Callers link Vertex objects through AddEdge, then pass the whole vertex list to
 * FindShortestPath. The search resets and then overwrites Distance and Previous on every listed
 * vertex, so those values only describe the latest search. A list-backed queue kept in descending
 * distance order hands out the nearest vertex from its end, and BuildPath follows the Previous
 * links back from the target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Privaren.Analysis.Algorithms
{
  public static class Dijkstra
  {
    public class VertexPriorityQueue
    {
      private readonly List<Vertex> vertices;

      public VertexPriorityQueue(int capacity = 0)
      {
        vertices = new List<Vertex>(capacity);
      }

      /// <summary>
      /// Inserts before the first strictly closer vertex, so the list stays in descending Distance
      /// order and the closest vertex is last. Each insert costs time linear in the queue length.
      /// </summary>
      public void Add(Vertex vertex)
      {
        bool inserted = false;
        int count = vertices.Count;
        for (int i = 0; i < count; i++)
        {
          if (vertices[i].Distance < vertex.Distance)
          {
            vertices.Insert(i, vertex);
            inserted = true;
            break;
          }
        }
        if (!inserted)
        {
          vertices.Add(vertex);
        }
      }

      /// <summary>
      /// Appends without searching, which keeps the order valid only when no queued vertex is
      /// closer. FindShortestPath relies on this: every initial vertex has float.MaxValue and the
      /// source has 0.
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

      /// <summary>
      /// Remove matches by reference because Vertex does not override equality. Re-adding then
      /// moves the vertex to the slot for its new, lower distance.
      /// </summary>
      public void UpdateVertexInQueue(Vertex vertex)
      {
        vertices.Remove(vertex);
        Add(vertex);
      }

      public Vertex Dequeue()
      {
        int lastIndex = vertices.Count - 1;
        Vertex result = vertices[lastIndex];
        vertices.RemoveAt(lastIndex);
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
        // A dequeued vertex is treated as final, which only holds when no later edge can shorten
        // its distance.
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
        if (vertex != source)
        {
          vertexPriorityQueue.AddWithHighestPriority(vertex);
        }
      }
      source.Distance = 0f;
      vertexPriorityQueue.AddWithHighestPriority(source);
      while (!vertexPriorityQueue.Empty())
      {
        Vertex current = vertexPriorityQueue.Dequeue();
        // Once the target is dequeued its distance cannot shrink any further. An unreachable
        // target comes out with float.MaxValue and no Previous link.
        if (current == target)
        {
          break;
        }
        int edgeCount = current.Edges.Count;
        for(int k = 0; k < edgeCount; k++)
        {
          Edge edge = current.Edges[k];
          Vertex toVertex = edge.ToVertex;
          // Edges are ignored when they lead to an already dequeued, finalized vertex or to a
          // vertex missing from the list passed in.
          if (!vertexPriorityQueue.Contains(toVertex))
          {
            continue;
          }
          float distance = current.Distance + edge.Distance;
          if (distance < toVertex.Distance)
          {
            toVertex.Distance = distance;
            toVertex.Previous = current;
            vertexPriorityQueue.UpdateVertexInQueue(toVertex);
          }
        }
      }
      return BuildPath(source, target);
    }

    /// <summary>
    /// Collects the Previous chain from the target and reverses it, so A to B to C gives [C, B, A]
    /// and then [A, B, C]. A chain that does not start at the source, such as an unreached target,
    /// gives an empty list. A target equal to the source gives just that vertex.
    /// </summary>
    private static List<Vertex> BuildPath(Vertex source, Vertex target)
    {
      List<Vertex> path = new List<Vertex>();
      path.Add(target);
      Vertex vertex = target;
      while (vertex.Previous != null)
      {
        vertex = vertex.Previous;
        path.Add(vertex);
      }
      path.Reverse();
      if (path.Count == 0 || path[0] != source)
      {
        return new List<Vertex>();
      }
      return path;
    }
  }
}
