/*
 * Holds a single GameState object pinned in memory from Initialize until Free, exposed through
 * State for other code to update. Initialize throws if called twice; Free does nothing when no
 * state is allocated and lets Initialize run again.
 */
using System;
using System.Runtime.InteropServices;

namespace RalsaFen
{
    public static class SpeedrunHelper
    {
        // Constructed as an ascii string in hex
        private const ulong uniqueTag = 0x0065_7461_7453_474B;

        /// <summary>
        /// gameID 2 shifted left by 56 puts 0x02 in the top byte; the top byte of uniqueTag is
        /// 0x00, so the OR leaves its other seven bytes unchanged.
        /// </summary>
        private const byte gameID = 0x002;

        // The game ID goes into the highest byte of the tag
        private const ulong tag = uniqueTag | ((ulong)gameID << 56);

        private static GameState state;
        private static GCHandle handle;

        public static void Initialize()
        {
            if (state != null)
                throw new InvalidOperationException("Can't initialize SpeedrunHelper: was already initialized (state was not null)");
            state = new GameState(tag);
            // take a gc hold
            handle = GCHandle.Alloc(state, GCHandleType.Pinned);
        }

        public static void Free()
        {
            if (state != null)
            {
                handle.Free();
                state = null;
            }
        }

        public static GameState State => state;


        /// <summary>
        /// Sequential layout keeps the fields in declared order, the 8-byte Tag first and then
        /// three ints; the constructor starts CurrentLevel at -1 and the other two at 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class GameState
        {
            public ulong Tag;
            public int GameStarted;
            public int CurrentLevel;
            public int Cutscene;

            public GameState(ulong tag)
            {
                Tag = tag;
                GameStarted = 0;
                CurrentLevel = -1;
                Cutscene = 0;
            }
        }
    }
}
