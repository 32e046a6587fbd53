// Stand-in for Unity's renderers, Material, Shader, ShaderVariantCollection, textures and Font: they hold values only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Shared = new Material[0];
        [System.NonSerialized] Material[] m_Own;
        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Shared.Clone(); }
            set { m_Shared = (Material[])value.Clone(); m_Own = null; }
        }

        // First access copies each shared material for this renderer only, as Unity does; later
        // accesses return the same copies.
        public Material[] materials
        {
            get
            {
                if (m_Own == null)
                {
                    m_Own = new Material[m_Shared.Length];
                    for (int i = 0; i < m_Shared.Length; i++)
                    {
                        m_Own[i] = m_Shared[i] == null ? null : new Material(m_Shared[i]);
                    }
                    m_Shared = (Material[])m_Own.Clone();
                }
                return (Material[])m_Own.Clone();
            }
            set { sharedMaterials = value; }
        }

        // A renderer without any material gets a new one of its own.
        public Material material
        {
            get
            {
                if (m_Shared.Length == 0 || m_Shared[0] == null)
                {
                    sharedMaterial = new Material((Shader)null) { name = "Default-Material (Instance)" };
                    m_Own = (Material[])m_Shared.Clone();
                }
                return materials[0];
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name.EndsWith(" (Instance)") ? source.name : source.name + " (Instance)";
            m_Props = new Dictionary<string, object>(source.m_Props);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public Color GetColor(string name) { object v; return m_Props.TryGetValue(name, out v) ? (Color)v : default(Color); }
        public void SetTexture(string name, Texture value) { m_Props[name] = value; }
        public Texture GetTexture(string name) { object v; return m_Props.TryGetValue(name, out v) ? (Texture)v : null; }
    }

    public class Shader : Object { }

    public class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        /// <summary>
        /// Only raises the flag here; Unity's WarmUp prewarms every shader variant in the
        /// collection.
        /// </summary>
        public void WarmUp() { isWarmedUp = true; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public class Font : Object { }
}
