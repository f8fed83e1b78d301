/*
 * Places a cabinet front as a static tile entity with no AI, no physics volume, no movement and no
 * drop shadow. When mirrored, it draws its frame from the sprite's emote data instead of the base
 * frame.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;

namespace RalsaFen.Entities
{
	public class ArcadeCabFront : TileEntity
	{
		/// <summary>
		/// Adds this type's public and private instance fields before the base class adds its own.
		/// </summary>
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields) { return base.GatherFields(fields.Add(typeof(ArcadeCabFront).GetFields(PubPrivInst))); }

		public ArcadeCabFront(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {}
		public ArcadeCabFront(int id, JVal data, Vector2 pos) : base(id, Assets.Get<RalsaFen.Sprites.ISprite>(AssetType.ArcadeCabFrontSprite), data, pos)
		{
			CanMirror = true;
			HasPhysicsVolume = false;
			HasDropShadow = false;
		}

		protected override RalsaFen.Sprites.ISpriteFrame GetTex()
		{
			if(Mirror && Sprite != null) {
				return Sprite.GetEmote(animState, Carrying, 1);
			}
			else {
				return base.GetTex();
			}
		}

		protected override BaseAI CreateAI() { return null; }
		/// <summary>
		/// A clone gets the same ID, data and position.
		/// </summary>
		protected override Entity _Clone() { return new ArcadeCabFront(ID, data,new Vector2(X, Y)); }
		public override bool ApplyMovementPhysics { get { return false; } }
	}
}
