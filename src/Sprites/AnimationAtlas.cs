using System;
using System.Collections.Generic;
using Franca;
using Franca.Text;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// Represents an animation atlas: a shared texture plus the animations read from the associated ".json" file.
    /// </summary>
    public class AnimationAtlas : IAsset
    {
        /// <summary>
        /// Set once, so OnLoad fires at most once however often FinalizeContent is called.
        /// </summary>
        private bool loaded;

        private SubTexture texture;
        private Dictionary<string, Animation> animations;
        private List<Animation> events;

        public AnimationAtlas()
        {
        }

        public void FinalizeContent()
        {
            // The JSON arrives by callback, so this waits until both the texture and the parsed
            // animations exist.
            if (!loaded && texture != null && texture.Loaded && animations != null)
            {
                loaded = true;
                OnLoad?.Invoke(this);
            }
        }

        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            // The texture has to arrive through args because the content manager's Load has no
            // other slot for it.
            if (args == null || args.Length < 1 || !(args[0] is SubTexture))
                throw new ArgumentException("AnimationAtlas was loaded via ContentManager without SubTexture argument at position 0. Use the ContentManager.LoadAtlas extension methods to load AnimationAtlas instances.");

            texture = (SubTexture) args[0];
            Name = name;

            // When loading a SubTexture as an IAsset argument, we can't use Content.Load to automatically load and cache
            // the json file, so we need to manually load it via a FileTask.

            File.Load<TextFile>(file + ".json", f =>
            {
                // Runs when the file task finishes; until then animations is null and
                // FinalizeContent does nothing.
                string json = ((FileResult<TextFile>) f).Value.Contents;
                Load(texture, json);
            });
        }

        public void Load(SubTexture texture, string json)
        {
            // Names are matched case-insensitively; animations whose name begins with "event:" are
            // also put in events.
            animations = PackedAnimation.AnimationsFromString(texture, json, out events);
        }

        public event AssetLoadedHandler OnLoad;
        public string Name { get; set; }
        public bool Loaded => loaded;
        public bool Ready => Loaded;
        public SubTexture Texture => texture;
        public Dictionary<string, Animation> Animations => animations;
        public List<Animation> Events => events;
    }

    public static class SpriteContentExtensions
    {
        /// <summary>
        /// Loads an <see cref="AnimationAtlas"/> from the specified file with the given texture.
        /// The texture is required as all animation frames share the given texture in an atlas. (Typically used for reloading PlayerSprite palettes.)
        /// </summary>
        /// <param name="file">The file to load. Its animation data is read from the ".json" file of the same name.</param>
        /// <param name="texture">The texture to use. Must be an indexed image.</param>
        public static AnimationAtlas LoadAtlas(this ContentManager content, string file, SubTexture texture)
        {
            return content.Load<AnimationAtlas>(file, texture);
        }

        /// <summary>
        /// Loads an <see cref="AnimationAtlas"/> from the specified file with the given texture.
        /// The texture is required as all animation frames share the given texture in an atlas. (Typically used for reloading PlayerSprite palettes.)
        /// </summary>
        /// <param name="file">The file to load. Its animation data is read from the ".json" file of the same name.</param>
        /// <param name="onLoad">A delegate to invoke when the file is loaded.</param>
        /// <param name="texture">The texture to use. Must be an indexed image.</param>
        public static AnimationAtlas LoadAtlas(this ContentManager content, string file, AssetLoadedHandler onLoad, SubTexture texture)
        {
            return content.Load<AnimationAtlas>(file, onLoad, texture);
        }
    }
}
