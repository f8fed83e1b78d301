/*
 * Builds the mods menu from the subfolders of the user script folder and the user level folder.
 * Each script folder is treated as a minigame and each level folder as a custom level. The list is
 * made once and shared with the main rect, so ReadFiles refills it in place and the rect shows the
 * new entries. HasAnyFile only checks whether either folder has any subfolder at all.
 */
using System.Collections.Generic;
using Franca;
using System.IO;
using RalsaFen.Sprites;

namespace RalsaFen.GUI {
    public class ModsWindow : Window {
        public enum ModType {
            Level,
            Minigame
        }

        public readonly struct Mod {
            public readonly string Name;
            public readonly string Path;
            public readonly ModType Type;

            public Mod(string name, string path, ModType type) {
                Name = name;
                Path = path;
                Type = type;
            }
        }

        public const int WindowWidth = 28;
        public const int WindowHeight = 12;

        private ModsRectMain main;

        private List<Mod> mods;

        public ModsWindow() {
            // This instance is only cleared and refilled, never replaced, which is why the main
            // rect always shows the current entries.
            mods = new List<Mod>();

            AddChild(main = new ModsRectMain(WindowWidth, WindowHeight, mods));
            AddChild(new ModsRectFooter(main));
        }

        /// <summary>
        /// Returns true at the first subfolder found in either root. A failure to list a root, such
        /// as a missing folder, is swallowed and counts as empty.
        /// </summary>
        public bool HasAnyFile() {
            try {
                foreach (string d in Directory.EnumerateDirectories(Paths.UserScriptRoot)) {
                    return true;
                }
            } catch {

            }

            try {
                foreach (string d in Directory.EnumerateDirectories(Paths.UserLevelRoot)) {
                    return true;
                }
            } catch {

            }

            return false;
        }

        public void ReadFiles() {
            // Each subfolder becomes one entry named after its last path part. A failure to list a
            // root leaves that part of the list empty.
            mods.Clear();
            try {
                foreach (string s in Directory.EnumerateDirectories(Paths.UserScriptRoot)) {
                    mods.Add(new Mod(Platform.GetFileName(s), s, ModType.Minigame));
                }
            } catch {}
            try {
                foreach (string l in Directory.EnumerateDirectories(Paths.UserLevelRoot)) {
                    mods.Add(new Mod(Platform.GetFileName(l), l, ModType.Level));
                }
            } catch {}

            // Sorting by name with string.Compare mixes minigames and levels together in one
            // order.
            mods.Sort((a, b) => {
                return string.Compare(a.Name, b.Name);
            });
        }

        public override void Reset() {
            main.Reset();
        }

        public override void Move(InputDirection dir, GameInput e) {
            main.Move(dir, e);
        }

        public override void Accept(GameInput e) {
            main.Accept(e);
        }

        /// <summary>
        /// Reflects the list as it was last filled by ReadFiles.
        /// </summary>
        public bool HasFiles => mods != null && mods.Count > 0;
    }
}
