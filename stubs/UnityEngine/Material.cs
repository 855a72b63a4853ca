// Stand-in for the Unity engine: Material keeps its colours and texture (not its floats or keywords), Shader its name; they draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        internal Shader() { }

        /// <summary>
        /// In this stub any name gives a shader, made on first request; Unity's Shader.Find returns
        /// null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var shader) || shader == null) found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            mainTexture = source.mainTexture;
        }

        public Color color
        {
            get { return colors.TryGetValue("_Color", out var c) ? c : Color.white; }
            set { colors["_Color"] = value; }
        }

        public Texture mainTexture { get; set; }

        public void SetColor(string name, Color value) { colors[name] = value; }

        public void SetFloat(string name, float value) { }

        public void EnableKeyword(string keyword) { }

        internal override Object CloneAsset() { return new Material(this); }
    }
}
