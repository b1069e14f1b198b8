using UnityEngine;
using UnityEngine.UI;

//IMPORTANT: Workaround declaring Objects to raycast canvas.
namespace Drasaren.DSPUtilities.UI
{
    /// <summary>
    /// Catches raycasts without drawing anything, because UpdateGeometry adds no vertices.
    /// </summary>
    public class EmptyGraphic : Graphic
    {
        private Texture texture;
        private Material renderingMaterial;

        public override Texture mainTexture { get { return texture; } }

        public override Material materialForRendering { get { return renderingMaterial; } }

        protected override void Awake()
        {
            base.Awake();

            Graphic[] childGraphics = GetComponentsInChildren<Graphic>(true);

            // Starts at 1 to skip this object's own graphic. When several children have a texture,
            // the last one found wins.
            for (int i = 1; i < childGraphics.Length; i++)
            {
                if (childGraphics[i].mainTexture != null)
                {
                    texture = childGraphics[i].mainTexture;
                    renderingMaterial = childGraphics[i].materialForRendering;
                }
            }
        }

        protected override void UpdateGeometry()
        {
            //has to overwrite base method but has to do nothing
            //because it's an empty graphic used for raycasting
        }
    }
}
