/*
 * Plays a sound effect by asset name, with volume and pitch from optional expressions that default
 * to 1. It always returns true. It skips silently when there is no name, when the parent was not
 * visible last frame, when the name matches no asset, or when the volume ends at or below zero.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Maps.LayerScript
{
	public class LSCmdPlaySfx : LSCommand
	{
		static Dictionary<AssetType, TimeSpan> sfxLastPlayed =
			new Dictionary<AssetType, TimeSpan>();
		
		public LSExp Name;
		public LSExp Volume;
		public LSExp Pitch;

		public LSCmdPlaySfx(LSToken token, LSExp name, LSExp volume, LSExp pitch)
			: base(token)
		{
			Name = name;
			Volume = volume;
			Pitch = pitch;
		}

		public override void Start(LSScript script, LSFunc func, LSRuntime state)
		{
		}

		public override bool Run(LSScript script, LSFunc func, LSRuntime state)
		{
			if (Name == null)
				return true;
			if (!state.Parent.VisibleLastFrame)
				return true;
			// A string literal is used as its text. Any other expression is evaluated and
			// formatted invariantly, so 3 becomes "3".
			var name = (Name as LSExpStringLit)?.Literal ?? Name.Execute(script, func, state).ToStringInvariant();
			var type = StringCache.FromStringCached(name, AssetType.None, true);
			if (type == AssetType.None)
				return true;

			double volume = Volume == null ? 1.0 : Volume.Execute(script, func, state);
			if (volume < 0) volume = 0;

			// It's intensity. So you're allowed to go over 1.0 effectively for a louder sound
			if (volume > 1)
				volume = Calc.Lerp(1.0, 2.0, volume - 1.0);

			if (volume <= 0)
				return true;

			double pitch = Pitch == null ? 1.0 : Pitch.Execute(script, func, state);
			if (pitch < 0) pitch = 0;
			if (pitch > 2) pitch = 2;

			if (!sfxLastPlayed.TryGetValue(type, out var tlastplayed))
				tlastplayed = TimeSpan.FromSeconds(-1);

			TimeSpan timesincelastplayed = Time.Real;
			timesincelastplayed -= tlastplayed;

			// The last-played table is static and shared by all instances. A sound type replays
			// only if more than 0.035 ms of real time has passed since it last played. A type
			// never played before counts from minus one second.
			if (timesincelastplayed.TotalMilliseconds > 0.035)
			{
				Audio.PlaySound(type, volume, pitch, false);
				sfxLastPlayed[type] = Time.Real;
			}

			return true;
		}

		public override string ToString()
		{
			return $"{Token} {Name}";
		}
	}
}
