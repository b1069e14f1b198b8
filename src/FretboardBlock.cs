using UnityEngine;

public class FretboardBlock : MonoBehaviour
{
	private static Color32[] whiteColorBuffer;
	private static Color32[] transparentColorBuffer;

	public Renderer rodRenderer;
	public Mesh lightBlockMesh;
	public Mesh darkBlockMesh;
	private MeshFilter meshCache;

	void Awake()
	{
		meshCache = GetComponent<MeshFilter>();

		// Static buffer used for all blocks as it's common for them to share the same state - this might need to be revised in the future
		if (whiteColorBuffer == null)
		{
			var white = new Color32(0xff, 0xff, 0xff, 0xff);
			// Alpha 0x3f is 63/255, about a quarter opacity.
			var transparent = new Color32(0xff, 0xff, 0xff, 0x3f);

			whiteColorBuffer = new Color32[meshCache.mesh.vertexCount];
			transparentColorBuffer = new Color32[meshCache.mesh.vertexCount];

			for (int i = 0; i < meshCache.mesh.vertexCount; ++i)
			{
				whiteColorBuffer[i] = white;
				transparentColorBuffer[i] = transparent;
			}
		}
	}

	public void SetRodEnabled(bool enabled)
	{
		rodRenderer.enabled = enabled;
	}

	/// <summary>
	/// This changes the shared material, so every renderer using it changes colour, not only this
	/// block.
	/// </summary>
	public void SetSharedRodColor(Color color)
	{
		rodRenderer.sharedMaterial.color = color;
	}

	public Color GetSharedRodColor()
	{
		return rodRenderer.sharedMaterial.color;
	}

	public void SetBasicColoring(bool dark, bool transparent)
	{
		// Colours are set after the swap so they land on the mesh now in use.
		meshCache.mesh = dark ? darkBlockMesh : lightBlockMesh;
		meshCache.mesh.colors32 = transparent ? transparentColorBuffer : whiteColorBuffer;
	}
}
