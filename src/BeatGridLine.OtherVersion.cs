/*
 * A pooled grid element that shows either a solid background block or a thin grid line. Awake
 * gives the block's material a one-pixel texture in the non-transparent grid color, SetDisplayMode
 * chooses which child is visible, and SetBackgroundBlockWidth sizes and places the block. The
 * nested Zenject pool keeps items inactive while they sit in the pool.
 */
using UnityEngine;
using Zenject;

public class BeatGridLine : MonoBehaviour
{
	[SerializeField]
	private GameObject backgroundBlock;
	
	[SerializeField]
	private GameObject gridLine;

	[SerializeField]
	private Transform backgroundBlockTransform;

	private const float Height = 50f;
	
	protected void Awake()
	{
		var meshRenderer = backgroundBlock.GetComponent<MeshRenderer>();
		// meshRenderer.material gives this renderer its own material instance, so the texture is
		// not applied to other blocks.
		var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
		texture.SetPixel(0, 0, Colors.Gameplay.NonTransparentGridBlock);
		texture.Apply();
		meshRenderer.material.mainTexture = texture;
	}
	
	public void SetDisplayMode(BeatGridDisplayMode mode, bool showNonTransparent = false)
	{
		switch (mode)
		{
			case BeatGridDisplayMode.BackgroundBlock:
				// In block mode the block appears only when showNonTransparent is true, and the
				// line is hidden either way.
				backgroundBlock.SetActive(showNonTransparent);
				gridLine.SetActive(false);
			break;
			case BeatGridDisplayMode.GridLine:
				backgroundBlock.SetActive(false);
				gridLine.SetActive(true);
			break;
		}
	}

	public void SetBackgroundBlockWidth(float distance)
	{
		backgroundBlockTransform.localScale = new Vector3(distance, Height, 1.0f);
		// For a mesh centered on its pivot, moving the center by half the width keeps the left
		// edge at the origin: distance 4 spans x from 0 to 4.
		backgroundBlockTransform.localPosition = new Vector3(distance/2.0f, 0, 0);
	}

	public class Pool : MemoryPool<BeatGridLine>
	{
		protected override void OnDespawned(BeatGridLine item)
		{
			item.gameObject.SetActive(false);

			base.OnDespawned(item);
		}

		protected override void OnSpawned(BeatGridLine item)
		{
			item.gameObject.SetActive(true);

			base.OnSpawned(item);
		}

		protected override void OnCreated(BeatGridLine item)
		{
			// New items start inactive so they stay hidden until they are spawned.
			item.gameObject.SetActive(false);

			base.OnCreated(item);
		}
	}

	public enum BeatGridDisplayMode
	{
		GridLine,
		BackgroundBlock,
	}
}
