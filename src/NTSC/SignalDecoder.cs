/*
 * Decodes a composite or S-Video signal texture into an RGB texture on the GPU, running a chain of
 * passes through one shader effect. The constructor fixes the signal type, widths, knob defaults
 * and blur step from the presets. Render creates its render targets on its first call, then runs
 * these passes in order: composite-to-S-Video (composite only), chroma demodulation against
 * per-scanline phases, conversion to RGB, and an optional sharpen pass. RGBTexture exposes the
 * result, but the sharpen pass swaps two targets, so the object it returns can change after each
 * Render and should be read after rendering.
 */
using Franca;

namespace RalsaFen.NTSC
{
	internal class TVKnobSettings
	{
		/// <summary>
		/// At 0, Render skips the filter pass entirely; composite signals override this default in
		/// the constructor.
		/// </summary>
		public float sharpness = 0;
		public float saturation = 1;
		public float brightness = 1;
		public float tint = 1;
	}

	internal class SignalDecoder
	{
		private SignalType signalType;
		private int signalWidth;
		private int outputWidth;
		private int scanlineCount;
		/// <summary>
		/// Computed once in the constructor and passed as stepSize to the filter-rgb pass.
		/// </summary>
		private float blurStepSize;
		
		private Effect _decoderEffect;
		/// <summary>
		/// Loads the effect from assets on first access and reuses the cached instance afterwards.
		/// </summary>
		private Effect DecoderEffect => _decoderEffect ?? (_decoderEffect = Assets.Get<Effect>(AssetType.NTSCDecoderEffect));

		private RenderTarget decodedSVideoRenderTarget;
		private RenderTarget modulatedChromaRenderTarget;
		private RenderTarget rgbRenderTarget;
		private RenderTarget scratchRGBRenderTarget;

		public Texture RGBTexture => rgbRenderTarget;

		private TVKnobSettings tvKnobSettings = new TVKnobSettings();

		public SignalDecoder(SignalPreset signalPreset, ScreenPreset screenPreset, int signalWidth, int scanlineCount)
		{
			var signalSettings = SignalSettings.GetPreset(signalPreset);

			signalType = signalSettings.type;
			this.signalWidth = signalWidth;
			this.scanlineCount = scanlineCount;
			// Output drops 16 columns of the signal; for example, signalWidth 256 gives an output
			// width of 240.
			outputWidth = signalWidth - 16;

			if (signalType == SignalType.Composite)
			{
				// Composite gets slight sharpening of 0.1; the widescreen CRT preset gets -0.1,
				// which Render negates into a positive blur strength, so that preset softens
				// instead.
				tvKnobSettings.sharpness = 0.1f;
				if (screenPreset == ScreenPreset.OldButSomehowStillWidescreenCRT)
				{
					tvKnobSettings.sharpness = -0.1f;
				}
			}

			// With 1 color cycle per input pixel and a phase denominator of 4, the step is 4 * 1 /
			// 4 = 1.
			blurStepSize = 4 * signalSettings.sourceSettings.colorCyclesPerInputPixel / signalSettings.sourceSettings.phaseDenominator;
		}

		public void Render(RenderHelper renderHelper, Texture signalInputTexture, Texture signalPhasesTexture)
		{
			// A null rgbRenderTarget marks the first call; targets are made here because the
			// RenderHelper is only available in Render, and the S-Video target exists only for
			// composite signals.
			if (rgbRenderTarget == null)
			{
				rgbRenderTarget = renderHelper.CreateRenderTarget(outputWidth, scanlineCount);
				scratchRGBRenderTarget = renderHelper.CreateRenderTarget(outputWidth, scanlineCount);
				if (signalType == SignalType.Composite)
				{
					decodedSVideoRenderTarget = renderHelper.CreateRenderTarget(signalWidth, scanlineCount);
				}
				modulatedChromaRenderTarget = renderHelper.CreateRenderTarget(signalWidth, scanlineCount);
			}

			var decoderEffect = DecoderEffect;
			Texture colorTexture = signalInputTexture;

			// convert composite to an approximation of S-Video
			if (signalType == SignalType.Composite)
			{
				using (renderHelper.BeginDrawQuad(decodedSVideoRenderTarget, signalInputTexture, decoderEffect, "composite-to-svideo",
					TextureFilter.Nearest))
				{
					decoderEffect["invTextureDim"].SetValue(new Vector2(1f / signalWidth, 1f / scanlineCount));
				}

				// The chroma and RGB passes then read the S-Video approximation instead of the raw
				// composite input.
				colorTexture = decodedSVideoRenderTarget;
			}

			// decode modulated chroma
			using (renderHelper.BeginDrawQuad(modulatedChromaRenderTarget, colorTexture, decoderEffect, "svideo-to-modulated-chroma",
				TextureFilter.Nearest))
			{
				// The per-scanline phase texture goes into sampler slot 1 so the shader can
				// demodulate chroma for each line.
				decoderEffect.SetSampler(1, signalPhasesTexture, "scanlinePhases");
				decoderEffect["tint"].SetValue(tvKnobSettings.tint);
			}

			// perform YIQ conversion
			using (renderHelper.BeginDrawQuad(rgbRenderTarget, colorTexture, decoderEffect, "svideo-to-rgb",
				TextureFilter.Nearest))
			{
				decoderEffect.SetSampler(1, modulatedChromaRenderTarget, "modulatedChromaTexture");
				// The knob is doubled before it is sent, so the default saturation of 1 reaches
				// the shader as 2.
				decoderEffect["saturation"].SetValue(tvKnobSettings.saturation * 2f);
				decoderEffect["brightness"].SetValue(tvKnobSettings.brightness);
				// oversample to sample the right portion of border colors
				decoderEffect["texcoordXScale"].SetValue((float)outputWidth / signalWidth);
				// Centers the narrower output window on the signal: 240 of 256 gives a scale of
				// 0.9375 and a bias of 0.03125, so texcoords span 0.03125 to 0.96875 and 8 columns
				// are dropped on each side.
				decoderEffect["texcoordXBias"].SetValue((1f - (float)outputWidth / signalWidth) * 0.5f);
			}

			// sharpness filter, implemented via blur filter
			if (tvKnobSettings.sharpness != 0)
			{
				using (renderHelper.BeginDrawQuad(
					scratchRGBRenderTarget, rgbRenderTarget, decoderEffect, "filter-rgb", TextureFilter.Nearest))
				{
					// Sharpness is negated into blur strength, so a positive sharpness of 0.1
					// becomes a blur strength of -0.1.
					decoderEffect["blurStrength"].SetValue(-tvKnobSettings.sharpness);
					decoderEffect["stepSize"].SetValue(blurStepSize);
				}

				// swap sharpened image into RGB render target
				var temp = rgbRenderTarget;
				// After the swap, RGBTexture returns the filtered image, and the unfiltered target
				// becomes scratch space for the next frame.
				rgbRenderTarget = scratchRGBRenderTarget;
				scratchRGBRenderTarget = temp;
			}
		}
	}
}
