/*
 * Switches a fretboard block between a light and a dark mesh and controls the visibility and color
 * of its rod renderer.
 */
using UnityEngine;

public class FretboardBlock : MonoBehaviour
{
    public Renderer rodRenderer;
    public Mesh lightBlockMesh;
    public Mesh darkBlockMesh;

    MeshFilter meshCache;

    void Awake()
    {
        // Cached here, so SetBasicColoring works only after Awake has run.
        this.meshCache = base.GetComponent<MeshFilter>();
    }

    public void SetRodEnabled(bool enabled)
    {
        this.rodRenderer.enabled = enabled;
    }

    public void SetSharedRodColor(Color color)
    {
        // Changes the shared material, so every renderer using that material gets the new color.
        this.rodRenderer.sharedMaterial.color = color;
    }

    public Color GetSharedRodColor()
    {
        return this.rodRenderer.sharedMaterial.color;
    }

    public void SetBasicColoring(bool useDarkMesh)
    {
        this.meshCache.mesh = useDarkMesh ? this.darkBlockMesh : this.lightBlockMesh;
    }
}
