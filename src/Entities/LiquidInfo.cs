/*
 * A read-only pair of liquid type and optional tile that converts implicitly to LiquidType;
 * SplashPalette uses the tile's palette if set, else "splashlava" for lava and "splash" for the
 * rest.
 */
using System;
using RalsaFen.Maps;
using Franca;

namespace RalsaFen.Entities {
	public readonly struct LiquidInfo {
		public readonly LiquidType Type;
		public readonly TileInfo Tile;

		public LiquidInfo(LiquidType type, TileInfo tile = null) {
			Type = type;
			Tile = tile;
		}

		public override string ToString() {
			return StringCache.ToStringCached(Type, (int)Type);
		}

		public static implicit operator LiquidType(LiquidInfo liquid) {
			return liquid.Type;
		}

		public string SplashPalette => (Tile == null || String.IsNullOrEmpty(Tile.Palette)) ? (Type == LiquidType.Lava ? "splashlava" : "splash") : Tile.Palette;

		public bool IsLiquid => Type != LiquidType.None;

		public bool NotLiquid => Type == LiquidType.None;
	}
}
