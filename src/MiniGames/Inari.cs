using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using KeraLua;

namespace RalsaFen.MiniGames
{
	// # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # //

	/// <summary>
	/// Provides static methods for executing lua scripts.
	/// </summary>
	public static class Inari
	{
		// # // # // # //
		// # Properties and fields

		private static Dictionary<Lua, string> tracebacks = new();

		private static List<KeyValuePair<string, LuaFunction>> libraries = new()
		{
			new("_G", LuaLibFuncs.luaopen_base),
			new("string", LuaLibFuncs.luaopen_string),
			new("table", LuaLibFuncs.luaopen_table),
			new("math", LuaLibFuncs.luaopen_math),
		};

		/// <summary>
		/// Message handler that records the traceback of an error and returns the error message.
		/// </summary>
		public static readonly LuaFunction Traceback = new(traceback);

		// # // # // # // #
		// # Methods

		/// <summary>
		/// Gets the traceback from the last lua error that occurred on the specified state.<br></br>
		/// Returns an empty string if there is no last traceback.
		/// </summary>
		/// <param name="lua">The lua state to get the traceback from.</param>
		/// <returns>The last error's traceback, or an empty string if there is none.</returns>
		public static string GetLastTraceback(Lua lua)
		{
			if (lua is null)
			{
				return "";
			}
			// A state with no recorded error yields an empty string, as does a null state.
			if (!tracebacks.TryGetValue(lua, out string traceback))
			{
				return "";
			}
			return traceback ?? "";
		}

		/// <summary>
		/// Compiles, initializes, and returns a compiled lua script object. Creates a lua state if one is not provided, and makes all needed changes to the state.
		/// </summary>
		/// <param name="source">The lua code to run.</param>
		/// <param name="name">The name of the script in output messages.</param>
		/// <param name="lua">(optional) The lua state to run the script in.</param>
		/// <param name="apis">(optional) A list of apis to include from a previous state. The previous state must have created them originally.</param>
		/// <returns>The compiled lua script, ready to be called.</returns>
		public static InariScript LoadScript(string source, string name, Lua lua = null, List<Api> apis = null)
		{
			if (lua is null)
			{
				// A state created here gets only the base, string, table and math libraries plus
				// the wrappers below, so scripts never see io, os or debug.
				lua = new(false);
				lua.Encoding = Encoding.UTF8;
				foreach (KeyValuePair<string, LuaFunction> library in libraries)
				{
					// With the last argument true, each module is also stored as a global and left
					// on the stack, which is why exactly libraries.Count values are popped
					// afterwards.
					lua.RequireF(library.Key, library.Value, true);
				}
				lua.Pop(libraries.Count);
				// Any string value reaches the shared string metatable. Setting __metatable makes
				// getmetatable return an empty table and makes setmetatable fail on it.
				lua.PushString("-"); LockMetaTable(lua); // lock string's metatable
				lua.PushCFunction(Traceback); lua.SetGlobal("traceback");
				if (!(apis is null))
				{
					foreach (Api api in apis)
					{
						// CreateEnv runs against real globals before any script environment
						// exists. The matching GetEnv text later copies values into each script's
						// table.
						api.CreateEnv(lua);
					}
				}
				// These wrappers go into real globals before the environment table captures error
				// and pcall. The error wrapper records its level in errlevel so the traceback
				// handler can start at the caller's frame, and pcall and xpcall reset it
				// afterwards.
				lua.DoString(@"
function wrapapi(f) 
    return function(...)
        local results = {f(...)}
        if results[1] == false then error(results[2], 2) end
		return select(2, table.unpack(results))
    end
end

errlevel = 0

_error = error
function error(msg, lvl)
	if lvl == nil then lvl = 1 end
	if type(lvl) == ""number"" then
		lvl = lvl + 1
		errlevel = lvl
	end
	_error(msg, lvl)
end

_pcall = pcall
function pcall(f, ...)
	local ret = {_pcall(f, ...)}
	errlevel = 0
	return table.unpack(ret)
end

_xpcall = xpcall
function xpcall(f, msgh, ...)
	local ret = {_xpcall(f, msgh, ...)}
	errlevel = 0
	return table.unpack(ret)
end

scriptIndex = 0
");
				// This clears whatever DoString left, so LoadScriptSource starts from an empty
				// stack.
				lua.Pop(lua.GetTop());
			}

			string internalName = LoadScriptSource(lua, source, name, apis);

			// The returned script refers to the same state as the caller passed in, so several
			// scripts can share one state.
			return new(lua, name, internalName);
		}

		public static bool LockMetaTable(Lua lua)
		{
			// Expects a value on top of the stack. When it has no metatable, only that value is
			// popped and false is returned. Otherwise both the metatable and the value are popped.
			if (!lua.GetMetaTable(-1))
			{
				lua.Pop(1);
				return false;
			}
			lua.NewTable(); lua.SetField(-2, "__metatable");
			lua.Pop(2);
			return true;
		}

		/// <summary>
		/// Calls the given function in the given script, and returns an error message if an error occurs and null otherwise.
		/// <br></br><br></br>
		/// Remember to specify a lua state with an error Handler. If you used LoadScript with no specified lua state, it has one.
		/// </summary>
		public static string Call(Lua lua, string script, string func)
		{
			lua.GetGlobal("traceback");
			lua.GetGlobal(script);
			// The stack now holds traceback, the script's environment table and the looked-up
			// field. A missing function counts as success, so null is returned and nothing is run.
			if (lua.GetField(-1, func) != LuaType.Function)
			{
				lua.Pop(lua.GetTop());
				return null;
			}

			// The message handler index -3 points at the traceback function pushed first. The
			// handler records the trace and returns only the message, so index -1 holds plain
			// error text.
			if (lua.PCall(0, 0, -3) != LuaStatus.OK)
			{
				string result = lua.ToString(-1);
				// Popping to zero clears the handler and environment table too. This assumes Call
				// is entered with an empty stack.
				lua.Pop(lua.GetTop());
				return result;
			}
			lua.Pop(lua.GetTop());
			return null;
		}

		/// <summary>
		/// Returns the type of a global variable in the given script.
		/// </summary>
		public static LuaType GetGlobal(Lua lua, string script, string global)
		{
			lua.GetGlobal(script);
			LuaType tt = lua.GetField(-1, global);
			// This overwrites the script table's slot with the field value. After the pop, the
			// value is left on the stack for the caller to read and pop.
			lua.Copy(-1, -2);
			lua.Pop(1);
			return tt;
		}

		// # // # // # //
		// # Methods (lua)

		private static int traceback(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int top = lua.GetTop(); // should be 1
			string message = null;
			if (top >= 1)
			{
				message = lua.ToString(1);
			}
			lua.GetGlobal("errlevel");
			// errlevel is 0 unless error was called with a numeric level. Adding 1 skips this
			// handler's own frame.
			int level = (int)lua.ToNumber(-1);
			lua.Traceback(lua, message, level + 1);
			// Only the latest trace per state is kept, and the entry is never removed.
			tracebacks[lua] = lua.ToString(-1);
			// The handler's return value must be the only remaining value, so the message is
			// pushed back after clearing.
			lua.Pop(lua.GetTop());
			lua.PushString(message);
			return 1; // returns string message
		}

		/// <summary>
		/// Loads a source file into the given lua state. Returns the script's internal global name and throws on error.
		/// <br></br><br></br>
		/// Requires the given lua state to have the lua standard library, but no custom environment.
		/// </summary>
		private static string LoadScriptSource(Lua lua, string code, string name, List<Api> apis)
		{
			int top = lua.GetTop();
			string internalName;
			try
			{
				internalName = _LoadScriptSource(lua, code, name, apis);
			}
			catch (Exception e)
			{
				// Failures inside _LoadScriptSource are meant to pop what they pushed. Any stack
				// height change means a path leaked values, and that is reported instead of the
				// original error.
				if (lua.GetTop() != top)
				{
					throw new Exception($"Error initializing lua script{(name.IsNullOrEmpty() ? "" : " '" + name + "'")}: garbage was left on the stack after error '{e.Message}'", e);
				}
				throw;
			}
			if (lua.GetTop() != top)
			{
				throw new Exception($"Error initializing lua script{(name.IsNullOrEmpty() ? "" : " '" + name + "'")}: garbage was left on the stack");
			}
			return internalName;
		}

		/// <summary>
		/// Actually loads a source file into the given lua state. Returns the script's internal global name and throws on error.
		/// <br></br><br></br>
		/// Requires the given lua state to have the lua standard library, but no custom environment.
		/// </summary>
		private static string _LoadScriptSource(Lua lua, string code, string name, List<Api> apis)
		{
			// init script environment
			StringBuilder sb = new(@"
return {
assert = assert,
error = error,
getmetatable = getmetatable,
ipairs = ipairs,
next = next,
pairs = pairs,
pcall = pcall,
print = print,
rawequal = rawequal,
rawget = rawget,
rawlen = rawlen,
rawset = rawset,
select = select,
setmetatable = setmetatable,
type = type,
_VERSION = _VERSION,
--_GAMEVER = pelteno.version,
--join = inari.join,

-- # coroutines
--cocreate = coroutine.create,
--coresume = coroutine.resume,
--costatus = coroutine.status,
--yield = coroutine.yield,

-- # storage
--svclear = save.clear,
--svset = save.set,
--svget = save.get,
--svgetn = save.getnum,

-- # math
abs = math.abs,
acos = math.acos,
asin = math.asin,
atan = math.atan,
ceil = math.ceil,
cos = math.cos,
floor = math.floor,
max = math.max,
min = math.min,
log = math.log,
tan = math.tan,
typen = math.type,
sin = math.sin,
sqrt = math.sqrt,
random = function(lower, upper)
	if type(lower) ~= ""number"" then
		lower = 0
		upper = 1
	elseif type(upper) ~= ""number"" then
		upper = lower
		lower = 0
	end
	if upper <= lower then
		return lower
	end
	local val
	local range = upper - lower
	repeat
		val = math.random() * range + lower
	until (val < upper)
	return val
end,
randint = function(lower, upper)
	if type(lower) ~= ""number"" then
		lower = 0
		upper = 1
	elseif type(upper) ~= ""number"" then
		upper = lower
		lower = 0
	end
	if upper <= lower then
		return lower
	end
	local val
	local range = upper - lower
	repeat
		val = math.random() * range + lower
	until (val < upper)
	return math.floor(val)
end,
randomseed = math.randomseed,
lfsr = wrapapi(
(function()
    local terms = {
        0xC, 0x1E, 0x39, 0x7E, 0xFA, 0x1FD, 0x3FC, 0x64B, 0xD8F, 0x1296, 0x2496,
        0x4357, 0x8679, 0x1030E, 0x206CD, 0x403FE, 0x807B8, 0x1004B2, 0x2006A8,
        0x4004B2, 0x800B87, 0x10004F3, 0x200072D, 0x40006AE, 0x80009E3, 0x10000583,
        0x20000C92, 0x400005B6, 0x80000EA6,
    }
    return function(bits, seed, term)
        if bits < 4 or bits > 32 then
            return false, ""number of linear feedback shift register bits must be between 4 and 32""
        end
        local value = (math.type(seed) == ""integer"" and seed or 0) & ((1 << (bits - 1)) - 1)
        local term = math.type(term) == ""integer"" and term or terms[bits - 3]
        return true, function()
            if value == term then
                value = 0
            else
                if value == 0 then
                    value = term
                end
                
                if (value & 1) == 1 then
                    value = (value >> 1) ~ term
                else
                    value = value >> 1
                end
            end
            return value
        end
    end
end)()
),

-- # string
sub = string.sub,
tonumber = tonumber,
tonum = tonumber,
tostring = tostring,
tostr = tostring,
chr = string.char,
ord = string.byte,
--split = inari.split,
--format = inari.format,

-- # table
add = table.insert,
pack = table.pack,
unpack = table.unpack,
del = table.remove,
sort = table.sort,
");
			if (!(apis is null))
			{
				foreach (Api api in apis)
				{
					sb.Append(api.GetEnv());
				}
			}
			sb.Append("}");
			// The returned table stays on the stack as the script's environment. Appended API text
			// lands inside this table constructor, so each GetEnv result must be a list of
			// comma-terminated fields.
			lua.DoString(sb.ToString());

			// compile code
			if (lua.LoadString(code, name) != LuaStatus.OK)
			{
				string message = lua.ToString(-1);
				lua.Pop(2); // script, env
				throw new Exception($"Error loading lua script{(name.IsNullOrEmpty() ? "" : " '" + name + "'")}: {message}");
			}

			// register environment
			lua.PushCopy(-2);
			// The first upvalue of a freshly loaded main chunk is its _ENV. The script's globals
			// therefore go into the environment table and never into the state's real globals.
			if (lua.SetUpValue(-2, 1) is null)
			{
				lua.Pop(3); // script, env, arg
				throw new Exception($"Error initializing _ENV for lua script{(name.IsNullOrEmpty() ? "" : " '" + name + "'")}: could not set upvalue");
			}

			// run code
			if (lua.PCall(0, 0, 0) != LuaStatus.OK)
			{
				string message = lua.ToString(-1);
				lua.Pop(2); // script, env
				throw new Exception($"Error initializing lua script{(name.IsNullOrEmpty() ? "" : " '" + name + "'")}: {message}");
			}

			// get a unique global name
			lua.DoString("scriptIndex = scriptIndex + 1 return scriptIndex");
			string scriptIndex = lua.ToString(-1);
			lua.Pop(1);
			string global = $"_script{scriptIndex}";
			// This pops the environment table left below the chunk. The table stays reachable
			// under the new global, and Call and GetGlobal look script functions up in it.
			lua.SetGlobal(global);

			return global;
		}

		// # // # // # //
		// # Classes

		public class Api
		{
			/// <summary>
			/// GetEnv must return table-constructor fields, and CreateEnv must set up any globals
			/// those fields reference.
			/// </summary>
			public Func<string> GetEnv;
			public Action<Lua> CreateEnv;

			public Api(Func<string> getEnv, Action<Lua> createEnv)
			{
				GetEnv = getEnv;
				CreateEnv = createEnv;
			}
		}

		// # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // #

		internal static class LuaLibFuncs
		{
			private const string luaLibName = "lua54";

			/// <summary>
			/// "luaopen_base()"
			/// </summary>
			[DllImport(luaLibName, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int luaopen_base(IntPtr luaState);

			/// <summary>
			/// "luaopen_package()"
			/// </summary>
			[DllImport(luaLibName, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int luaopen_package(IntPtr luaState);

			/// <summary>
			/// "luaopen_string()"
			/// </summary>
			[DllImport(luaLibName, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int luaopen_string(IntPtr luaState);

			/// <summary>
			/// "luaopen_table()"
			/// </summary>
			[DllImport(luaLibName, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int luaopen_table(IntPtr luaState);

			/// <summary>
			/// "luaopen_math()"
			/// </summary>
			[DllImport(luaLibName, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int luaopen_math(IntPtr luaState);

			/// <summary>
			/// "luaopen_io()"
			/// </summary>
			[DllImport(luaLibName, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int luaopen_io(IntPtr luaState);

			/// <summary>
			/// "luaopen_os()"
			/// </summary>
			[DllImport(luaLibName, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int luaopen_os(IntPtr luaState);

			/// <summary>
			/// "luaopen_debug()"
			/// </summary>
			[DllImport(luaLibName, CallingConvention = CallingConvention.Cdecl)]
			internal static extern int luaopen_debug(IntPtr luaState);
		}
	}

	// # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # // # //

	/// <summary>
	/// Provides a wrapper for a lua state and a loaded script.
	/// </summary>
	public class InariScript : IDisposable
	{
		// # // # // # //
		// # Properties and fields

		/// <summary>
		/// The lua state this script was created with.
		/// </summary>
		public readonly Lua Lua;

		/// <summary>
		/// The name of this script in output messages.
		/// </summary>
		public readonly string ScriptName;

		/// <summary>
		/// The internal name of this script in the lua state.
		/// </summary>
		public readonly string InternalName;

		private bool disposedValue;

		// # // # // # // #
		// # Constructors

		public InariScript(Lua lua, string scriptName, string internalName)
		{
			Lua = lua;
			ScriptName = scriptName;
			InternalName = internalName;
		}

		// # // # // # // #
		// # Methods

		public string Call(string func)
		{
			return Inari.Call(Lua, InternalName, func);
		}

		public LuaType GetGlobal(string global)
		{
			return Inari.GetGlobal(Lua, InternalName, global);
		}

		public override string ToString()
		{
			return $"{GetType().Name}({Name})";
		}

		// # // # // # //
		// # Properties

		public string Name => ScriptName ?? InternalName ?? "?";

		// # // # // # // #
		// # Methods (IDisposable)

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					if (!(Lua is null))
					{
						// This disposes the whole state. Any other script loaded into the same
						// state becomes unusable.
						Lua.Dispose();
					}
				}
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
