// Stand-in for the Franca engine's Effect and its parameters (a plain device part: shaders run nowhere, values are kept).
using System.Collections.Generic;

namespace Franca
{
    /// <summary>One named shader parameter; it keeps the last value set.</summary>
    public class EffectParameter
    {
        private object value;

        public void SetValue(float value)
        {
            this.value = value;
        }

        public void SetValue(Vector2 value)
        {
            this.value = value;
        }

        public float GetFloat()
        {
            return this.value is float f ? f : 0f;
        }
    }

    /// <summary>
    /// A shader effect loaded from its JSON description. Nothing is compiled; parameters and
    /// sampler bindings are kept.
    /// </summary>
    public class Effect : IAsset
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();
        private readonly Dictionary<int, Texture> samplers = new Dictionary<int, Texture>();

        public bool Loaded { get; private set; } = true;

        public string CurrentPass { get; set; }

        public event AssetLoadedHandler OnLoad;

        public EffectParameter this[string name]
        {
            get
            {
                if (!this.parameters.TryGetValue(name, out var parameter))
                    this.parameters[name] = parameter = new EffectParameter();
                return parameter;
            }
        }

        /// <summary>Binds a texture to a sampler slot.</summary>
        public void SetSampler(int slot, Texture texture, string name, TextureWrap wrap = TextureWrap.Clamp, TextureFilter filter = TextureFilter.Point)
        {
            this.samplers[slot] = texture;
        }

        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            // The description must exist; its shader source is not used.
            System.IO.File.ReadAllText(file);
            this.Loaded = true;
        }

        public void FinalizeContent()
        {
            this.OnLoad?.Invoke(this);
            this.OnLoad = null;
        }
    }
}
