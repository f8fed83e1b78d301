/*
 * Holds one map layer: its tile grid, display and collision flags, scroll and offset state, and an
 * optional layer script with its runtime. Clone builds a separate layer and gives it a new runtime
 * and anchor when a script is present. LayerAnchor reports the change from LastOffset to Offset to
 * entities anchored on the layer.
 */
using System;
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps.LayerScript;

namespace RalsaFen.Maps
{
	public class MapLayer : ICloneable
	{
		public ushort ID;
		public bool Visible;
		public bool Blocks;
		public double ScrollSpeed;
		public bool Foreground;
		public bool Fringe;
		public bool IsCoinLayer;

		public Rectangle Area;
		public MapTile[,] Tiles;
		public string Name;

		public string RequireChar;

		public LayerOverflow OverflowX;
		public LayerOverflow OverflowY;

		public LSScript Script;
		public LSRuntime Runtime;
		public Vector2 Offset;
		public Vector2 LastOffset;
		public Vector2 Origin;

		public LayerAnchor Anchor;
		public bool Crusher;

		public bool DisableMoveAnchoredEntities;
		public bool VisibleLastFrame;

		public double? MinX;
		public double? MinY;
		public double? MaxX;
		public double? MaxY;

		/// <summary>
		/// Layers start as crushers, and Clone carries the flag over.
		/// </summary>
		public MapLayer()
		{
			Crusher = true;
		}

		/// <summary>
		/// Offset, LastOffset, Origin, the Min and Max bounds and VisibleLastFrame are not copied,
		/// so they start at their defaults. The script object is shared, but a new LSRuntime is
		/// built around the copy.
		/// </summary>
		public MapLayer Clone()
		{
			MapLayer ml = new MapLayer();
			ml.ID = ID;
			ml.Blocks = Blocks;
			ml.ScrollSpeed = ScrollSpeed;
			ml.Foreground = Foreground;
			ml.Fringe = Fringe;
			ml.IsCoinLayer = IsCoinLayer;
			ml.Area = Area;
			ml.Name = Name;
			ml.RequireChar = RequireChar;
			ml.OverflowX = OverflowX;
			ml.OverflowY = OverflowY;
			ml.Visible = Visible;
			ml.Script = Script;
			ml.Crusher = Crusher;
			ml.DisableMoveAnchoredEntities = DisableMoveAnchoredEntities;
			ml.Runtime = ml.Script !=  null? new LSRuntime(ml) : null;
			
			if(ml.Runtime!=null && ml.Script != null)
			{
				// Only scripted layers get an anchor, so an unscripted clone keeps a null Anchor.
				ml.Anchor = new LayerAnchor(ml);
			}
			
			// The grid is a new array with the same bounds, so reassigning a cell in one layer
			// leaves the other layer's grid unchanged.
			ml.Tiles = new MapTile[Tiles.GetLength(0),Tiles.GetLength(1)];
			for(int y = 0;y < Tiles.GetLength(1);y++)
			{
				for(int x = 0;x < Tiles.GetLength(0);x++)
				{
					ml.Tiles[x,y] = Tiles[x,y];
				}
			}
			return ml;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public class LayerAnchor : IAnchor
		{
			public MapLayer Parent;

			public LayerAnchor(MapLayer parent)
			{
				Parent = parent;
			}

			public void Anchoring(Entity ent)
			{
				
			}

			public void AnchorTouched(Entity ent)
			{

			}

			public void Despawn()
			{
				
			}

			public Vector2 AnchorMovement
			{
				get
				{
					// Offset (10,4) with LastOffset (8,4) gives (2,0); with
					// DisableMoveAnchoredEntities set, this is scaled by 0.0125 to (0.025,0).
					Vector2 movement = Parent.Offset - Parent.LastOffset;
					if(Parent != null && Parent.DisableMoveAnchoredEntities)
					{
						movement *= 0.0125;
					}
					return movement;
				}
			}

			/// <summary>
			/// Forwards the owning layer's Crusher flag.
			/// </summary>
			public bool Crusher
			{
				get
				{
					return Parent.Crusher;
				}
			}

			public bool IsWallSticker => false;
		}
	}
}
