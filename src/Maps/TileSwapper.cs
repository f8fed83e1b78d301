using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaFen.Maps
{
    /// <summary>
    /// Provides a memory to swap tiles out from one location to another until some condition becomes met (similar to dissolve/transitional functions in sceen objects)
    /// </summary>
    public class TileSwapper
    {
        /// <summary>
        /// 166666 ticks is about 16.67 ms, which gives about 60 swap steps per second of game time.
        /// </summary>
        private static readonly TimeSpan tickRate = TimeSpan.FromTicks(166666);
        
        /// <summary>
        /// Gets if this tile swapper is an immediate action (ignores timings)
        /// </summary>
        public bool IsImmediate { get; private set; }
        
        /// <summary>
        /// Gets or sets the associated <see cref="MapInstance"/> to swap tiles within
        /// </summary>
        public MapInstance Map;

        /// <summary>
        /// Gets or sets the source map layers being swapped from
        /// </summary>
        public List<MapLayer> FromLayers;
        
        /// <summary>
        /// Gets or sets the destination map layers being swapped to
        /// </summary>
        public List<MapLayer> ToLayers;
        
        /// <summary>
        /// Gets or sets the enumerator used to proceed to the next tile to swap
        /// </summary>
        public IEnumerator<Franca.Point> Sequence;

        private TimeSpan lastTime;
        private TimeSpan timeAccum;

        /// <summary>
        /// Creates a new swapper
        /// </summary>
        /// <param name="map">The map being swapped</param>
        /// <param name="fromLayers">The layers to swap from</param>
        /// <param name="toLayers">The layers to swap to</param>
        /// <param name="sequence">The enumerator of positions to advance swapping</param>
        /// <param name="isImmediate">If this swapper is to be done immediately</param>
        public TileSwapper(MapInstance map, List<MapLayer> fromLayers, List<MapLayer> toLayers, IEnumerator<Franca.Point> sequence, bool isImmediate)
        {
            this.Map = map;
            this.FromLayers = fromLayers;
            this.ToLayers = toLayers;
            this.Sequence = sequence;
            this.IsImmediate = isImmediate;
        }

        /// <summary>
        /// Begins or resumes doing the swap action, returning <c>true</c> when the operation is not complete
        /// </summary>
        /// <returns></returns>
        public bool Swap()
        {
            // Invalid
            if (this.Map == null || this.FromLayers == null || this.ToLayers == null || this.Sequence == null)
            {
                return false;
            }

            // Not ran
            if (lastTime == TimeSpan.Zero)
            {
                // A zero last time means this has not run yet; starting from now stops the first
                // call from counting all game time so far.
                lastTime = Time.Game;
            }

            var now = Time.Game;
            var deltaTime = now - lastTime;
            timeAccum += deltaTime;
            lastTime = now;
            
            // After a long frame, several steps are run to catch up; for example a 50 ms gap runs
            // 3 steps and keeps about 0 ms over.
            while (timeAccum >= tickRate)
            {
                timeAccum -= tickRate;
                
                if (!Tick())
                {
                    // Returning false means the sequence has ended; the caller should drop the
                    // swapper at that point.
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Attempts to invoke the swap/sequence immediately
        /// </summary>
        public void RunUntilCompletion()
        {
            // Ignores the tick rate and pauses, running until the sequence is used up; a sequence
            // that never ends loops forever.
            while (true)
            {
                if (!this.Tick())
                {
                    break;
                }
            }
        }
        
        private bool Tick()
        {
            // Proceed until termination
            while (true)
            {
                // Exit of sequence available
                if (!this.Sequence.MoveNext())
                {
                    return false;
                }

                var instruction = this.Sequence.Current;
                
                // -1, -1 is a sentinel value for no swapping this frame, proceed
                if (instruction.X < 0 || instruction.Y < 0)
                {
                    // Any negative coordinate ends this step, so a sequence spreads work over time
                    // by yielding (-1, -1) between batches of positions.
                    break;
                }
                
                // Swap the tile to all layers found by the swapper
                int swapperLayers = Math.Min(this.FromLayers.Count, this.ToLayers.Count);
                for (int i = 0; i < swapperLayers; i++)
                {
                    var fromLayer = this.FromLayers[i];
                    var toLayer = this.ToLayers[i];
                    
                    // Both layers must have this location
                    if (fromLayer.Area.Contains(instruction) && toLayer.Area.Contains(instruction))
                    {
                        // Copy from one layer to another
                        this.Map.GetTile(instruction.X, instruction.Y, fromLayer.Name, out var tileset, out var tileOffset);
                        this.Map.SetTile(instruction.X, instruction.Y, toLayer.Name, tileset, tileOffset);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a tile swapper from a map and source layers where <c>{layerPrefix}{key}</c> corresponds with <c>{destinationPrefix}{key}</c> for each layer <c>{key}</c><br />where:
        /// <list type="bullet">
        /// <item>
        /// <term><c>{layerPrefix}</c></term>
        /// <description>The prefix for the layer to swap tile data from</description>
        /// </item>
        /// <item>
        /// <term><c>{destinationPrefix}</c></term>
        /// <description>The prefix for the destination layer to swap tile data to</description>
        /// </item>
        /// <item>
        /// <term><c>{key}</c></term>
        /// <description>The suffix after the prefix which matches between source and destination layers to indicate swapping of data between them</description>
        /// </item>
        /// </list>
        /// </summary>
        /// <param name="map"></param>
        /// <param name="sourcePrefix"></param>
        /// <param name="destPrefix"></param>
        /// <param name="sequence"></param>
        /// <param name="isImmediate"></param>
        /// <returns></returns>
        public static TileSwapper FromPrefixedLayerNames(MapInstance map, string sourcePrefix, string destPrefix, IEnumerator<Franca.Point> sequence, bool isImmediate)
        {
            var rawSrcLayers = new List<KeyValuePair<string, MapLayer>>();
            var rawDstLayers = new List<KeyValuePair<string, MapLayer>>();
            
            var srcLayers = new List<MapLayer>();
            var dstLayers = new List<MapLayer>();

            foreach (var layer in map.Layers)
            {
                // Find layers with the source prefix and state
                if (layer.Name.StartsWith(sourcePrefix, StringComparison.OrdinalIgnoreCase) && layer.Name.Length > sourcePrefix.Length)
                {
                    var layerKey = layer.Name.Substring(sourcePrefix.Length);
                    // A key that is only whitespace is dropped, so it cannot pair up with other
                    // blank-key layers.
                    if (!layerKey.IsEmpty(true))
                    {
                        rawSrcLayers.Add(new KeyValuePair<string, MapLayer>(layerKey, layer));
                    }
                }
            }
            
            foreach (var layer in map.Layers)
            {
                // Find layers with the destination prefix and state
                if (layer.Name.StartsWith(destPrefix, StringComparison.OrdinalIgnoreCase) && layer.Name.Length > destPrefix.Length)
                {
                    var layerKey = layer.Name.Substring(destPrefix.Length);
                    if (!layerKey.IsEmpty(true))
                    {
                        rawDstLayers.Add(new KeyValuePair<string, MapLayer>(layerKey, layer));
                    }
                }
            }
            
            // Now we determine which source and destination layers line up based on their prefix
            foreach (var rawSrc in rawSrcLayers)
            {
                // Each matching key pair is added, so a key that occurs twice on either side gives
                // more than one pairing; the two lists stay the same length because they are
                // filled together.
                foreach (var rawDst in rawDstLayers)
                {
                    if (Franca.StringHelper.CaseInsensitiveComparer.Equals(rawSrc.Key, rawDst.Key))
                    {
                        srcLayers.Add(rawSrc.Value);
                        dstLayers.Add(rawDst.Value);
                    }
                }
            }

            return new TileSwapper(map, srcLayers, dstLayers, sequence, isImmediate);
        }
    }
}
