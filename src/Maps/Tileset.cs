using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Franca;
using Franca.Text;

using RalsaFen.Maps.LayerScript;

namespace RalsaFen.Maps
{
	public class Tileset : Franca.IAsset, IEnumerable<TileInfo>, IAtlassableTexture
	{
		/// <summary>
		/// Receives the tileset, its JSON descriptor and the per-tile entries read from it, after
		/// the tileset has finished initializing.
		/// </summary>
		public delegate void OnTilesetLoadedDelegate(Tileset tileset, JVal json, List<TiledTileEntry> tileProps);
		
		public static event OnTilesetLoadedDelegate OnTilesetLoaded;
		
		public Tileset()
		{
		}
		
		public void SetOffset(Point offset)
		{
			Offset = offset;
		}

		bool initialized;
		
		private SubTexture texture;
		private TileInfo[] tiles;
		private int objectTileCount;
		
		public bool IsObjectTileset;
		public Dictionary<int, ObjectTile> ObjectTiles;

		/// <summary>
		/// Initializes this tilemap from an already-formed JSON descriptor.
		/// </summary>
		void InitFrom(JVal tsJson, SubTexture texture)
		{
			this.texture = texture;

			if (tsJson.ContainsKey("name") && tsJson["name"].IsString)
			{
				TilesetName = tsJson["name"];
			}
			else
			{
				TilesetName = Filename ?? Name;
				if (TilesetName != null)
					TilesetName = Platform.GetFileNameWithoutExtension(TilesetName);
			}

			// Prepare
			if (this.texture != null)
			{
				// The tile array is sized from the descriptor's tilecount. Tilesets without an
				// image get no array and are treated as object tilesets.
				tiles = new TileInfo[tsJson["tilecount"]];
			}

			// Format:
			// r"firstgid": number
			// r"image": string
			// r"tilewidth": number
			// r"tileheight": number
			// ?r"tilecount": number
			// r"columns": number
			// ?r"margin": number
			// ?r"spacing": number
			// ?r"properties": object {"name": object }

			int tw = tsJson["tilewidth"];
			int th = tsJson["tileheight"];
			int num_columns = tsJson["columns"];
			int margin = tsJson["margin"];
			int spacing = tsJson["spacing"];

			TileSize = new Size(tw, th);
			TileSizeOffsetX = 0;
			// Measured against a 16-pixel base. For example, a tile height of 32 gives an offset
			// of -16.
			TileSizeOffsetY = Core.TileSize - th;
			// A missing texture is what marks an object tileset; both branches below depend on
			// this flag.
			IsObjectTileset = this.texture == null;

			var tileEntries = tsJson.GetTilesetTiles(Filename).ToList();

			if (this.texture != null)
			{
				var tilesetProps = tsJson.Get("properties", true).NullCoalesceObject();
				int i = 0,
				    j = 0;
				
				if (texture.BaseTexture.CanRead)
				{
					for (var t = 0; t < tiles.Length; t++)
					{
						// Tiles are laid out row by row. With margin 1, spacing 2, tile width 16
						// and column i = 3, the source x is 1 + 3 * 18 = 55.
						tiles[t] = new TileInfo(t,
						                        this,
						                        new Rectangle(
							                        margin + i * (tw + spacing),
							                        margin + j * (th + spacing),
							                        tw,
							                        th));

						// In the interest of making effective use of display space, we should
						// attempt to remove blank tiles from tilesets when loaded.
						var data = texture.GetPixelData(tiles[t].Source);
						bool hasOpaquePixel = false;
						if (t == tiles.Length - 1)
							hasOpaquePixel = true;
						else
						{
							for (int y = 0; y < data.Height; y++)
								for (int x = 0; x < data.Width; x++)
								{
									if (data[x, y, 3] > 0)
										hasOpaquePixel = true;
								}
						}

						if (!hasOpaquePixel)
							tiles[t].IsBlank = true;

						// Finagling!
						++i;
						// Wraps to the next row once the column count is reached, so columns must
						// be at least 1.
						if (i >= num_columns)
						{
							i = 0;
							++j;
						}
					}
				}
				else
				{
					Console.WriteLine("Couldn't remove blank tiles for tileset '{0}'", TilesetName);
				}
				
				// The offsets are stored as fractions of the texture size. For example, 0.5 on a
				// 256-pixel-wide texture gives 128 pixels. A missing property counts as 0.
				double unlitU = JsonValueExtensions.GetTiledProperty(tilesetProps, "unlitOffsetU").NullCoalesce(0d);
				double unlitV = JsonValueExtensions.GetTiledProperty(tilesetProps, "unlitOffsetV").NullCoalesce(0d);
				UnlitOffset = new Point(
					Calc.Round(unlitU * texture.Width),
					Calc.Round(unlitV * texture.Height)
				);
				double lightU = JsonValueExtensions.GetTiledProperty(tilesetProps, "lightOffsetU").NullCoalesce(0d);
				double lightV = JsonValueExtensions.GetTiledProperty(tilesetProps, "lightOffsetV").NullCoalesce(0d);
				LightOffset = new Point(
					Calc.Round(lightU * texture.Width),
					Calc.Round(lightV * texture.Height)
				);
			}
			else
			{
				ObjectTiles = new Dictionary<int, ObjectTile>();

				foreach (var entry in tileEntries)
				{
					// The count is the highest ID plus one, so gaps in the IDs still count toward
					// Count.
					objectTileCount = Math.Max(entry.ID + 1, objectTileCount);
					var objectTile = new ObjectTile(entry.Image, entry.ImageWidth, entry.ImageHeight, entry.Type);
					objectTile.IsAligned = entry.Props.Get("aligned", true).NullCoalesce(false);
					objectTile.DefaultData = entry.Props;
					ObjectTiles[entry.ID] = objectTile;
				}
			}
			
			// Finished loading
			initialized = true;

			// Fires only after initialized is set, so handlers see a fully built tileset.
			OnTilesetLoaded?.Invoke(this, tsJson, tileEntries);
		}
		
		public bool HasTile(int id)
		{
			if (IsObjectTileset)
				return ObjectTiles != null && ObjectTiles.ContainsKey(id);
			// Image tilesets accept any ID from 0 up to tilecount - 1.
			return id >= 0 && id < tiles.Length;
		}

		bool loaded;
		JVal tilesetJson;

		public event AssetLoadedHandler OnLoad;

		/// <summary>
		/// Safe to call more than once. Image tilesets defer InitFrom until their texture has
		/// finished loading, and OnLoad fires only once loaded becomes true.
		/// </summary>
		public void FinalizeContent()
		{
			if (!loaded)
			{
				if (IsObjectTileset)
					loaded = initialized;
				else
				{
					loaded = texture != null && texture.Loaded;
					if (loaded && !initialized)
					{
						InitFrom(tilesetJson, texture);
					}
				}

				if (loaded)
				{
					// The descriptor is dropped after loading, so InitFrom cannot run from here
					// again.
					tilesetJson = JVal.Null;
					OnLoad?.Invoke(this);
				}
			}
		}

		public static Tileset FromEmbedded(ContentManager content, JVal json, Map parent)
		{
			var tileset = new Tileset();
			tileset.tilesetJson = json;
			tileset.Load(content, parent);
			return tileset;
		}

		void Load(ContentManager content, Map parent)
		{
			if (tilesetJson.ContainsKey("image"))
			{
				string texFile = tilesetJson["image"];
				if (parent != null)
				{
					// Image paths are resolved relative to the parent map. When resolution fails,
					// the lowercased raw name is used instead.
					string _childElemPath = TiledMapReader.GetContentFilename(texFile,
						parent.Filename,
						"png",
						null);
					if (_childElemPath != null)
						texFile = _childElemPath;
					else
						// Just plop whatever we got in
						texFile = texFile.ToLowerInvariant();
				}

				// The texture loads asynchronously; the callback wraps it and retries
				// finalization.
				content.LoadTexture(texFile,
					a =>
					{
						texture = new SubTexture((Texture) a);
						FinalizeContent();
					},
					true,
					false,
					false
				);
			}
			else
			{
				InitFrom(tilesetJson, null);
			}
		}
		
		public void Load(ContentManager content, string file, string name, params object[] args)
		{
			Name = name;
			Filename = Platform.GetFileName(file);
			// The first extra argument, if any, must be a Map, or the cast throws.
			Map parent = args != null && args.Length > 0 ? (Map) args[0] : null;

			File.Load<TextFile>(file,
				f => {
					var json = ((FileResult<TextFile>) f).Value.Contents;
					tilesetJson = JVal.Parse(json);

					Load(content, parent);
				},
				null);
		}

		internal void EnsureNonNullTilesetName()
		{
			TilesetName = TilesetName ?? "<unknown>";
		}

		/// <summary>
		/// Sets the texture. You should use this method instead of assigning it to the
		/// Texture property, in case something needs to be built, etc.
		/// </summary>
		/// <param name="value"></param>
		public void SetTexture(SubTexture value)
		{
			texture = value;
		}
		
		public IEnumerator<TileInfo> GetEnumerator()
		{
			if (tiles != null)
				foreach (var t in tiles)
				{
					yield return t;
				}
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		
		public bool Loaded => loaded;

		/// <summary>
		/// Gets the name of the file from which this tileset was loaded.
		/// </summary>
		public string Filename { get; protected set; }
		/// <summary>
		/// Gets the name of the tileset as it is described in the file from
		/// which it was loaded.
		/// </summary>
		public string TilesetName { get; protected set; }
		/// <summary>
		/// Gets the name of the tileset as defined in the Map.
		/// </summary>
		public string  Name { get; set; }
		public bool         Ready => Loaded;
		public int      Count
		{
			get
			{
				if (IsObjectTileset)
					return objectTileCount;
				else
					return tiles?.Length ?? 0;
			}
		}
		
		public TileInfo this[int index]
		{
			get => tiles[index];
			set => tiles[index] = value;
		}
		
		public SubTexture Texture => texture;
		
		/// <summary>
		/// Gets the offset expansion applied to this tileset.
		/// </summary>
		public Point      Offset     { get; protected set; }
		/// <summary>
		/// Gets the offset to the 'unlit' pixels used with Color Intent.
		/// </summary>
		public Point      UnlitOffset { get; protected set; }
		/// <summary>
		/// Gets the offset to the 'light' pixels used with Color Intent.
		/// </summary>
		public Point      LightOffset { get; protected set; }

		/// <summary>
		/// Returns true if this tileset is using lighting effects.
		/// </summary>
		public bool HasLightingEffects => UnlitOffset != Point.Zero || LightOffset != Point.Zero;

		public Size       TileSize        { get; set; }
		public int        TileSizeOffsetX { get; set; }
		public int        TileSizeOffsetY { get; set; }
		SubTexture    IAtlassableTexture.Texture
		{
			get => texture;
			set => texture = value;
		}

		public static Tileset CreateEmpty()
		{
			Tileset result = new Tileset();
			// A placeholder holding a single invisible blank tile, already marked loaded.
			result.loaded = result.initialized = true;
			result.tiles  = new TileInfo[1];
			result.IsObjectTileset = false;
			result.tiles[0] = new TileInfo(0, result, Rectangle.Empty)
			{
				Invisible = true,
				IsBlank = true
			};
			return result;
		}
	}
	
	public readonly struct TilesetInfo
	{
		public readonly          int             FirstGlobalID;
		public readonly          int             CountInMap;
		public readonly          Tileset         Tileset;

		public TilesetInfo(int firstGID, int countInMap, Tileset tileset)
		{
			FirstGlobalID = firstGID;
			CountInMap = countInMap;
			this.Tileset = tileset;
		}

		public bool ContainsID(int id)
		{
			// A negative CountInMap means the tileset's own Count is used. With no tileset, every
			// ID from FirstGlobalID upward matches.
			if (CountInMap < 0)
			{
				if (Tileset == null)
					return id >= FirstGlobalID;
				return id >= FirstGlobalID && id - FirstGlobalID < Tileset.Count;
			}
			// For example, with FirstGlobalID 10 and CountInMap 5, IDs 10 to 14 match.
			return id >= FirstGlobalID && id - FirstGlobalID < CountInMap;
		}
	}

	public static class TilesetInfoExtensions
	{
		public static void SetOffset(this List<TilesetInfo> tilesets,
		                             Func<Tileset, Point> getOffset
		)
		{
			if (tilesets == null)
				return;

			for (int i = 0; i < tilesets.Count; ++i)
			{
				var info = tilesets[i];
				if (info.Tileset != null)
					info.Tileset.SetOffset(getOffset(info.Tileset));
			}
		}

		/// <summary>
		/// Sets the offset of all tilesets within this collection to
		/// the specified point.
		/// </summary>
		/// <param name="tilesets"></param>
		/// <param name="value"></param>
		public static void SetOffset(this List<TilesetInfo> tilesets, Point value)
		{
			if (tilesets == null)
				return;
			for (int i = 0; i < tilesets.Count; ++i)
			{
				var info = tilesets[i];
				if (info.Tileset != null)
					info.Tileset.SetOffset(value);
			}
		}
	}
}
