/*
 * Loads the palette and crossfade effects from Assets on first use and keeps them in static
 * fields, then wraps the batch setup each effect needs. BeginPalette leaves the batch open for the
 * caller to draw into and end, while Crossfade begins, draws one quad and ends by itself.
 */
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen
{
    /// <summary>
    /// Target sprite batch extensions.
    /// </summary>
    public static class SpriteBatchExtensions
    {
        static Effect _pal;
        static Effect _crossfade; 

        public static Effect PalEffect
        {
            get
            {
                return _pal ?? (_pal = Assets.Get<Effect>(AssetType.FxIndexed));
            }
        }
        
        public static Effect CrossfadeEffect
        {
            get
            {
                return _crossfade ?? (_crossfade = Assets.Get<Effect>(AssetType.FxCrossfade));
            }
        }

        /// <summary>
        /// Puts the batch in palette mode.
        /// </summary>
        /// <param name="batch">Target sprite batch.</param>
        public static void BeginPalette(this SpriteBatch batch)
        {
            var ef = PalEffect;
            batch.Begin(BatchSortMode.Instant, TextureFilter.Point, TextureWrap.Clamp, ef);
            batch.CurrentProgram = "default";
            // After Begin has taken the effect, binds the palette texture to sampler slot 1 with
            // point filtering and sets palRegionCount to 16.
            ef.SetSampler(1, Palette.Texture, "palSampler", TextureWrap.Color, TextureFilter.Point);
            ef["palRegionCount"].SetValue(16f);
        }

        public static void Crossfade(this SpriteBatch batch, Texture a, Texture b, Texture ramp, float t, Rectangle dest, Color color)
        {
            var ef = CrossfadeEffect;
            batch.Begin(BatchSortMode.Instant, TextureFilter.Linear, TextureWrap.Clamp, ef);
            batch.CurrentProgram = "default";
            ef.SetSampler(1, a, "texSamplerA", TextureWrap.Color, TextureFilter.Linear);
            ef.SetSampler(2, b, "texSamplerB", TextureWrap.Color, TextureFilter.Linear);
            ef["t"].SetValue(t);
            // Slot 1 holds a and slot 2 holds b; ramp is the texture actually drawn into dest,
            // with t set on the effect beforehand.
            batch.Draw(ramp, dest, color);
            batch.End();
        }
    }
}
