// Stand-in for the Unity engine (UnityEngine): Material and Shader. Written from the callers in src/.
// Nothing is drawn: material properties and shader globals are kept in tables by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() { }

        // No shader compiler here: every name finds a shader of that name, the same one each time.
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalColor(string name, Color value) { globals[name] = value; }
    }

    public class Material : Object
    {
        // Replaced on every change, never changed in place (Instantiate copies a Material member by member).
        Dictionary<string, object> props = new Dictionary<string, object>();
        internal Renderer owner;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            props = new Dictionary<string, object>(source.props);
            name = source.name;
        }

        public Shader shader { get; set; }

        T Get<T>(string key, T fallback) { return props.TryGetValue(key, out object v) ? (T)v : fallback; }
        void Set(string key, object value) { props = new Dictionary<string, object>(props) { [key] = value }; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_Offset", Vector2.zero); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return Get("_MainTex_ST_Scale", Vector2.one); } set { Set("_MainTex_ST_Scale", value); } }

        public void SetColor(string name, Color value) { Set(name, value); }
        public Color GetColor(string name) { return Get(name, new Color(0f, 0f, 0f, 0f)); }
        public void SetTexture(string name, Texture value) { Set(name, value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTextureOffset(string name, Vector2 value) { Set(name + "_ST_Offset", value); }
    }
}
