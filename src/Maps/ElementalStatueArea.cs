/*
 * Defines four kinds of special map area, each holding a name and a float rectangle. Two of them
 * place decorations from the five element orb states (earth, water, ice, air, fire). The statue
 * area spawns one orb entity for each element whose state is above None, all at the bottom-center
 * of its rectangle. The prison gate area spawns a gate particle on every tile of its rectangle,
 * rounded to whole tiles, and moves the gate one animation step further when its element is not
 * None. The revive anchor and height layer areas only store data for other code to read.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Particles;
using RalsaFen.Scenes;
using RalsaFen.Sprites;
using System;

namespace RalsaFen.Maps {
    public class ElementalStatueArea : ISpecialArea
    {
        public string Name { get; set; }

        public RectangleF Area { get; set; }

        /// <summary>
        /// Bottom-center of Area, where the orbs are placed; for an area at X 10, Y 5 with width 4
        /// and height 3 this gives (12, 8).
        /// </summary>
        public Vector2 StatuePos {
            get {
                return new Vector2(this.Area.Center.X, this.Area.Bottom);
            }
        }

        public ElementalStatueArea(string name, RectangleF area) {
            this.Name = name;
            this.Area = area;
        }

        /// <summary>
        /// Each element is checked on its own, so anywhere from zero to five orbs appear, all at
        /// the same point. The last constructor argument (0 to 4) is the element index, in the same
        /// order the prison gate uses. A state above None spawns the orb, and only the Powered
        /// state sets its Powered flag.
        /// </summary>
        public void SpawnDeco(MapInstance map, EleOrbState earth, EleOrbState water, EleOrbState ice, EleOrbState air, EleOrbState fire) {
            var pos = this.StatuePos;

            if (earth > EleOrbState.None) {
                Core.SpawnEntity(new ElementalOrb(map.MakeEntID(), JVal.Null, pos, 0) {
                    Powered = earth == EleOrbState.Powered
                });
            }

            if (water > EleOrbState.None) {
                Core.SpawnEntity(new ElementalOrb(map.MakeEntID(), JVal.Null, pos, 1) {
                    Powered = water == EleOrbState.Powered
                });
            }

            if (ice > EleOrbState.None) {
                Core.SpawnEntity(new ElementalOrb(map.MakeEntID(), JVal.Null, pos, 2) {
                    Powered = ice == EleOrbState.Powered
                });
            }

            if (air > EleOrbState.None) {
                Core.SpawnEntity(new ElementalOrb(map.MakeEntID(), JVal.Null, pos, 3) {
                    Powered = air == EleOrbState.Powered
                });
            }

            if (fire > EleOrbState.None) {
                Core.SpawnEntity(new ElementalOrb(map.MakeEntID(), JVal.Null, pos, 4) {
                    Powered = fire == EleOrbState.Powered
                });
            }
        }
    }

    public class ElePrisonGateArea : ISpecialArea
    {
        public string Name { get; set; }

        public RectangleF Area { get; set; }

        /// <summary>
        /// Integer tile bounds made from Area by rounding each edge separately in the constructor;
        /// SpawnDeco walks these tiles.
        /// </summary>
        public Rectangle TileArea { get; set; }

        /// <summary>
        /// Picks the base animation for every gate particle: Emote3 when true, Idle otherwise.
        /// </summary>
        public bool IsTop { get; set; }

        public ElePrisonGateArea(string name, RectangleF area, bool isTop) {
            this.Name = name;
            this.Area = area;
            this.TileArea = Rectangle.FromLTRB(Calc.Round(area.Left), Calc.Round(area.Top), Calc.Round(area.Right), Calc.Round(area.Bottom));
            this.IsTop = isTop;
        }

        /// <summary>
        /// Tiles get element indexes counting down from 4 and wrapping back to 4 after 0, in the
        /// order TileArea.Points yields them. So the first five tiles are fire, air, ice, water,
        /// earth, and the sixth is fire again. The index also picks the palette, "ep-gate4" down to
        /// "ep-gate0".
        /// </summary>
        public void SpawnDeco(MapInstance map, EleOrbState earth, EleOrbState water, EleOrbState ice, EleOrbState air, EleOrbState fire) {
            int i = 4;

            foreach (Point point in this.TileArea.Points) {
                // The particle sits at the horizontal middle and bottom edge of its tile, so tile
                // (3, 7) gets (3.5, 8).
                ParticleRef pref = Core.SpawnParticle(AssetType.ParticleElePrisonGate, new Vector2(point.X + 0.5, point.Y + 1), false, true, 10);
                pref.Value.Animation = this.IsTop ? AnimType.Emote3 : AnimType.Idle;
                pref.Value.Palette = Sprites.Palette.GetPalette("ep-gate" + i);

                // The gate stays closed when there is no game state or when the index is not below
                // DefaultSwitchTypes.Count. Only otherwise does the element's state decide.
                bool closed = true;
                if (Core.GameState != null && i < GameState.DefaultSwitchTypes.Count) {
                    switch (i) {
                        case 0:
                            closed = earth == EleOrbState.None;
                            break;
                        case 1:
                            closed = water == EleOrbState.None;
                            break;
                        case 2:
                            closed = ice == EleOrbState.None;
                            break;
                        case 3:
                            closed = air == EleOrbState.None;
                            break;
                        case 4:
                            closed = fire == EleOrbState.None;
                            break;
                    }
                }

                // An open gate uses the animation value just after its base, so Idle or Emote3 is
                // moved up by one.
                if (!closed) {
                    pref.Value.Animation++;
                }

                i--;
                if (i < 0) {
                    i = 4;
                }
            }
        }
    }

    public class ReviveAnchorArea : ISpecialArea
    {
        public string Name { get; set; }

        public RectangleF Area { get; set; }

        public string EntityName { get; set; }

        /// <summary>
        /// Set only by the second constructor; the first leaves it null and sets EntityName
        /// instead, so exactly one of the two is set.
        /// </summary>
        public int? YCoord { get; set; }

        public ReviveAnchorArea(string name, RectangleF area, string entityName) {
            this.Name = name;
            this.Area = area;
            this.EntityName = entityName;
        }

        public ReviveAnchorArea(string name, RectangleF area, int ycoord) {
            this.Name = name;
            this.Area = area;
            this.YCoord = ycoord;
        }
    }

    public class HeightLayerArea : ISpecialArea
    {
        public string Name { get; set; }

        public RectangleF Area { get; set; }

        public string TargetLayer { get; set; }

        public double HeightUnder { get; set; }

        public HeightLayerArea(string name, RectangleF area, string targetLayer, double heightUnder) {
            this.Name = name;
            this.Area = area;
            this.TargetLayer = targetLayer;
            this.HeightUnder = heightUnder;
        }
    }
}
