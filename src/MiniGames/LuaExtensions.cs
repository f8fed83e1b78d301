/*
 * Compiles and runs a named Lua chunk, reporting success or failure as a bool.
 */
using KeraLua;

namespace RalsaFen.MiniGames
{
    public static class LuaExtensions
    {
        public static bool DoString(this Lua lua, string name, string source)
        {
            if (lua.LoadString(source, name) != LuaStatus.OK)
            {
                return false;
            }
            // -1 keeps every returned value on the stack; on failure the error message stays there
            // instead.
            if (lua.PCall(0, -1, 0) != LuaStatus.OK)
            {
                return false;
            }
            return true;
        }
    }
}
