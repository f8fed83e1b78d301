/*
 * The rider that sits on a BoomBarrel and uses AIBarrelRider. It has no movement physics of its
 * own, so the barrel sets its position. Dying marks it as dying, turns on death physics and
 * launches it upward.
 */
using System.Collections.Generic;
using Coroutines;
using Franca;
using RalsaFen.Sprites;


namespace RalsaFen.Entities
{
    public class FoxlingBarrelRider : Entity
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
            => base.GatherFields(fields.Add(typeof(FoxlingBarrelRider).GetFields(PubPrivInst)));

        public FoxlingBarrelRider(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public FoxlingBarrelRider(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.FoxlingSprite), data, pos)
        {
            DeathAudioPlayed = true;
            HasDropShadow = false;
        }

        protected override BaseAI? CreateAI() => new AIBarrelRider(this);
        
        public override void Die(bool fade)
        {
            // Die does not set Dead. BoomBarrel.Update drops the rider as soon as Dying is true,
            // while BoomBarrel.IsCarriable waits for Dead.
            Dying = true;
            ApplyDeathPhysics = true;
            // Start shooting upward
            SpeedY = -0.05;
        }

        protected override Entity _Clone() => new FoxlingBarrelRider(ID, data, new(X, Y));

        public override bool ApplyMovementPhysics => false;
        public override bool IsEnemy => true;
    }
}
