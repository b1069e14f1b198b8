// Stand-in for UnityEngine.Material (the Unity engine's shader settings asset): no rendering here; it keeps the
// colours, floats and textures set on it by property name (color = "_Color", mainTexture = "_MainTex").
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; }

        public Material(Shader shader) { this.shader = shader; renderQueue = 2000; }
        // For the engine's blank placeholders (missing art): a material with no shader.
        internal Material() : this((Shader)null) { }
        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IdToName(nameID) ?? nameID.ToString(), value); }
        public Color GetColor(string name)
        {
            Color c;
            return m_Colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }
        public Color GetColor(int nameID) { return GetColor(Shader.IdToName(nameID) ?? nameID.ToString()); }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name)
        {
            Texture t;
            return m_Textures.TryGetValue(name, out t) ? t : null;
        }
    }
}
