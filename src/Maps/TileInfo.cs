/*
 * Describes one tileset tile: its source rectangles, its collision and hazard flags, and its
 * animation. GetTileProperties copies Tiled per-tile properties onto the tileset's TileInfo
 * entries, then calls SetAnimation on each animated tile. SetAnimation replaces the single source
 * rectangle with one rectangle per frame, and GetSource picks a frame's rectangle and shifts it by
 * an offset. Static damage-source instances cover generic, lava and instant-death damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using RalsaFen.Entities;

namespace RalsaFen.Maps
{
	public class TileInfo
	{
		public readonly int ID;
		public readonly Tileset Tileset;

		/// <summary>
		/// Frame rectangles, always at least one: the constructor rejects null or empty input, and
		/// SetAnimation adds at least one frame.
		/// </summary>
		private Rectangle[] source;

		public TileInfo(int id, Tileset ts, params Rectangle[] source)
		{
			// An empty array would make Source and GetSource index past the end, so it is rejected
			// here.
			if(source == null || source.Length == 0)
			{
				throw new ArgumentOutOfRangeException("source");
			}

			ID = id;
			Tileset = ts;
			this.source = source;
		}

		public TiledAnimFrame[] Animation { get; set; }

		/// <summary>
		/// Frames are read from other tiles' Source and NextFrame, so this has to run after all
		/// tiles have their properties set.
		/// </summary>
		public void SetAnimation(Tileset tileset)
		{
			if(!IsAnimated)
				return;

			// When both animation styles are set, the Tiled animation frames win over the
			// nextFrame chain.
			if(this.Animation != null && this.Animation.Length > 0 && this.NextFrame != 0)
				Console.WriteLine("Warning! Tile with id " + ID.ToStringInvariant() + " in tileset '" + tileset.TilesetName + "' has both 'nextFrame' and Tiled Animation Editor animations, using Tiled Animation Editor animation");

			// Any animated tile is marked non-blank, whatever it was set to before.
			IsBlank = false;
			List<Rectangle> frames = new List<Rectangle>();
			if(this.Animation != null && this.Animation.Length > 0)
			{
				foreach(TiledAnimFrame frame in this.Animation)
				{
					TileInfo nextTile = tileset[frame.ID];
					frames.Add(nextTile.Source);
				}
			}
			else
			{
				// NextFrame is a relative step. Tile 10 with nextFrame 2 moves to tile 12; if tile
				// 12 has nextFrame -2, the walk returns to 10 and stops, giving frames [10, 12].
				// The walk also stops at a tile with nextFrame 0, or once 1025 frames are
				// collected.
				int curFrame = ID, next = curFrame;
				TileInfo nextTile;
				do
				{
					nextTile = tileset[next];
					frames.Add(nextTile.Source);
					next += nextTile.NextFrame;
				} while(nextTile.NextFrame != 0 && frames.Count <= 1024 && next != curFrame);
			}

			// After this, Source returns the first frame.
			source = frames.ToArray();
		}

		/// <summary>
		/// The frame wraps by the frame count, so frame 7 with 3 frames uses index 1. The rectangle
		/// is then moved by the offset and keeps its size.
		/// </summary>
		public Rectangle GetSource(Point offset, int frame)
		{
			Rectangle vsource;

			if(source.Length == 1)
			{
				vsource = source[0];
			}
			else
			{
				vsource = source[frame % source.Length];
			}

			return new Rectangle(vsource.Left + offset.X, vsource.Top + offset.Y, vsource.Width, vsource.Height);
		}

		public Rectangle Source
		{
			get { return source[0]; }
		}

		/// <summary>
		/// Tiles on water-level maps never allow wall sticking. Elsewhere, only standard blocks
		/// that are not water, damaging, lava or instant death allow it.
		/// </summary>
		public bool CanWallStick(MapInstance map)
		{
			if(map != null && map.WaterLevel)
			{
				return false;
			}

			return IsStandardBlock && !Water && !Damaging && !Lava && !InstantDeath;
		}

		/// <summary>
		/// A standard block is one that is not a slope, not a spike and not a platform.
		/// </summary>
		public bool IsStandardBlock { get { return !Slope.IsSlope && !Spikes.IsSpike && !IsPlatform; } }

		public bool Water { get; set; }

		public bool Breakable { get; set; }

		public bool Invisible { get; set; }

		/// <summary>
		/// Relative tile-ID step to the next animation frame; 0 means the tile has no chain.
		/// </summary>
		public int NextFrame { get; set; }

		public bool IsAnimated { get { return NextFrame != 0 || (Animation != null && Animation.Length > 0); } }

		public string Palette { get; set; }

		public SlopeInfo Slope { get; set; }

		public bool Damaging { get; set; }

		public bool Lava { get; set; }

		public bool InstantDeath { get; set; }

		public bool Slippery { get; set; }

		public bool PlayerPassable { get; set; }

		public bool ProjectilePassable { get; set; }

		public bool NonSpawnable { get; set; }

		public float PlatformThickness { get; set; }

		/// <summary>
		/// A NaN thickness counts as a platform, as does any positive thickness; 0 or a negative
		/// value does not.
		/// </summary>
		public bool IsPlatform { get { return float.IsNaN(PlatformThickness) || PlatformThickness > 0; } }

		public SpikeInfo Spikes { get; set; }

		public OverworldInfo Overworld { get; set; }

		public string SameAs { get; set; }

		public bool IsBlank { get; set; }

		/// <summary>
		/// Only non-object tilesets take properties here. Each property is applied only when it is
		/// present with the expected JSON type, so a missing or mistyped one keeps the current
		/// value. The animation pass below runs for every tileset.
		/// </summary>
		public static void GetTileProperties(Tileset tileset, JVal json, List<TiledTileEntry> tileProps)
		{
			if(!tileset.IsObjectTileset)
			{
				foreach(TiledTileEntry ts in tileProps)
				{
					JVal breakable = ts.Props.Get("breakable");
					if(breakable.IsBool)
						tileset[ts.ID].Breakable = (bool)breakable;

					JVal water = ts.Props.Get("water");
					if(water.IsBool)
						tileset[ts.ID].Water = (bool)water;

					JVal palette = ts.Props.Get("palette");
					if(palette.IsString)
						tileset[ts.ID].Palette = (string)palette;

					JVal invisible = ts.Props.Get("invisible");
					if(invisible.IsBool)
						tileset[ts.ID].Invisible = (bool)invisible;

					JVal nextFrame = ts.Props.Get("nextFrame");
					if(nextFrame.IsNumber)
						tileset[ts.ID].NextFrame = (int)nextFrame;

					JVal damaging = ts.Props.Get("damaging");
					if(damaging.IsBool)
						tileset[ts.ID].Damaging = (bool)damaging;

					JVal instantDeath = ts.Props.Get("instantDeath");
					if(instantDeath.IsBool)
						tileset[ts.ID].InstantDeath = (bool)instantDeath;

					JVal lava = ts.Props.Get("lava");
					if(lava.IsBool)
						tileset[ts.ID].Lava = (bool)lava;

					JVal slippery = ts.Props.Get("slippery");
					if(slippery.IsBool)
						tileset[ts.ID].Slippery = (bool)slippery;

					JVal platformThickness = ts.Props.Get("platformThickness");
					if(platformThickness.IsNumber)
						tileset[ts.ID].PlatformThickness = (float)platformThickness;

					JVal playerPassable = ts.Props.Get("playerPassable");
					if(playerPassable.IsBool)
						tileset[ts.ID].PlayerPassable = (bool)playerPassable;

					JVal projectilePassable = ts.Props.Get("projectilePassable");
					if(projectilePassable.IsBool)
						tileset[ts.ID].ProjectilePassable = (bool)projectilePassable;

					JVal nonSpawnable = ts.Props.Get("nonSpawnable");
					if(nonSpawnable.IsBool)
						tileset[ts.ID].NonSpawnable = (bool)nonSpawnable;

					if(ts.Animation.IsArray && ts.Animation.Count > 0)
					{
						// Only object entries with a numeric tileid are kept; an entry without a
						// numeric duration gets 100 ms.
						TiledAnimFrame[] frames = ts.Animation.ArrayValues.Where(v => v.IsObject && v.ContainsKey("tileid") && v["tileid"].IsNumber).Select(v => new TiledAnimFrame((int)v["tileid"], GetAnimFrameDuration(v))).ToArray();
						tileset[ts.ID].Animation = frames;
					}
				}
			}

			// This second pass runs after all properties are set, so frame chains see each tile's
			// final NextFrame; null tileset slots are skipped.
			foreach(TileInfo ti in tileset)
			{
				if(ti != null && ti.IsAnimated)
					ti.SetAnimation(tileset);
			}
		}

		/// <summary>
		/// The duration is read as milliseconds.
		/// </summary>
		static TimeSpan GetAnimFrameDuration(JVal v)
		{
			JVal d = v.Get("duration");
			if(!d.IsNumber)
				return TimeSpan.FromMilliseconds(100);
			return TimeSpan.FromMilliseconds((double)d);
		}

		/// <summary>
		/// Copies only the sameAs string onto tiles of non-object tilesets; all other properties
		/// are ignored here.
		/// </summary>
		public static void GetTilesetToObjectMapping(Tileset tileset, JVal json, List<TiledTileEntry> tileProps)
		{
			if(!tileset.IsObjectTileset)
			{
				foreach(TiledTileEntry ts in tileProps)
				{
					JVal sameAsMap = ts.Props.Get("sameAs");
					if(sameAsMap.IsString)
						tileset[ts.ID].SameAs = (string)sameAsMap;
				}
			}
		}

		/// <summary>
		/// One static instance of each damage source, created once and returned by the matching
		/// property.
		/// </summary>
		static readonly GenericTileDamageSource genericTileDamage = new GenericTileDamageSource();
		public static GenericTileDamageSource GenericTileDamage { get { return genericTileDamage; } }

		static readonly LavaDamageSource lavaDamage = new LavaDamageSource();
		public static LavaDamageSource LavaDamage { get { return lavaDamage; } }

		static readonly InstantDeathDamageSource instantDeathDamage = new InstantDeathDamageSource();
		public static InstantDeathDamageSource InstantDeathDamage { get { return instantDeathDamage; } }

		public sealed class GenericTileDamageSource : IDamageSource
		{
			public bool DamagesWhenTouched => true;

			public bool InstantDeath => false;
		}

		public sealed class LavaDamageSource : IDamageSource
		{
			public bool DamagesWhenTouched => true;

			public bool InstantDeath => false;
		}

		/// <summary>
		/// Of the three sources, only this one reports InstantDeath as true.
		/// </summary>
		public sealed class InstantDeathDamageSource : IDamageSource
		{
			public bool DamagesWhenTouched => true;

			public bool InstantDeath => true;
		}
	}
}
