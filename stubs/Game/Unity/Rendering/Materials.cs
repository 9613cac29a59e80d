// Stand-in for Unity's Shader, Material and MaterialPropertyBlock: a small fixed shader registry with
// property lists, materials that keep named colours, floats and textures, and per-renderer overrides.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private enum Kind { Color, Float, Texture }

        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly List<string> idNames = new List<string>();
        private static readonly Dictionary<string, Shader> registry = new Dictionary<string, Shader>();

        private readonly Dictionary<int, Kind> properties = new Dictionary<int, Kind>();
        internal readonly int renderQueue;

        private Shader(string name, int renderQueue, params string[] propertyNames)
        {
            this.name = name;
            this.renderQueue = renderQueue;
            foreach (string p in propertyNames)
                properties[PropertyToID(p)] = p.EndsWith("Tex") ? Kind.Texture : p.EndsWith("Color") ? Kind.Color : Kind.Float;
        }

        /// <summary>The built-in shaders this stand-in knows; any other name is not found.</summary>
        public static Shader Find(string name)
        {
            if (registry.Count == 0)
            {
                Add(new Shader("Sprites/Default", 3000, "_MainTex", "_Color"));
                Add(new Shader("UI/Default", 3000, "_MainTex", "_Color"));
                Add(new Shader("Legacy Shaders/Particles/Additive", 3000, "_MainTex", "_TintColor"));
                Add(new Shader("Mobile/Particles/Additive", 3000, "_MainTex"));
                Add(new Shader("Hopoo Games/Deferred/Standard", 2000, "_Color", "_MainTex", "_EmColor", "_EmTex", "_EmPower"));
            }
            return name != null && registry.TryGetValue(name, out Shader s) ? s : null;
        }

        private static void Add(Shader s)
        {
            s.hideFlags = HideFlags.HideAndDontSave;
            registry[s.name] = s;
        }

        /// <summary>
        /// IDs here count up from 1 in the order names are first asked for; Unity's property IDs
        /// are not assigned in this order, so no code should rely on their values.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = idNames.Count + 1;
                ids[name] = id;
                idNames.Add(name);
            }
            return id;
        }

        internal static string IDToName(int id) => id > 0 && id <= idNames.Count ? idNames[id - 1] : "#" + id;

        /// <summary>Puts the shader's default values into a material that lacks them.</summary>
        internal void FillDefaults(Dictionary<int, Color> colors, Dictionary<int, float> floats, Dictionary<int, Texture> textures)
        {
            foreach (var p in properties)
            {
                switch (p.Value)
                {
                    case Kind.Color:
                        if (!colors.ContainsKey(p.Key))
                            colors[p.Key] = IDToName(p.Key) == "_TintColor" ? new Color(0.5f, 0.5f, 0.5f, 0.5f)
                                : IDToName(p.Key) == "_EmColor" ? Color.black : Color.white;
                        break;
                    case Kind.Float:
                        if (!floats.ContainsKey(p.Key)) floats[p.Key] = 1f;
                        break;
                    default:
                        if (!textures.ContainsKey(p.Key)) textures[p.Key] = null;
                        break;
                }
            }
        }
    }

    public class Material : Object
    {
        private Shader shaderValue;
        private Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private Dictionary<int, float> floats = new Dictionary<int, float>();
        private Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public int renderQueue;

        public Material(Shader shader)
        {
            this.shader = shader;
            renderQueue = shader ? shader.renderQueue : 2000;
        }

        public Material(Material source)
        {
            name = source.name;
            shaderValue = source.shaderValue;
            renderQueue = source.renderQueue;
            colors = new Dictionary<int, Color>(source.colors);
            floats = new Dictionary<int, float>(source.floats);
            textures = new Dictionary<int, Texture>(source.textures);
        }

        public Shader shader
        {
            get => shaderValue;
            set
            {
                shaderValue = value;
                if (value) value.FillDefaults(colors, floats, textures);
            }
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// This stub answers from the values the material holds, so any name once passed to
        /// SetColor, SetFloat or SetTexture counts as present; Unity's HasProperty answers from the
        /// material's shader instead.
        /// </summary>
        public bool HasProperty(int id) => colors.ContainsKey(id) || floats.ContainsKey(id) || textures.ContainsKey(id);

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : Color.clear;
        public void SetColor(string name, Color value) => colors[Shader.PropertyToID(name)] = value;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out float f) ? f : 0f;
        public void SetFloat(string name, float value) => floats[Shader.PropertyToID(name)] = value;

        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => textures.TryGetValue(id, out Texture t) && t ? t : null;
        public void SetTexture(string name, Texture value) => textures[Shader.PropertyToID(name)] = value;

        public string[] GetTexturePropertyNames() => Names(textures.Keys);

        /// <summary>Stand-in only: the names of the colour properties this material has.</summary>
        public string[] GetColorPropertyNames() => Names(colors.Keys);

        private static string[] Names(IEnumerable<int> keys)
        {
            var names = new List<string>();
            foreach (int id in keys) names.Add(Shader.IDToName(id));
            return names.ToArray();
        }

        protected override void OnCloned()
        {
            colors = new Dictionary<int, Color>(colors);
            floats = new Dictionary<int, float>(floats);
            textures = new Dictionary<int, Texture>(textures);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetColor(int id, Color value) => colors[id] = value;
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : Color.clear;
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out float f) ? f : 0f;

        /// <summary>Replaces to's values with from's (with none when from is null).</summary>
        internal static void Copy(MaterialPropertyBlock from, MaterialPropertyBlock to)
        {
            to.colors.Clear();
            to.floats.Clear();
            if (from == null) return;
            foreach (var p in from.colors) to.colors[p.Key] = p.Value;
            foreach (var p in from.floats) to.floats[p.Key] = p.Value;
        }
    }
}
