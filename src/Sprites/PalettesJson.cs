/*
 * Loads a JSON text file that defines the shared color table, named 16-entry palettes, and color
 * index lists for postcards and random villagers. Load only starts the file read; FinalizeContent
 * parses once the text is available and then marks the asset loaded. Parsing registers each
 * palette with Palette and sets the shared color table. It replaces the GameState and
 * RandomVillager lists only for sections that are present and hold arrays.
 */
using System.Collections.Generic;
using Franca;
using Franca.Text;
using RalsaFen.Entities;

namespace RalsaFen.Sprites
{
    public class PalettesJson : IAsset
    {
        private FileResult<TextFile> textFile;

        public PalettesJson()
        {
        }

        public bool Ready => Loaded;

        public bool Loaded { get; protected set; }

        public string Name { get; protected set; }

        public event AssetLoadedHandler OnLoad;

        public void Load(ContentManager content, string file, string name, params object[] args)
        {
            // The returned FileResult is kept so FinalizeContent can poll whether the text has
            // arrived.
            textFile = File.Load<TextFile>(file);
        }

        public void FinalizeContent()
        {
            if (textFile.Loaded)
            {
                ReadJson();
                Loaded = true;
            }
        }

        private void ReadJson()
        {
            var json = JVal.Parse(textFile.Value.Contents);

            // Without a "palettes" object nothing is read at all, including colors, postcard and
            // villager data.
            if (!json.IsObject || !json.ContainsKey("palettes") || !json["palettes"].IsObject)
                return;

            Color[] colors;

            JVal palettes;

            // "colors" is the shared table that palette entries may refer to by index; non-string
            // entries become black.
            if (json.ContainsKey("colors") && json["colors"].IsArray)
            {
                palettes = json["colors"];
                colors = new Color[palettes.Count];
                for (int i = 0; i < colors.Length; i++)
                {
                    if (palettes[i].IsString)
                        colors[i] = Color.FromHex((string)palettes[i]);
                    else
                        colors[i] = Color.Black;
                }
            }
            else
            {
                // No color definitions
                colors = new Color[0];
            }

            // One 16-entry buffer is refilled for each palette before it is registered.
            var paletteColors = new Color[16];
            palettes = json["palettes"]; // which color each index within the palette will reference
            foreach (var pair in palettes.Pairs)
            {
                // Palette entries whose value is not an array are skipped and never registered.
                if (!pair.Value.IsArray)
                    continue;

                var paletteName = pair.Key;
                var paletteValue = pair.Value;
                // Every palette gets exactly 16 entries: missing ones are black and extras past 16
                // are ignored, so a 3-item array fills indices 0 to 2 and leaves 3 to 15 black.
                for (int i = 0; i < 16; i++)
                {
                    if (i < paletteValue.Count)
                        paletteColors[i] = GetColor(colors, paletteValue[i]);
                    else
                        paletteColors[i] = Color.Black;
                }

                Palette.RegisterPalette(new Palette.PaletteColors(paletteColors, true), name: paletteName);
            }

            // Runs after all palettes are registered; with no "colors" section this passes an
            // empty array.
            Palette.SetColors(colors);

            if (json.ContainsKey("postcard") && json["postcard"].IsObject)
            {
                var postcardList = json["postcard"];
                if (postcardList.ContainsKey("paper") && postcardList["paper"].IsArray)
                {
                    // Each postcard and villager list is replaced by a new list only when its key
                    // holds an array; otherwise the previous list is left as it was.
                    GameState.PostcardPaperColors = new List<int>();
                    foreach (var value in postcardList["paper"].ArrayValues)
                    {
                        GameState.PostcardPaperColors.Add(value);
                    }
                }
                if (postcardList.ContainsKey("stripes") && postcardList["stripes"].IsArray)
                {
                    GameState.PostcardStripeColors = new List<int>();
                    foreach (var value in postcardList["stripes"].ArrayValues)
                    {
                        GameState.PostcardStripeColors.Add(value);
                    }
                }
                if (postcardList.ContainsKey("stamp") && postcardList["stamp"].IsArray)
                {
                    GameState.PostcardStampColors = new List<int>();
                    foreach (var value in postcardList["stamp"].ArrayValues)
                    {
                        GameState.PostcardStampColors.Add(value);
                    }
                }
            }
            
            if (json.ContainsKey("villagers") && json["villagers"].IsObject)
            {
                var villagerList = json["villagers"];
                if (villagerList.ContainsKey("body-f") && villagerList["body-f"].IsArray)
                {
                    RandomVillager.KimonoColorsF = new List<int>();
                    foreach (var value in villagerList["body-f"].ArrayValues)
                    {
                        RandomVillager.KimonoColorsF.Add(value);
                    }
                }
                if (villagerList.ContainsKey("body-m") && villagerList["body-m"].IsArray)
                {
                    RandomVillager.KimonoColorsM = new List<int>();
                    foreach (var value in villagerList["body-m"].ArrayValues)
                    {
                        RandomVillager.KimonoColorsM.Add(value);
                    }
                }
                if (villagerList.ContainsKey("heads") && villagerList["heads"].IsArray)
                {
                    RandomVillager.HeadColors = new List<List<int>>();
                    foreach (var value in villagerList["heads"].ArrayValues)
                    {
                        // A non-array head entry is stored as null so later entries keep their
                        // positions in the list.
                        if (!value.IsArray)
                        {
                            RandomVillager.HeadColors.Add(null);
                            continue;
                        }
                        var subList = new List<int>();
                        RandomVillager.HeadColors.Add(subList);
                        foreach (var color in value.ArrayValues)
                        {
                            subList.Add(color);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A number indexes the shared colors table, a string is read as a hex color, and anything
        /// else is black; out-of-range indices, such as 5 with 3 colors, also give black.
        /// </summary>
        private Franca.Color GetColor(Color[] colors, JVal value)
        {
            if (value.IsNumber)
            {
                int index = value;
                if (index < 0 || index >= colors.Length)
                    return Color.Black;
                return colors[index];
            }
            else if (value.IsString)
            {
                return Color.FromHex(value);
            }
            else
            {
                return Color.Black;
            }
        }
    }
}
