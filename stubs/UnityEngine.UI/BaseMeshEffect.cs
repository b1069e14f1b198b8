// Stand-in for UnityEngine.UI.BaseMeshEffect: a component that changes the mesh of the Graphic on its object when that mesh is built.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour
    {
        private Graphic m_Graphic;

        protected Graphic graphic
        {
            get { if (m_Graphic == null) m_Graphic = ComponentAsIs<Graphic>(); return m_Graphic; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
