/*
 * Runs a ghost enemy whose face is chosen deterministically from its spawn position. A static
 * constructor builds two shuffled tables of 0 to 1023 from a fixed seed. GetFace mixes the entries
 * indexed by X and Y with the entity's FixedRngHash, and that face selects one of the GhostTypes
 * sprites and a patrol time offset. ChangeState swaps sprite and palette among the Default,
 * Passive and Aggro states. Docile ghosts get no AI and do not count as enemies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Coroutines;
using Franca;
using Franca.Audio;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities {
    #region Ghost

    public class Ghost : Entity, IGhostly, IPatroller {
        /// <summary>
        /// Faces index this list modulo its count; the first entry is only the placeholder sprite
        /// given at construction.
        /// </summary>
        public static readonly List<AssetType> GhostTypes = new List<AssetType>() {
            AssetType.GhostSpriteHappy,
            AssetType.GhostSpriteBossy,
            AssetType.GhostSpriteShady,
            AssetType.GhostSpriteGrumpy,
            AssetType.GhostSpriteMuddly,
            AssetType.GhostSpriteShiny,
            AssetType.GhostSpriteBlechy,
            AssetType.GhostSpriteGrinny,
            AssetType.GhostSpriteRaspby,
            AssetType.GhostSpriteAngy,
            AssetType.GhostSpriteBlinky,
            AssetType.GhostSpriteCreepy
        };

        /// <summary>
        /// Aggro always uses this sprite, whatever the ghost's face.
        /// </summary>
        public const AssetType AngryFace = AssetType.GhostSpriteRaspby;

        private static readonly List<int> xRandom;
        private static readonly List<int> yRandom;

        /// <summary>
        /// A fixed seed makes both tables, and so the face at a given position, the same on every
        /// run.
        /// </summary>
        static Ghost() {
            RNG rng = new RNG(1234567890);
            xRandom = Enumerable.Range(0, 1024).ToList();
            xRandom.Shuffle(rng);
            yRandom = Enumerable.Range(0, 1024).ToList();
            yRandom.Shuffle(rng);
        }

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Ghost).GetFields(Entity.PubPrivInst)));
        }

        public static string PassivePalette = "ghost-passive";
        public static string AggroPalette = "ghost-aggro";

        private int face;
        private TimeSpan patrolTimeOffset;
        private RalsaFen.Sprites.Palette defaultPalette;

        bool stealthImmune;
        bool docile;

        public Ghost(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area)) {
        }

        public Ghost(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(GhostTypes.First()), data, pos) {
            ApplyPhysics = true;
            GravityScalar = 0;
            CanBeKilled = false;
            CanCollide = false;
            CanBeLit = true;
            // Captured at construction so the Default state can restore it after Passive or Aggro
            // palettes.
            defaultPalette = Pal;
        }
        public override StompResult Stomped(StompEventInfo eventInfo) {
            // Stomps never affect a ghost.
            return StompResult.None;
        }

        public override void SetProperties(JVal json) {
            base.SetProperties(json);
            // The offset is computed from the position-derived face before any JSON override. A
            // face of 6 modulo 12 gives 0.5 s.
            face = GetFace(X, Y, FixedRngHash);
            patrolTimeOffset = TimeSpan.FromSeconds(Calc.Mod(face, GhostTypes.Count) / (double)GhostTypes.Count);

            if (json.ContainsKey("face")) {

                if (json["face"].IsNumber) {
                    face = (int)json["face"];
                }

            }

            if (json.ContainsKey("stealthImmune")) {

                if (json["stealthImmune"].IsBool) {
                    stealthImmune = (bool)json["stealthImmune"];
                }

            }

            if (json.ContainsKey("docile")) {

                if (json["docile"].IsBool) {
                    docile = (bool)json["docile"];
                }

            }

            // Apply the sprite for the final face, including any override.
            ChangeState(AIGhost.GhostState.Default);
        }

        public static int GetFace(double x, double y, int fixedRngHash) {
            // Casting through uint makes negative coordinate values wrap to a valid table index
            // before the modulo by 1024.
            int val = (xRandom[(int)((uint)IntFromDouble(x) % xRandom.Count)] ^ yRandom[(int)((uint)IntFromDouble(y) % yRandom.Count)]) * -1521134295;

            unchecked {
                val += fixedRngHash;
            }

            // The result can be negative; callers reduce it with Calc.Mod before indexing
            // GhostTypes.
            return val;
        }

        /// <summary>
        /// Non-finite input maps to -1. Otherwise the integer part is XORed with a scaled fraction,
        /// so positions that differ only in their fractional part give different values.
        /// </summary>
        private static int IntFromDouble(double v) {
            if (double.IsInfinity(v) || double.IsNaN(v)) {
                return -1;
            }

            return (int)v ^ (int)(v % 1 * uint.MaxValue * 0.1 * Math.PI * 3);
        }

        public void ChangeState(AIGhost.GhostState state) {
            switch(state) {
                case AIGhost.GhostState.Default:
                default:
                    Sprite = Assets.Get<ISprite>(GhostTypes[Calc.Mod(face, GhostTypes.Count)]);
                    Pal = defaultPalette;
                    break;

                case AIGhost.GhostState.Passive:
                    Sprite = Assets.Get<ISprite>(GhostTypes[Calc.Mod(face, GhostTypes.Count)]);
                    Pal = RalsaFen.Sprites.Palette.GetPalette(PassivePalette);
                    break;

                case AIGhost.GhostState.Aggro:
                    Sprite = Assets.Get<ISprite>(AngryFace);
                    Pal = RalsaFen.Sprites.Palette.GetPalette(AggroPalette);
                    break;
            }
        }

        protected override BaseAI CreateAI() {
            if (docile) {
                return null;
            }

            // A stealth-immune ghost passes 0 instead of 0.5 to its AI.
            return new AIGhost(this, stealthImmune ? 0 : 0.5, false); 
        }
        protected override Entity _Clone() {
            return new Ghost(ID, data, new Vector2(X, Y));
        }
        public override bool IsEnemy {
            get {
                return !docile;
            }
        }
        public override bool ApplyMovementPhysics {
            get {
                return true;
            }
        }
        public override int Points {
            get {
                return 800;
            }
        }

        #region IPatroller Members

        TimeSpan IPatroller.PatrolTimeOffset {
            get {
                return patrolTimeOffset;
            }
        }

        #endregion
    }
    #endregion
}
