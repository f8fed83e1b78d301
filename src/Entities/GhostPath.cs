/*
 * A floating patrol ghost that cannot be killed, stomped or collided with. A face index, worked
 * out from its position or taken from data, picks its sprite. ChangeState swaps sprite and palette
 * for the AIGhost states, and the patrol time offset spreads out the timing of different ghosts.
 */
using Franca;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RalsaFen.Entities {
    public class GhostPath : Entity, IGhostly, IPatroller {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(GhostPath).GetFields(PubPrivInst)));
        }

        public GhostPath(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        /// <summary>
        /// The first ghost sprite is only a placeholder; SetProperties replaces it through
        /// ChangeState.
        /// </summary>
        public GhostPath(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(Ghost.GhostTypes.First()), data, pos) {
            ApplyPhysics = true;
            // Physics stays on, but zero gravity keeps the ghost floating.
            GravityScalar = 0;
            CanBeKilled = false;
            CanCollide = false;
            CanBeLit = true;
            // Stores the palette left after base construction so the Default state can restore it
            // later.
            defaultPalette = Pal;
        }
        public override StompResult Stomped(StompEventInfo eventInfo) { return StompResult.None; }
        public override void SetProperties(JVal json) {
            base.SetProperties(json);
            // The offset comes from the position-derived face before any "face" override. With 4
            // ghost types and a face of 6, Mod gives 2 and the offset is 2 / 4 = 0.5 seconds. An
            // explicit face changes the sprite but not the offset.
            face = Ghost.GetFace(X, Y, FixedRngHash);
            patrolTimeOffset = TimeSpan.FromSeconds(Calc.Mod(face, Ghost.GhostTypes.Count) / (double)Ghost.GhostTypes.Count);
            if (json.ContainsKey("face") && json["face"].IsNumber) {
                face = (int)json["face"];
            }
            if (json.ContainsKey("stealthImmune") && json["stealthImmune"].IsBool) {
                stealthImmune = (bool)json["stealthImmune"];
            }
            // Applied only after face is final, so the sprite matches it.
            ChangeState(AIGhost.GhostState.Default);
        }

        public void ChangeState(AIGhost.GhostState state) {
            if (state == AIGhost.GhostState.Aggro) {
                // Aggro always uses the same sprite, whatever the face.
                Sprite = Assets.Get<ISprite>(AssetType.GhostSpriteRaspby);
                Pal = Palette.GetPalette(Ghost.AggroPalette);
            } else if (state == AIGhost.GhostState.Passive) {
                Sprite = Assets.Get<ISprite>(Ghost.GhostTypes[Calc.Mod(face, Ghost.GhostTypes.Count)]);
                Pal = Palette.GetPalette(Ghost.PassivePalette);
            } else {
                Sprite = Assets.Get<ISprite>(Ghost.GhostTypes[Calc.Mod(face, Ghost.GhostTypes.Count)]);
                Pal = defaultPalette;
            }
        }

        protected override BaseAI CreateAI() {
            // Stealth-immune ghosts pass 0 to AIGhost instead of 0.5.
            return new AIGhost(this, stealthImmune ? 0 : 0.5);
        }

        /// <summary>
        /// Face and stealth settings are not copied by the clone.
        /// </summary>
        protected override Entity _Clone() {
            return new GhostPath(ID, data, new Vector2(X, Y));
        }
        public override bool ApplyMovementPhysics => true;
        public override int Points => 800;

        TimeSpan IPatroller.PatrolTimeOffset => patrolTimeOffset;

        private int face;
        private TimeSpan patrolTimeOffset;
        private Palette defaultPalette;
        private bool stealthImmune;
    }
}
