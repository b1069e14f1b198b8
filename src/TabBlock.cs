/*
 * Base for mesh-drawn tab blocks, holding colour, width, fill and crossfade fields for subclasses,
 * plus helpers that paint every vertex one colour. EditableMesh keeps a vertex array for editing
 * and writes it back to its mesh with recalculated bounds.
 */
using UnityEngine;

public abstract class TabBlock : MonoBehaviour
{
	public class EditableMesh
	{
		public readonly Mesh mesh;

		public readonly Vector3[] vertices;

		public EditableMesh(Mesh sourceMesh)
		{
			mesh = sourceMesh;
			// Mesh.vertices returns a copy, so edits to this array reach the mesh only through
			// Update.
			vertices = sourceMesh.vertices;
		}

		public void Update()
		{
			mesh.vertices = vertices;
			// Bounds are recalculated so that culling follows the moved vertices.
			mesh.RecalculateBounds();
		}
	}

	public PlaybackTimeTo3DPositionMapper TimeToPositionMapper;

	public Color32 TargetColor;

	public Color32 StartColor;

	public Color32 PreviouslySetColor;

	public Color32 OriginalColor;

	public float FillerWidth;

	public float NoteWidth;

	public float PreviousPlaybackPositionX;

	public float CrossfadePointStart;

	public float CrossfadePointEnd;

	public bool FillNoteGradually;

	public float NextApplicableColorFade = 1f;

	public float ColorFade = 1f;

	/// <summary>
	/// Holds e, about 2.718.
	/// </summary>
	public float neper = Mathf.Exp(1f);

	public bool NoteFillingEnabled { get; set; }

	public void SetMeshRendererSortingOrder(Component matchToObject, int sortingOrderForMatchingObject)
	{
		// Leaves objects without a MeshRenderer unchanged.
		if (!(matchToObject.GetComponent<MeshRenderer>() == null))
		{
			matchToObject.GetComponent<MeshRenderer>().sortingOrder = sortingOrderForMatchingObject;
		}
	}

	/// <summary>
	/// Overwrites each element in order, and an empty buffer is left as it is.
	/// </summary>
	public static void SetSingleColorToBuffer(Color32[] buffer, Color32 color)
	{
		int length = buffer.Length;
		int index = 0;
		while (length != index)
		{
			buffer[index] = color;
			index++;
		}
	}

	/// <summary>
	/// The buffer length must equal the mesh's vertex count for the colors32 assignment to take.
	/// </summary>
	public void SetMeshColors(Color32 color, Color32[] temporaryMeshBuffer, Mesh mesh)
	{
		SetSingleColorToBuffer(temporaryMeshBuffer, color);
		mesh.colors32 = temporaryMeshBuffer;
	}

	public void SetMeshColors(Color32 color, Color32[] temporaryMeshBuffer, EditableMesh mesh)
	{
		SetSingleColorToBuffer(temporaryMeshBuffer, color);
		mesh.mesh.colors32 = temporaryMeshBuffer;
	}
}
