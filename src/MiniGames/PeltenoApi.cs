/*
 * Connects Lua mini-game scripts to the engine by exposing native functions that read their
 * arguments off the Lua stack and forward them to the current LuaMiniGame. The shared state is the
 * static currentContext: SetContext installs it, and nearly every native function casts it and
 * does nothing, or returns a fallback or a false-plus-message pair, when it is missing. CreateEnv
 * puts the functions into a global table named pelteno, and GetEnv returns Lua source text that
 * binds them into a script environment alongside some pure-Lua pixel helpers. Maps, sprites and
 * surfaces reach scripts as tagged userdata handles holding an engine id, and their __gc
 * metamethods call back into the context to free that id. Conversion between Lua tables and JVal
 * values is shared by stringify, jsonparse and definesprite.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Franca;
using KeraLua;
using RalsaFen.Sprites;

namespace RalsaFen.MiniGames
{
	/// <summary>
	/// Native functions here follow the Lua C calling convention: each reads its arguments from a
	/// stack whose first argument sits at index 1, usually clears the stack, pushes its results and
	/// returns how many values it pushed.
	/// </summary>
	public static class PeltenoApi
	{
		#region Context

		/// <summary>
		/// Message pushed by GetContext(Lua) and returned by loadresource when no LuaMiniGame is
		/// current.
		/// </summary>
		public const string NoValidContext = "no valid context for lua minigame found";

		/// <summary>
		/// The one piece of shared state; it is typed as object, so code that casts it to anything
		/// other than LuaMiniGame sees null and takes its no-context path.
		/// </summary>
		private static object currentContext;

		/// <summary>
		/// Returns a ContextSwap holding the previous context, so a caller can wrap script
		/// execution in a using block; nested swaps restore correctly only if they are disposed in
		/// reverse order.
		/// </summary>
		public static ContextSwap SetContext(object ctx)
		{
			// Capture the old value before overwriting it, otherwise Dispose could not put it
			// back.
			var swap = new ContextSwap(currentContext);
			currentContext = ctx;
			return swap;
		}
		/// <summary>
		/// Returns the raw context object; inside this class the private GetContext(Lua) overload
		/// is the one that also reports the missing-context error to Lua.
		/// </summary>
		public static object GetContext()
		{
			return currentContext;
		}

		/// <summary>
		/// Disposing restores whatever context was current when SetContext created this value, even
		/// if another context was installed in between.
		/// </summary>
		public struct ContextSwap : IDisposable
		{
			private readonly object previous;
			public ContextSwap(object previous) { this.previous = previous; }
			/// <summary>
			/// A default-constructed ContextSwap has a null previous, so disposing it clears the
			/// context.
			/// </summary>
			public void Dispose() { currentContext = previous; }
		}

		#endregion

		#region Fields

		#region API Functions

		/// <summary>
		/// Each delegate lives in a static readonly field so it stays reachable for as long as
		/// native Lua may call it; a delegate created inline at the PushCFunction call could be
		/// garbage-collected while Lua still holds its pointer.
		/// </summary>
		public static readonly LuaFunction LoadResource = loadresource;
		public static readonly LuaFunction LoadBuiltin = loadbuiltin;
		public static readonly LuaFunction JsonParse = jsonparse;
		public static readonly LuaFunction LuaStringify = stringify;

		public static readonly LuaFunction RegisterPal = registerpal;
		public static readonly LuaFunction GetText = gettext;
		public static readonly LuaFunction GetBin = getbin;

		public static readonly LuaFunction Cls = cls;
		public static readonly LuaFunction ClearDepth = cleardepth;
		public static readonly LuaFunction SetColor = color;
		public static readonly LuaFunction DrawImg = drawimg;
		public static readonly LuaFunction DrawRot = drawrot;
		public static readonly LuaFunction DrawTile = drawtile;
		public static readonly LuaFunction DrawMap = drawmap;
		public static readonly LuaFunction DrawRect = drawrect;
		public static readonly LuaFunction CloneMap = clonemap;
		public static readonly LuaFunction GetTile = gettile;
		public static readonly LuaFunction SetTile = settile;
		public static readonly LuaFunction ClearTile = cleartile;
		public static readonly LuaFunction ShowLayer = showlayer;
		public static readonly LuaFunction HideLayer = hidelayer;
		public static readonly LuaFunction GetWidth = getwidth;
		public static readonly LuaFunction GetHeight = getheight;

		public static readonly LuaFunction PauseMusic = pausemus;
		public static readonly LuaFunction PlayMusic = playmus;
		public static readonly LuaFunction PlaySound = playsfx;
		public static readonly LuaFunction MusicVolume = musvol;
		public static readonly LuaFunction MusicStatus = musstate;

		public static readonly LuaFunction Tickcount = tickcount;
		public static readonly LuaFunction GetTime = time;

		public static readonly LuaFunction Sprite = sprite;
		public static readonly LuaFunction SpriteFlags = spriteflags;
		public static readonly LuaFunction SpritePal = spritepal;
		public static readonly LuaFunction SwapSprite = swapsprite;
		public static readonly LuaFunction Animate = animate;
		public static readonly LuaFunction DefineSprite = definesprite;
		public static readonly LuaFunction DrawSprite = drawsprite;

		public static readonly LuaFunction Input = input;
		public static readonly LuaFunction LastInput = lastinput;
		public static readonly LuaFunction DrawText = drawtext;

		public static readonly LuaFunction CreateSurface = createsurf;
		public static readonly LuaFunction LockSurface = locksurf;
		public static readonly LuaFunction UnlockSurface = unlocksurf;
		public static readonly LuaFunction SetPixel = setpixel;
		public static readonly LuaFunction GetPixel = getpixel;
		public static readonly LuaFunction ClearSurf = clearsurf;

		public static readonly LuaFunction Int = _int;

		public static readonly LuaFunction GetWorldIndex = getworldindex;
		public static readonly LuaFunction GetSaveHash = getsavehash;

		public static readonly LuaFunction DrawCursor = drawcursor;

		public static readonly LuaFunction KeyRepeat = keyrepeat;
		public static readonly LuaFunction Exit = exit;

		public static readonly LuaFunction GetActiveCharName = getactivecharname;
		public static readonly LuaFunction GetLocalizableText = getlocalizabletext;

		public static readonly LuaFunction Get3DFOV = get3dfov;
		public static readonly LuaFunction Set3DFOV = set3dfov;

		public static readonly LuaFunction Achievement = achievement;

		#endregion

		#region Helper Functions

		/// <summary>
		/// These finalizer delegates must be declared before UDSprite, UDMap and UDSurface, because
		/// static field initializers run in textual order and those objects capture the delegates
		/// when they are constructed.
		/// </summary>
		private static readonly LuaFunction FreeMap = map__gc;
		private static readonly LuaFunction FreeSprite = sprite__gc;
		private static readonly LuaFunction FreeSurface = surf__gc;

		#endregion

		#region Values

		/// <summary>
		/// Holds every defined AnimType value as an int, so animate can reject a numeric argument
		/// that names no member before casting it; it is filled in the static constructor.
		/// </summary>
		private static readonly System.Collections.Generic.HashSet<int> animTypeValues;

		#endregion

		#region Userdata Objects

		/// <summary>
		/// Describes the layout of one kind of tagged userdata handle: a zero-byte userdata whose
		/// indexed user values hold the fields, with user value 1 always holding the UserDataType
		/// tag. Implementing IEnumerable is what lets the static instances below use
		/// collection-initializer syntax, which calls Add for each pair.
		/// </summary>
		internal class UserDataObject : System.Collections.IEnumerable
		{
			public UserDataType Type;
			/// <summary>
			/// Lua type per field slot, in slot order; its Count is the number of user values each
			/// pushed userdata gets.
			/// </summary>
			public System.Collections.Generic.List<LuaType> FieldTypes;
			/// <summary>
			/// Maps a field name to its zero-based slot; the Lua user value index is always that
			/// slot plus one.
			/// </summary>
			public System.Collections.Generic.Dictionary<string, int> Fields;
			public LuaFunction Free;
			public int Size { get { return FieldTypes.Count; } }

			/// <summary>
			/// Slot 0 is reserved for the "type" tag, so a field added afterwards starts at slot 1
			/// (user value 2).
			/// </summary>
			public UserDataObject(UserDataType type, LuaFunction free)
			{
				Type = type;
				// Pre-sizing the list and dictionary for one entry matches the single reserved tag
				// slot.
				FieldTypes = new System.Collections.Generic.List<LuaType>(1) { LuaType.Number };
				Fields = new System.Collections.Generic.Dictionary<string, int>(1) { { "type", 0 } };
				Free = free;
			}

			public void Add(string field, LuaType type)
			{
				// Adding a name that already exists points it at a new slot and leaves the old
				// slot in place, so Size grows either way.
				Fields[field] = FieldTypes.Count;
				FieldTypes.Add(type);
			}

			/// <summary>
			/// Leaves the new userdata on top of the stack with its tag set and its metatable
			/// attached; callers then fill in fields with Set at the default index -1.
			/// </summary>
			public void Push(Lua lua)
			{
				// Zero bytes of raw memory; all data lives in the FieldTypes.Count user values.
				lua.NewIndexedUserData(0, FieldTypes.Count);
				lua.PushInteger((long)Type);
				// The tag was pushed on top, so the userdata is now at -2; user value 1 is the
				// slot IsType later reads back.
				lua.SetIndexedUserValue(-2, 1);
				lua.NewTable();
				// Registers the finalizer only when one was supplied, so Lua calls it when the
				// handle is collected.
				if (Free != null) { lua.PushCFunction(Free); lua.SetField(-2, "__gc"); }
				// Setting __metatable makes Lua's getmetatable return this empty table instead of
				// the real metatable and makes setmetatable fail on the handle, so scripts cannot
				// reach or replace __gc.
				lua.NewTable();
				lua.SetField(-2, "__metatable");
				// The metatable is on top and the userdata below it, so -2 attaches the metatable
				// and pops it.
				lua.SetMetaTable(-2);
			}

			/// <summary>
			/// Checks that the value at index is one of this object's handles by comparing its tag
			/// user value with Type; args lets callers pass a stack size they already read instead
			/// of querying it again.
			/// </summary>
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool IsType(Lua lua, int index, int args = -1, bool checkIfUserData = true)
			{
				// A negative args means the caller did not supply the stack size, so it is read
				// here.
				args = (args >= 0 ? args : lua.GetTop());
				if (args < index) { return false; }

				// Callers that have already called IsUserData pass checkIfUserData false to skip a
				// second check.
				if (checkIfUserData && !lua.IsUserData(index)) { return false; }

				// A non-userdata value, or one with no user values, yields a tag that compares
				// unequal to every UserDataType except Invalid (0).
				lua.GetIndexedUserValue(index, 1);
				if (lua.ToNumber(-1) != (int)Type) { return false; }

				// On a match the pushed tag is popped, so a successful check leaves the stack as
				// it was.
				lua.Pop(1);
				return true;
			}

			/// <summary>
			/// The setters push the value first, which moves a negative index one slot down: a
			/// userdata at -1 is at -2 after the push. Positive indexes are absolute and need no
			/// adjustment.
			/// </summary>
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SetNil(Lua lua, string field, int index = -1)
			{
				lua.PushNil();
				// A field name that was never added throws KeyNotFoundException from the
				// dictionary lookup.
				lua.SetIndexedUserValue(index < 0 ? index - 1 : index, Fields[field] + 1);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(Lua lua, string field, long value, int index = -1)
			{
				lua.PushInteger(value);
				lua.SetIndexedUserValue(index < 0 ? index - 1 : index, Fields[field] + 1);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(Lua lua, string field, double value, int index = -1)
			{
				lua.PushNumber(value);
				lua.SetIndexedUserValue(index < 0 ? index - 1 : index, Fields[field] + 1);
			}

			/// <summary>
			/// The getters push the user value, read it, then pop, so the index refers to the stack
			/// before the call; no adjustment is needed. A non-number user value reads as 0.
			/// </summary>
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public double GetNumber(Lua lua, string field, int index = -1)
			{
				lua.GetIndexedUserValue(index, Fields[field] + 1);
				double result = lua.ToNumber(-1);
				lua.Pop(1);
				return result;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(Lua lua, string field, bool value, int index = -1)
			{
				lua.PushBoolean(value);
				lua.SetIndexedUserValue(index < 0 ? index - 1 : index, Fields[field] + 1);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool GetBool(Lua lua, string field, int index = -1)
			{
				lua.GetIndexedUserValue(index, Fields[field] + 1);
				bool result = lua.ToBoolean(-1);
				lua.Pop(1);
				return result;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void Set(Lua lua, string field, string value, int index = -1)
			{
				lua.PushString(value);
				lua.SetIndexedUserValue(index < 0 ? index - 1 : index, Fields[field] + 1);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public string GetString(Lua lua, string field, int index = -1)
			{
				lua.GetIndexedUserValue(index, Fields[field] + 1);
				string result = lua.ToString(-1);
				lua.Pop(1);
				return result;
			}

			/// <summary>
			/// Yields the field types, not the names; it exists so the collection initializer
			/// compiles.
			/// </summary>
			public System.Collections.IEnumerator GetEnumerator()
			{
				return FieldTypes.GetEnumerator();
			}
		}

		/// <summary>
		/// Tag values stored in user value 1; Invalid is 0, which is also what a missing tag reads
		/// as.
		/// </summary>
		public enum UserDataType
		{
			Invalid = 0, Map = 1, Sprite = 2, Surface = 3
		}

		/// <summary>
		/// Each handle type has one user field, "id", at user value 2, holding the engine id passed
		/// to the matching LuaMiniGame methods.
		/// </summary>
		private static readonly UserDataObject UDSprite = new UserDataObject(UserDataType.Sprite, FreeSprite)
		{
			{ "id", LuaType.Number }
		};
		private static readonly UserDataObject UDMap = new UserDataObject(UserDataType.Map, FreeMap)
		{
			{ "id", LuaType.Number }
		};
		private static readonly UserDataObject UDSurface = new UserDataObject(UserDataType.Surface, FreeSurface)
		{
			{ "id", LuaType.Number }
		};

		#endregion

		#endregion

		/// <summary>
		/// Runs after all static field initializers. The set lets animate test membership without
		/// Enum.IsDefined on each call.
		/// </summary>
		static PeltenoApi()
		{
			animTypeValues = new System.Collections.Generic.HashSet<int>(Enum.GetValues(typeof(AnimType)).Cast<int>());
		}

		/// <summary>
		/// Builds the global table pelteno holding every native function. GetEnv then builds the
		/// script-facing environment from that table's entries.
		/// </summary>
		public static void CreateEnv(Lua lua)
		{
			// Running a chunk creates the global table, and GetGlobal then pushes it so the
			// SetField calls below can target it at -2.
			lua.DoString("pelteno = {}");
			lua.GetGlobal("pelteno");

			// Each pair pushes a value and stores it as a field of the table at -2, which pops the
			// value and leaves the table at -1 for the next pair.
			lua.PushString("0.1.0"); lua.SetField(-2, "_GAMEVERSION");
			lua.PushInteger(0); lua.SetField(-2, "_APIVERSION");

			lua.PushCFunction(LoadResource); lua.SetField(-2, "loadresource");
			lua.PushCFunction(LoadBuiltin); lua.SetField(-2, "loadbuiltin");
			lua.PushCFunction(JsonParse); lua.SetField(-2, "jsonparse");
			lua.PushCFunction(LuaStringify); lua.SetField(-2, "stringify");

			lua.PushCFunction(RegisterPal); lua.SetField(-2, "registerpal");
			lua.PushCFunction(GetText); lua.SetField(-2, "gettext");
			lua.PushCFunction(GetBin); lua.SetField(-2, "getbin");

			lua.PushCFunction(Cls); lua.SetField(-2, "cls");
			lua.PushCFunction(ClearDepth); lua.SetField(-2, "cleardepth");
			lua.PushCFunction(SetColor); lua.SetField(-2, "color");
			lua.PushCFunction(DrawImg); lua.SetField(-2, "drawimg");
			lua.PushCFunction(DrawRot); lua.SetField(-2, "drawrot");
			lua.PushCFunction(DrawTile); lua.SetField(-2, "drawtile");
			lua.PushCFunction(DrawMap); lua.SetField(-2, "drawmap");
			lua.PushCFunction(DrawRect); lua.SetField(-2, "drawrect");
			lua.PushCFunction(CloneMap); lua.SetField(-2, "clonemap");
			lua.PushCFunction(GetTile); lua.SetField(-2, "gettile");
			lua.PushCFunction(SetTile); lua.SetField(-2, "settile");
			lua.PushCFunction(ClearTile); lua.SetField(-2, "cleartile");
			lua.PushCFunction(ShowLayer); lua.SetField(-2, "showlayer");
			lua.PushCFunction(HideLayer); lua.SetField(-2, "hidelayer");
			lua.PushCFunction(GetWidth); lua.SetField(-2, "getwidth");
			lua.PushCFunction(GetHeight); lua.SetField(-2, "getheight");

			lua.PushCFunction(PauseMusic); lua.SetField(-2, "pausemus");
			lua.PushCFunction(PlayMusic); lua.SetField(-2, "playmus");
			lua.PushCFunction(PlaySound); lua.SetField(-2, "playsfx");
			lua.PushCFunction(MusicVolume); lua.SetField(-2, "musvol");
			lua.PushCFunction(MusicStatus); lua.SetField(-2, "musstate");

			lua.PushCFunction(GetTime); lua.SetField(-2, "time");
			lua.PushCFunction(Tickcount); lua.SetField(-2, "tickcount");

			lua.PushCFunction(Sprite); lua.SetField(-2, "sprite");
			lua.PushCFunction(SpriteFlags); lua.SetField(-2, "spriteflags");
			lua.PushCFunction(SpritePal); lua.SetField(-2, "spritepal");
			lua.PushCFunction(SwapSprite); lua.SetField(-2, "swapsprite");
			lua.PushCFunction(Animate); lua.SetField(-2, "animate");
			lua.PushCFunction(DefineSprite); lua.SetField(-2, "definesprite");
			lua.PushCFunction(DrawSprite); lua.SetField(-2, "drawsprite");

			lua.PushCFunction(Input); lua.SetField(-2, "input");
			lua.PushCFunction(LastInput); lua.SetField(-2, "lastinput");
			lua.PushCFunction(DrawText); lua.SetField(-2, "drawtext");

			lua.PushCFunction(CreateSurface); lua.SetField(-2, "createsurf");
			lua.PushCFunction(LockSurface); lua.SetField(-2, "locksurf");
			lua.PushCFunction(UnlockSurface); lua.SetField(-2, "unlocksurf");
			lua.PushCFunction(SetPixel); lua.SetField(-2, "setpixel");
			lua.PushCFunction(GetPixel); lua.SetField(-2, "getpixel");
			lua.PushCFunction(ClearSurf); lua.SetField(-2, "clearsurf");

			lua.PushCFunction(Int); lua.SetField(-2, "int");

			lua.PushCFunction(GetWorldIndex); lua.SetField(-2, "_getworldindex");
			lua.PushCFunction(GetSaveHash); lua.SetField(-2, "_getsavehash");

			lua.PushCFunction(DrawCursor); lua.SetField(-2, "drawcursor");
			lua.PushCFunction(KeyRepeat); lua.SetField(-2, "keyrepeat");
			lua.PushCFunction(Exit); lua.SetField(-2, "exit");
			lua.PushCFunction(GetActiveCharName); lua.SetField(-2, "_getactivecharname");
			lua.PushCFunction(GetLocalizableText); lua.SetField(-2, "_getlocalizabletext");

			lua.PushCFunction(Get3DFOV); lua.SetField(-2, "_get3dfov");
			lua.PushCFunction(Set3DFOV); lua.SetField(-2, "_set3dfov");

			lua.PushCFunction(Achievement); lua.SetField(-2, "_achievement");

			// Removes the pelteno table from the stack, so the function returns with the stack as
			// it was on entry.
			lua.Pop(1);
		}

		/// <summary>
		/// Returns Lua source for the body of a table constructor, not a complete chunk: it is a
		/// list of key = value entries ending in a comma, which references the global pelteno table
		/// filled by CreateEnv and a function named wrapapi, so both must exist wherever the text
		/// is evaluated.
		/// </summary>
		public static string GetEnv()
		{
			// Some entries go through wrapapi and others are bound directly; the wrapped ones
			// include the loaders, the JSON helpers and the draw and resource calls that can
			// return a false-plus-message pair. t is an alias of time. The pixel helpers pack six
			// 8-bit pixels into each Lua integer, with data.stride integers per row: pixel x in
			// row y lives at index y*stride + x//6 and shift 8*(x%6). For example x=13, y=2 and
			// stride=4 give index 10 and shift 8. setdatpixel masks out the old byte before ORing
			// in c, and allpixels caches height*stride as t.count and iterates indexes 0 through
			// count-1, returning each index followed by its six unpacked bytes.
			return @"
loadresource = wrapapi(pelteno.loadresource),
loadbuiltin = wrapapi(pelteno.loadbuiltin),
jsonparse = wrapapi(pelteno.jsonparse),
stringify = wrapapi(pelteno.stringify),
registerpal = pelteno.registerpal,
gettext = wrapapi(pelteno.gettext),
getbin = wrapapi(pelteno.getbin),
cls = pelteno.cls,
cleardepth = pelteno.cleardepth,
color = pelteno.color,
drawimg = wrapapi(pelteno.drawimg),
drawrot = wrapapi(pelteno.drawrot),
drawtile = wrapapi(pelteno.drawtile),
drawrect = pelteno.drawrect,
drawmap = wrapapi(pelteno.drawmap),
clonemap = wrapapi(pelteno.clonemap),
gettile = wrapapi(pelteno.gettile),
settile = wrapapi(pelteno.settile),
cleartile = wrapapi(pelteno.cleartile),
showlayer = wrapapi(pelteno.showlayer),
hidelayer = wrapapi(pelteno.hidelayer),
getwidth = pelteno.getwidth,
getheight = pelteno.getheight,
pausemus = wrapapi(pelteno.pausemus),
playmus = wrapapi(pelteno.playmus),
playsfx = wrapapi(pelteno.playsfx),
musvol = pelteno.musvol,
musstate = pelteno.musstate,
tickcount = pelteno.tickcount,
time = pelteno.time,
t = pelteno.time,
sprite = wrapapi(pelteno.sprite),
spriteflags = pelteno.spriteflags,
spritepal = pelteno.spritepal,
swapsprite = pelteno.swapsprite,
animate = pelteno.animate,
definesprite = wrapapi(pelteno.definesprite),
drawsprite = wrapapi(pelteno.drawsprite),
input = pelteno.input,
lastinput = pelteno.lastinput,
drawtext = pelteno.drawtext,
createsurf = wrapapi(pelteno.createsurf),
locksurf = pelteno.locksurf,
unlocksurf = pelteno.unlocksurf,
setpixel = pelteno.setpixel,
getpixel = pelteno.getpixel,
clearsurf = pelteno.clearsurf,
int = pelteno.int,
_getworldindex = pelteno._getworldindex,
_getsavehash = pelteno._getsavehash,
drawcursor = pelteno.drawcursor,
keyrepeat = pelteno.keyrepeat,
exit = pelteno.exit,
_getactivecharname = pelteno._getactivecharname,
_getlocalizabletext = pelteno._getlocalizabletext,
_get3dfov = pelteno._get3dfov,
_set3dfov = pelteno._set3dfov,
_achievement = pelteno._achievement,
_GAMEVERSION = pelteno._GAMEVERSION,
_APIVERSION = pelteno._APIVERSION,

getdatpixel = (function()
    local bitshift = { [0] = 0, 8, 16, 24, 32, 40 }
    return function(data, x, y)
        return ((data[y * data.stride + x // 6] or 0) >> bitshift[x % 6]) & 0xFF
    end
end)(),
setdatpixel = (function()
    local bitmasks = { [0] = 0xFFFFFFFFFF00, 0xFFFFFFFF00FF, 0xFFFFFF00FFFF, 0xFFFF00FFFFFF, 0xFF00FFFFFFFF, 0x00FFFFFFFFFF }
    local bitshift = { [0] = 0, 8, 16, 24, 32, 40 }
    return function(data, x, y, c)
        local offset = x % 6
        local index = y * data.stride + x // 6
        data[index] = ((data[index] or 0) & bitmasks[offset]) | (c << bitshift[offset])
    end
end)(),
unpackpixels = function(data, index)
    local v = data[index] or 0
    return v & 0xFF, (v >> 8) & 0xFF, (v >> 16) & 0xFF, (v >> 24) & 0xFF, (v >> 32) & 0xFF, (v >> 40) & 0xFF
end,
packpixels = function(data, index, c0, c1, c2, c3, c4, c5)
    data[index] =
        (c0 or 0)
        | ((c1 or 0) << 8)
        | ((c2 or 0) << 16)
        | ((c3 or 0) << 24)
        | ((c4 or 0) << 32)
        | ((c5 or 0) << 40)
end,
allpixels = (function()
    local iterfunc = function(t, i)
        i = i + 1
        if i >= t.count then
            return nil
        end
        local v = t[i] or 0
        return i, v & 0xFF, (v >> 8) & 0xFF, (v >> 16) & 0xFF, (v >> 24) & 0xFF, (v >> 32) & 0xFF, (v >> 40) & 0xFF
    end
    return function(t)
        if not t.count then
            t.count = t.height * t.stride
        end
        return iterfunc, t, -1
    end
end)(),
";
		}

		#region Functions

		/// <summary>
		/// Silently does nothing unless a context is current and the first argument is a string;
		/// nothing is returned to Lua either way.
		/// </summary>
		private static int achievement(IntPtr state)
		{
			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			// IsString is also true for numbers, which Lua converts to strings, so a numeric key
			// passes this check.
			if (mg == null || args < 1 || !lua.IsString(1))
			{
				lua.Pop(args);
				return 0;
			}

			string key = lua.ToString(1);
			lua.Pop(args);

			mg.AwardAchievement(key);

			return 0;
		}

		private static int set3dfov(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || args < 1 || !lua.IsNumber(1))
			{
				lua.Pop(args);
				return 0;
			}

			double fov = lua.ToNumber(1);
			lua.Pop(args);

			mg.Set3DFOV(fov);

			return 0;
		}
		/// <summary>
		/// Always returns one number, 90 when no context is current, so scripts can read it outside
		/// a running game.
		/// </summary>
		private static int get3dfov(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null)
			{
				lua.Pop(args);

				// Fallback value returned when no LuaMiniGame is current.
				lua.PushNumber(90);
				return 1;
			}

			lua.Pop(args);

			lua.PushNumber(mg.Get3DFOV());
			return 1;
		}

		/// <summary>
		/// Returns an empty string rather than nil when there is no context or no string key, so
		/// callers can concatenate the result without a nil check.
		/// </summary>
		private static int getlocalizabletext(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || args < 1 || !lua.IsString(1))
			{
				lua.Pop(args);

				lua.PushString("");
				return 1;
			}

			string key = lua.ToString(1);
			lua.Pop(args);

			lua.PushString(mg.GetLocalizableText(key));
			return 1;
		}

		/// <summary>
		/// When no context is current, GetContext(Lua) has already cleared the stack and pushed
		/// false and NoValidContext, so returning 2 hands those two values to the script.
		/// </summary>
		private static int getactivecharname(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			// Same early-return pattern as the other functions that call GetContext(Lua): the two
			// error values are already on the stack.
			if (mg == null) { return 2; }

			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			lua.Pop(args);

			lua.PushString(mg.GetActiveCharName());
			return 1;
		}

		/// <summary>
		/// Reads an exit code and a second integer, both defaulting to 0, then hands the Lua state
		/// to the game's Exit.
		/// </summary>
		private static int exit(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null)
			{
				lua.Pop(args);
				return 0;
			}

			// Non-number arguments read as 0 through ToNumber.
			int code = (args >= 1 ? (int)lua.ToNumber(1) : 0);
			int keep = (args >= 2 ? (int)lua.ToNumber(2) : 0);

			// The arguments are still on the stack during this call because the Lua state itself
			// is passed in.
			mg.Exit(code, keep, lua);

			// Clears whatever is left after Exit, which may differ from args, so it re-reads the
			// top instead of reusing it.
			lua.Pop(lua.GetTop());
			return 0;
		}

		/// <summary>
		/// Takes an input bit value and reports whether that control is in key-repeat; the bit
		/// values match the ones the script tests with input and lastinput.
		/// </summary>
		private static int keyrepeat(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || args < 1)
			{
				lua.Pop(args);

				lua.PushBoolean(false);
				return 1;
			}

			Controls input;
			// Each case handles a single bit; a combined mask such as 3 hits no case and falls
			// through to Up.
			switch ((int)lua.ToNumber(1))
			{
				case 1: input = Controls.Left; break;
				case 2: input = Controls.Right; break;
				case 8: input = Controls.Down; break;
				case 16: input = Controls.Main; break;
				case 32: input = Controls.Alt; break;
				case 64: input = Controls.Special; break;
				case 128: input = Controls.Back; break;
				case 256: input = Controls.Start; break;
				// The Up bit (4) shares the default branch, so any unrecognised value also queries
				// Up.
				case 4:
				default: input = Controls.Up; break;
			}

			lua.Pop(args);

			lua.PushBoolean(mg.IsKeyRepeat(input));
			return 1;
		}

		/// <summary>
		/// Requires at least an x argument; y defaults to 0, and flip is true only when a real
		/// boolean true is passed.
		/// </summary>
		private static int drawcursor(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || args < 1)
			{
				lua.Pop(args);
				return 0;
			}

			int x = (args >= 1 ? (int)lua.ToNumber(1) : 0);
			int y = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			// Truthy non-boolean values such as 1 are ignored here and read as false.
			bool flip = (args >= 3 && lua.IsBoolean(3) ? lua.ToBoolean(3) : false);

			mg.DrawCursor(x, y, flip);

			lua.Pop(args);

			return 0;
		}

		/// <summary>
		/// Returns the save hash cast to a Lua integer, or false plus NoValidContext when no game
		/// is current.
		/// </summary>
		private static int getsavehash(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			lua.Pop(args);

			lua.PushInteger((long)mg.GetSaveHash());
			return 1;
		}

		/// <summary>
		/// Returns the world index as a Lua integer, or false plus NoValidContext when no game is
		/// current.
		/// </summary>
		private static int getworldindex(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			lua.Pop(args);

			lua.PushInteger((long)mg.GetWorldIndex());
			return 1;
		}

		/// <summary>
		/// Returns the number truncated by Calc.Truncate and narrowed to a 32-bit int; a missing or
		/// non-number argument yields 0, not nil.
		/// </summary>
		private static int _int(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			if (args < 1 || !lua.IsNumber(1))
			{
				lua.Pop(lua.GetTop());

				lua.PushInteger(0);
				return 1;
			}

			double val = lua.ToNumber(1);
			lua.Pop(lua.GetTop());

			// The int cast limits the result to the int range before it is widened back to a Lua
			// integer.
			lua.PushInteger((long)(int)Calc.Truncate(val));
			return 1;
		}

		/// <summary>
		/// __gc metamethod for surface handles: Lua passes the userdata as argument 1, and its id
		/// is freed only when a context is current and the tag matches.
		/// </summary>
		private static int surf__gc(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			// With no context current the handle is dropped without freeing, so the engine-side
			// surface stays allocated.
			if (mg != null)
			{
				if (!UDSurface.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

				int id = (int)UDSurface.GetNumber(lua, "id", 1);
				mg.FreeSurface(id);
			}

			lua.Pop(args);
			return 0;
		}

		/// <summary>
		/// Returns true plus a new surface handle, or false plus a message. Width and height are
		/// required; the third argument defaults to -1 when omitted, and its meaning is decided by
		/// CreateSurface.
		/// </summary>
		private static int createsurf(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			// The context is checked before the argument count, so a missing context takes
			// precedence over missing arguments.
			var mg = GetContext(lua);
			if (mg == null) { return 2; }

			if (args < 2)
			{
				lua.Pop(lua.GetTop());

				lua.PushBoolean(false);
				lua.PushString("at least two arguments, width and height, expected for createsurf");
				return 2;
			}

			var w = (int)(lua.ToNumber(1));
			var h = (int)(lua.ToNumber(2));
			// Read before the stack is cleared, since the arguments are gone after the Pop below.
			var f = (args >= 3 ? (int)lua.ToNumber(3) : -1);

			lua.Pop(args);

			int id;
			// Exceptions from CreateSurface become a false-plus-message pair instead of
			// propagating through the native Lua boundary.
			try
			{
				id = mg.CreateSurface(w, h, f);
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			lua.PushBoolean(true);
			UDSurface.Push(lua);
			// Sets the id on the userdata that Push left at -1, beneath nothing, so the results
			// are true then the handle.
			UDSurface.Set(lua, "id", id);

			return 2;
		}

		/// <summary>
		/// Returns the pixel value at x, y of a surface handle, with both coordinates defaulting to
		/// 0; an invalid handle or missing context returns no values.
		/// </summary>
		private static int getpixel(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			// Every surface function validates the tag before reading "id", so a sprite or map
			// handle cannot be used as a surface id.
			if (mg == null || !UDSurface.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

			int surf = (int)UDSurface.GetNumber(lua, "id", 1);
			int x = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int y = (args >= 3 ? (int)lua.ToNumber(3) : 0);

			lua.Pop(args);

			lua.PushInteger((long)mg.GetPixel(surf, x, y));
			return 1;
		}

		/// <summary>
		/// Writes colour c at x, y on the surface, with all three defaulting to 0; it returns
		/// nothing whether or not the call succeeded.
		/// </summary>
		private static int setpixel(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || !UDSurface.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

			int surf = (int)UDSurface.GetNumber(lua, "id", 1);
			int x = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int y = (args >= 3 ? (int)lua.ToNumber(3) : 0);
			int c = (args >= 4 ? (int)lua.ToNumber(4) : 0);

			mg.SetPixel(surf, x, y, c);

			lua.Pop(args);

			return 0;
		}

		/// <summary>
		/// Fills the whole surface with colour c, defaulting to 0.
		/// </summary>
		private static int clearsurf(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || !UDSurface.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

			int surf = (int)UDSurface.GetNumber(lua, "id", 1);
			int c = (args >= 2 ? (int)lua.ToNumber(2) : 0);

			mg.ClearSurface(surf, c);

			lua.Pop(args);

			return 0;
		}

		/// <summary>
		/// Handing the raw state to LockSurface with 2 as the position of the first extra argument
		/// leaves the stack untouched here, so the game reads further arguments and pushes its own
		/// results, and its return value becomes this function's result count.
		/// </summary>
		private static int locksurf(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || !UDSurface.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

			int surf = (int)UDSurface.GetNumber(lua, "id", 1);

			// Arguments are deliberately not popped on this path; they are still on the stack when
			// LockSurface reads them.
			return mg.LockSurface(surf, state, 2);
		}

		/// <summary>
		/// Counterpart to locksurf; the stack is likewise passed through unpopped with extra
		/// arguments starting at position 2.
		/// </summary>
		private static int unlocksurf(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || !UDSurface.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

			int surf = (int)UDSurface.GetNumber(lua, "id", 1);

			return mg.UnlockSurface(surf, state, 2);
		}

		/// <summary>
		/// Argument order is text, x, y, colour, stroke, shadow, line spacing, horizontal align,
		/// vertical align, and an optional boolean for a dark shadow. Nothing is returned.
		/// </summary>
		private static int drawtext(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || args < 1)
			{
				lua.Pop(args);
				return 0;
			}

			// A nil first argument becomes the empty string, which the next check turns into an
			// early return, so drawing nil is a no-op.
			var text = (lua.IsNoneOrNil(1) ? "" : lua.ToString(1));
			if (text.IsNullOrEmpty(true))
			{
				lua.Pop(args);
				return 0;
			}

			int x = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int y = (args >= 3 ? (int)lua.ToNumber(3) : 0);

			// Colour and stroke fall back to the global text palette colours when omitted or nil.
			var color = GetColor(lua, 4, args, Core.Colors.TextColor.Packed);
			var stroke = GetColor(lua, 5, args, Core.Colors.TextStroke.Packed);
			int shadow = (args >= 6 ? (int)lua.ToNumber(6) : 0);
			int vspace = (args >= 7 ? (int)lua.ToNumber(7) : 0);
			int halign = (args >= 8 ? (int)lua.ToNumber(8) : 0);
			int valign = (args >= 9 ? (int)lua.ToNumber(9) : 0);
			// The dark-shadow flag is false whenever fewer than six arguments are given. With six
			// to nine it follows shadow > 0, and with ten it uses argument 10 instead:
			// drawtext("hi", 0, 0, nil, nil, 2) gives true, while adding a false tenth argument
			// gives false.
			var shadowDark = (args >= 6 && (args >= 10 ? lua.ToBoolean(10) : shadow > 0));

			// Alignment codes are clamped into three choices: below 1 is left/top, exactly 1 is
			// center/middle and above 1 is right/bottom, so 5 acts like 2.
			var align = new TextAlign(
				halign < 1 ? HAlign.Left : (halign > 1 ? HAlign.Right : HAlign.Center),
				valign < 1 ? VAlign.Top : (valign > 1 ? VAlign.Bottom : VAlign.Middle)
			);

			mg.DrawText(color.Color, stroke.Color, x, y, shadow, vspace, align, shadowDark, text);

			lua.Pop(args);
			return 0;
		}

		/// <summary>
		/// With a button mask, returns true only when every bit of that mask was set in the last
		/// input; without one, returns the raw mask as an integer.
		/// </summary>
		private static int lastinput(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null)
			{
				lua.Pop(args);

				lua.PushInteger(0);
				return 1;
			}

			int button = (args >= 1 ? (int)lua.ToNumber(1) : -1);
			lua.Pop(args);

			// A mask of 0 always returns true, since (x & 0) == 0. A mask of 3 is true only when
			// both the 1 and 2 bits are set.
			if (button >= 0)
			{
				lua.PushBoolean((mg.LastInput() & button) == button);
			}
			else
			{
				lua.PushInteger((long)mg.LastInput());
			}

			return 1;
		}

		/// <summary>
		/// Same contract as lastinput but against the current input state; with no context it
		/// returns integer 0 even if a mask was passed.
		/// </summary>
		private static int input(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null)
			{
				lua.Pop(args);

				lua.PushInteger(0);
				return 1;
			}

			int button = (args >= 1 ? (int)lua.ToNumber(1) : -1);
			lua.Pop(args);

			if (button >= 0)
			{
				lua.PushBoolean((mg.Input() & button) == button);
			}
			else
			{
				lua.PushInteger((long)mg.Input());
			}

			return 1;
		}

		/// <summary>
		/// Registers a palette from up to 15 colour arguments and returns its index; entry 0 is
		/// always transparent black, and each missing or nil argument becomes black.
		/// </summary>
		private static int registerpal(IntPtr state)
		{
			var l = Lua.FromIntPtr(state);
			int args = l.GetTop();

			int Black = Color.Black.Packed;
			var TransparentBlack = Color.TransparentBlack;

			// GetColor treats each argument below 2^24 as an index into the existing palette and
			// larger values as a packed colour, so a new palette can be built from existing
			// palette entries.
			var c0 = GetColor(l, 1, args, Black).Color;
			var c1 = GetColor(l, 2, args, Black).Color;
			var c2 = GetColor(l, 3, args, Black).Color;
			var c3 = GetColor(l, 4, args, Black).Color;
			var c4 = GetColor(l, 5, args, Black).Color;
			var c5 = GetColor(l, 6, args, Black).Color;
			var c6 = GetColor(l, 7, args, Black).Color;
			var c7 = GetColor(l, 8, args, Black).Color;
			var c8 = GetColor(l, 9, args, Black).Color;
			var c9 = GetColor(l, 10, args, Black).Color;
			var ca = GetColor(l, 11, args, Black).Color;
			var cb = GetColor(l, 12, args, Black).Color;
			var cc = GetColor(l, 13, args, Black).Color;
			var cd = GetColor(l, 14, args, Black).Color;
			var ce = GetColor(l, 15, args, Black).Color;

			// Registration runs even without a context, since it only touches the global Palette.
			var pal = Palette.RegisterPalette(new Palette.PaletteColors(TransparentBlack,
				c0, c1, c2, c3, c4, c5, c6, c7,
				c8, c9, ca, cb, cc, cd, ce
			));

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			// The palette texture is refreshed immediately only while the game is rendering.
			if (mg != null && mg.Rendering)
			{
				Palette.UpdatePaletteTexture();
			}

			// The arguments are not popped; Lua takes the top value as the single result, which is
			// the index pushed here.
			l.PushInteger(pal.Index);
			return 1;
		}

		/// <summary>
		/// __gc metamethod for sprite handles; it frees the engine sprite only when a context is
		/// current and the tag matches.
		/// </summary>
		private static int sprite__gc(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg != null)
			{
				if (!UDSprite.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

				int id = (int)UDSprite.GetNumber(lua, "id", 1);
				mg.FreeSprite(id);
			}

			lua.Pop(args);
			return 0;
		}

		/// <summary>
		/// Replaces the sprite behind a handle with the named definition; a non-string second
		/// argument reaches SwapSprite as the result of ToString.
		/// </summary>
		private static int swapsprite(IntPtr state)
		{
			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || !UDSprite.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

			int id = (int)UDSprite.GetNumber(lua, "id", 1);

			var name = lua.ToString(2);

			lua.Pop(args);

			mg.SwapSprite(id, name);

			return 0;
		}

		/// <summary>
		/// Reads or writes one of eight boolean flags on a sprite. Slots 1 to 8 map to bits 0 to 7,
		/// so slot 3 uses mask 4. A boolean third argument sets or clears the flag, and any other
		/// value only queries it.
		/// </summary>
		private static int spriteflags(IntPtr state)
		{
			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || !UDSprite.IsType(lua, 1, args)) { lua.Pop(args); lua.PushBoolean(false); return 1; }

			int id = (int)UDSprite.GetNumber(lua, "id", 1);

			int slot = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			// Encodes the third argument as 1 for true, 0 for false and -1 when it is missing or
			// not a boolean, which selects query-only in the switch below.
			int value = (args >= 3 && lua.IsBoolean(3) ? (lua.ToBoolean(3) ? 1 : 0) : -1);

			lua.Pop(args);

			// An out-of-range slot returns false without touching the sprite.
			if (slot < 1 || slot > 8) { lua.PushBoolean(false); return 1; }

			var flags = mg.GetSpriteFlags(id);
			// Slot 1 gives mask 1 and slot 8 gives mask 128.
			var mask = 1 << (slot - 1);

			switch (value)
			{
				case 0: flags &= ~mask; mg.SetSpriteFlags(id, flags); break;
				case 1: flags |= mask; mg.SetSpriteFlags(id, flags); break;
			}

			// Reports the flag after any change, so a set call returns true and a clear call
			// returns false.
			lua.PushBoolean((flags & mask) == mask);
			return 1;
		}

		/// <summary>
		/// Gets or sets a sprite's palette index and returns what SpritePal reports; -1 is passed
		/// when no number is given, which the game takes as a query.
		/// </summary>
		private static int spritepal(IntPtr state)
		{
			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || !UDSprite.IsType(lua, 1, args)) { lua.Pop(args); lua.PushInteger(0); return 1; }

			int id = (int)UDSprite.GetNumber(lua, "id", 1);

			// A non-number second argument, even a numeric string, is treated as missing.
			int setTo = (args >= 2 && lua.IsNumber(2) ? (int)lua.ToNumber(2) : -1);

			int result = mg.SpritePal(id, setTo);

			lua.Pop(args);
			lua.PushInteger(result);
			return 1;
		}

		/// <summary>
		/// Starts or updates an animation with a numeric value, an optional animation type and a
		/// loop flag, and returns the game's boolean result.
		/// </summary>
		private static int animate(IntPtr state)
		{
			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null || !UDSprite.IsType(lua, 1, args)) { lua.Pop(args); lua.PushBoolean(false); return 1; }

			int id = (int)UDSprite.GetNumber(lua, "id", 1);

			double value = (args >= 2 ? lua.ToNumber(2) : 0);
			bool loop = (args >= 4 ? lua.ToBoolean(4) : false);

			// -1 marks "no type given" and is passed on unchanged when the argument is missing or
			// invalid.
			AnimType animType = (AnimType)(-1);
			if (args >= 3)
			{
				if (lua.IsNumber(3))
				{
					int v = (int)lua.ToNumber(3);
					// Numbers that are not defined AnimType values are ignored instead of being
					// cast into an undefined enum value.
					if (animTypeValues.Contains(v)) { animType = (AnimType)v; }
				}
				else if (lua.IsString(3))
				{
					// Parsing ignores case, and an unknown name leaves the type at -1 rather than
					// raising a Lua error.
					try { animType = EnumHelper.Parse<AnimType>(
						lua.ToString(3), true); } catch { }
				}
			}

			var result = mg.AnimateSprite(id, value, animType, loop);

			lua.Pop(args);
			lua.PushBoolean(result);
			return 1;
		}

		/// <summary>
		/// Argument order is handle, x, y, angle, alpha, frame, scale, vertical scale and depth. It
		/// returns nothing on success and false plus a message on failure.
		/// </summary>
		private static int drawsprite(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			var lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			if (!UDSprite.IsType(lua, 1, args))
			{
				lua.Pop(lua.GetTop());

				lua.PushBoolean(false);
				// The message uses the lowercased enum name, so it reads "must be a sprite".
				lua.PushString(string.Format("first argument to drawsprite must be a {0}", UDSprite.Type.GetName().ToLowerInvariant()));
				return 2;
			}

			int id = (int)UDSprite.GetNumber(lua, "id", 1);

			int x = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int y = (args >= 3 ? (int)lua.ToNumber(3) : 0);
			double angle = (args >= 4 ? lua.ToNumber(4) : 0);
			// Alpha defaults to 0 while scale and vertical scale default to 1.
			double alpha = (args >= 5 ? lua.ToNumber(5) : 0);
			double frame = (args >= 6 ? lua.ToNumber(6) : 0);
			double scale = (args >= 7 ? lua.ToNumber(7) : 1);
			double vscl = (args >= 8 ? lua.ToNumber(8) : 1);
			double zDepth = (args >= 9 ? lua.ToNumber(9) : 0);

			lua.Pop(args);

			try
			{
				// The angle is passed through Calc.Wrap with bounds 0 and 2π before it reaches the
				// game, so callers may pass any number of turns.
				mg.DrawSprite(id, x, y, Calc.Wrap(angle, 0, (float)(Math.PI * 2)), alpha, frame, scale, vscl, zDepth);
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// Creates a sprite instance from a name and returns true plus a handle whose __gc frees
		/// it, or false plus the exception message.
		/// </summary>
		private static int sprite(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			// ToString on a missing or non-string argument passes its result straight to
			// MakeSprite, which decides how to fail.
			var name = lua.ToString(1);
			lua.Pop(args);

			int id;

			try
			{
				id = mg.MakeSprite(name);
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			lua.PushBoolean(true);
			UDSprite.Push(lua);
			UDSprite.Set(lua, "id", id);

			return 2;
		}

		/// <summary>
		/// Returns the platform tick counter as a Lua float, and works without a context.
		/// </summary>
		private static int tickcount(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);

			int pop = lua.GetTop();
			lua.Pop(pop);

			lua.PushNumber(Platform.Time.Ticks);
			return 1;
		}

		/// <summary>
		/// Returns elapsed seconds: real time when the first argument is truthy, game time
		/// otherwise. With no context it falls back to the global game clock and ignores the flag.
		/// </summary>
		private static int time(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			// Only Lua's nil and false are falsy, so time(0) still selects real time.
			bool real = (args >= 1 ? lua.ToBoolean(1) : false);
			lua.Pop(args);

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg != null)
			{
				lua.PushNumber((real ? mg.RealTime : mg.GameTime));
			}
			else
			{
				lua.PushNumber(Time.Game.TotalSeconds);
			}

			return 1;
		}

		/// <summary>
		/// Pauses music on a truthy argument and resumes it otherwise; calling with no argument
		/// therefore resumes.
		/// </summary>
		private static int pausemus(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			bool pause = (args >= 1 ? lua.ToBoolean(1) : false);
			lua.Pop(args);

			try
			{
				mg.PauseMusic(pause);
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// Plays a music resource by name or id, or stops music when called with nothing or nil.
		/// </summary>
		private static int playmus(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			// This branch returns without clearing the stack, and Lua takes zero results from it.
			if (args == 0 || lua.IsNil(1))
			{
				mg.StopMusic();
				return 0;
			}

			ResourceIdentifier file;
			if (!GetIdentifier(lua, 1, "playmus", out file)) { return 2; }

			// Maps the start argument: missing gives 0, true gives 0, false or nil gives -1, a
			// number is used as is, and any other type gives 0. So playmus("a", false) passes
			// start -1.
			double start = (args >= 2 ? (lua.IsBoolean(2) ? (lua.ToBoolean(2) ? 0 : -1) : (lua.IsNumber(2) ? lua.ToNumber(2) : (lua.IsNil(2) ? -1 : 0))) : 0);
			// An omitted volume reuses the game's current music volume, while a non-number volume
			// becomes 0.
			int volume = (args >= 3 ? (int)lua.ToNumber(3) : mg.MusicVolume);

			lua.Pop(args);

			try
			{
				mg.PlayMusic(file, start, volume);
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// Plays a sound effect with optional volume (default 100), pitch (default 1) and pan
		/// (default 0); each option is used only when it is a number.
		/// </summary>
		private static int playsfx(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			ResourceIdentifier file;
			if (!GetIdentifier(lua, 1, "playsfx", out file)) { return 2; }

			// Unlike playmus, a non-number volume here falls back to the default instead of
			// becoming 0.
			int volume = (args >= 2 && lua.IsNumber(2) ? (int)lua.ToNumber(2) : 100);
			double pitch = (args >= 3 && lua.IsNumber(3) ? lua.ToNumber(3) : 1);
			double pan = (args >= 4 && lua.IsNumber(4) ? lua.ToNumber(4) : 0);

			lua.Pop(args);

			try
			{
				mg.PlaySound(file, volume, pitch, pan);
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// Sets the music volume when an argument is given, then returns the current volume either
		/// way; it returns 0 when no context is current.
		/// </summary>
		private static int musvol(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null)
			{
				Lua.FromIntPtr(state).Pop(Lua.FromIntPtr(state).GetTop());

				Lua.FromIntPtr(state).PushInteger(0);
				return 1;
			}

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			// A non-number argument sets the volume to 0.
			if (args >= 1) { mg.MusicVolume = (int)lua.ToNumber(1); }
			lua.Pop(args);

			lua.PushInteger(mg.MusicVolume);
			return 1;
		}

		/// <summary>
		/// Returns the game's MusicState as an integer, or 0 when no context is current.
		/// </summary>
		private static int musstate(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null)
			{
				Lua.FromIntPtr(state).Pop(Lua.FromIntPtr(state).GetTop());

				Lua.FromIntPtr(state).PushInteger(0);
				return 1;
			}

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			lua.Pop(args);

			lua.PushInteger((int)mg.MusicState);
			return 1;
		}

		/// <summary>
		/// Returns the screen width for no argument or nil, the width of a map, sprite or surface
		/// handle, or the width of a named or numbered resource. Any failure returns 0 rather than
		/// an error pair.
		/// </summary>
		private static int getwidth(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			// The screen branch needs no context, so scripts can query screen size before a game
			// is current.
			if (args == 0 || lua.IsNil(1))
			{
				lua.Pop(args);

				lua.PushInteger(Core.ScreenWidth);
				return 1;
			}

			var mg = GetContext(lua);
			if (mg == null)
			{
				Lua.FromIntPtr(state).Pop(Lua.FromIntPtr(state).GetTop());

				Lua.FromIntPtr(state).PushInteger(0);
				return 1;
			}

			// -1 marks an id as unused; at most one of the three ids is set, and the file
			// identifier is used only when all three remain -1.
			int mapID = -1;
			int spriteID = -1;
			int surfID = -1;
			ResourceIdentifier file = default(ResourceIdentifier);

			if (lua.IsUserData(1))
			{
				// IsUserData was already checked, so the tag checks skip it.
				if (UDMap.IsType(lua, 1, args, checkIfUserData: false))
				{
					mapID = (int)UDMap.GetNumber(lua, "id", 1);
				}
				else if (UDSprite.IsType(lua, 1, args, checkIfUserData: false))
				{
					spriteID = (int)UDSprite.GetNumber(lua, "id", 1);
				}
				else if (UDSurface.IsType(lua, 1, args, checkIfUserData: false))
				{
					surfID = (int)UDSurface.GetNumber(lua, "id", 1);
				}
				else
				{
					// Any other userdata, such as one from another library, yields 0.
					Lua.FromIntPtr(state).Pop(Lua.FromIntPtr(state).GetTop());

					Lua.FromIntPtr(state).PushInteger(0);
					return 1;
				}
			}
			else if (!GetIdentifier(lua, 1, "getwidth", out file, "a string, number, map, sprite, or software surface"))
			{
				// GetIdentifier has already pushed false and a message here, but this path clears
				// them and returns 0 to keep getwidth's single-number contract.
				Lua.FromIntPtr(state).Pop(Lua.FromIntPtr(state).GetTop());

				Lua.FromIntPtr(state).PushInteger(0);
				return 1;
			}

			// Identifiers and handle ids were all read, so the stack can be cleared before the
			// result is pushed.
			lua.Pop(args);

			// The order of these checks mirrors the tag dispatch above; an id of 0 is valid
			// because the tests are >= 0.
			if (mapID >= 0) { lua.PushInteger((long)mg.GetMapWidth(mapID)); }
			else if (spriteID >= 0) { lua.PushInteger((long)mg.GetSpriteWidth(spriteID)); }
			else if (surfID >= 0) { lua.PushInteger((long)mg.GetSurfaceWidth(surfID)); }
			else { lua.PushInteger((long)mg.GetWidth(file)); }
			return 1;
		}

		/// <summary>
		/// Mirror of getwidth for heights, with the same dispatch, sentinel ids and 0-on-failure
		/// behaviour.
		/// </summary>
		private static int getheight(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			if (args == 0 || lua.IsNil(1))
			{
				lua.Pop(args);
				lua.PushInteger(Core.ScreenHeight);
				return 1;
			}

			var mg = GetContext(lua);
			if (mg == null)
			{
				Lua.FromIntPtr(state).Pop(Lua.FromIntPtr(state).GetTop());

				Lua.FromIntPtr(state).PushInteger(0);
				return 1;
			}

			int mapID = -1;
			int spriteID = -1;
			int surfID = -1;
			ResourceIdentifier file = default(ResourceIdentifier);

			if (lua.IsUserData(1))
			{
				if (UDMap.IsType(lua, 1, args, checkIfUserData: false))
				{
					mapID = (int)UDMap.GetNumber(lua, "id", 1);
				}
				else if (UDSprite.IsType(lua, 1, args, checkIfUserData: false))
				{
					spriteID = (int)UDSprite.GetNumber(lua, "id", 1);
				}
				else if (UDSurface.IsType(lua, 1, args, checkIfUserData: false))
				{
					surfID = (int)UDSurface.GetNumber(lua, "id", 1);
				}
				else
				{
					Lua.FromIntPtr(state).Pop(Lua.FromIntPtr(state).GetTop());

					Lua.FromIntPtr(state).PushInteger(0);
					return 1;
				}
			}
			else if (!GetIdentifier(lua, 1, "getheight", out file, "a string, number, map, sprite, or software surface"))
			{
				Lua.FromIntPtr(state).Pop(Lua.FromIntPtr(state).GetTop());

				Lua.FromIntPtr(state).PushInteger(0);
				return 1;
			}

			lua.Pop(args);

			if (mapID >= 0) { lua.PushInteger((long)mg.GetMapHeight(mapID)); }
			else if (spriteID >= 0) { lua.PushInteger((long)mg.GetSpriteHeight(spriteID)); }
			else if (surfID >= 0) { lua.PushInteger((long)mg.GetSurfaceHeight(surfID)); }
			else { lua.PushInteger((long)mg.GetHeight(file)); }
			return 1;
		}

		/// <summary>
		/// Reads one tile and returns three values: true, the tileset name or nil, and the tile
		/// value. Failures return false plus a message.
		/// </summary>
		private static int gettile(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			int id = -1;
			ResourceIdentifier file = default(ResourceIdentifier);

			// A map may be given as a handle (using the clone's id) or as a resource identifier
			// (using the loaded map), and each takes its own GetTile overload.
			if (lua.IsUserData(1))
			{
				if (!UDMap.IsType(lua, 1, args, checkIfUserData: false))
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString("first argument to gettile must be a map");
					return 2;
				}

				id = (int)UDMap.GetNumber(lua, "id", 1);
			}
			else if (!GetIdentifier(lua, 1, "gettile", out file, "a map"))
			{
				return 2;
			}

			// Coordinates default to 0; a missing or non-string layer passes null, whose meaning
			// is left to the game.
			int x = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int y = (args >= 3 ? (int)lua.ToNumber(3) : 0);
			// IsString also accepts numbers, so a numeric layer argument is converted to its
			// string form.
			var layer = (args >= 4 && lua.IsString(4) ? lua.ToString(4) : null);

			lua.Pop(args);

			string tilesetName = null;
			int tileValue = 0;
			try
			{
				if (id < 0)
				{
					mg.GetTile(file, x, y, layer, out tilesetName, out tileValue);
				}
				else
				{
					mg.GetTile(id, x, y, layer, out tilesetName, out tileValue);
				}
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			// tileValue stays 0 if the game leaves it unchanged, and a null tileset name becomes
			// nil rather than an empty string.
			lua.PushBoolean(true);
			if (tilesetName == null) { lua.PushNil(); }
			else { lua.PushString(tilesetName); }
			lua.PushInteger(tileValue);
			return 3;
		}

		/// <summary>
		/// Writes a tile: the arguments after the map are x, y, layer, tileset name and value, with
		/// numbers defaulting to 0 and strings to null.
		/// </summary>
		private static int settile(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			int id = -1;
			ResourceIdentifier file = default(ResourceIdentifier);

			if (lua.IsUserData(1))
			{
				if (!UDMap.IsType(lua, 1, args, checkIfUserData: false))
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString("first argument to settile must be a map");
					return 2;
				}

				id = (int)UDMap.GetNumber(lua, "id", 1);
			}
			else if (!GetIdentifier(lua, 1, "settile", out file, "a map"))
			{
				return 2;
			}

			int x = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int y = (args >= 3 ? (int)lua.ToNumber(3) : 0);
			var layer = (args >= 4 && lua.IsString(4) ? lua.ToString(4) : null);
			// A null tileset name is passed on as is; whether it clears the tile or is rejected is
			// up to SetTile.
			var set = (args >= 5 && lua.IsString(5) ? lua.ToString(5) : null);
			int val = (args >= 6 ? (int)lua.ToNumber(6) : 0);

			lua.Pop(args);

			try
			{
				if (id < 0)
				{
					mg.SetTile(file, x, y, layer, set, val);
				}
				else
				{
					mg.SetTile(id, x, y, layer, set, val);
				}
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// Clears the tile at x, y on an optional layer for either a map handle or a map
		/// identifier.
		/// </summary>
		private static int cleartile(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			int id = -1;
			ResourceIdentifier file = default(ResourceIdentifier);

			if (lua.IsUserData(1))
			{
				if (!UDMap.IsType(lua, 1, args, checkIfUserData: false))
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString("first argument to cleartile must be a map");
					return 2;
				}

				id = (int)UDMap.GetNumber(lua, "id", 1);
			}
			else if (!GetIdentifier(lua, 1, "cleartile", out file, "a map"))
			{
				return 2;
			}

			int x = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int y = (args >= 3 ? (int)lua.ToNumber(3) : 0);
			var layer = (args >= 4 && lua.IsString(4) ? lua.ToString(4) : null);

			lua.Pop(args);

			try
			{
				if (id < 0)
				{
					mg.ClearTile(file, x, y, layer);
				}
				else
				{
					mg.ClearTile(id, x, y, layer);
				}
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// Makes a named layer visible; unlike the tile functions, the layer name is required here
		/// and its absence returns false plus a message.
		/// </summary>
		private static int showlayer(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			int id = -1;
			ResourceIdentifier file = default(ResourceIdentifier);

			if (lua.IsUserData(1))
			{
				if (!UDMap.IsType(lua, 1, args, checkIfUserData: false))
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString("first argument to showlayer must be a map");
					return 2;
				}

				id = (int)UDMap.GetNumber(lua, "id", 1);
			}
			else if (!GetIdentifier(lua, 1, "showlayer", out file, "a map"))
			{
				return 2;
			}

			// The layer check happens before the stack is cleared, and its failure path clears the
			// stack itself.
			var layer = (args >= 2 && lua.IsString(2) ? lua.ToString(2) : null);
			if (layer == null)
			{
				lua.Pop(lua.GetTop());

				lua.PushBoolean(false);
				lua.PushString("second argument to showlayer must be a layer name string");
				return 2;
			}

			lua.Pop(args);

			try
			{
				if (id < 0)
				{
					mg.ShowLayer(file, layer);
				}
				else
				{
					mg.ShowLayer(id, layer);
				}
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// Counterpart to showlayer that hides the named layer, with the same argument rules and
		/// error pairs.
		/// </summary>
		private static int hidelayer(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			int id = -1;
			ResourceIdentifier file = default(ResourceIdentifier);

			if (lua.IsUserData(1))
			{
				if (!UDMap.IsType(lua, 1, args, checkIfUserData: false))
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString("first argument to hidelayer must be a map");
					return 2;
				}

				id = (int)UDMap.GetNumber(lua, "id", 1);
			}
			else if (!GetIdentifier(lua, 1, "hidelayer", out file, "a map"))
			{
				return 2;
			}

			var layer = (args >= 2 && lua.IsString(2) ? lua.ToString(2) : null);
			if (layer == null)
			{
				lua.Pop(lua.GetTop());

				lua.PushBoolean(false);
				lua.PushString("second argument to hidelayer must be a layer name string");
				return 2;
			}

			lua.Pop(args);

			try
			{
				if (id < 0)
				{
					mg.HideLayer(file, layer);
				}
				else
				{
					mg.HideLayer(id, layer);
				}
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// __gc metamethod for map handles; it frees the cloned map id only when a context is
		/// current and the tag matches.
		/// </summary>
		private static int map__gc(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg != null)
			{
				if (!UDMap.IsType(lua, 1, args)) { lua.Pop(args); return 0; }

				int id = (int)UDMap.GetNumber(lua, "id", 1);
				mg.FreeMap(id);
			}

			lua.Pop(args);
			return 0;
		}

		/// <summary>
		/// Copies a map into a new engine map and returns true plus a handle that frees the copy on
		/// collection. The source can be a handle, which copies its current state through
		/// CloneMapFromID, or an identifier, which clones the resource.
		/// </summary>
		private static int clonemap(IntPtr state)
		{
			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			Lua lua = Lua.FromIntPtr(state);

			int cloned;
			if (lua.IsUserData(1))
			{
				// No args value is passed, so IsType reads the stack size itself.
				if (!UDMap.IsType(lua, 1, checkIfUserData: false))
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString("first argument to clonemap must be a map");
					return 2;
				}

				int id = (int)UDMap.GetNumber(lua, "id", 1);

				// The id was already copied out, so the stack can be cleared before the clone call
				// and its error pushes.
				lua.Pop(lua.GetTop());

				try
				{
					cloned = mg.CloneMapFromID(id);
				}
				catch (Exception ex)
				{
					lua.PushBoolean(false);
					lua.PushString(ex.Message);
					return 2;
				}
			}
			else
			{
				ResourceIdentifier file;
				if (!GetIdentifier(lua, 1, "clonemap", out file, "a map")) { return 2; }

				lua.Pop(lua.GetTop());

				try
				{
					cloned = mg.CloneMap(file);
				}
				catch (Exception ex)
				{
					lua.PushBoolean(false);
					lua.PushString(ex.Message);
					return 2;
				}
			}

			// The new handle's "id" holds the clone's id, not the source's, so collecting it never
			// frees the original.
			lua.PushBoolean(true);
			UDMap.Push(lua);
			UDMap.Set(lua, "id", cloned);

			return 2;
		}

		/// <summary>
		/// Clears the screen; colour defaults to black and the second argument to true when
		/// omitted, and its meaning belongs to LuaMiniGame.Clear.
		/// </summary>
		private static int cls(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg != null)
			{
				var col = GetColor(lua, 1, args);
				// The flag is read before the stack is popped, so it sees the caller's argument.
				mg.Clear((col.HasColor ? col.Color : Color.Black), (args >= 2 ? lua.ToBoolean(2) : true));
			}

			lua.Pop(args);
			return 0;
		}

		private static int cleardepth(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg != null)
			{
				mg.ClearDepth();
			}

			lua.Pop(args);
			return 0;
		}

		/// <summary>
		/// Sets the default drawing colour, which falls back to white when the argument is missing
		/// or nil.
		/// </summary>
		private static int color(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg != null)
			{
				var col = GetColor(lua, 1, args);
				// GetColor can turn a small number into a palette lookup, so color(3) picks
				// palette entry 3 rather than a near-black packed value.
				mg.DefaultColor = (col.HasColor ? col.Color : Color.White);
			}

			lua.Pop(args);
			return 0;
		}

		/// <summary>
		/// Draws a rectangle from x, y, width, height (all defaulting to 0), an optional colour and
		/// a depth; it returns nothing and does nothing without a context.
		/// </summary>
		private static int drawrect(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg != null)
			{
				int x = (args >= 1 ? (int)lua.ToNumber(1) : 0);
				int y = (args >= 2 ? (int)lua.ToNumber(2) : 0);
				int width = (args >= 3 ? (int)lua.ToNumber(3) : 0);
				int height = (args >= 4 ? (int)lua.ToNumber(4) : 0);
				// The whole ColorArg is passed on, so DrawRect can tell an omitted colour from an
				// explicit one through HasColor.
				var col = GetColor(lua, 5, args);
				double zDepth = (args >= 6 ? lua.ToNumber(6) : 0);
				mg.DrawRect(x, y, width, height, col, zDepth);
			}

			lua.Pop(args);
			return 0;
		}

		/// <summary>
		/// Draws one tile from a sheet given as a surface handle or as a resource identifier; the
		/// arguments after the source are tile number, x, y, colour and depth.
		/// </summary>
		private static int drawtile(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			int surf = -1;
			ResourceIdentifier file = default(ResourceIdentifier);
			if (lua.IsUserData(1))
			{
				// Only surface handles are accepted as userdata here; map or sprite handles get
				// the error pair.
				if (UDSurface.IsType(lua, 1))
				{
					surf = (int)UDSurface.GetNumber(lua, "id", 1);
				}
				else
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString("first argument to drawtile must be a string, number, or software surface");
					return 2;
				}
			}
			else if (!GetIdentifier(lua, 1, "drawtile", out file, "a string, number, or software surface"))
			{
				return 2;
			}

			// The source is validated before the context; either failure leaves a
			// false-plus-message pair for the return of 2.
			var mg = GetContext(lua);
			if (mg == null) { return 2; }

			int tile = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int x = (args >= 3 ? (int)lua.ToNumber(3) : 0);
			int y = (args >= 4 ? (int)lua.ToNumber(4) : 0);
			var col = GetColor(lua, 5, args);
			double zDepth = (args >= 6 ? lua.ToNumber(6) : 0);

			lua.Pop(args);

			try
			{
				if (surf >= 0)
				{
					mg.DrawTile(surf, tile, x, y, col, zDepth);
				}
				else
				{
					mg.DrawTile(file, tile, x, y, col, zDepth);
				}
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// Draws a whole tilemap at x, y (defaulting to 0) from a map handle or a map identifier.
		/// </summary>
		private static int drawmap(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = GetContext(Lua.FromIntPtr(state));
			if (mg == null) { return 2; }

			int id = -1;
			ResourceIdentifier file = default(ResourceIdentifier);

			if (lua.IsUserData(1))
			{
				if (!UDMap.IsType(lua, 1, args, checkIfUserData: false))
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString("first argument to drawmap must be a map");
					return 2;
				}

				id = (int)UDMap.GetNumber(lua, "id", 1);
			}
			else if (!GetIdentifier(lua, 1, "drawmap", out file, "a map"))
			{
				return 2;
			}

			int x = (args >= 2 ? (int)lua.ToNumber(2) : 0);
			int y = (args >= 3 ? (int)lua.ToNumber(3) : 0);

			lua.Pop(args);

			try
			{
				if (id < 0)
				{
					mg.DrawTileMap(file, x, y);
				}
				else
				{
					mg.DrawTileMap(id, x, y);
				}
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 0;
		}

		/// <summary>
		/// drawimg and drawrot share one implementation; the flag selects whether three transform
		/// arguments precede the source rectangle.
		/// </summary>
		private static int drawimg(IntPtr state)
		{
			return draw(state, false, "drawimg");
		}
		private static int drawrot(IntPtr state) { return draw(state, true, "drawrot"); }

		/// <summary>
		/// Argument layouts are drawimg(src, x, y, sx, sy, sw, sh, ox, oy, col, z) and drawrot(src,
		/// x, y, angle, scale, vscl, sx, sy, sw, sh, ox, oy, col, z). Fewer arguments than the
		/// first source field draws the whole image, up to sh draws a source rectangle, and from ox
		/// onward draws scaled with origin, colour and depth.
		/// </summary>
		private static int draw(IntPtr state, bool isRot, string func)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			int surf = -1;
			ResourceIdentifier file = default(ResourceIdentifier);
			if (lua.IsUserData(1))
			{
				if (UDSurface.IsType(lua, 1))
				{
					surf = (int)UDSurface.GetNumber(lua, "id", 1);
				}
				else
				{
					lua.Pop(lua.GetTop());

					lua.PushBoolean(false);
					lua.PushString(string.Format("first argument to {0} must be a string, number, or software surface", func));
					return 2;
				}
			}
			else if (!GetIdentifier(lua, 1, func, out file, "a string, number, or software surface"))
			{
				return 2;
			}

			var mg = GetContext(lua);
			if (mg == null) { return 2; }

			// Shifts every source-rectangle position by three for drawrot, so its sx is argument 7
			// rather than 4.
			int dstoffset = (isRot ? 3 : 0);

			double x = (args >= 2 ? lua.ToNumber(2) : 0);
			double y = (args >= 3 ? lua.ToNumber(3) : 0);
			double angle = 0;
			double scale = 0;
			double vscl = 0;

			// drawimg keeps angle, scale and vertical scale at 0, and the game methods receive
			// those zeros.
			if (isRot)
			{
				angle = (args >= 4 ? lua.ToNumber(4) : 0);
				scale = (args >= 5 ? lua.ToNumber(5) : 0);
				vscl = (args >= 6 ? lua.ToNumber(6) : 0);
			}

			// For drawimg with args 7, as in drawimg("a", 10, 20, 0, 0, 16, 16), this branch runs
			// and, with fewer than 8 arguments, calls DrawSource with a 16 by 16 rectangle at 0, 0
			// drawn at 10, 20.
			if (args >= 4 + dstoffset)
			{
				double sx1 = (args >= 4 + dstoffset ? lua.ToNumber(4 + dstoffset) : 0);
				double sy1 = (args >= 5 + dstoffset ? lua.ToNumber(5 + dstoffset) : 0);
				// ToNumberX yields null for a non-number, so passing nil for width or height lets
				// the game choose a default size, while an omitted argument gives 0.
				double? sw = (args >= 6 + dstoffset ? lua.ToNumberX(6 + dstoffset) : 0);
				double? sh = (args >= 7 + dstoffset ? lua.ToNumberX(7 + dstoffset) : 0);

				// Offsets, colour and depth only exist in the scaled form, so their presence
				// selects DrawScaled.
				if (args >= 8 + dstoffset)
				{
					double? srcOffsetX = (args >= 8 + dstoffset ? lua.ToNumberX(8 + dstoffset) : 0);
					double? srcOffsetY = (args >= 9 + dstoffset ? lua.ToNumberX(9 + dstoffset) : 0);
					var col = GetColor(lua, 10 + dstoffset, args);
					double zDepth = (args >= 11 + dstoffset ? lua.ToNumber(11 + dstoffset) : 0);

					lua.Pop(args);

					try
					{
						if (surf >= 0)
						{
							mg.DrawScaled(surf, sx1, sy1, sw, sh, x, y, srcOffsetX, srcOffsetY, angle, scale, vscl, col, zDepth);
						}
						else
						{
							mg.DrawScaled(file, sx1, sy1, sw, sh, x, y, srcOffsetX, srcOffsetY, angle, scale, vscl, col, zDepth);
						}
					}
					catch (Exception ex)
					{
						lua.PushBoolean(false);
						lua.PushString(ex.Message);
						return 2;
					}
				}
				else
				{
					// The source-rectangle form truncates all coordinates to integers, while
					// DrawScaled keeps fractional values.
					lua.Pop(args);

					try
					{
						if (surf >= 0)
						{
							// A null width or height is kept null when narrowed to int, preserving
							// the "use the default" meaning.
							mg.DrawSource(surf, (int)sx1, (int)sy1, (sw.HasValue ? (int)sw.GetValueOrDefault() : default(int?)), (sh.HasValue ? (int)sh.GetValueOrDefault() : default(int?)), (int)x, (int)y, angle, scale, vscl);
						}
						else
						{
							mg.DrawSource(file, (int)sx1, (int)sy1, (sw.HasValue ? (int)sw.GetValueOrDefault() : default(int?)), (sh.HasValue ? (int)sh.GetValueOrDefault() : default(int?)), (int)x, (int)y, angle, scale, vscl);
						}
					}
					catch (Exception ex)
					{
						lua.PushBoolean(false);
						lua.PushString(ex.Message);
						return 2;
					}
				}
			}
			else
			{
				// Whole-image form; x and y are truncated to integers here as well.
				lua.Pop(args);

				try
				{
					if (surf >= 0)
					{
						mg.DrawImage(surf, (int)x, (int)y, angle, scale, vscl);
					}
					else
					{
						mg.DrawImage(file, (int)x, (int)y, angle, scale, vscl);
					}
				}
				catch (Exception ex)
				{
					lua.PushBoolean(false);
					lua.PushString(ex.Message);
					return 2;
				}
			}

			return 0;
		}

		/// <summary>
		/// Reads a text resource and returns true plus its contents, or false plus a message.
		/// </summary>
		private static int gettext(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			ResourceIdentifier file;
			if (!GetIdentifier(lua, 1, "gettext", out file)) { return 2; }

			lua.Pop(args);

			var mg = GetContext(lua);
			if (mg == null) { return 2; }

			string text;
			try
			{
				text = mg.GetLuaText(file);
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			lua.PushBoolean(true);
			lua.PushString(text);

			return 2;
		}

		/// <summary>
		/// Reads a binary resource and returns true plus a table of its values at keys 1 through
		/// Length, so byte 0 of the data is at key 1.
		/// </summary>
		private static int getbin(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			ResourceIdentifier file;
			if (!GetIdentifier(lua, 1, "getbin", out file)) { return 2; }

			lua.Pop(args);

			var mg = GetContext(lua);
			if (mg == null) { return 2; }

			BinaryData bin;
			try
			{
				bin = mg.GetLuaBinary(file);
			}
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			lua.PushBoolean(true);

			// Pre-sizes the array part to the byte count, and each SetInteger pops the pushed
			// value, leaving the table on top.
			lua.CreateTable(bin.Length, 0);
			for (int i = 0; i < bin.Length; i++)
			{
				lua.PushInteger(bin[i]);
				lua.SetInteger(-2, i + 1);
			}

			return 2;
		}

		/// <summary>
		/// Defines a sprite from binary resource data, a name and a descriptor table. The table is
		/// converted to JVal first, so a table that cannot be converted fails before any data is
		/// read.
		/// </summary>
		private static int definesprite(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			var mg = GetContext(lua);
			if (mg == null) { return 2; }

			ResourceIdentifier file;
			if (!GetIdentifier(lua, 1, "definesprite", out file)) { return 2; }

			if (!lua.IsString(2))
			{
				lua.Pop(args);

				lua.PushBoolean(false);
				lua.PushString("second argument to definesprite must be a string");
				return 2;
			}
			if (!lua.IsTable(3))
			{
				lua.Pop(args);

				lua.PushBoolean(false);
				lua.PushString("third argument to definesprite must be a table");
				return 2;
			}

			string name = lua.ToString(2);
			if (args >= 4) { lua.ToBoolean(4); }

			// Jsonify reads and then pops the value at the index it is given, so the table is
			// copied to the top to leave argument 3 in place.
			lua.PushCopy(3);

			JVal json;
			// Any exception from conversion maps to one generic message, with the stack cleared
			// first.
			try { json = Jsonify(lua, lua.GetTop()); }
			catch
			{
				lua.Pop(lua.GetTop());

				lua.PushBoolean(false);
				lua.PushString("table was not valid json");
				return 2;
			}

			BinaryData bin;
			try { bin = mg.GetLuaBinary(file); }
			catch (Exception ex)
			{
				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			// The results are true and nil, giving two values like the other wrapped functions.
			mg.DefineSprite(bin, name, json);

			lua.Pop(lua.GetTop());

			lua.PushBoolean(true);
			lua.PushNil();
			return 2;
		}

		/// <summary>
		/// Serialises the table in argument 1 to a JSON string and returns true plus the string, or
		/// false plus a message.
		/// </summary>
		private static int stringify(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			if (!lua.IsTable(1))
			{
				lua.Pop(args);

				lua.PushBoolean(false);
				lua.PushString("first argument to stringify must be a table");
				return 2;
			}
			// Stringify pops the value it serialises, so extra arguments are removed to put the
			// table on top, where the GetTop index below points.
			if (args > 1) { lua.Pop(args - 1); }

			string json;
			try { json = Stringify(lua, lua.GetTop()); }
			catch
			{
				lua.Pop(lua.GetTop());

				lua.PushBoolean(false);
				lua.PushString("table was not valid json");
				return 2;
			}

			lua.Pop(lua.GetTop());

			lua.PushBoolean(true);
			lua.PushString(json);
			return 2;
		}

		/// <summary>
		/// Parses a JSON string into Lua values. A missing, empty or blank argument returns true
		/// plus nil, a parse error returns false plus the parser's message, and success returns
		/// true plus the value.
		/// </summary>
		private static int jsonparse(IntPtr state)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();

			// With no arguments, nil is treated as valid empty input rather than as an error.
			if (args < 1) { lua.Pop(args); lua.PushBoolean(true); lua.PushNil(); return 2; }

			string json = lua.ToString(1);
			lua.Pop(args);

			// Per the IsNullOrEmpty(true) check, blank text is treated like no input.
			if (json.IsNullOrEmpty(true)) { lua.PushBoolean(true); lua.PushNil(); return 2; }

			JVal val;
			try { val = JVal.Parse(json); }
			catch (Exception ex) { lua.PushBoolean(false); lua.PushString(ex.Message); return 2; }

			lua.PushBoolean(true);

			// If building the Lua value fails partway, the partial tables and the already-pushed
			// true are cleared before the error pair is pushed.
			try { PushJsonValue(lua, val); }
			catch (Exception ex)
			{
				lua.Pop(lua.GetTop());

				lua.PushBoolean(false);
				lua.PushString(ex.Message);
				return 2;
			}

			return 2;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// One builder per thread, shared across the recursive Stringify calls on that thread; each
		/// call appends after the existing content and removes only its own slice.
		/// </summary>
		[ThreadStatic]
		private static System.Text.StringBuilder _stringifyBuilder;
		private static System.Text.StringBuilder stringifyBuilder { get { return (_stringifyBuilder ?? (_stringifyBuilder = new System.Text.StringBuilder())); } }

		/// <summary>
		/// Serialises the value at index and pops one value from the top, so callers must pass the
		/// top index. Functions, userdata and nil become null, tables with a sequence length become
		/// arrays, and tables without one become objects.
		/// </summary>
		public static string Stringify(Lua lua, int index)
		{
			LuaType type = lua.Type(index);
			string result = "null";

			switch (type)
			{
				case LuaType.Boolean: result = (lua.ToBoolean(index) ? "true" : "false"); break;
				// Numbers are formatted with the invariant culture, so a decimal point is used
				// whatever the current locale.
				case LuaType.Number: result = lua.ToNumber(index).ToStringInvariant(); break;
				case LuaType.String: result = string.Format("\"{0}\"", lua.ToString(index).Escape(StringEscapeStyle.Json)); break;
				case LuaType.Table:
					// The slice from sbStart to the end belongs to this call, and nested calls for
					// child values build and remove their own slices above it.
					var sb = stringifyBuilder;
					int sbStart = sb.Length;
					try
					{
						long length = lua.Length(index);
						// A table with length 0 is written as an object, so an empty table
						// produces {} rather than [].
						if (length == 0)
						{
							sb.Append("{");
							lua.PushNil();
							bool first = true;
							while (lua.Next(index))
							{
								// Only string keys are kept, and other entries are popped and
								// skipped. Number keys in a table whose length is 0, such as {[2]
								// = "x"}, are dropped.
								if (lua.Type(-2) != LuaType.String) { lua.Pop(1); continue; }

								string key = string.Format("\"{0}\"", lua.ToString(-2).Escape(StringEscapeStyle.Json));
								// The recursive call pops the value, leaving the key on top for
								// the next lua.Next step.
								string value = Stringify(lua, lua.GetTop());

								if (first) { first = false; } else { sb.Append(","); }
								sb.Append(key); sb.Append(':'); sb.Append(value);
							}
							sb.Append("}");
						}
						else
						{
							// Only keys 1 through length are written; string keys in the same
							// table are ignored, so {1, 2, a = 3} becomes [1,2].
							sb.Append("[");
							bool first = true;
							for (int j = 1; j <= length; j++)
							{
								// Pushes element j so the recursive call can serialise it at the
								// top and pop it.
								lua.GetInteger(index, j);
								string value = Stringify(lua, lua.GetTop());

								if (first) { first = false; } else { sb.Append(","); }
								sb.Append(value);
							}
							sb.Append("]");
						}
						// Copies just this call's slice out before the finally block trims it from
						// the shared builder.
						result = sb.ToString(sbStart, sb.Length - sbStart);
					}
					finally
					{
						// Runs on exceptions too, so a failed nested serialisation cannot leave
						// stray text in the thread's builder.
						sb.Remove(sbStart, sb.Length - sbStart);
					}
					break;
			}

			// Pops the value being serialised; this is why callers push a copy or move the value
			// to the top first.
			lua.Pop(1);

			return result;
		}

		/// <summary>
		/// Same traversal and key rules as Stringify but builds a JVal tree; it also pops one value
		/// from the top, so the index must be the top.
		/// </summary>
		public static JVal Jsonify(Lua lua, int index)
		{
			LuaType type = lua.Type(index);
			JVal val = JVal.Null;

			switch (type)
			{
				case LuaType.Boolean: val = new JVal(lua.ToBoolean(index)); break;
				case LuaType.Number: val = new JVal(lua.ToNumber(index)); break;
				case LuaType.String: val = new JVal(lua.ToString(index)); break;
				case LuaType.Table:
					// The length test decides the JSON kind here too: 0 gives an object with only
					// string keys, and anything else gives an array of elements 1 through length.
					long length = lua.Length(index);
					if (length == 0)
					{
						val = JVal.NewObject();
						lua.PushNil();
						while (lua.Next(index))
						{
							if (lua.Type(-2) != LuaType.String) { lua.Pop(1); continue; }

							string key = lua.ToString(-2);
							JVal value = Jsonify(lua, lua.GetTop());

							val[key] = value;
						}
					}
					else
					{
						val = JVal.NewArray();
						for (int i = 1; i <= length; i++)
						{
							lua.GetInteger(index, i);
							JVal value = Jsonify(lua, lua.GetTop());

							val.Add(value);
						}
					}
					break;
			}

			lua.Pop(1);

			return val;
		}

		/// <summary>
		/// Pushes exactly one Lua value for val; null becomes nil, and objects and arrays recurse
		/// through the two helpers below.
		/// </summary>
		public static void PushJsonValue(Lua lua, JVal val)
		{
			// Because null becomes nil, a null member of an object leaves its key absent in the
			// Lua table, and a null array element leaves a gap.
			if (val.IsNull)
			{
				lua.PushNil(); return;
			}

			if (val.IsString)
			{
				lua.PushString((string)val); return;
			}

			if (val.IsNumber)
			{
				lua.PushNumber((double)val); return;
			}

			if (val.IsBool)
			{
				lua.PushBoolean((bool)val); return;
			}

			if (val.IsObject)
			{
				PushJsonObject(lua, val); return;
			}

			if (val.IsArray)
			{
				PushJsonArray(lua, val); return;
			}
		}

		/// <summary>
		/// Creates a table sized for the object's members and stores each converted member by key.
		/// </summary>
		public static void PushJsonObject(Lua lua, JVal obj)
		{
			lua.CreateTable(0, obj.Count);

			foreach (var kvp in obj.Pairs)
			{
				PushJsonValue(lua, kvp.Value);
				// SetField pops the pushed value, so the new table stays at -2 relative to each
				// next value.
				lua.SetField(-2, kvp.Key);
			}
		}

		/// <summary>
		/// Converts a zero-based JVal array into a Lua table with keys starting at 1, so element 0
		/// ends up at key 1.
		/// </summary>
		public static void PushJsonArray(Lua lua, JVal arr)
		{
			lua.CreateTable(arr.Count, 0);

			for (int i = 0; i < arr.Count; i++)
			{
				PushJsonValue(lua, arr[i]);
				lua.SetInteger(-2, i + 1);
			}
		}

		#endregion

		#region Loading

		private static int loadresource(IntPtr state) { return load(state, "loadresource"); }
		private static int loadbuiltin(IntPtr state) { return load(state, "loadbuiltin", true); }

		/// <summary>
		/// Shared body of loadresource and loadbuiltin. Both require a file string and a resource
		/// type name, and return true plus the new resource id or false plus a message.
		/// </summary>
		private static int load(IntPtr state, string funcName, bool isBuiltin = false)
		{
			Lua lua = Lua.FromIntPtr(state);
			int args = lua.GetTop();
			if (args < 2)
			{
				lua.Pop(args);

				lua.PushBoolean(false);
				lua.PushString(string.Format("invalid number of arguments to {0}, expected file and type", funcName));
				return 2;
			}

			// IsString accepts numbers too, so numeric file names pass as strings.
			string file = (lua.IsString(1) ? lua.ToString(1) : null);
			string typeStr = (lua.IsString(2) ? lua.ToString(2) : null);

			lua.Pop(args);

			if (file == null)
			{
				lua.PushBoolean(false);
				lua.PushString(string.Format("first argument to {0} must be a file string", funcName));
				return 2;
			}

			if (typeStr == null)
			{
				lua.PushBoolean(false);
				lua.PushString(string.Format("second argument to {0} must be a type string", funcName));
				return 2;
			}

			MiniGameResourceType type;
			// The type name is parsed case-insensitively as a MiniGameResourceType, and any parse
			// failure yields the same message as a missing type.
			try { type = EnumHelper.Parse<MiniGameResourceType>(typeStr, true); }
			catch
			{
				lua.PushBoolean(false);
				lua.PushString(string.Format("second argument to {0} must be a type string", funcName));
				return 2;
			}

			// Arguments are validated before the context, so argument errors are reported even
			// when no game is current.
			var mg = GetContext(lua);
			if (mg == null) { return 2; }

			int id;
			var error = loadresource(mg, file, type, funcName, isBuiltin, out id);
			if (error != null)
			{
				lua.PushBoolean(false);
				lua.PushString(error);
				return 2;
			}

			lua.PushBoolean(true);
			lua.PushInteger(id);

			return 2;
		}

		/// <summary>
		/// Returns null on success, with id set from LoadLuaResource, or an error message with id
		/// left at -1. Builtins resolve under the content root; other files resolve under the
		/// game's script root and must stay within it after full-path resolution.
		/// </summary>
		public static string loadresource(LuaMiniGame context, string file, MiniGameResourceType type, string funcName, bool isBuiltin, out int id)
		{
			id = -1;
			if (context == null) { return NoValidContext; }

			// A null file becomes the empty string, which resolves to the root itself and then
			// fails the file-exists check.
			file = (file ?? "");

			string originalFile = file;

			// originalFile keeps the caller's spelling, and file may be rewritten below into a
			// root-prefixed path.
			if (isBuiltin)
			{
				var root = Core.Content.ContentRoot;

				var path = Platform.CombinePaths(root, Platform.NormalizePath(file));
				var full = Platform.GetFullPath(path);
				var rootFull = Platform.GetFullPath(root);

				// Full-path resolution collapses segments such as "..", so a relative path that
				// climbs above the root fails here.
				if (!IsUnderRoot(full, rootFull))
				{
					return string.Format("first argument to {0} must be a file located within the game's Content folder, but '{1}' was outside that folder",
						funcName, file);
				}

				// Both the resolved and the combined path are checked for reparse points, and such
				// files are reported as not found.
				if (!System.IO.File.Exists(path)
					|| IsSymbolic(full) || IsSymbolic(path))
				{
					return string.Format("first argument to {0} must be a valid file, but '{1}' was not found", funcName, file);
				}
			}
			else
			{
				// Script-relative files follow the same containment and existence checks, with the
				// script root in place of the content root.
				var msRoot = context.ScriptRoot;

				var path = Platform.CombinePaths(msRoot, Platform.NormalizePath(file));
				var full = Platform.GetFullPath(path);
				var msRootFull = Platform.GetFullPath(msRoot);

				if (!IsUnderRoot(full, msRootFull))
				{
					return string.Format("first argument to {0} must be a file located within the scripts folder, but '{1}' was outside that folder",
						funcName, file);
				}

				if (!System.IO.File.Exists(path)
					|| IsSymbolic(full) || IsSymbolic(path))
				{
					return string.Format("first argument to {0} must be a valid file, but '{1}' was not found", funcName, file);
				}

				// User scripts get the file prefixed with their script root; other scripts get the
				// content root prefixed only when their root differs from it, compared
				// case-insensitively.
				if (context.IsUserScript)
				{
					file = Platform.CombinePaths(msRoot, file);
				}
				else if (!StringHelper.CaseInsensitiveComparer.Equals(msRoot, Core.Content.ContentRoot))
				{
					// When the script root equals the content root, file is left relative to it.
					file = Platform.CombinePaths(Core.Content.ContentRoot, file);
				}
			}

			// The final flag is true for builtins and for non-user scripts, and false only for
			// loads made by user scripts.
			id = LuaMiniGame.LoadLuaResource(context, type, Platform.NormalizePath(file),
				originalFile, (isBuiltin || !context.IsUserScript));

			return null;
		}

		/// <summary>
		/// Tests that full lies inside rootFull on a path boundary, not just a string prefix. With
		/// root "/a/b", "/a/b/x" passes and "/a/bc/x" fails because the character after the prefix
		/// is 'c'.
		/// </summary>
		private static bool IsUnderRoot(string full, string rootFull)
		{
			if (!full.StartsWith(rootFull)) { return false; }
			// A path equal to the root counts as inside it.
			if (full.Length == rootFull.Length) { return true; }
			char sep = System.IO.Path.DirectorySeparatorChar;
			char alt = System.IO.Path.AltDirectorySeparatorChar;
			// A root ending in a separator already marks the boundary, so any path that has it as
			// a prefix is inside.
			if (rootFull.Length > 0 && (rootFull[rootFull.Length - 1] == sep || rootFull[rootFull.Length - 1] == alt)) { return true; }
			// Both the primary and the alternate separator are accepted, since either can appear
			// in a full path.
			return full[rootFull.Length] == sep || full[rootFull.Length] == alt;
		}

		/// <summary>
		/// True when the path carries the ReparsePoint attribute, which covers symbolic links and
		/// junctions.
		/// </summary>
		private static bool IsSymbolic(string path)
		{
			var file = new System.IO.FileInfo(path);
			return file.Attributes.HasFlag(System.IO.FileAttributes.ReparsePoint);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Colour argument plus a flag telling whether the caller supplied one, so receivers can
		/// tell "absent" from an explicit colour; when absent, Color holds the default.
		/// </summary>
		public struct ColorArg
		{
			public readonly Color Color;
			public readonly bool HasColor;
			public ColorArg(Color color, bool hasColor) { Color = color; HasColor = hasColor; }
		}

		/// <summary>
		/// Reads an optional colour. Numbers below 2^24 (16777216) are palette indexes, so 5
		/// selects palette entry 5, while larger values are packed colour words, so alpha or high
		/// bits must be set for a literal colour.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static ColorArg GetColor(Lua lua, int index, int args = -1, int defaultColor = -1)
		{
			args = (args >= 0 ? args : lua.GetTop());
			if (index <= args && !lua.IsNil(index))
			{
				Color col;
				// The uint cast means only non-negative values in the uint range convert
				// predictably.
				uint num = (uint)lua.ToNumber(index);
				// Values at or above 2^24 are passed as a packed colour with its second argument
				// false, the same form used for the default below.
				if (num >= 16777216) { col = new Color(num, false); }
				else { col = Palette.GetColor((int)num); }
				return new PeltenoApi.ColorArg(col, true);
			}
			// Missing and nil arguments both produce the default with HasColor false.
			return new PeltenoApi.ColorArg(new Color(defaultColor, false), false);
		}

		/// <summary>
		/// Returns the number at index, or -1 when it is absent or not a number, giving callers an
		/// explicit "not given" value.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static double GetDrawSize(Lua lua, int args, int index)
		{
			return (args >= index && lua.IsNumber(index) ? lua.ToNumber(index) : -1);
		}

		/// <summary>
		/// Reads one indexed user value of the userdata at udStackPos and pops it; unlike
		/// UserDataObject.GetNumber, it takes a raw user value index, which is the slot plus one.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static double GetFieldNumber(Lua lua, int udStackPos, int uvIndex)
		{
			lua.GetIndexedUserValue(udStackPos, uvIndex);
			double val = lua.ToNumber(-1);
			lua.Pop(1);
			return val;
		}

		/// <summary>
		/// Names a resource by either a number or a string. A numeric identifier has Name null, and
		/// a named one has ID -1, so the two kinds never compare equal.
		/// </summary>
		public struct ResourceIdentifier : IEquatable<ResourceIdentifier>
		{
			public readonly int ID;
			public readonly string Name;

			/// <summary>
			/// Uses the number as the identity, and ToString formats it through the string cache.
			/// </summary>
			public ResourceIdentifier(int id) { ID = id; Name = null; }
			public ResourceIdentifier(string name) { Name = name; ID = -1; }

			public override string ToString()
			{
				// Numeric identifiers print as their number, which is how the getwidth and
				// getheight file branches and the drawing calls can report them.
				if (Name == null) { return StringCache.ToStringCached(ID); }
				return Name;
			}

			public override bool Equals(object obj)
			{
				if (obj is ResourceIdentifier)
				{
					var other = (ResourceIdentifier)obj;
					if (ID == other.ID)
					{
						return (Name == other.Name);
					}
				}
				return false;
			}
			public bool Equals(ResourceIdentifier other)
			{
				return (ID == other.ID) && (Name == other.Name);
			}
			/// <summary>
			/// Hashes combine both fields with XOR; a named identifier's hash is -1 XOR the name
			/// hash, consistent with Equals.
			/// </summary>
			public override int GetHashCode()
			{
				var nameHash = (Name == null ? 0 : Name.GetHashCode());
				return ID ^ nameHash;
			}

			public static bool operator ==(ResourceIdentifier left, ResourceIdentifier right) { return left.Equals(right); }
			public static bool operator !=(ResourceIdentifier left, ResourceIdentifier right) { return !(left == right); }
		}

		/// <summary>
		/// Reads argument pos as a string or number identifier. On failure it clears the stack,
		/// pushes false plus a message and returns false, so callers simply return 2.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool GetIdentifier(Lua lua, int pos, string funcName, out ResourceIdentifier id, string expected = null)
		{
			// Callers that also accept handles pass their own wording, such as "a map", for the
			// message.
			expected = (expected ?? "string or number");

			var args = lua.GetTop();
			// An argument missing entirely gets a different message from one of the wrong type.
			if (args < pos)
			{
				lua.Pop(args);

				lua.PushBoolean(false);
				lua.PushString(string.Format("invalid number of arguments to {0}, expected identifier", funcName));

				id = default(ResourceIdentifier);
				return false;
			}

			var type = lua.Type(pos);
			// Lua's type check is strict here, so a numeric string stays a string identifier and
			// 3.0 stays a number.
			if (type != LuaType.String && type != LuaType.Number)
			{
				lua.Pop(args);

				lua.PushBoolean(false);
				// Positions 1 to 4 use ordinal words; higher positions use the numbered wording in
				// the default case.
				switch (pos)
				{
					default: lua.PushString(string.Format("argument {1} to {0} must be {2}",
						funcName, StringCache.ToStringCached(pos), expected)); break;

					case 1: lua.PushString(string.Format("first argument to {0} must be {1}", funcName, expected)); break;
					case 2: lua.PushString(string.Format("second argument to {0} must be {1}", funcName, expected)); break;
					case 3: lua.PushString(string.Format("third argument to {0} must be {1}", funcName, expected)); break;
					case 4: lua.PushString(string.Format("fourth argument to {0} must be {1}", funcName, expected)); break;
				}

				id = default(ResourceIdentifier);
				return false;
			}

			if (type == LuaType.String)
			{
				id = new ResourceIdentifier(lua.ToString(pos));
			}
			else
			{
				// Fractional numbers are truncated by the cast, so 2.9 identifies resource 2.
				id = new ResourceIdentifier((int)(lua.ToNumber(pos)));
			}

			return true;
		}

		/// <summary>
		/// Returns the current LuaMiniGame or null. On null it clears the stack and pushes false
		/// plus NoValidContext, which is why callers return 2 without pushing anything themselves.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static LuaMiniGame GetContext(Lua lua)
		{
			var mg = PeltenoApi.currentContext as LuaMiniGame;
			if (mg == null)
			{
				lua.Pop(lua.GetTop());

				lua.PushBoolean(false);
				lua.PushString(NoValidContext);
			}
			return mg;
		}

		#endregion
	}
}
