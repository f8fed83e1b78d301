// Stand-in for the Franca engine's Localizer (written from its callers).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Franca.Localization
{
    /// <summary>
    /// Finds the static string fields marked [Localizable] in the loaded assemblies that use the
    /// engine, and sets their text from a language table. A field's key is its declaring type's
    /// full name, a dot and the field name, e.g. "RalsaFen.GUI.OptionsRectMain.LanguageText" or
    /// "RalsaFen.Scenes.MainScript.ArcadeWelcome+Sequence1.LineID1".
    /// </summary>
    public static class Localizer
    {
        private sealed class Entry
        {
            public string Key;
            public FieldInfo Field;
            public string English;
        }

        private static List<Entry> entries;
        private static Dictionary<string, List<FieldInfo>> fieldsByKey;

        /// <summary>
        /// The localizable fields with the given key, compared ignoring case.
        /// </summary>
        public static IEnumerable<FieldInfo> GetFields(string key)
        {
            Scan();
            if (key != null && fieldsByKey.TryGetValue(key, out var fields))
                return fields;
            return Array.Empty<FieldInfo>();
        }

        /// <summary>
        /// Sets every localizable field to the language's text for its key, or back to the text it
        /// was compiled with when the language lacks the key.
        /// </summary>
        public static void Load(GameLanguage language)
        {
            Scan();
            foreach (var entry in entries)
            {
                if (!language.TryGetText(entry.Key, out var text))
                    text = entry.English;
                entry.Field.SetValue(null, text);
            }
        }

        private static void Scan()
        {
            if (entries != null)
                return;
            entries = new List<Entry>();
            fieldsByKey = new Dictionary<string, List<FieldInfo>>(StringComparer.OrdinalIgnoreCase);
            var engine = typeof(Localizer).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || (assembly != engine && !References(assembly, engine.GetName().Name)))
                    continue;
                foreach (var type in GetTypes(assembly))
                {
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        if (field.FieldType != typeof(string) || field.IsLiteral || field.IsInitOnly || !field.IsDefined(typeof(LocalizableAttribute), false))
                            continue;
                        var entry = new Entry { Key = type.FullName + "." + field.Name, Field = field, English = (string)field.GetValue(null) };
                        entries.Add(entry);
                        if (!fieldsByKey.TryGetValue(entry.Key, out var list))
                            fieldsByKey[entry.Key] = list = new List<FieldInfo>();
                        list.Add(field);
                    }
                }
            }
        }

        private static bool References(Assembly assembly, string name)
        {
            foreach (var reference in assembly.GetReferencedAssemblies())
            {
                if (reference.Name == name)
                    return true;
            }
            return false;
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }
    }
}
