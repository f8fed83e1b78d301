/*
 * Builds a pooled, non-enemy villager whose head sprite, body sprite and palette are fixed at
 * construction, either from stored indices or at random from the static colour tables. Rendering
 * draws the body and then the head at the same position by swapping Sprite. The AI follows a map
 * path when PathID names one, meanders when the villager is not idle, and is null otherwise.
 * Update kills the villager two tiles past the map edge it heads toward, or at once when there is
 * no map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;
using RalsaFen.Particles;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    [PooledEntityType(128)]
    public class RandomVillager : Entity
    {
        private static readonly Color outlineColor = new Color(66, 33, 54);
        private static readonly Color highlightColor = new Color(239, 239, 239);
        /// <summary>
        /// Palette indices for clothing; when the chosen list is null or empty, GetRandomColor
        /// falls back to any palette colour.
        /// </summary>
        public static List<int>? KimonoColorsF;
        public static List<int>? KimonoColorsM;
        /// <summary>
        /// One list of skin palette indices per head, where entry i serves head i.
        /// </summary>
        public static List<List<int>>? HeadColors;
        private static RNG villagerRandom = new RNG();
        private const int despawnTiles = 2;
        private bool flipOnTouch;
        private ISprite? head;
        private bool idle;
        private int? headIndex;
        private int? bodyIndex;
        private int? skinIndex;
        private int? clothesIndex;

        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(RandomVillager).GetFields(PubPrivInst)));
		}

        private static bool TooCloseColor(Color a, Color b)
        {
            // A summed per-channel difference below 256 counts as too close. Example: (100,60,80)
            // against (130,90,110) gives 90, too close; against (200,160,180) it gives 300, far
            // enough.
            return Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) < 0x100;
        }
        
        /// <summary>
        /// With a previous colour, draws up to 32 times for one that is not too close and keeps the
        /// last draw if all fail. Without a previous colour, the first draw is taken.
        /// </summary>
        private static Color GetRandomColor(RNG random, List<int>? colors, Color? prevColor = null)
        {
            if (colors == null || colors.Count == 0)
            {
                return Palette.GetRandomColor(random);
            }
            int n = 0;
            Color c;
            do
            {
                c = Palette.GetColor(colors[random.Next(colors.Count)]);
                n++;
            } while (n < 32 && prevColor.HasValue && TooCloseColor(c, prevColor.Value));
            return c;
        }

        public RandomVillager(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }
        
        public RandomVillager(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.VillagerBodyFSprite), data, pos)
        {
            animSpeed = 0.5;
            int headIndex;
            if (this.headIndex.HasValue)
            {
                headIndex = Calc.Mod(this.headIndex.Value, 12);
            }
            else
            {
                // A first roll of 4 or more is re-rolled once. Heads 0–3 therefore come up with
                // probability 4/12 + 8/12 × 4/12 = 5/9, and each of the other eight with 8/12 ×
                // 1/12 = 1/18.
                headIndex = villagerRandom.Next(12);
                if (headIndex >= 4)
                {
                    headIndex = villagerRandom.Next(12);
                }
            }
            // Relies on the twelve head asset types following VillagerHead01Sprite in consecutive
            // order.
            var headType = (AssetType)(((int)AssetType.VillagerHead01Sprite) + headIndex);
            head = Assets.Get<ISprite>(headType);
            List<int>? headCols = null;
            if (HeadColors != null && headIndex < HeadColors.Count)
            {
                headCols = HeadColors[headIndex];
            }
            Color skinColor;
            if (skinIndex.HasValue && headCols != null && headCols.Count > 0)
            {
                skinColor = Palette.GetColor(skinIndex.Value);
            }
            else
            {
                skinColor = GetRandomColor(villagerRandom, headCols);
            }
            bool useFemaleBody;
            if (this.bodyIndex.HasValue)
            {
                // An odd bodyIndex selects the female body; an even one selects the male body.
                useFemaleBody = (this.bodyIndex.Value & 1) == 1;
            }
            else
            {
                useFemaleBody = villagerRandom.NextDouble() >= 0.5;
                // Heads 01 and 03 force the male body and heads 02 and 04 the female one,
                // overriding the coin flip.
                if (headType == AssetType.VillagerHead01Sprite || headType == AssetType.VillagerHead03Sprite)
                {
                    useFemaleBody = false;
                }
                else if (headType == AssetType.VillagerHead02Sprite || headType == AssetType.VillagerHead04Sprite)
                {
                    useFemaleBody = true;
                }
            }
            // Takes the list for the chosen body, falling back to the other list when it is null.
            List<int>? kimCols = !useFemaleBody ? (KimonoColorsM ?? KimonoColorsF) : (KimonoColorsF ?? KimonoColorsM);

            Color clothesColor;
            if (clothesIndex.HasValue && kimCols != null && kimCols.Count > 0)
            {
                clothesColor = Palette.GetColor(clothesIndex.Value);
            }
            else
            {
                // Passing skinColor keeps random clothes from matching the skin too closely.
                clothesColor = GetRandomColor(villagerRandom, kimCols, skinColor);
            }
            Sprite = Assets.Get<ISprite>(useFemaleBody ? AssetType.VillagerBodyFSprite : AssetType.VillagerBodyMSprite);
            // Palette order: transparent, outline, clothes, skin, highlight.
            Pal = Palette.RegisterPalette(new(Color.Transparent, outlineColor, clothesColor, skinColor, highlightColor));
        }

        public override void SetProperties(JVal json)
        {
            // flipOnTouch defaults to true, and each villager index is reset before reading, so a
            // key absent from this JSON clears an earlier value.
            flipOnTouch = true;
            base.SetProperties(json);
            if (json.ContainsKey("flipOnTouch") && json["flipOnTouch"].IsBool)
            {
                flipOnTouch = json["flipOnTouch"];
            }
            if (json.ContainsKey("villagerIdle") && json["villagerIdle"].IsBool)
            {
                idle = json["villagerIdle"];
            }
            headIndex = null;
            if (json.ContainsKey("villagerHead") && json["villagerHead"].IsInt)
            {
                headIndex = json["villagerHead"];
            }
            bodyIndex = null;
            if (json.ContainsKey("villagerBody") && json["villagerBody"].IsInt)
            {
                bodyIndex = json["villagerBody"];
            }
            skinIndex = null;
            if (json.ContainsKey("villagerSkin") && json["villagerSkin"].IsInt)
            {
                skinIndex = json["villagerSkin"];
            }
            clothesIndex = null;
            if (json.ContainsKey("villagerClothes") && json["villagerClothes"].IsInt)
            {
                clothesIndex = json["villagerClothes"];
            }
        }

        public override void Update()
        {
            base.Update();
            if (Map == null)
            {
                Dead = true;
            }
            else if (Mirror)
            {
                // Mirrored villagers are removed once X < -2, others once X > Map.Width + 2.
                if (X < -despawnTiles)
                {
                    Dead = true;
                }
            }
            else if (X > Map.Width + despawnTiles)
            {
                Dead = true;
            }
        }

        public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
        {
            base.Render(batch, pos, order);
            // The head is a second base render with Sprite swapped, sharing pos, palette and
            // animation state with the body.
            var bodySprite = Sprite;
            Sprite = head;
            base.Render(batch, pos, order);
            Sprite = bodySprite;
        }

        protected override ISpriteFrame? GetTex()
        {
            if (!idle)
            {
                return Sprite.GetMoving(animState, Carrying);
            }
            else
            {
                return base.GetTex();
            }
        }

        protected override BaseAI? CreateAI()
        {
            // A PathID the map does not know falls through to the meander or no-AI choice.
            if (PathID.HasValue)
            {
                if (Map.Paths.ContainsKey(PathID.Value))
                {
                    return new AIFollowPath(this, true, PathID);
                }
            }
            if (!idle)
            {
                return new AIMeander(this, false, JVal.Null, 0.0)
                {
                    FlipOnTouch = flipOnTouch
                };
            }
            return null;
        }

        protected override Entity _Clone()
        {
            return new RandomVillager(ID, data, new(X, Y));
        }

        public override bool ApplyMovementPhysics => false;
        public override int Points => 0;
        public override bool IsEnemy => false;

        public int? PathID { get; set; }
    }
}
