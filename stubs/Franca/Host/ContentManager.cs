// Stand-in for the Franca engine's ContentManager (written from its callers).
using System;
using System.Collections.Generic;
using System.IO;
using Franca.Audio;
using Franca.Localization;

namespace Franca
{
    /// <summary>
    /// Loads assets from files under ContentRoot. An asset's Load starts it; FinalizeContent is
    /// called until it reports Loaded, at once and then on each IsContentReady. Textures are kept
    /// by path unless asked not to. A missing file throws FileNotFoundException naming it.
    /// </summary>
    public class ContentManager : IDisposable
    {
        private readonly List<IAsset> pending = new List<IAsset>();
        private readonly List<IAsset> assets = new List<IAsset>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, IAsset> named = new Dictionary<string, IAsset>();

        public ContentManager(GraphicsDevice graphicsDevice, string contentRoot)
        {
            this.GraphicsDevice = graphicsDevice;
            this.ContentRoot = contentRoot;
        }

        public GraphicsDevice GraphicsDevice { get; }

        /// <summary>The folder content files are read from.</summary>
        public string ContentRoot { get; }

        /// <summary>
        /// True when every asset loaded so far has finished loading.
        /// </summary>
        public bool IsContentReady
        {
            get
            {
                foreach (var asset in this.pending.ToArray())
                    this.TryFinalize(asset);
                return this.pending.Count == 0;
            }
        }

        /// <summary>
        /// Loads a T from the file under ContentRoot, named by the file as given; args go to its
        /// Load.
        /// </summary>
        public T Load<T>(string file, params object[] args) where T : IAsset, new()
        {
            return this.Load<T>(file, null, args);
        }

        public T Load<T>(string file, AssetLoadedHandler onLoad, params object[] args) where T : IAsset, new()
        {
            // A file loaded before, or still loading, gives the same asset, so maps that lead to
            // each other load once.
            if (this.named.TryGetValue(file, out var known) && known is T same)
                return Reuse(same, onLoad);
            return this.LoadNamed<T>(file, file, onLoad, args, true);
        }

        /// <summary>
        /// Hands an asset loaded before to onLoad, now or once it finishes loading.
        /// </summary>
        private static T Reuse<T>(T asset, AssetLoadedHandler onLoad) where T : IAsset
        {
            if (onLoad != null)
            {
                if (asset.Loaded)
                    onLoad(asset);
                else
                    asset.OnLoad += onLoad;
            }
            return asset;
        }

        public Texture LoadTexture(string file, bool isStatic = false, bool cacheByPath = true, bool premultiply = true)
        {
            return this.LoadTexture(file, null, isStatic, cacheByPath, premultiply);
        }

        /// <summary>
        /// Loads an image file as a texture. With cacheByPath, a path loaded before gives the same
        /// texture.
        /// </summary>
        public Texture LoadTexture(string file, AssetLoadedHandler onLoad, bool isStatic = false, bool cacheByPath = true, bool premultiply = true)
        {
            string path = this.GetPath(file);
            if (cacheByPath && this.textures.TryGetValue(path, out var cached))
                return Reuse(cached, onLoad);
            RequireFile(path);
            var texture = this.LoadNamed<Texture>(file, file, onLoad, new object[] { isStatic, premultiply });
            if (cacheByPath)
                this.textures[path] = texture;
            return texture;
        }

        /// <summary>
        /// Loads a sound effect from name.ogg, to play in the manager.
        /// </summary>
        public Sound LoadSound(string name, AudioManager manager)
        {
            return this.LoadNamed<Sound>(name + ".ogg", name, null, new object[] { manager });
        }

        public Music LoadMusic(string name, AudioManager manager)
        {
            return this.LoadMusic(name, null, manager);
        }

        /// <summary>
        /// Loads a music track from name.ogg, to play in the manager.
        /// </summary>
        public Music LoadMusic(string name, AssetLoadedHandler onLoad, AudioManager manager)
        {
            return this.LoadNamed<Music>(name + ".ogg", name, onLoad, new object[] { manager });
        }

        /// <summary>
        /// Loads a pixel font from name.json (its glyphs) and name.imageExtension (its image).
        /// </summary>
        public PixelFont LoadPixelFont(string name, string imageExtension)
        {
            RequireFile(this.GetPath(name + ".json"));
            RequireFile(this.GetPath(name + "." + imageExtension));
            return this.Load<PixelFont>(name, imageExtension);
        }

        /// <summary>
        /// Loads a language table from a CSV file, named by the language code.
        /// </summary>
        public GameLanguage LoadLanguage(string file, string name)
        {
            RequireFile(this.GetPath(file));
            return this.LoadNamed<GameLanguage>(file, name, null, new object[0]);
        }

        public GameLanguage LoadLanguage(string file, AssetLoadedHandler onLoad)
        {
            RequireFile(this.GetPath(file));
            return this.Load<GameLanguage>(file, onLoad);
        }

        /// <summary>
        /// Forgets the asset, so the next load of its path reads the file again, and disposes it.
        /// </summary>
        public void Unload(IAsset asset)
        {
            foreach (var pair in new List<KeyValuePair<string, Texture>>(this.textures))
            {
                if (ReferenceEquals(pair.Value, asset))
                    this.textures.Remove(pair.Key);
            }
            foreach (var pair in new List<KeyValuePair<string, IAsset>>(this.named))
            {
                if (ReferenceEquals(pair.Value, asset))
                    this.named.Remove(pair.Key);
            }
            this.pending.Remove(asset);
            this.assets.Remove(asset);
            (asset as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Releases every asset this manager loaded.
        /// </summary>
        public void Dispose()
        {
            foreach (var asset in this.assets)
                (asset as IDisposable)?.Dispose();
            this.assets.Clear();
            this.pending.Clear();
            this.textures.Clear();
            this.named.Clear();
        }

        private T LoadNamed<T>(string file, string name, AssetLoadedHandler onLoad, object[] args, bool remember = false) where T : IAsset, new()
        {
            var asset = new T();
            if (remember)
                this.named[file] = asset;
            if (onLoad != null)
                asset.OnLoad += onLoad;
            asset.Load(this, this.GetPath(file), name, args);
            this.assets.Add(asset);
            this.pending.Add(asset);
            this.TryFinalize(asset);
            return asset;
        }

        private string GetPath(string file)
        {
            return Platform.CombinePaths(this.ContentRoot, file);
        }

        private void TryFinalize(IAsset asset)
        {
            asset.FinalizeContent();
            if (asset.Loaded)
                this.pending.Remove(asset);
        }

        private static void RequireFile(string path)
        {
            if (!System.IO.File.Exists(path))
                throw new FileNotFoundException("Content file not found: " + path, path);
        }
    }
}
