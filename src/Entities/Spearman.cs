/*
 * A spear-carrying chasing and melee enemy in three kinds, set from a "spearmanType" property.
 * CreateAI turns the kind, the formation flag and the stealth flag into the settings for
 * AISpearman. Update cancels a melee attack whose facing no longer matches the spearman's and asks
 * the AI to attack again. Melee-end events are passed on to the AI, and Spearman is the one
 * subordinate type it lists.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    public class Spearman : Entity, IChaser, IMeleeAttacker {
        /// <summary>
        /// Also the speed divisor for cadets in CreateAI.
        /// </summary>
        public const double BaseSpeed = 1.3;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Spearman).GetFields(PubPrivInst)));
        }

        public Spearman(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public Spearman(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.SpearmanSprite), data, pos) {
            // Gravity and jump are reduced to 0.4 and 0.75 of normal.
            SpeedScalar = new SpeedScalar(BaseSpeed);
            GravityScalar = 0.4;
            JumpScalar = 0.75;
        }

        public override void SetProperties(JVal json) {
            base.SetProperties(json);
            if (json.ContainsKey("spearmanType") && json["spearmanType"].IsString) {
                // SpearmanType.Soldier is passed as the fallback for the parse.
                Type = StringCache.FromStringCached((string)json["spearmanType"], SpearmanType.Soldier);
            }
            if (json.ContainsKey("spearFormation") && json["spearFormation"].IsBool) {
                // Passed to AISpearman negated, so true means not acting alone.
                inFormation = (bool)json["spearFormation"];
            }
            if (json.ContainsKey("stealthImmune") && json["stealthImmune"].IsBool) {
                stealthImmune = (bool)json["stealthImmune"];
            }
        }

        public override void Update() {
            base.Update();
            // A mirror mismatch means the spearman turned during an attack. The old attack is
            // cancelled and a new one is started in the current facing.
            if (MeleeAttack.Mirror != Mirror) {
                CancelMeleeAttack();
                if (AI is AISpearman ai) {
                    ai.Melee();
                }
            }
        }
        public void CancelMeleeAttack() {
            MeleeBase.CancelMeleeAttack(this);
        }

        protected override BaseAI CreateAI() {
            bool constantMovement;
            double spearDistance;
            double frozenScalar;
            bool isAggressiveCheckCollision;
            // Captain: reach 11, freeze scalar BossFrozenScalar, no aggressive collision check.
            // Cadet: constant movement, reach 0, freeze scalar 0. Soldier and any other kind:
            // reach 8, freeze scalar 0.5, aggressive collision check on.
            switch (Type) {
                case SpearmanType.Captain: {
                    constantMovement = false;
                    spearDistance = 11;
                    frozenScalar = BossFrozenScalar;
                    isAggressiveCheckCollision = false;
                    const string captainPal = "spearman-captain";
                    // The captain palette is applied only when Pal is still the default, so a
                    // palette already set is kept; the cadet case follows the same rule.
                    if (Pal == RalsaFen.Sprites.Palette.DefaultPalette) {
                        Pal = RalsaFen.Sprites.Palette.GetPalette(captainPal);
                    }
                    break;
                }
                case SpearmanType.Cadet: {
                    constantMovement = true;
                    spearDistance = 0;
                    frozenScalar = 0;
                    isAggressiveCheckCollision = false;
                    const string cadetPal = "spearman-cadet";
                    if (Pal == RalsaFen.Sprites.Palette.DefaultPalette) {
                        Pal = RalsaFen.Sprites.Palette.GetPalette(cadetPal);
                    }
                    // Removes the 1.3 set in the constructor, so a cadet moves at 1.3 / 1.3 = 1.
                    SpeedScalar /= BaseSpeed;
                    break;
                }
                default: {
                    constantMovement = false;
                    spearDistance = 8;
                    frozenScalar = 0.5;
                    isAggressiveCheckCollision = true;
                    break;
                }
            }
            // Stealth immunity overrides the freeze scalar of every kind with 0.
            return new AISpearman(this, spearDistance, AssetType.SfxWhistle,
                stealthImmune ? 0 : frozenScalar, isAggressiveCheckCollision, constantMovement, !inFormation);
        }

        protected override Entity _Clone() {
            // Kind, formation and stealth fields are not copied by the clone.
            return new Spearman(ID, data, new Vector2(X, Y));
        }

        public override bool ApplyMovementPhysics => false;
        public override int Points => 350;

        public SpearmanType Type { get; set; }
        public bool IsCaptain => Type == SpearmanType.Captain;

        /// <summary>
        /// One static list is shared by every spearman.
        /// </summary>
        private static readonly List<System.Type> subordinates = new List<System.Type>() { typeof(Spearman) };
        public List<System.Type> Subordinates => subordinates;
        public void MeleeAttackEnded(MeleeAttackInst attack) {
            if (AI is AISpearman ai) {
                ai.MeleeAttackEnded(attack);
            }
        }
        public MeleeAttackInst MeleeAttack { get; set; }
        AnimState IMeleeAttacker.AnimState => animState;
        /// <summary>
        /// Spearmen never stick to walls.
        /// </summary>
        bool IMeleeAttacker.TryWallStick() { return false; }
        bool IMeleeAttacker.WallSticking => false;

        private bool inFormation;
        private bool stealthImmune;
    }
}
