/*
 * A Graphic that draws no geometry of its own but reports a child graphic's texture and rendering
 * material.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGraphic : Graphic {
	private Texture texture;
	private Material renderingMaterial;

	public EmptyGraphic() {}

	public override Texture mainTexture {
		get {
			return texture;
		}
	}

	public override Material materialForRendering {
		get {
			return renderingMaterial;
		}
	}

	protected override void Awake() {
		base.Awake();

		// Index 0 is skipped because it is this object's own Graphic; inactive children are
		// included, and the last one with a texture wins.
		Graphic[] childGraphics = GetComponentsInChildren<Graphic>(true);
		for (int i = 1; i < childGraphics.Length; i++) {
			if (childGraphics[i].mainTexture != null) {
				texture = childGraphics[i].mainTexture;
				renderingMaterial = childGraphics[i].materialForRendering;
			}
		}
	}

	protected override void UpdateGeometry() {}
}
