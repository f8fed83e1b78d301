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
			inputWidth = width;
			ScanlineCount = height;
		}

		public int SignalWidth => inputWidth * Math.Max(1, settings.sourceSettings.SamplesPerPixel) + 16;

		public int ScanlineCount { get; }

		public Texture SignalTexture => signal;

		public Texture PhasesTexture => phases;

		public void Render(RenderHelper renderHelper, Texture input)
		{
			if (signal == null)
			{
				signal = renderHelper.CreateRenderTarget(SignalWidth, ScanlineCount);
				phases = renderHelper.CreateRenderTarget(1, ScanlineCount);
			}

			int fps = GetFPS?.Invoke() ?? 60;
			double denominator = settings.sourceSettings.phaseDenominator;
			phase = (phase + 60.0 / Math.Max(1, fps)) % denominator;

			var effect = Assets.Get<Effect>(AssetType.NTSCGeneratorEffect);
			using (renderHelper.BeginDrawQuad(phases, input, effect, "scanline-phases", TextureFilter.Nearest))
			{
				effect["framePhase"].SetValue((float)Math.Floor(phase));
				effect["phaseDenominator"].SetValue((float)denominator);
			}
			using (renderHelper.BeginDrawQuad(signal, input, effect, settings.type == SignalType.Composite ? "rgb-to-composite" : "rgb-to-svideo", TextureFilter.Nearest))
			{
				effect.SetSampler(1, phases, "scanlinePhases");
				effect["invTextureDim"].SetValue(new Vector2(1f / SignalWidth, 1f / ScanlineCount));
				effect["colorCyclesPerInputPixel"].SetValue(settings.sourceSettings.colorCyclesPerInputPixel);
			}
		}
	}
}
