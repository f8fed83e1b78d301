using Franca;
using Franca.Localization;

namespace RalsaFen
{
    /// <summary>
    /// The voice-over table: the VO language file maps a dialogue line's key (as
    /// "Namespace.Scene+Sequence.LineID1") to the name of its recording, which lies in the given
    /// folder of the content root as an .ogg file.
    /// </summary>
    public class VoiceOver
    {
        private readonly GameLanguage table;
        private readonly string root;
        private readonly string dir;

        public VoiceOver(GameLanguage table, string root, string dir)
        {
            this.table = table;
            this.root = root;
            this.dir = dir;
        }

        /// <summary>
        /// The recording's path for a line key, or null when the line has none.
        /// </summary>
        public string GetFile(string key)
        {
            if (this.table == null || !this.table.TryGetText(key, out var name) || string.IsNullOrWhiteSpace(name))
                return null;
            return MakeFilePath(name.Trim());
        }

        /// <summary>
        /// The path of a recording by name, such as "yuzu-020".
        /// </summary>
        public string MakeFilePath(string name)
        {
            return Platform.CombinePaths(this.root, this.dir, name + ".ogg");
        }
    }
}
