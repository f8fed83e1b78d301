// Stand-in for the Franca engine's GameLanguage (written from its callers).
using System.Collections.Generic;
using System.Text;
using Franca.Text;

namespace Franca.Localization
{
    /// <summary>
    /// A language table read from a CSV file: a header row, then rows of key,text. A field holding
    /// a comma, a quote or a line break is written in double quotes, with a quote inside doubled.
    /// Further columns are ignored. Keys are those of <see cref="Localizer"/>.
    /// </summary>
    public class GameLanguage : IAsset
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        private FileResult<TextFile> textFile;

        public string Name { get; private set; }

        public bool Loaded { get; private set; }

        public event AssetLoadedHandler OnLoad;

        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            this.Name = name;
            this.textFile = File.Load<TextFile>(file);
        }

        public void FinalizeContent()
        {
            if (this.Loaded || !this.textFile.Loaded)
                return;
            var rows = ReadRows(this.textFile.Value.Contents);
            for (int i = 1; i < rows.Count; i++)
            {
                if (rows[i].Count >= 2 && rows[i][0].Length > 0)
                    this.texts[rows[i][0]] = rows[i][1];
            }
            this.Loaded = true;
            this.OnLoad?.Invoke(this);
        }

        /// <summary>
        /// The text for a key, if the table has it.
        /// </summary>
        public bool TryGetText(string key, out string text)
        {
            return this.texts.TryGetValue(key, out text);
        }

        private static List<List<string>> ReadRows(string csv)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < csv.Length; i++)
            {
                char c = csv[i];
                if (quoted)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < csv.Length && csv[i + 1] == '"')
                        field.Append(csv[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n')
                {
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else if (c != '\r')
                    field.Append(c);
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
