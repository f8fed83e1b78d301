/*
 * Defines EnterPrompt, a small value that pairs an input direction with a timeout, and
 * BootKarakasa, a hopping enemy built from map data. BootKarakasa reads an optional stealthImmune
 * flag, which CreateAI hands to its hop AI. Whether a BossParent is set decides both the hitbox
 * and how a stomp is handled. Outside a boss fight, a stomp spawns a pooled Bootie that carries on
 * the umbrella's motion, then swaps the umbrella's sprite.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Coroutines;
using ICSC = ICSharpCode.SharpZipLib.Zip;
using Franca;
using Franca.Audio;
using RalsaFen.Sprites;
using RalsaFen.Maps;
using System.Runtime.CompilerServices;
using RalsaFen.Localization;

namespace RalsaFen.Entities {
    #region BootKarakasa

    public readonly struct EnterPrompt {
        public readonly InputDirection Direction;
        public readonly TimeSpan Timeout;

        public EnterPrompt(InputDirection direction, TimeSpan timeout) {
            Direction = direction;
            Timeout = timeout;
        }

        /// <summary>
        /// Lets callers pass a tuple such as (InputDirection.Up, TimeSpan.Zero) wherever an
        /// EnterPrompt is expected.
        /// </summary>
        public static implicit operator EnterPrompt((InputDirection Direction, TimeSpan Timeout) prompt) => new EnterPrompt(prompt.Direction, prompt.Timeout);
    }
    /// <summary>
    /// Hopping umbrella that, when stomped outside a boss fight, drops a Bootie and becomes a plain
    /// Karakasa.
    /// </summary>
    public class BootKarakasa : Entity {
        bool stealthImmune;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            // Adds this class's own fields, including the private flags, to the list before the
            // base class gathers its fields.
            return base.GatherFields(fields.Add(typeof(BootKarakasa).GetFields(Entity.PubPrivInst)));
        }

        public BootKarakasa(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area)) {
        }

        bool canBeStomped = true;
        public BootKarakasa(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.BootKasaSprite), data, pos) {
            // GravityScalar is set outright, but SpeedScalar is multiplied, so the 1.5 builds on
            // whatever value the base constructor left.
            GravityScalar = 0.5;
            SpeedScalar *= 1.5;
            animSpeed = 0.25;
        }

        public override void SetProperties(JVal json) {
            base.SetProperties(json);

            if (json.ContainsKey("stealthImmune")) {

                // A key holding a non-boolean value leaves stealthImmune unchanged.
                if (json["stealthImmune"].IsBool) {
                    stealthImmune = (bool)json["stealthImmune"];
                }

            }
        }

        /// <summary>
        /// Left empty, so this entity performs no animation reset.
        /// </summary>
        public override void ResetAnimation() {
        }

        public override Rectangle GetHitbox() {
            if (IsBoss) {
                var hitbox = base.GetHitbox();
                // As a boss minion the hitbox extends 5 units upward.
                hitbox = Rectangle.FromLTRB(hitbox.Left, hitbox.Top - 5, hitbox.Right, hitbox.Bottom);
                return hitbox;
            }
            return base.GetHitbox();
        }

        private StompResult BossStomped(StompEventInfo eventInfo) {
            BossParent.MinionDamaged(this);
            // Boss minions only explode on a bootie slam or spin jump; otherwise they are hurt,
            // and the parent is told either way.
            var res = (eventInfo.IsBootieSlam || eventInfo.JumpStyle == RalsaFen.Entities.JumpStyle.Spin) ? StompResult.Exploded : StompResult.Hurt;
            if (res == StompResult.Exploded) {
                res.ApplyDefaultEffects(this);
            }
            return res;
        }

        public override StompResult Stomped(StompEventInfo eventInfo) {
            if (IsBoss) {
                return BossStomped(eventInfo);
            }
            // Every non-boss stomp drops a Bootie unless it is an exploding bootie slam, whatever
            // the default result is.
            var res = eventInfo.DefaultEnemyStompResult();
            // A bootie slam that explodes it drops no Bootie.
            if (res == StompResult.Exploded && eventInfo.IsBootieSlam) {
                return res.ApplyDefaultEffects(this);
            }

            Bootie bootie = EntityPool.Get<Bootie>(JVal.Null, Position);
            // Copying Mirror and both speeds lets the Bootie continue in the umbrella's direction
            // and speed of travel.
            bootie.Mirror = Mirror;
            bootie.SpeedX = SpeedX;
            bootie.SpeedY = SpeedY;
            // Bootie from a respawning enemy is temporary.
            bootie.IsTemporary = Respawns;

            Core.SpawnEntity(bootie);
            // After the drop it looks like the bootless Karakasa.
            Sprite = Assets.Get<ISprite>(AssetType.KarakasaSprite);

            return res.ApplyDefaultEffects(this);
        }
        protected override BaseAI CreateAI() {
            return new AIHop(this, stealthImmune, true, 1.33, 60) { Stomp = true };
        }
        protected override Entity _Clone() {
            // The clone is built fresh from the stored data and position, so it starts stompable
            // and with the boot sprite again.
            return new BootKarakasa(ID, data, new Vector2(X, Y));
        }

        /// <summary>
        /// Sets the value that the CanBeStomped override reports. The field starts true on each
        /// construction.
        /// </summary>
        public void MakeStompable(bool value) {
            canBeStomped = value;
        }

        #region overrides

        public override bool ApplyMovementPhysics {
            get {
                return false;
            }
        }
        public override int Points {
            get {
                return 150;
            }
        }

        public IBossParent BossParent { get; set; }
        /// <summary>
        /// Any assigned BossParent switches the hitbox and stomp handling to the boss variants.
        /// </summary>
        public bool IsBoss => BossParent != null;
        public override bool CanBeStomped => canBeStomped;

        #endregion
    }
    #endregion
}
