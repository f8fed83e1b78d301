using Franca;
using RalsaFen.NTSC.GeneratorComponents;

namespace RalsaFen.NTSC
{
    /// <summary>
    /// The CRT filter: the finished picture is encoded into a TV signal, decoded back to RGB as a
    /// television would, then drawn over the whole window through the screen preset's CRT pass
    /// (curvature and scanlines, with the shadow mask).
    /// </summary>
    internal class NTSCify
    {
        private readonly SignalGenerator generator;
        private readonly SignalDecoder decoder;
        private readonly bool curved;
        private readonly bool scanlines;
        private readonly bool screen;
        private RenderHelper renderHelper;

        public NTSCify(int width, int height, SignalPreset signalPreset, ScreenPreset screenPreset)
        {
            var settings = SignalSettings.GetPreset(signalPreset);
            this.generator = new SignalGenerator(settings, width, height);
            this.decoder = new SignalDecoder(signalPreset, screenPreset, this.generator.SignalWidth, height);
            this.screen = screenPreset != ScreenPreset.NoScreen;
            this.curved = screenPreset == ScreenPreset.CurvedCRT || screenPreset == ScreenPreset.CurvedCRTNoScanlines || screenPreset == ScreenPreset.OldButSomehowStillWidescreenCRT;
            this.scanlines = screenPreset == ScreenPreset.FlatCRT || screenPreset == ScreenPreset.CurvedCRT || screenPreset == ScreenPreset.OldButSomehowStillWidescreenCRT;
        }

        /// <summary>
        /// Draws the picture (the mode's frame, with its fade already applied) to the screen.
        /// </summary>
        public void Render(GraphicsDevice device, Mode mode, SpriteBatch batch, RenderTarget picture)
        {
            this.renderHelper = this.renderHelper ?? new RenderHelper(device, batch);
            this.generator.Render(this.renderHelper, picture);
            this.decoder.Render(this.renderHelper, this.generator.SignalTexture, this.generator.PhasesTexture);

            Effect crt = null;
            if (this.screen)
            {
                crt = Assets.Get<Effect>(AssetType.NTSCCRTEffect);
                crt.SetSampler(1, Assets.Get<Texture>(AssetType.NTSCShadowMaskTexture), "shadowMask", TextureWrap.Repeat);
                crt["curvature"].SetValue(this.curved ? 1f : 0f);
                crt["scanlines"].SetValue(this.scanlines ? 1f : 0f);
            }
            this.renderHelper.DrawToScreen(this.decoder.RGBTexture, crt, new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height), Color.White);
        }
    }
}
