// Stand-in for the Franca engine's animated GIF textures: Franca.Gif's TextureGif, TextureGifInstance and GifState (decoded with StbImageSharp).
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;

namespace Franca.Gif
{
    public enum GifState
    {
        Stopped,
        Playing,
    }

    /// <summary>
    /// The frames of an animated GIF, each a texture, with how long each shows.
    /// </summary>
    public class TextureGif
    {
        private readonly List<Texture> frames = new List<Texture>();
        private readonly List<TimeSpan> delays = new List<TimeSpan>();

        public TextureGif(BinaryData data, bool autoLoseContext, bool mipMaps, bool premultiply)
        {
            using (var stream = new MemoryStream(((IBinaryDataDotNet)data).Data))
            {
                foreach (var frame in ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha))
                {
                    // The decoder reuses its frame buffer, so each frame is copied.
                    var rgba = (byte[])frame.Data.Clone();
                    if (premultiply)
                    {
                        for (int i = 0; i < rgba.Length; i += 4)
                        {
                            rgba[i] = (byte)(rgba[i] * rgba[i + 3] / 255);
                            rgba[i + 1] = (byte)(rgba[i + 1] * rgba[i + 3] / 255);
                            rgba[i + 2] = (byte)(rgba[i + 2] * rgba[i + 3] / 255);
                        }
                    }
                    this.frames.Add(new Texture(new CanvasPixelData(frame.Width, frame.Height, rgba), mipMaps, false));
                    // A frame without a delay shows for a tenth of a second, as browsers do.
                    this.delays.Add(TimeSpan.FromMilliseconds(frame.DelayInMs > 0 ? frame.DelayInMs : 100));
                }
            }
            if (this.frames.Count == 0)
                throw new InvalidDataException("The GIF has no frames");
        }

        /// <summary>A player of the animation that reads the time from the clock.</summary>
        public TextureGifInstance CreateInstance(Func<TimeSpan> clock)
        {
            return new TextureGifInstance(this, clock);
        }

        /// <summary>The frame showing at the time since the start, the animation looping.</summary>
        internal Texture FrameAt(TimeSpan time)
        {
            long total = 0;
            foreach (var delay in this.delays)
                total += delay.Ticks;
            long t = time.Ticks % total;
            for (int i = 0; i < this.frames.Count; i++)
            {
                t -= this.delays[i].Ticks;
                if (t < 0)
                    return this.frames[i];
            }
            return this.frames[this.frames.Count - 1];
        }
    }

    /// <summary>One playing of a <see cref="TextureGif"/>, timed by its clock.</summary>
    public class TextureGifInstance
    {
        private readonly TextureGif gif;
        private readonly Func<TimeSpan> clock;
        private TimeSpan start;

        public TextureGifInstance(TextureGif gif, Func<TimeSpan> clock)
        {
            this.gif = gif;
            this.clock = clock;
            this.Texture = gif.FrameAt(TimeSpan.Zero);
        }

        public GifState State { get; private set; }

        /// <summary>The frame to show.</summary>
        public Texture Texture { get; private set; }

        /// <summary>Starts the animation from its first frame.</summary>
        public void Play()
        {
            this.State = GifState.Playing;
            this.start = this.clock();
        }

        /// <summary>Reads the clock and moves to the frame showing now.</summary>
        public void Update()
        {
            if (this.State == GifState.Playing)
                this.Texture = this.gif.FrameAt(this.clock() - this.start);
        }
    }
}
