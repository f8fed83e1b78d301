/*
 * Builds a map area that draws a block of text. The constructor stores the rectangle and sets
 * defaults, then SetProperties reads the JSON object to choose the text source, alignment, colors,
 * wordwrap, visibility and draw order. The text source is resolved into a getter delegate: a
 * reflected static string field when Core.CanReflect allows it, otherwise the generated text map,
 * otherwise a fallback. Text calls that getter lazily and caches the first result. Render expands
 * binds in the cached text and draws it into a box scaled from Area by the tile size.
 * ShowTextAreaWithName lets scenes reveal hidden areas by name.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Localization;
using System;
using System.Reflection;

namespace RalsaFen.Maps
{
    /// <summary>
    /// A text area entity, which only functions as a visible area to render text
    /// </summary>
    public sealed class TextArea : ISpecialArea
    {
        /// <summary>
        /// The {0} slot is filled with textID inside Text, so the fallback message names the
        /// identifier that failed to resolve.
        /// </summary>
        private const string invalidTextMessage = "Invalid text field with id '{0}' in TextArea";

        /// <summary>
        /// One shared delegate instance. Text detects the fallback case by comparing getText to
        /// this reference, so callers must assign this exact delegate and not an equivalent lambda.
        /// </summary>
        private static Func<string> invalidTextGetter = () => invalidTextMessage;

        private string mapName;
        private string textName;
        private string textID;
        private Func<string> getText;
        private string text;
        private HAlign halign;
        private VAlign valign;
        private bool wordwrap;
        private Franca.Color textColor;
        private Franca.Color strokeColor;

        /// <summary>
        /// Creates a new text area
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        /// <param name="area"></param>
        /// <param name="mapName"></param>
        public TextArea(string name, JVal data, Franca.RectangleF area, string mapName)
        {
            this.mapName = mapName;
            this.Area = area;
            this.Name = name;
            // These are the defaults before any JSON is read: visible, left and top aligned, no
            // wordwrap, and the core text and stroke colors. SetProperties only overrides keys
            // that are present and valid.
            this.Visible = true;
            this.halign = HAlign.Left;
            this.valign = VAlign.Top;
            this.wordwrap = false;
            this.textColor = Core.Colors.TextColor;
            this.strokeColor = Core.Colors.TextStroke;

            // SetProperties runs only for object data. Otherwise getText stays null, so Text
            // returns an empty string and the area draws nothing.
            this.Data = data.NullCoalesceObject();
            if (this.Data.IsObject)
            {
                this.SetProperties(this.Data, mapName);
            }
        }

        /// <summary>
        /// Set properties by parsing a Json value object
        /// </summary>
        /// <param name="json"></param>
        public void SetProperties(JVal json, string mapName)
        {
            // Without a string "text" value the method returns before any other key is parsed.
            // getText stays null and DrawOrder is never assigned, so it keeps its default enum
            // value rather than BeforeEntities.
            if (!json.ContainsKey("text") || !json["text"].IsString)
            {
                if (mapName != null)
                {
                    Console.WriteLine("Warning! Missing 'text' property for text area in map '" + mapName + "'");
                }
                else
                {
                    Console.WriteLine("Warning! Missing 'text' property for text area in map");
                }
                
                return;
            }
            
            // Text generation
            string targetTextID = null;
            // The lookup ID is built from the map name, with hyphens replaced by underscores, and
            // the textID. For example, map "forest-1" with textID "Intro" passes "Mforest_1Intro"
            // to MapTextGenerator.Varify.
            if (json["textID"].IsString && !((string)json["textID"]).IsNullOrEmpty(true))
            {
                targetTextID = MapTextGenerator.Varify("M" + mapName.Replace('-', '_') + (string)json["textID"]);
            }
            
            // Text description/notes
            string textDesc = null;
            if (json["textDesc"].IsString && !((string)json["textDesc"]).IsNullOrEmpty(true))
            {
                textDesc = (string)json["textDesc"];
            }
            
            // Text generation
            this.textName = json["text"].ToValueString(System.Globalization.CultureInfo.InvariantCulture).Trim();
            // Cleared so that each call resolves the getter again from the current JSON.
            this.getText = null;
            if (targetTextID != null)
            {
                // The text is registered with the generator under the unqualified ID. The
                // qualified name that follows is the key used for both the reflection lookup and
                // the generated-map lookup.
                MapTextGenerator.Add(this.textName, targetTextID, textDesc);
                targetTextID = "RalsaFen.Maps.MapText." + targetTextID;
            }
            // When there is no textID, the raw text itself is the lookup key.
            this.textID = targetTextID ?? this.textName;

            // Resolve the text field through reflection when available
            if (Core.CanReflect)
            {
                // The first string-typed field returned is used. The lambda reads the static field
                // on each call, but Text calls it only once.
                foreach (var field in Localizer.GetFields(this.textID))
                {
                    if (field.FieldType == typeof(string))
                    {
                        this.getText = () => (string)field.GetValue(null);
                        break;
                    }
                }
            }

            // Fall back to the generated text map
            if (this.getText == null)
            {
                // Used when reflection is unavailable or found no string field. It may still
                // return null, which the next check handles.
                this.getText = GeneratedLocalization.TextMap.GetTextGetter(this.textID);
            }

            if (this.getText == null)
            {
                // When a generated ID was requested but nothing resolved, the literal text is
                // shown instead, or the invalid message if the literal is empty. Without an ID,
                // the invalid message is always used.
                if (!targetTextID.IsNullOrEmpty(false))
                {
                    Console.WriteLine("Warning! Text area in map '" + mapName + "' with ID '" + targetTextID + "' did not have a valid corresponding field");
                    if (this.textName.IsNullOrEmpty(false))
                    {
                        this.getText = invalidTextGetter;
                    }
                    else
                    {
                        // The closure reads this.textName at call time rather than capturing a
                        // copy of the string.
                        this.getText = () => this.textName;
                    }
                }
                else
                {
                    Console.WriteLine("Warning! Text area in map '" + mapName + "' with ID '" + this.textID + "' did not have a valid corresponding field");
                    this.getText = invalidTextGetter;
                }
            }
            
            // Alignment modes
            if (json.ContainsKey("halign"))
            {
                // Non-string values are ignored and the current alignment is kept. An unparsable
                // string logs a warning and falls back to Left.
                if (json["halign"].IsString)
                {
                    var halignStr = ((string)json["halign"]).Trim();
                    try
                    {
                        this.halign = EnumHelper.Parse<HAlign>(halignStr, true);
                    }
                    catch
                    {
                        if (mapName != null)
                        {
                            Console.WriteLine("Warning! Invalid horizontal text area alignment '" + halignStr + "' in map '" + mapName + "'");
                        }
                        else
                        {
                            Console.WriteLine("Warning! Invalid horizontal text area alignment '" + halignStr + "' in map");
                        }
                        this.halign = HAlign.Left;
                    }
                }
            }
            if (json.ContainsKey("valign"))
            {
                if (json["valign"].IsString)
                {
                    var valignStr = ((string)json["valign"]).Trim();
                    try
                    {
                        // Same rule as horizontal alignment, with Top as the fallback.
                        this.valign = EnumHelper.Parse<VAlign>(valignStr, true);
                    }
                    catch
                    {
                        if (mapName != null)
                        {
                            Console.WriteLine("Warning! Invalid vertical text area alignment '" + valignStr + "' in map '" + mapName + "'");
                        }
                        else
                        {
                            Console.WriteLine("Warning! Invalid vertical text area alignment '" + valignStr + "' in map");
                        }
                        this.valign = VAlign.Top;
                    }
                }
            }

            // Colors
            if (json.ContainsKey("textColor"))
            {
                if (json["textColor"].IsString)
                {
                    // The core text color is passed as the fallback color for Palette.GetColor.
                    this.textColor = RalsaFen.Sprites.Palette.GetColor((string)json["textColor"], Core.Colors.TextColor);
                }
            }
            if (json.ContainsKey("strokeColor"))
            {
                if (json["strokeColor"].IsString)
                {
                    this.strokeColor = RalsaFen.Sprites.Palette.GetColor((string)json["strokeColor"], Core.Colors.TextStroke);
                }
            }

            // Wordwrap
            if (json.ContainsKey("wordwrap"))
            {
                if (json["wordwrap"].IsBool)
                {
                    // Only a JSON boolean changes wordwrap; any other type leaves it false or at
                    // its current value.
                    this.wordwrap = (bool)json["wordwrap"];
                }
            }

            // Text visibility by default
            if (json.ContainsKey("visible"))
            {
                if (json["visible"].IsBool)
                {
                    this.Visible = (bool)json["visible"];
                }
            }
            
            // Draw order
            this.DrawOrder = RalsaFen.Sprites.SpriteDrawOrder.BeforeEntities;
            // DrawOrder is set to BeforeEntities before this check. An unknown name silently keeps
            // BeforeEntities and, unlike alignment, logs no warning.
            if (json.ContainsKey("drawOrder"))
            {
                if (json["drawOrder"].IsString && Enum.TryParse<RalsaFen.Sprites.SpriteDrawOrder>((string)json["drawOrder"], true, out var drawOrderType))
                {
                    this.DrawOrder = drawOrderType;
                }
            }
        }

        /// <summary>
        /// Render the text in this area at a destination with an offset
        /// </summary>
        /// <param name="pos"></param>
        public void Render(Franca.Vector2 pos)
        {
            // Handle any special text binds
            var desiredText = StringMacros.ProcessBinds(this.Text);
            
            // Offset
            pos = pos.Floor();
            // The position is floored before the int cast so negative fractions round down, e.g.
            // -0.5 becomes -1 instead of 0. The box drawn below is Area scaled by Core.TileSize,
            // so a width of 4 at a tile size of 16 gives 64 pixels.
            var x = (int)pos.X;
            var y = (int)pos.Y;
            
            // Render the text inside the bounding box
            MainFont.DrawInto(desiredText, new Franca.Rectangle(x, y, (int)(this.Area.Width * Core.TileSize), (int)(this.Area.Height * Core.TileSize)), this.textColor, this.halign, this.valign, this.wordwrap, true, this.strokeColor);
        }

        /// <summary>
        /// Create a copy of this text area
        /// </summary>
        /// <returns></returns>
        public TextArea Clone()
        {
            // The copy is rebuilt from the stored Data, so SetProperties and the generator
            // registration run again. Runtime changes to Visible or DrawOrder revert to the JSON
            // values, while the current Area is carried over.
            return new TextArea(this.Name, this.Data, this.Area, this.mapName);
        }

        /// <summary>
        /// Gets the name of this area
        /// </summary>
        public string Name { get; private set; }
        
        /// <summary>
        /// Gets the JSON data for this area
        /// </summary>
        public JVal Data { get; private set; }

        /// <summary>
        /// Gets or sets if the text will appear
        /// </summary>
        public bool Visible { get; set; }
        
        /// <summary>
        /// Gets the primary rectangle area
        /// </summary>
        public Franca.RectangleF Area { get; set; }
        
        /// <summary>
        /// Gets the order to draw this text area
        /// </summary>
        public RalsaFen.Sprites.SpriteDrawOrder DrawOrder { get; set; }

        /// <summary>
        /// Gets the current text in this area
        /// </summary>
        public string Text
        {
            get
            {
                // The area has no resolved getter, for example because of non-object data or a
                // missing "text" key.
                if (this.getText == null)
                {
                    return string.Empty;
                }

                // The result is computed on the first read and reused afterwards.
                if (this.text == null)
                {
                    // A null result becomes empty, so the cache counts as filled and the getter is
                    // not called again.
                    this.text = this.getText.Invoke() ?? string.Empty;
                    // A reference comparison with the shared fallback delegate; only that message
                    // carries a {0} slot to format.
                    if (this.getText == invalidTextGetter)
                    {
                        this.text = string.Format(this.text, this.textID);
                    }
                }

                return this.text;
            }
        }

        /// <summary>
        /// Shows all text areas in a map with the given name (the intended consumer is a Scene)
        /// </summary>
        /// <param name="map"></param>
        /// <param name="name"></param>
        public static void ShowTextAreaWithName(MapInstance map, string name)
        {
            // A null map is ignored.
            if (map == null)
            {
                return;
            }
            
            // Every text area whose name matches, ignoring case, is made visible. This method
            // never hides an area.
            foreach (var area in map.SpecialAreas)
            {
                if (area is TextArea textArea && Franca.StringHelper.CaseInsensitiveComparer.Equals(textArea.Name, name))
                {
                    textArea.Visible = true;
                }
            }
        }
    }
}
