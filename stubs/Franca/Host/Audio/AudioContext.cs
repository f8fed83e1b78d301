// Stand-in for the Franca engine's audio context (written from its callers): nothing is heard.
using System;
using System.Collections.Generic;

namespace Franca.Audio
{
    public enum AudioState
    {
        Stopped,
        Playing,
        Paused,
    }

    public interface IAudioContext
    {
        double MasterVolume { get; set; }
    }

    /// <summary>
    /// The audio device. It keeps the master volume and moves every manager's playing sounds on
    /// by each frame's time.
    /// </summary>
    public class AudioContext : IAudioContext
    {
        private readonly List<AudioManager> managers = new List<AudioManager>();

        public double MasterVolume { get; set; } = 1;

        internal void Add(AudioManager manager)
        {
            this.managers.Add(manager);
        }

        internal void Update(TimeSpan elapsed)
        {
            foreach (var manager in this.managers)
                manager.Update(elapsed);
        }
    }
}
