using System;
using Franca;

namespace RalsaFen.NTSC.GeneratorComponents
{
    /// <summary>
    /// Turns the picture into the signal the decoder reads: one row per scanline, with the
    /// preset's samples for each pixel plus 8 border samples on each side, and a texture holding
    /// each scanline's colour phase. The phase moves on every frame; GetFPS gives the frame rate,
    /// so the pattern moves at the same speed at any rate (one phase step per 1/60 s).
    /// </summary>
    internal class SignalGenerator
    {
        public static Func<int> GetFPS;

        private readonly SignalSettings settings;
        private readonly int inputWidth;
        private RenderTarget signal;
        private RenderTarget phases;
        private double phase;

        public SignalGenerator(SignalSettings settings, int width, int height)
        {
            this.settings = settings;
            this.inputWidth = width;
            ScanlineCount = height;
        }

        public int SignalWidth => this.inputWidth * Math.Max(1, this.settings.sourceSettings.SamplesPerPixel) + 16;

        public int ScanlineCount { get; }

        public Texture SignalTexture => this.signal;

        public Texture PhasesTexture => this.phases;

        public void Render(RenderHelper renderHelper, Texture input)
        {
            if (this.signal == null)
            {
                this.signal = renderHelper.CreateRenderTarget(SignalWidth, ScanlineCount);
                this.phases = renderHelper.CreateRenderTarget(1, ScanlineCount);
            }

            int fps = GetFPS?.Invoke() ?? 60;
            double denominator = this.settings.sourceSettings.phaseDenominator;
            this.phase = (this.phase + 60.0 / Math.Max(1, fps)) % denominator;

            var effect = Assets.Get<Effect>(AssetType.NTSCGeneratorEffect);
            using (renderHelper.BeginDrawQuad(this.phases, input, effect, "scanline-phases", TextureFilter.Nearest))
            {
                effect["framePhase"].SetValue((float)Math.Floor(this.phase));
                effect["phaseDenominator"].SetValue((float)denominator);
            }
            using (renderHelper.BeginDrawQuad(this.signal, input, effect, this.settings.type == SignalType.Composite ? "rgb-to-composite" : "rgb-to-svideo", TextureFilter.Nearest))
            {
                effect.SetSampler(1, this.phases, "scanlinePhases");
                effect["invTextureDim"].SetValue(new Vector2(1f / SignalWidth, 1f / ScanlineCount));
                effect["colorCyclesPerInputPixel"].SetValue(this.settings.sourceSettings.colorCyclesPerInputPixel);
            }
        }
    }
}
