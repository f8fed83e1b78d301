// Stand-in for the Franca engine's AudioManager (written from its callers): nothing is heard.
using System;
using System.Collections.Generic;

namespace Franca.Audio
{
    public interface ISoundInstance
    {
        AudioState State { get; }

        bool Loops { get; }

        void Stop();
    }

    public interface IStreamedSound : IDisposable
    {
        AudioState State { get; }

        TimeSpan Duration { get; }

        void Play();

        void Stop();
    }

    /// <summary>
    /// A group of sounds with one volume, at most maxInstances playing at once: a new one stops
    /// the oldest.
    /// </summary>
    public class AudioManager
    {
        private readonly int maxInstances;
        private readonly List<AudioPlayback> playing = new List<AudioPlayback>();

        public AudioManager(IAudioContext context, int maxInstances)
        {
            this.maxInstances = maxInstances;
            (context as AudioContext)?.Add(this);
        }

        public double Volume { get; set; } = 1;

        /// <summary>
        /// Adds the sounds playing or paused now to the list.
        /// </summary>
        public void GetInstances(List<ISoundInstance> instances)
        {
            foreach (var instance in this.playing)
            {
                if (instance.State != AudioState.Stopped)
                    instances.Add(instance);
            }
        }

        public void StopAllInstances()
        {
            foreach (var instance in this.playing.ToArray())
                instance.Stop();
            this.playing.Clear();
        }

        /// <summary>
        /// A sound read from a file when played, such as a voice line. The file must exist.
        /// </summary>
        public IStreamedSound LoadStreamed(string file)
        {
            return new StreamedSound(this, OggFile.GetDuration(file));
        }

        internal void Start(AudioPlayback instance)
        {
            this.playing.Remove(instance);
            while (this.playing.Count >= this.maxInstances)
            {
                this.playing[0].Stop();
                this.playing.RemoveAt(0);
            }
            this.playing.Add(instance);
        }

        internal void Update(TimeSpan elapsed)
        {
            foreach (var instance in this.playing.ToArray())
                instance.Advance(elapsed);
            this.playing.RemoveAll(i => i.State == AudioState.Stopped);
        }
    }

    /// <summary>
    /// The state a playing sound keeps: playing, paused or stopped, its position, whether it
    /// loops and where to. A sound that does not loop stops at its end.
    /// </summary>
    public abstract class AudioPlayback : ISoundInstance
    {
        private AudioManager manager;

        public AudioState State { get; private set; }

        public bool Loops { get; private set; }

        public TimeSpan Duration { get; private set; }

        public double Volume { get; set; } = 1;

        public TimeSpan LoopTo { get; set; }

        private TimeSpan position;

        /// <summary>
        /// Sets the manager the sound plays in and its length.
        /// </summary>
        protected void SetSource(AudioManager manager, TimeSpan duration)
        {
            this.manager = manager;
            this.Duration = duration;
        }

        protected void Start(double volume, bool loop)
        {
            this.Volume = volume;
            this.Loops = loop;
            this.position = TimeSpan.Zero;
            this.State = AudioState.Playing;
            this.manager.Start(this);
        }

        public void Pause()
        {
            if (this.State == AudioState.Playing)
                this.State = AudioState.Paused;
        }

        public void Resume()
        {
            if (this.State == AudioState.Paused)
                this.State = AudioState.Playing;
        }

        public void Stop()
        {
            this.State = AudioState.Stopped;
            this.position = TimeSpan.Zero;
        }

        internal void Advance(TimeSpan elapsed)
        {
            if (this.State != AudioState.Playing)
                return;
            this.position += elapsed;
            if (this.position < this.Duration)
                return;
            if (!this.Loops)
                this.Stop();
            else
                this.position = this.LoopTo;
        }
    }

    internal class SoundInstance : AudioPlayback
    {
        public SoundInstance(AudioManager manager, TimeSpan duration, double volume, bool loop)
        {
            this.SetSource(manager, duration);
            this.Start(volume, loop);
        }
    }

    internal class StreamedSound : AudioPlayback, IStreamedSound
    {
        public StreamedSound(AudioManager manager, TimeSpan duration)
        {
            this.SetSource(manager, duration);
        }

        public void Play()
        {
            this.Start(1, false);
        }

        public void Dispose()
        {
            this.Stop();
        }
    }
}
