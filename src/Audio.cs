/*
 * Wraps three audio managers, one each for music, sound effects and voice-over, behind static
 * members the rest of the game calls. Init must run before any volume setter, because each setter
 * writes straight into the context or a manager. Music is kept as a stack: PlayMusic replaces it,
 * PushMusic pauses the top track and starts a new one, and PopMusic stops the top and resumes the
 * one beneath. Update is meant to run every frame: it ducks music while a voice line plays, starts
 * a queued line once the duck is far enough along, and fades music back afterwards.
 */
using Franca;
using Franca.Audio;
using System;
using System.Collections.Generic;

namespace RalsaFen
{
	public static class Audio
	{
		/// <summary>
		/// Stack entry pairing a track with the loop flag it was started with and the tag that
		/// PopMusicTo compares; equality covers all three fields.
		/// </summary>
		public readonly struct MusInfo : IEquatable<MusInfo> {
			public readonly Music Music;
			public readonly bool Loop;
			public readonly MusicTag Tag;

			public MusInfo(Music music, bool loop, MusicTag tag) 
			{
				Music = music;
				Loop = loop;
				Tag = tag;
			}

			public override bool Equals(object obj)
			{
				if (obj is MusInfo mus)
				{
					return EqualityComparer<Music>.Default.Equals(Music, mus.Music)
						&& Loop == mus.Loop
						&& Tag == mus.Tag;
				}

				return false;
			}

			public bool Equals(MusInfo other)
			{
				return EqualityComparer<Music>.Default.Equals(Music, other.Music)
					&& Loop == other.Loop
					&& Tag == other.Tag;
			}

			public override int GetHashCode()
			{
				var hashCode = 1066321194;
				hashCode = hashCode * -1521134295 + EqualityComparer<Music>.Default.GetHashCode(Music);
				hashCode = hashCode * -1521134295 + Loop.GetHashCode();
				hashCode = hashCode * -1521134295 + Tag.GetHashCode();
				return hashCode;
			}

			public static bool operator ==(MusInfo left, MusInfo right)
			{
				return left.Equals(right);
			}

			public static bool operator !=(MusInfo left, MusInfo right)
			{
				return !(left == right);
			}
		}

		public const double DefaultSfxVolume = 0.5;
		public const double DefaultMusicVolume = 0.5;
		public const double DefaultVoiceVolume = 0.5;
		/// <summary>
		/// Volume passed to Music.Play whenever PlayMusic or PushMusic starts a track.
		/// </summary>
		public const double DefaultMusicScalar = 0.9;
		public const double DefaultSoundScalar = 0.375;
		public const double MaxSfxVolume = 2.0;

		public static IAudioContext Context { get; set; } = null;
		public static AudioManager Music { get; set; } = null;
		public static AudioManager Effects { get; set; } = null;
		public static AudioManager VoiceOver { get; set; } = null;

		private static List<MusInfo> musicStack = new();
		/// <summary>
		/// Voice line loaded by PlayVoiceOver; it is held before it starts so Update can start it
		/// and later stop and dispose it.
		/// </summary>
		private static IStreamedSound currentVoice = null;
		// <summary>
		// Scalar that gets multiplied against the volume.
		// Used for fading music when voice begins to play.
		// </summary>
		private static double musicScalar = 1;
		/// <summary>
		/// Duck progress, from 0 (fully ducked) to 1 (no duck); Update moves it and maps it onto
		/// musicScalar.
		/// </summary>
		private static double musicAlpha = 1;
		/// <summary>
		/// Set when a voice line is loaded but not yet playing; Update calls Play once musicAlpha
		/// has dropped to musicVoiceStartAlpha.
		/// </summary>
		private static bool startVoice = false;
		/// <summary>
		/// musicScalar at full duck: with music volume 0.5 the output falls from 0.25 to (0.5 *
		/// 0.65)^2, about 0.106.
		/// </summary>
		private const double musicDucked = 0.65;
		private const double musicVoiceStartAlpha = 0.2;
		/// <summary>
		/// When set, Update fades music back at 1 per second instead of 0.2 per second, and clears
		/// the flag once full volume is reached.
		/// </summary>
		private static bool musicFastFadeIn = false;
		private static List<ISoundInstance> sfxInstances = null;
		private static Random random = null;

		static Audio()
		{
			// The default master volume depends on the platform check: 1 when it is true, 0.7
			// otherwise.
			DefaultMasterVolume = GamePlatform.IsSteamDeck ? 1 : 0.7;
			masterVolume = DefaultMasterVolume;
		}

		public static double DefaultMasterVolume { get; private set; }
		private static double masterVolume;
		private static double sfxVolume = DefaultSfxVolume;
		private static double musicVolume = DefaultMusicVolume;
		private static double voiceVolume = DefaultVoiceVolume;

		public static int MusicCount => musicStack.Count;
		public static Random Random => random ??= new RNG();

		/// <summary>
		/// Each volume setter stores the slider value and sends its square to the backend, so 0.7
		/// becomes 0.49 and halving the slider quarters the output.
		/// </summary>
		public static double MasterVolume {
			get => masterVolume;
			set {
				masterVolume = value;
				Context.MasterVolume = value * value;
			}
		}

		public static double SfxVolume {
			get => sfxVolume;
			set {
				sfxVolume = value;
				Effects.Volume = value * value;
			}
		}

		public static double MusicVolume {
			get => musicVolume;
			set {
				musicVolume = value;
				// Music also folds in the current duck scalar before squaring; Update calls this
				// setter every frame so duck changes take effect.
				Music.Volume = Math.Pow(value * musicScalar, 2.0);
			}
		}

		public static double VoiceVolume {
			get => voiceVolume;
			set {
				voiceVolume = value;
				VoiceOver.Volume = value * value;
			}
		}

		public static bool SfxDisabled { get; set; } = false;
		/// <summary>
		/// Also true while a loaded line waits to start, so ducking begins before the line is
		/// audible.
		/// </summary>
		public static bool IsVoicePlaying => 
			(currentVoice != null && currentVoice.State == AudioState.Playing)
			|| (startVoice && currentVoice != null);

		/// <summary>
		/// After creating the managers, this pushes the stored volumes, which start at the
		/// defaults, through the setters; calling a setter earlier would hit a null manager.
		/// </summary>
		public static void Init(IAudioContext audioContext)
		{
			Context = audioContext;
			Music = new AudioManager(audioContext, 32);
			Effects = new AudioManager(audioContext, 32);
			VoiceOver = new AudioManager(audioContext, 32);

			MasterVolume = masterVolume;
			SfxVolume = sfxVolume;
			MusicVolume = musicVolume;
			VoiceVolume = voiceVolume;
		}

		/// <summary>
		/// Unlike PeekMusic, this discards stopped tracks from the top of the stack, so a finished
		/// non-looping track is forgotten; it returns default once the stack is empty.
		/// </summary>
		private static MusInfo currentMusic {
			get {
				var mus = PeekMusic();
				while (mus.Music != null && mus.Music.State == AudioState.Stopped)
				{
					musicStack.RemoveAt(musicStack.Count - 1);
					mus = PeekMusic();
				}
				if (musicStack.Count == 0) return default;
				return mus;
			}
		}

		public static void Update()
		{
			if (IsVoicePlaying)
			{
				// At 4 per second, alpha falls from 1 to the 0.2 start threshold in 0.2 s, so the
				// voice line starts once music is mostly ducked.
				musicAlpha = Calc.Clamp(musicAlpha - (Time.RealElapsed.TotalSeconds * 4.0), 0.0, 1.0);
				musicScalar = Calc.Lerp(musicDucked, 1.0, musicAlpha);
				if (startVoice && musicAlpha <= musicVoiceStartAlpha)
				{
					currentVoice.Play();
					startVoice = false;
				}
			}
			else
			{
				// The line has stopped playing, so it is stopped and disposed here.
				if (currentVoice != null) StopVoiceOver();
				
				if (musicFastFadeIn)
				{
					musicAlpha = Calc.Clamp(musicAlpha + (Time.RealElapsed.TotalSeconds * 1.0), 0.0, 1.0);
					if (musicAlpha >= 1) musicFastFadeIn = false;
				}
				else
				{
					// Normal recovery takes 5 s from full duck to full volume.
					musicAlpha = Calc.Clamp(musicAlpha + (Time.RealElapsed.TotalSeconds / 5.0), 0.0, 1.0);
				}
				musicScalar = Calc.Lerp(musicDucked, 1.0, musicAlpha);
			}
			MusicVolume = musicVolume;
		}

		public static void FastFadeInMusic()
		{
			musicFastFadeIn = true;
		}

		/// <summary>
		/// Loads the line but does not play it. A zero-length line is disposed and ignored, and a
		/// load error stops all voice instances and leaves nothing queued.
		/// </summary>
		public static void PlayVoiceOver(string voiceFile)
		{
			StopVoiceOver();
			IStreamedSound voice;
			try
			{
				voice = VoiceOver.LoadStreamed(voiceFile);
				if (voice.Duration <= TimeSpan.Zero)
				{
					voice.Dispose();
					voice = null;
				}
				if (voice != null) startVoice = true;
			}
			catch
			{
				VoiceOver.StopAllInstances();
				voice = null;
			}
			currentVoice = voice;
		}

		public static void StopVoiceOver()
		{
			if (currentVoice != null)
			{
				currentVoice.Stop();
				currentVoice.Dispose();
			}
			currentVoice = null;
		}

		/// <summary>
		/// Leaves music alone only when nextMusic is the track playing on top; otherwise it stops
		/// every music instance and empties the stack.
		/// </summary>
		public static void StopAllMusic(Music nextMusic = null)
		{
			var m = currentMusic;
			if (nextMusic != m.Music || m.Music == null || m.Music.State != AudioState.Playing)
			{
				Music.StopAllInstances();
				musicStack.Clear();
			}
		}

		public static void StopAllLoopingSfx()
		{
			// Only looping instances are stopped, so one-shot effects play out.
			sfxInstances ??= new List<ISoundInstance>();
			sfxInstances.Clear();
			Effects.GetInstances(sfxInstances);
			foreach (var inst in sfxInstances)
			{
				if (inst.Loops)
					inst.Stop();
			}
		}

		public static void StopAllSfx()
		{
			Effects.StopAllInstances();
		}

		/// <summary>
		/// A failed lookup becomes null, which the other overload treats as a request to stop the
		/// current music.
		/// </summary>
		public static void PlayMusic(AssetType type, bool loop = true, MusicTag tag = MusicTag.Base)
		{
			Music music;
			try
			{
				music = Assets.Get<Music>(type);
			}
			catch
			{
				music = null;
			}
			PlayMusic(music, loop, tag);
		}

		/// <summary>
		/// Asking for the track already playing with the same loop flag does nothing, whatever the
		/// tag. Otherwise the stack is cleared and the track becomes its only entry; null just
		/// stops whatever was playing.
		/// </summary>
		public static void PlayMusic(Music music, bool loop = true, MusicTag tag = MusicTag.Base)
		{
			var m = currentMusic;
			if (m.Music != null)
			{
				if (m.Music != music)
				{
					Music.StopAllInstances();
					musicStack.Clear();
				}
				else if (m.Music.State != AudioState.Playing || m.Loop != loop)
				{
					Music.StopAllInstances();
					musicStack.Clear();
				}
				else
				{
					return;
				}
			}

			if (music != null)
			{
				Music.StopAllInstances();
				musicStack.Clear();

				musicStack.Add(new MusInfo(music, loop, tag));
				music.Play(DefaultMusicScalar, loop);
			}
		}

		/// <summary>
		/// A failed lookup becomes null, and the push is then skipped.
		/// </summary>
		public static void PushMusic(AssetType type, bool loop, MusicTag tag)
		{
			Music music;
			try
			{
				music = Assets.Get<Music>(type);
			}
			catch
			{
				music = null;
			}
			PushMusic(music, loop, tag);
		}

		/// <summary>
		/// The track underneath is paused rather than stopped, so PopMusic can resume it where it
		/// left off.
		/// </summary>
		public static void PushMusic(Music music, bool loop, MusicTag tag)
		{
			if (music == null) return;
			var m = currentMusic;
			if (m.Music != null)
			{
				m.Music.Pause();
			}
			musicStack.Add(new MusInfo(music, loop, tag));
			// music is not null here; a null track returns early above.
			music.Play(DefaultMusicScalar, loop);
		}

		/// <summary>
		/// Stops and removes the top entry, then resumes the new top; a stopped entry below is
		/// discarded by currentMusic rather than resumed.
		/// </summary>
		public static void PopMusic()
		{
			var m = PeekMusic();
			if (m.Music != null)
			{
				m.Music.Stop();
			}
			if (musicStack.Count > 0)
				musicStack.RemoveAt(musicStack.Count - 1);
			ResumeMusic();
		}

		/// <summary>
		/// Returns the top entry without discarding stopped tracks, or default when the stack is
		/// empty.
		/// </summary>
		public static MusInfo PeekMusic()
		{
			if (musicStack.Count == 0)
				return default;
			else
				return musicStack[musicStack.Count - 1];
		}

		/// <summary>
		/// Pops while the top's tag orders above the given tag, unwinding entries pushed at higher
		/// MusicTag values.
		/// </summary>
		public static void PopMusicTo(MusicTag tag)
		{
			while (musicStack.Count > 0 && PeekMusic().Tag > tag)
				PopMusic();
		}

		public static void PauseMusic()
		{
			var m = currentMusic;
			if (m.Music != null && m.Music.State == AudioState.Playing)
			{
				m.Music.Pause();
			}
		}

		/// <summary>
		/// A paused track resumes where it stopped; any other state restarts it with Play's default
		/// arguments.
		/// </summary>
		public static void ResumeMusic()
		{
			var m = currentMusic;
			if (m.Music != null)
			{
				if (m.Music.State == AudioState.Paused)
				{
					m.Music.Resume();
				}
				else
				{
					m.Music.Play();
				}
			}
		}

		/// <summary>
		/// Index 0 is the bottom of the stack; an out-of-range index gives default.
		/// </summary>
		public static MusInfo GetMusic(int index)
		{
			if (index < 0 || index >= musicStack.Count) return default;
			return musicStack[index];
		}

		public static ISoundInstance PlaySound(AssetType type, double volume = 1, double pitch = 1, bool loop = false)
		{
			Sound sound;
			try
			{
				sound = Assets.Get<Sound>(type);
			}
			catch
			{
				sound = null;
			}
			return PlaySound(sound, volume, pitch, loop);
		}

		/// <summary>
		/// Returns null when effects are disabled or the sound is missing. Volume is scaled by
		/// DefaultSoundScalar and clamped, so 1 plays at 0.375 and 3 is capped at 1.
		/// </summary>
		public static ISoundInstance PlaySound(Sound sound, double volume = 1, double pitch = 1, bool loop = false, double pan = 0)
		{
			if (SfxDisabled) return null;
			return sound?.Play(Calc.Clamp(volume * DefaultSoundScalar, 0, 1), pitch, pan, loop);
		}
	}
}
