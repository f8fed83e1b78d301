namespace RalsaFen.NTSC
{
	/// <summary>
	/// How the source picture is sampled into the signal: colour cycles per input pixel and the
	/// number of samples (phases) per colour cycle.
	/// </summary>
	internal class SourceSettings
	{
		public float colorCyclesPerInputPixel;
		public float phaseDenominator;

		/// <summary>
		/// Signal samples for each input pixel.
		/// </summary>
		public int SamplesPerPixel => (int)(colorCyclesPerInputPixel * phaseDenominator);
	}

	/// <summary>
	/// The signal a preset sends: its type and how the source is sampled. Clean RGB, S-Video and
	/// composite each have a preset; bad reception and the spooky preset are composite too.
	/// </summary>
	internal class SignalSettings
	{
		public SignalType type;
		public SourceSettings sourceSettings;

		public static SignalSettings GetPreset(SignalPreset preset)
		{
			SignalType type;
			switch (preset)
			{
				case SignalPreset.PristineRGB: type = SignalType.RGB; break;
				case SignalPreset.SVideo: type = SignalType.SVideo; break;
				default: type = SignalType.Composite; break;
			}
			return new SignalSettings
			{
				type = type,
				sourceSettings = new SourceSettings { colorCyclesPerInputPixel = 0.5f, phaseDenominator = 4 },
			};
		}
	}
}
