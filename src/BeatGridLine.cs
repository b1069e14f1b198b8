/*
 * Shows one beat marker as either a thin grid line or a translucent background block of adjustable
 * width. A Zenject memory pool hides each instance when it is created or despawned and shows it on
 * spawn. Awake tints the block once, and callers then choose a mode and set the block's width.
 */
using Zenject;
using UnityEngine;

public class BeatGridLine : MonoBehaviour
{
    public class Pool : Zenject.MemoryPool<BeatGridLine>
    {
        protected override void OnDespawned(BeatGridLine line)
        {
            line.gameObject.SetActive(false);
            base.OnDespawned(line);
        }

        protected override void OnSpawned(BeatGridLine line)
        {
            line.gameObject.SetActive(true);
            base.OnSpawned(line);
        }

        protected override void OnCreated(BeatGridLine line)
        {
            line.gameObject.SetActive(false);
            base.OnCreated(line);
        }
    }

    public enum DisplayMode
    {
        GridLine,
        BackgroundBlock
    }

    [UnityEngine.SerializeField]
    private GameObject backgroundBlock = null;

    [UnityEngine.SerializeField]
    private GameObject gridLine = null;

    [UnityEngine.SerializeField]
    private Transform backgroundBlockTransform = null;

    private const float Height = 50f;

    private readonly Color32 nonTransparentGridBlockColor = new Color32(255, 255, 255, 12);

    protected void Awake()
    {
        // Reading material gives this renderer its own material copy, so the 1×1 tint (white,
        // alpha 12 of 255) applies to this block only.
        MeshRenderer component = backgroundBlock.GetComponent<MeshRenderer>();
        var texture2D = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        texture2D.SetPixel(0, 0, nonTransparentGridBlockColor);
        texture2D.Apply();
        component.material.mainTexture = texture2D;
    }

    public void SetDisplayMode(DisplayMode displayMode, bool showBackgroundBlock = false)
    {
        switch (displayMode)
        {
            case DisplayMode.BackgroundBlock:
                backgroundBlock.SetActive(showBackgroundBlock);
                gridLine.SetActive(false);
                break;
            case DisplayMode.GridLine:
                backgroundBlock.SetActive(false);
                gridLine.SetActive(true);
                break;
        }
    }

    public void SetBackgroundBlockWidth(float width)
    {
        backgroundBlockTransform.localScale = new Vector3(width, Height, 1f);
        // Width 4 gives scale (4, 50, 1) and position (2, 0, 0), so a mesh centred on its pivot
        // spans x from 0 to 4.
        backgroundBlockTransform.localPosition = new Vector3(width / 2f, 0f, 0f);
    }
}
