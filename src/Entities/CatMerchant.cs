/*
 * A merchant actor built on GenericPlayerActor that starts deactivated. A static helper builds the
 * per-player flag name for having met it.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class CatMerchant : GenericPlayerActor {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(CatMerchant).GetFields(PubPrivInst)));
        }

        public CatMerchant(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public CatMerchant(int id, JVal data, Vector2 pos)
            : base(id, data, pos, "Merchant", Assets.Get<ISprite>(AssetType.CatMerchantSprite), false) {
            // Set after the base constructor runs, so it overrides whatever activation state the
            // base class chose.
            Activated = false;
        }

        /// <summary>
        /// Puts the player's cached string form in front of "MetCatMerchant", so each PlayerType
        /// value gets its own flag name.
        /// </summary>
        public static string GetMetMerchantFlag(PlayerType player) {
            return StringCache.Format("{0}MetCatMerchant", StringCache.ToStringCached(player, (int)player));
        }
        protected override Entity _Clone() {
            return new CatMerchant(ID, data, new Vector2(X, Y));
        }
    }
}
