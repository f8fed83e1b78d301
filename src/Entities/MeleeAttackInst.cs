#nullable disable

using System;

using Franca;

using RalsaFen.Sprites;

namespace RalsaFen.Entities;

/// <summary>A struct containing all the required info to execute a melee attack.</summary>
public readonly struct MeleeAttackInst {
    private static readonly GenericMeleeDamageSource genericMeleeDamage = new GenericMeleeDamageSource();
    public readonly bool Active;
    public readonly bool Mirror;
    public readonly Rectangle Hurtbox;
    public readonly int HitstopFrames;
    public readonly MeleeAttackFlags Flags;
    public readonly TimeSpan StartTime;
    public readonly int AnimSlot;
    public readonly double AnimSpeed;

    public MeleeAttackInst(bool mirror, Rectangle hurtbox, int hitstopFrames, MeleeAttackFlags flags, TimeSpan startTime, int animSlot = 0, double animSpeed = 1) {
        this.Active = true;
        this.Mirror = mirror;
        this.Hurtbox = hurtbox;
        this.HitstopFrames = hitstopFrames;
        this.Flags = flags;
        this.StartTime = startTime;
        this.AnimSlot = animSlot;
        this.AnimSpeed = animSpeed;
    }// End of Constructor

    /// <summary>Gets the hurtbox for a melee attack that is facing either left or right.</summary>
    /// <param name="hurtboxPixels">The hurtbox. This is correct if the player is facing right.</param>
    /// <param name="mirror">Whether the player is facing left.</param>
    /// <returns>The resulting hurtbox.</returns>
    public static Rectangle GetHurtbox(Rectangle hurtboxPixels, bool mirror) {
        // The Y axis is negated, so a box given with Y growing downward comes out with top above
        // bottom.
        int top = -hurtboxPixels.Top;
        int bottom = top - hurtboxPixels.Height;
        int left, right;
        if (!mirror) {
            left = hurtboxPixels.Left;
            right = left + hurtboxPixels.Width;
        } else {
            right = -hurtboxPixels.Left;
            left = right - hurtboxPixels.Width;
        }
        return Rectangle.FromLTRB(left, bottom, right, top);
    }// End of GetHurtbox()

    /// <summary>Gets the hurtbox in world pixels for an attacker standing at position (in tiles).</summary>
    public Rectangle TranslateHurtbox(Vector2 position) {
        return new Rectangle(Hurtbox.X + Calc.Round(position.X * Core.TileSize), Hurtbox.Y + Calc.Round(position.Y * Core.TileSize), Hurtbox.Width, Hurtbox.Height);
    }// End of TranslateHurtbox()

    /// <summary>Gets the box used for always sticking to the wall for an attack.</summary>
    /// <param name="hurtbox">The hurtbox that should be used for this.</param>
    /// <returns>The wall stick box.</returns>
    public static RectangleF GetWallStickBox(Rectangle hurtbox) {
        // The box is shrunk by 20 pixels horizontally and cut to a strip 1/16 of a tile high at
        // its vertical centre, in tile units.
        hurtbox = hurtbox.Deflate(20, 0);
        double yLevel = hurtbox.CenterV2.Y / Core.TileSize;
        return RectangleF.FromLTRB(hurtbox.Left / 16d, yLevel, hurtbox.Right / 16d, yLevel + (1 / 16d));
    }// End of GetWallStickBox()

    /// <summary>
    /// One shared damage source: it damages on touch but never kills instantly.
    /// </summary>
    public static GenericMeleeDamageSource GenericMeleeDamage => genericMeleeDamage;

    public sealed class GenericMeleeDamageSource : IDamageSource {
        public bool DamagesWhenTouched => true;
        public bool InstantDeath => false;
    }
}// End of Struct MeleeAttackInst
