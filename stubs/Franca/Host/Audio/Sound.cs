// Stand-in for the Franca engine's Sound and Music assets (written from their callers): nothing is heard.
using System;

namespace Franca.Audio
{
    /// <summary>
    /// A sound effect read from an Ogg file; each Play starts a new instance in its manager.
    /// </summary>
    public class Sound : IAsset
    {
        private AudioManager manager;

        public bool Loaded { get; private set; }

        public TimeSpan Duration { get; private set; }

        public event AssetLoadedHandler OnLoad;

        /// <summary>
        /// The first argument is the AudioManager the sound plays in.
        /// </summary>
        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            this.manager = (AudioManager)args[0];
            this.Duration = OggFile.GetDuration(file);
            this.Loaded = true;
        }

        public void FinalizeContent()
        {
            this.OnLoad?.Invoke(this);
            this.OnLoad = null;
        }

        public ISoundInstance Play(double volume, double pitch = 1, double pan = 0, bool loop = false)
        {
            return new SoundInstance(this.manager, this.Duration, volume, loop);
        }
    }

    /// <summary>
    /// A music track read from an Ogg file. It is its own single instance: Play restarts it.
    /// </summary>
    public class Music : AudioPlayback, IAsset
    {
        private double lastVolume = 1;
        private bool lastLoop;

        public string Name { get; private set; }

        public bool Loaded { get; private set; }

        public event AssetLoadedHandler OnLoad;

        /// <summary>
        /// The first argument is the AudioManager the music plays in.
        /// </summary>
        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            this.Name = name;
            this.SetSource((AudioManager)args[0], OggFile.GetDuration(file));
            this.Loaded = true;
        }

        public void FinalizeContent()
        {
            this.OnLoad?.Invoke(this);
            this.OnLoad = null;
        }

        public void Play(double volume, bool loop)
        {
            this.lastVolume = volume;
            this.lastLoop = loop;
            this.Start(volume, loop);
        }

        /// <summary>
        /// Plays again from the start with the volume and looping of the last Play.
        /// </summary>
        public void Play()
        {
            this.Start(this.lastVolume, this.lastLoop);
        }
    }
}
