/*
 * A boot the player can enter as a vehicle. It falls under physics, cannot be killed and has no
 * AI, and it chooses the rider's sprite from the character type and player state. While ridden, it
 * shields against spikes whose direction includes Up. Its Persists setting round-trips through the
 * entity data: SetProperties reads IVehicle.Persists and GetVehicleData writes it back.
 */
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using SpikeDirection = RalsaFen.Maps.SpikeDirection;
using SpikeDamageSource = RalsaFen.Maps.SpikeInfo.SpikeDamageSource;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
    [PooledEntityType(8)]
    public class Bootie : Entity, IVehicle
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            // Adds Bootie's own fields, found with the PubPrivInst flags, to the list before
            // passing it on to the base, so base field gathering sees them as well.
            return base.GatherFields(fields.Add(typeof(Bootie).GetFields(PubPrivInst)));
        }

        public Bootie(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public Bootie(int id, JVal data, Vector2 pos) : base(id,
                                                             Assets.Get<ISprite>(AssetType.BootieSprite),
                                                             data, pos)

        {
            ApplyPhysics = true;
            CanBeKilled = false;
        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);

            if (json.ContainsKey("IVehicle.Persists") && json["IVehicle.Persists"].IsBool)
            {
                Persists = (bool)json["IVehicle.Persists"];
            }

        }



        protected override BaseAI CreateAI()
        {
            return null;
        }

        protected override Entity _Clone()
        {
            return new Bootie(ID, data, new Vector2(X, Y));
        }

        public override void Die(bool fade)
        {
            // Only marks the entity dead; there is no fade or effect, whatever fade says.
            Dead = true;
        }

        /// <summary>
        /// Kiri gets a Kiri boot for each state, and every other player type falls through to the
        /// Yuzu table; both super fox states reuse the matching fox boot.
        /// </summary>
        public ISprite GetSprite(PlayerState state, Player player)
        {
            if (player.Type == PlayerType.Kiri)
            {
                switch (state)
                {
                    case PlayerState.KiriSnorkel:
                        return Assets.Get<ISprite>(AssetType.KiriSnorkelBootSprite);
                    case PlayerState.KiriStealth:
                        return Assets.Get<ISprite>(AssetType.KiriStealthBootSprite);
                    case PlayerState.KiriScarf:
                        return Assets.Get<ISprite>(AssetType.KiriScarfBootSprite);
                    case PlayerState.KiriSuperFox:
                        return Assets.Get<ISprite>(AssetType.KiriFoxBootSprite);
                    default:
                        return Assets.Get<ISprite>(AssetType.KiriBootSprite);
                }
            }

            return state switch
            {
                PlayerState.YuzuArmor => Assets.Get<ISprite>(AssetType.YuzuArmorBootSprite),
                PlayerState.YuzuBird => Assets.Get<ISprite>(AssetType.YuzuBirdBootSprite),
                PlayerState.YuzuDragon => Assets.Get<ISprite>(AssetType.YuzuDragonBootSprite),
                PlayerState.YuzuEarth => Assets.Get<ISprite>(AssetType.YuzuEarthBootSprite),
                PlayerState.YuzuFox => Assets.Get<ISprite>(AssetType.YuzuFoxBootSprite),
                PlayerState.YuzuShark => Assets.Get<ISprite>(AssetType.YuzuSharkBootSprite),
                PlayerState.YuzuSnow => Assets.Get<ISprite>(AssetType.YuzuSnowBootSprite),
                PlayerState.YuzuSuperFox => Assets.Get<ISprite>(AssetType.YuzuFoxBootSprite),
                _ => Assets.Get<ISprite>(AssetType.YuzuBootSprite),
            };
        }

        public bool ProtectsFrom(IDamageSource source)
        {
            if (source is SpikeDamageSource)
            {
                var dmg = (SpikeDamageSource)source;
                // Spike direction is a flag set, so a spike that points Up along with other
                // directions still counts.
                if ((dmg.Info.Direction & SpikeDirection.Up) == SpikeDirection.Up) return true;
            }

            return false;
        }

        public void OnEnter(Player player)
        {

        }

        public bool OnExit(Player player)
        {
            // Re-applies the rider's current state, with the second argument true, on leaving, and
            // always returns true.
            player.ChangeState(player.State, true);
            return true;
        }

        public void OnRenderOccupant(Player player, SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
        {
            return;
        }

        public override void Update()
        {
            base.Update();
            // The per-rider update is empty, so passing null leaves only the base behaviour.
            Update(null);
        }
        public void Update(Player player) { }

        public JVal GetVehicleData()
        {
            // Only a persisting boot writes the flag; data is replaced by its NullCoalesceObject
            // result before the key is set.
            if (Persists)
            {
                data = data.NullCoalesceObject();
                data["IVehicle.Persists"] = JVal.True;
            }


            return data;
        }
        public override bool ApplyMovementPhysics => true;
        public override bool IsEnemy => false;
        /// <summary>
        /// This is an explicit interface implementation, so the vehicle type is visible only
        /// through IVehicle.
        /// </summary>
        VehicleType IVehicle.Type => VehicleType.Bootie;

        public Vector2 ExitOffset => Vector2.Zero;

        public bool FacePlayerDirOnExit => true;

        public bool RenderPlayerStationary => false;

        public bool Persists { get; set; }

        public bool CanJumpExit => false;

        public bool AllowBasicMelee => false;
    }
}
