/*
 * Holds the device settings as one JSON tree in ConfigRoot and keeps it in step with
 * deviceconfig.json. The tree has Options, KeyBinds, GamepadBinds, a ChoseKbPreset flag and a
 * ConfigVersion string. Load reads the file and replaces it with defaults when it is missing,
 * unreadable or older than the supported version. It then patches each option of the wrong type
 * from the default options, and InitOptions copies those options into Audio and Core. The
 * SaveOption overloads change only the in-memory tree, and Save writes the whole tree back with
 * retries; every member except the version helpers reads ConfigRoot, which only Load assigns, so
 * Load has to run first.
 */
using Franca;
using System;
using System.Reflection;

namespace RalsaFen
{
    public static class DeviceConfig
    {
        /// <summary>
        /// Option keys, each equal to its own identifier. They name the JSON properties under
        /// Options and also the top-level ChoseKbPreset flag.
        /// </summary>
        public const string MasterVolume = nameof(MasterVolume);
        public const string SoundVolume = nameof(SoundVolume);
        public const string MusicVolume = nameof(MusicVolume);
        public const string VoiceVolume = nameof(VoiceVolume);
        public const string CRTShader = nameof(CRTShader);
        public const string AntiGrav = nameof(AntiGrav);
        public const string GodMode = nameof(GodMode);
        public const string SkipLevels = nameof(SkipLevels);
        public const string DebugMenu = nameof(DebugMenu);
        public const string KeyboardLayout = nameof(KeyboardLayout);
        public const string GamepadLayout = nameof(GamepadLayout);
        public const string LStickMove = nameof(LStickMove);
        public const string RStickMove = nameof(RStickMove);
        public const string ChoseKbPreset = nameof(ChoseKbPreset);
        public const string WindowStyle = nameof(WindowStyle);
        public const string VSync = nameof(VSync);
        public const string IntegerScaling = nameof(IntegerScaling);
        public const string ReduceFlashing = nameof(ReduceFlashing);
        public const string DisableF11Fullscreen = nameof(DisableF11Fullscreen);
        public const string DisableAltEnterFullscreen = nameof(DisableAltEnterFullscreen);
        public const string Language = nameof(Language);
        public const string HorizontalFOV = nameof(HorizontalFOV);

        /// <summary>
        /// Root of the loaded config tree. Load assigns it, and the other members read from it or
        /// write into it.
        /// </summary>
        public static JVal ConfigRoot;

        /// <summary>
        /// Builds a complete default tree: default options, default key and pad bindings,
        /// ChoseKbPreset false, and the current version stamp. Load uses it whenever the file on
        /// disk cannot be used as it is.
        /// </summary>
        public static JVal CreateDefaultJson()
        {
            JVal json = JVal.NewObject();
            json["Options"] = CreateDefaultOptions();
            json["KeyBinds"] = KbBindings.CreateDefaultJson();
            json["GamepadBinds"] = GpBindings.CreateDefaultJson();
            json[ChoseKbPreset] = JVal.False;

            SaveConfigVersion(json);

            return json;
        }

        /// <summary>
        /// Oldest config version that Load accepts. A file stamped with an older or unparsable
        /// version is replaced as a whole. It also serves as the version stamp when the assembly
        /// version cannot be read.
        /// </summary>
        private static readonly System.Version latestSupportedVersion = new System.Version("0.2.1.0");
        /// <summary>
        /// Returns the executing assembly's version, or fallback if reading it throws.
        /// </summary>
        public static System.Version GetCurrentVersion(System.Version fallback)
        {
            try
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Stamps the root with the running version as a string. Save calls it before every write,
        /// so the file carries the version that last wrote it.
        /// </summary>
        private static void SaveConfigVersion(JVal root)
        {
            root["ConfigVersion"] = new JVal(StringCache.ToStringCached(DeviceConfig.GetCurrentVersion(latestSupportedVersion)));
        }

        /// <summary>
        /// Cached default options. The first CreateDefaultOptions call fills it, and later calls
        /// return it as it is.
        /// </summary>
        private static JVal _defaultOptions;
        /// <summary>
        /// Builds the Options object that the LoadOption helpers fall back to. Sound, music and
        /// voice volumes start at 0.5, and every flag is false except the two stick-move flags.
        /// Enums are stored through ToJson, so defined values are written by name, and the language
        /// is the string EN.
        /// </summary>
        public static JVal CreateDefaultOptions()
        {
            if (_defaultOptions.IsObject)
                return _defaultOptions;

            JVal json = JVal.NewObject();
            json[MasterVolume] = new JVal(Audio.DefaultMasterVolume);
            json[SoundVolume] = new JVal(0.5);
            json[MusicVolume] = new JVal(0.5);
            json[VoiceVolume] = new JVal(0.5);
            // The chained assignment gives each of these keys the value false.
            json[DisableAltEnterFullscreen] = 
                json[DisableF11Fullscreen] = 
                json[ReduceFlashing] = 
                json[IntegerScaling] = 
                json[CRTShader] = 
                json[AntiGrav] = 
                json[GodMode] = 
                json[SkipLevels] = 
                json[DebugMenu] = new JVal(false);
            json[WindowStyle] = WindowType.Fullscreen.ToJson(0);
            json[KeyboardLayout] = KeyboardType.Auto.ToJson(0);
            json[GamepadLayout] = ControllerType.Keyboard.ToJson(0);
            json[VSync] = VSyncOptions.Default.ToJson(0);
            // Stored as "enabled" flags; InitOptions negates them into Core's Disable fields.
            json[LStickMove] = json[RStickMove] = new JVal(true);
            json[Language] = new JVal("EN");
            json[HorizontalFOV] = new JVal(Core.HorizontalFOV);

            return _defaultOptions = json;
        }

        /// <summary>
        /// Sets a number option in memory only; Save must follow to persist it. A negative
        /// decimals, which is the default, stores the value unrounded; otherwise the value first
        /// goes through Calc.RoundF with that many decimals.
        /// </summary>
        public static void SaveOption(string name, double value, int decimals = -1)
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            if (decimals >= 0)
            {
                value = Calc.RoundF(value, decimals);
            }
            options[name] = new JVal(value);
        }

        public static void SaveOption(string name, bool value)
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            options[name] = new JVal(value);
        }

        public static void SaveOption(string name, string value)
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            options[name] = new JVal(value);
        }

        /// <summary>
        /// Stores an enum through ToJson, so a defined value is written by name and an undefined
        /// one as the number intValue.
        /// </summary>
        public static void SaveOption<TEnum>(string name, TEnum value, int intValue) where TEnum : struct, System.Enum
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            options[name] = value.ToJson(intValue);
        }

        /// <summary>
        /// Stamps the version and writes the tree to disk. Save(attempt) returns the next attempt
        /// number after a failed write, and -1 once the write succeeds or it gives up, so the loop
        /// retries until it gets -1.
        /// </summary>
        public static void Save()
        {
            SaveConfigVersion(ConfigRoot);

            int attempt = 0;
            while(Save(attempt) >= 0)
                attempt++;
        }

        /// <summary>
        /// Worked trace for a write that keeps failing: Save(0) returns 1, the loop raises attempt
        /// to 1, and so on. Attempts 0 through 9 each wait 300 ms and retry, and attempt 10 logs
        /// the warning and returns -1, so at most 11 writes are tried. A null root returns -1
        /// without writing anything.
        /// </summary>
        static int Save(int attempt)
        {
            if (ConfigRoot.IsNull)
                return -1;
            string filepath = DeviceConfig.FilePath;
            string content = DeviceConfig.ConfigRoot.Stringify(JValFormattingOptions.Pretty);
            try
            {
                System.IO.File.WriteAllText(filepath, content);
            }
            catch (System.Exception e)
            {
                if (attempt < 10)
                {
                    attempt++;
                    System.Console.WriteLine("Failed to save device config to '" + filepath + "', retry attempt " + StringCache.ToStringCached(attempt) + "...");
                    System.Threading.Thread.Sleep(300);
                    return attempt;
                }
                System.Console.WriteLine("Warning! Failed to save device config to '" + filepath + "':");
                System.Console.WriteLine(e);
            }
            return -1;
        }

        /// <summary>
        /// Reads and parses the file into ConfigRoot. A missing or unparsable file is replaced by
        /// CreateDefaultJson and written back at once. So is a file whose ConfigVersion is absent,
        /// not a string, unparsable or below latestSupportedVersion. After the tree is assigned,
        /// any binding section that fails its Validate is swapped for its defaults, and each option
        /// is checked in turn.
        /// </summary>
        public static void Load()
        {
            string filepath = DeviceConfig.FilePath;
            JVal json;
            try
            {
                json = JVal.Parse(System.IO.File.ReadAllText(filepath));
            }
            catch (System.IO.FileNotFoundException)
            {
                System.Console.WriteLine("Creating new 'deviceconfig.json' at '" + filepath + "'");
                json = CreateDefaultJson();
                System.IO.File.WriteAllText(filepath, json.Stringify(JValFormattingOptions.Pretty));
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Error when reading 'deviceconfig.json': " + e.Message);
                System.Console.WriteLine("Creating new at '" + filepath + "'");
                json = CreateDefaultJson();
                System.IO.File.WriteAllText(filepath, json.Stringify(JValFormattingOptions.Pretty));
            }

            // Stays null unless the root is an object with a string ConfigVersion that
            // System.Version can parse. A null value triggers the reset below.
            System.Version cfgVersion = null;
            if (json.IsObject &&
                json.ContainsKey("ConfigVersion") &&
                json["ConfigVersion"].IsString)
            {
                try
                {
                    cfgVersion = new Version((string)json["ConfigVersion"]);
                }
                catch
                {
                    cfgVersion = null;
                }
            }
            if (cfgVersion == null ||
                latestSupportedVersion > cfgVersion)
            {
                System.Console.WriteLine("DeviceConfig out of date, creating new 'deviceconfig.json' at '" + filepath + "'");
                json = CreateDefaultJson();
                System.IO.File.WriteAllText(filepath, json.Stringify(JValFormattingOptions.Pretty));
            }

            // assign
            DeviceConfig.ConfigRoot = json;

            // ConfigRoot has to be set before this point, because the LoadOption helpers read
            // Options through it rather than through json.
            try
            {
                KbBindings.Validate(json["KeyBinds"]);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Error when reading 'KeyBinds' section in 'deviceconfig.json', replacing with default");
                System.Console.WriteLine(e);
                json["KeyBinds"] = KbBindings.CreateDefaultJson();
            }
            try
            {
                GpBindings.Validate(json["GamepadBinds"]);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Error when reading 'GamepadBinds' section in 'deviceconfig.json', replacing with default");
                System.Console.WriteLine(e);
                json["GamepadBinds"] = GpBindings.CreateDefaultJson();
            }
            // Each LoadOption call replaces one missing or wrongly typed entry with its default;
            // for example, a MusicVolume stored as a string becomes 0.5. They throw only when
            // Options itself is not an object or the defaults lack the key, and in that case the
            // whole Options section is replaced with defaults.
            try
            {
                DeviceConfig.LoadOptionDbl(MasterVolume);
                DeviceConfig.LoadOptionDbl(SoundVolume);
                DeviceConfig.LoadOptionDbl(MusicVolume);
                DeviceConfig.LoadOptionDbl(VoiceVolume);
                DeviceConfig.LoadOptionEnum(WindowStyle);
                DeviceConfig.LoadOptionEnum(VSync);
                DeviceConfig.LoadOptionBool(IntegerScaling);
                DeviceConfig.LoadOptionBool(CRTShader);
                DeviceConfig.LoadOptionBool(ReduceFlashing);
                DeviceConfig.LoadOptionBool(AntiGrav);
                DeviceConfig.LoadOptionBool(GodMode);
                DeviceConfig.LoadOptionBool(SkipLevels);
                DeviceConfig.LoadOptionBool(DebugMenu);
                DeviceConfig.LoadOptionEnum(KeyboardLayout);
                DeviceConfig.LoadOptionEnum(GamepadLayout);
                DeviceConfig.LoadOptionBool(LStickMove);
                DeviceConfig.LoadOptionBool(RStickMove);
                DeviceConfig.LoadOptionBool(DisableF11Fullscreen);
                DeviceConfig.LoadOptionBool(DisableAltEnterFullscreen);
                DeviceConfig.LoadOptionEnum(Language);
                DeviceConfig.LoadOptionDbl(HorizontalFOV);
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("Error when reading 'Options' section in 'deviceconfig.json', replacing with default");
                System.Console.WriteLine(e);
                json["Options"] = CreateDefaultOptions();
            }
            // at this point, the json is filled up with options
        }

        /// <summary>
        /// Pushes the loaded options into Audio and Core. Each entry is cast directly, so this
        /// relies on Load having fixed every type first. Enum entries are decoded with ToEnum and
        /// fallback 0. WindowStyle and Language are not applied here; GetWindowStyle and
        /// GetLanguage read them instead.
        /// </summary>
        public static void InitOptions()
        {
            JVal json = DeviceConfig.ConfigRoot["Options"];
            Audio.MasterVolume = (double)json[MasterVolume];
            Audio.SfxVolume = (double)json[SoundVolume];
            Audio.MusicVolume = (double)json[MusicVolume];
            Audio.VoiceVolume = (double)json[VoiceVolume];
            Core.VSync = (VSyncOptions)json[VSync].ToEnum<VSyncOptions>(0);
            Core.IntegerScaling = (bool)json[IntegerScaling];
            Core.NTSC = (bool)json[CRTShader];
            Core.ReduceFlashing = (bool)json[ReduceFlashing];
            Core.AntiGrav = (bool)json[AntiGrav];
            Core.GodMode = (bool)json[GodMode];
            Core.SkipLevels = (bool)json[SkipLevels];
            Core.DebugMenuEnabled = (bool)json[DebugMenu];
            Core.KeyboardLayout = (KeyboardType)json[KeyboardLayout].ToEnum<KeyboardType>(0);
            Core.GamepadLayout = (ControllerType)json[GamepadLayout].ToEnum<ControllerType>(0);
            Core.DisableLStickMove = !(bool)json[LStickMove];
            Core.DisableRStickMove = !(bool)json[RStickMove];
            Core.DisableF11Fullscreen = (bool)json[DisableF11Fullscreen];
            Core.DisableAltEnterFullscreen = (bool)json[DisableAltEnterFullscreen];
            Core.HorizontalFOV = (double)json[HorizontalFOV];
        }

        /// <summary>
        /// Pattern shared by the three LoadOption helpers. They throw if Options is not an object;
        /// otherwise they copy the default into a key that is missing or holds the wrong JSON type.
        /// An entry of the right type is kept whatever its value. This one accepts only numbers.
        /// </summary>
        public static void LoadOptionDbl(string name)
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            if (!options.IsObject)
                throw new System.Exception("Options node was not an object");
            if (!options.ContainsKey(name) || !(options[name].IsNumber))
            {
                JVal defaults = DeviceConfig.CreateDefaultOptions();
                if (!defaults.IsObject)
                    throw new System.Exception("Default options corrupt");
                if (!defaults.ContainsKey(name))
                    throw new System.Exception("Default options missing value '" + name + "'");
                if (!defaults[name].IsNumber)
                    throw new System.Exception("Default option '" + name + "' was not a number");
                options[name] = defaults[name];
            }
        }

        /// <summary>
        /// Same as LoadOptionDbl, but accepts only booleans.
        /// </summary>
        public static void LoadOptionBool(string name)
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            if (!options.IsObject)
                throw new System.Exception("Options node was not an object");
            if (!options.ContainsKey(name) || !(options[name].IsBool))
            {
                JVal defaults = DeviceConfig.CreateDefaultOptions();
                if (!defaults.IsObject)
                    throw new System.Exception("Default options corrupt");
                if (!defaults.ContainsKey(name))
                    throw new System.Exception("Default options missing value '" + name + "'");
                if (!defaults[name].IsBool)
                    throw new System.Exception("Default option '" + name + "' was not a bool");
                options[name] = defaults[name];
            }
        }

        /// <summary>
        /// Accepts either a number or a string, matching the two forms that EnumJsonCache.FromJson
        /// decodes. A string is not checked against the enum's names here.
        /// </summary>
        public static void LoadOptionEnum(string name)
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            if (!options.IsObject)
                throw new System.Exception("Options node was not an object");
            if (!options.ContainsKey(name) || (!options[name].IsNumber && !options[name].IsString))
            {
                JVal defaults = DeviceConfig.CreateDefaultOptions();
                if (!defaults.IsObject)
                    throw new System.Exception("Default options corrupt");
                if (!defaults.ContainsKey(name))
                    throw new System.Exception("Default options missing value '" + name + "'");
                if (!defaults[name].IsNumber && !defaults[name].IsString)
                    throw new System.Exception("Default option '" + name + "' was not a number or string");
                options[name] = defaults[name];
            }
        }

        /// <summary>
        /// Falls back to Fullscreen when Options is not an object. Otherwise a stored name or
        /// number is decoded with fallback 0.
        /// </summary>
        public static WindowType GetWindowStyle()
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            if (!options.IsObject)
                return WindowType.Fullscreen;
            return (WindowType)options[WindowStyle].ToEnum<WindowType>(0);
        }

        public static VSyncOptions GetVSync()
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            if (!options.IsObject)
                return VSyncOptions.Default;
            return (VSyncOptions)options[VSync].ToEnum<VSyncOptions>(0);
        }

        /// <summary>
        /// Builds the AssetType name by putting Language in front of the stored code, so the
        /// default EN becomes LanguageEN. A missing or non-string entry gives LanguageEN, and any
        /// other code is resolved by ToEnum with fallback 0.
        /// </summary>
        public static AssetType GetLanguage()
        {
            JVal options = DeviceConfig.ConfigRoot["Options"];
            if (!options.IsObject)
                return AssetType.LanguageEN;
            if (!options.ContainsKey(Language) || !options[Language].IsString)
                return AssetType.LanguageEN;
            return (AssetType)new JVal("Language" + (string)options[Language]).ToEnum<AssetType>(0);
        }

        /// <summary>
        /// Recomputed on each read from Paths.GetFullConfigPath.
        /// </summary>
        public static string FilePath => Paths.GetFullConfigPath("deviceconfig.json");
    }
}
