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
			generator = new SignalGenerator(settings, width, height);
			decoder = new SignalDecoder(signalPreset, screenPreset, generator.SignalWidth, height);
			screen = screenPreset != ScreenPreset.NoScreen;
			curved = screenPreset == ScreenPreset.CurvedCRT || screenPreset == ScreenPreset.CurvedCRTNoScanlines || screenPreset == ScreenPreset.OldButSomehowStillWidescreenCRT;
			scanlines = screenPreset == ScreenPreset.FlatCRT || screenPreset == ScreenPreset.CurvedCRT || screenPreset == ScreenPreset.OldButSomehowStillWidescreenCRT;
		}

		/// <summary>
		/// Draws the picture (the mode's frame, with its fade already applied) to the screen.
		/// </summary>
		public void Render(GraphicsDevice device, Mode mode, SpriteBatch batch, RenderTarget picture)
		{
			renderHelper = renderHelper ?? new RenderHelper(device, batch);
			generator.Render(renderHelper, picture);
			decoder.Render(renderHelper, generator.SignalTexture, generator.PhasesTexture);

			Effect crt = null;
			if (screen)
			{
				crt = Assets.Get<Effect>(AssetType.NTSCCRTEffect);
				crt.SetSampler(1, Assets.Get<Texture>(AssetType.NTSCShadowMaskTexture), "shadowMask", TextureWrap.Repeat);
				crt["curvature"].SetValue(curved ? 1f : 0f);
				crt["scanlines"].SetValue(scanlines ? 1f : 0f);
			}
			renderHelper.DrawToScreen(decoder.RGBTexture, crt, new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height), Color.White);
		}
	}
}
