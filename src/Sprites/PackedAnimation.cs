/*
 * Reads sprite animations from JSON into lists of frames, each with a region, offset, duration and
 * base size. AnimationsFromString parses an "animations" array and deserializes each entry into an
 * Animation keyed case-insensitively by name. Names beginning "event:" are also collected into a
 * separate list. Deserialize reads the image, then the name, then the frames, because frame
 * regions are cut from Image. Errors are wrapped in AnimationDataException, and frame indexing
 * wraps around the frame count.
 */
using System;
using System.Collections.Generic;
using Franca;

namespace RalsaFen.Sprites
{
    /// <summary>Basic exception type thrown by analysis of animation data.</summary>
    public class AnimationDataException : Exception
    {
        public AnimationDataException()
        {
        }

        public AnimationDataException(string message) : base(message)
        {
        }

        public AnimationDataException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>Drawing offset of a single animation frame.</summary>
    public struct FrameOffset
    {
        public readonly int X;
        public readonly int Y;

        public FrameOffset(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>Tuple-like struct for animation frames.</summary>
    public struct Frame<T>
    {
        public Frame(T region, FrameOffset offset, TimeSpan duration, int baseWidth, int baseHeight)
        {
            Region = region;
            Offset = offset;
            Duration = duration;
            BaseWidth = baseWidth;
            BaseHeight = baseHeight;
        }

        public readonly T Region;
        public readonly FrameOffset Offset;
        public readonly TimeSpan Duration;
        public readonly int BaseWidth;
        public readonly int BaseHeight;
    }

    /// <summary><see cref="PackedAnimation"/> and <see cref="PackedAnimation{TImage,TRegion}"/> read the aspects of animations from input JSON.</summary>
    /// <seealso cref="AnimationAtlas"/>
    /// <seealso cref="Animation"/>
    /// <seealso cref="PackedAnimation{TImage,TRegion}"/>
    public abstract class PackedAnimation
    {
        public string Name { get; protected set; }

        public static JVal FromString(string json)
        {
            return JVal.Parse(json);
        }
        
        public static Dictionary<string, Animation> AnimationsFromString(SubTexture texture, string data, out List<Animation> events)
        {
            // With case-insensitive keys, two names differing only in case collide and the later
            // one wins in the dictionary, though the events list keeps both if they start with
            // "event:".
            var animations = new Dictionary<string, Animation>(StringHelper.CaseInsensitiveComparer);
            JVal json = FromString(data);
            events = new List<Animation>();
            // A missing "animations" key throws before the try, so this message is not wrapped
            // again.
            if (!json.TryGetValue("animations", out var anims))
                throw new AnimationDataException($"Error deserializing animations: animations section not found.");
            try
            {
                for (int i = 0; i < anims.Count; i++)
                {
                    JVal jsonAnim = anims[i];
                    var animation = new Animation(texture);
                    animation.Deserialize(jsonAnim);
                    animations[animation.Name] = animation;
                    if (animation.Name.StartsWith("event:"))
                    {
                        events.Add(animation);
                    }
                }
            } 
            catch (Exception animsEx)
            {
                // Any failure, including an AnimationDataException from a single animation, is
                // wrapped once more so the message gains this prefix and the original stays as the
                // inner exception.
                throw new AnimationDataException($"Error deserializing animations: {animsEx.Message}", animsEx);
            }
            return animations;
        }

        public abstract void Deserialize(JVal json);
    }

    /// <summary>Base class defining a packed animation. Considered a "complete" packed animation as it defines an associated image.</summary>
    public abstract class PackedAnimation<TImage, TRegion> : PackedAnimation
    {
        private List<Frame<TRegion>> frames;
        private TImage image;

        protected abstract TImage LoadImage(string path);

        protected abstract TRegion LoadRegion(TImage image, int x, int y, int width, int height, int frameIndex);

        /// <summary>
        /// A negative value marks the total as not yet computed; Duration fills it in on first
        /// read.
        /// </summary>
        private TimeSpan duration = TimeSpan.FromTicks(-1);

        public PackedAnimation()
        {
            frames = new List<Frame<TRegion>>();
        }

        public override void Deserialize(JVal json)
        {
            if (json.IsNull)
                throw new ArgumentNullException(nameof(json), GetType().Name + " json was null");

            // Image must be set before FramesFromJson, which passes it to LoadRegion for every
            // frame.
            ImageFromJson(json);
            NameFromJson(json);
            FramesFromJson(json);
        }

        protected virtual void ImageFromJson(JVal json)
        {
            if (!json.TryGetValue("image", out var imagePath))
                throw new AnimationDataException(
                    $"Error deserializing {this.GetType().Name} frames: {"image path not found."}");

            if (!imagePath.IsString)
                throw new AnimationDataException(
                    $"Error deserializing {GetType().Name} frames: {"image path was not a string value."}");

            Image = LoadImage((string)imagePath);
        }

        protected virtual void NameFromJson(JVal json)
        {
            if (!json.TryGetValue("name", out var name))
                throw new AnimationDataException(
                    $"Error deserializing {this.GetType().Name} frames: {"name not found."}");

            if (!name.IsString)
                throw new AnimationDataException(
                    $"Error deserializing {GetType().Name} frames: {"name was not a string value."}");

            Name = (string)name; 
        }

        protected virtual void FramesFromJson(JVal json)
        {
            // Base size defaults to 16 by 16 when baseWidth or baseHeight is absent or null.
            int width = (int) json.Get("baseWidth").NullCoalesce(16);
            int height = (int) json.Get("baseHeight").NullCoalesce(16);

            if (!json.TryGetValue("frames", out var array) || !array.IsArray)
                throw new AnimationDataException(
                    $"Error deserializing {this.GetType().Name} frames: {"frames section not found or not an array."}");

            // Declared outside the try so the catch can report which frame index failed.
            int i = 0;
            try
            {
                for (; i < array.Count; i++)
                {
                    JVal jsonFrame = array[i];
                    // A missing or non-numeric "index" leaves the frame index at 0.
                    int frameIndex = 0;
                    if (jsonFrame.ContainsKey("index"))
                    {
                        if (jsonFrame["index"].IsNumber)
                            frameIndex = jsonFrame["index"];
                    }
                    TRegion region;
                    Frame<TRegion> frame;
                    // There are two frame layouts. A "source" entry gives only x and y; the region
                    // takes the base width and height and the offset is zero. Otherwise
                    // "rectangle" gives the full region, "offset" gives the draw offset, and the
                    // frame carries its own baseWidth and baseHeight.
                    if (jsonFrame.ContainsKey("source"))
                    {
                        var jsonRect = jsonFrame["source"];
                        region = LoadRegion(Image, (int)jsonRect["x"], (int)jsonRect["y"], width, height, frameIndex);
                        var duration = TimeSpan.FromSeconds((double)jsonFrame["duration"]);
                        frame = new Frame<TRegion>(region, default(FrameOffset), duration, width, height);
                    }
                    else
                    {
                        var rect = jsonFrame["rectangle"];
                        region = LoadRegion(Image, (int) rect["x"], (int) rect["y"], (int) rect["width"], (int) rect["height"], frameIndex);
                        var jsonOffset = jsonFrame["offset"];
                        var offset = new FrameOffset((int) jsonOffset["x"], (int) jsonOffset["y"]);
                        var duration = TimeSpan.FromSeconds((double) jsonFrame["duration"]);
                        frame = new Frame<TRegion>(region, offset, duration, (int) jsonFrame["baseWidth"], (int) jsonFrame["baseHeight"]);
                    }
                    frames.Add(frame);
                }
            }
            catch (Exception ex)
            {
               // Falls back to "??" when the animation name is missing or not a string, so
               // building the message cannot itself fail on the name.
               string name = "??";
                if (json.ContainsKey("name"))
                {
                    var jsonName = json["name"];
                    if (jsonName.IsString)
                        name = jsonName;
                }

               throw new AnimationDataException($"Error deserializing {GetType().Name} frame info for frame {i.ToStringInvariant()} in animation {name}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Maps any integer into 0..max-1, wrapping negatives from the end: Wrap(-1, 5) has rem -1
        /// and returns (-1 + 5) % 5 = 4; Wrap(7, 5) returns 2; a zero max returns 0.
        /// </summary>
        private static int Wrap(int value, int max)
        {
            if (max == 0)
                return 0; // avoids DivideByZeroException

            int rem = value % max;

            if (rem >= 0) 
                return rem;
            else 
                return (rem + max) % max;
        }

        public TImage Image { get => image; set => image = value; }

        /// <summary>
        /// Indices wrap, so this[FrameCount] is frame 0 and this[-1] is the last frame; with no
        /// frames Wrap gives 0 and the list lookup still fails.
        /// </summary>
        public Frame<TRegion> this[int index] => frames[Wrap(index, frames.Count)];

        public int FrameCount => frames.Count;

        public TimeSpan Duration
        {
            get
            {
                if (duration >= TimeSpan.Zero)
                    return duration;

                // Summed once and cached, so later changes to the frame list are not reflected in
                // the returned total.
                duration = TimeSpan.Zero;

                for (int i = 0; i < frames.Count; i++)
                {
                    duration += frames[i].Duration;
                }

                return duration;
            }
        }
    }
}
