/*
 * Extension helpers over ISprite: a reference-only null test, a fallback to a default palette,
 * speed matching between two sprites' animations, and mapping an AnimType to the sprite's getter
 * for that animation. SynchronizeAnims slows the animation with fewer total frames by the ratio of
 * the two counts. As a result, both cycles span the same number of frame steps when played at the
 * returned speeds.
 */
using System;

namespace RalsaFen.Sprites
{
    public static class ISpriteExtensionMethods
    {
        /// <summary>
        /// True when there is no sprite object at all, compared by reference.
        /// </summary>
        public static bool IsRefNull(this ISprite sprite) => ReferenceEquals(sprite, null);

        /// <summary>
        /// Returns the first of the sprite's default palettes, falling back to
        /// Palette.DefaultPalette when the sprite is null or its palette array is null or empty.
        /// </summary>
        public static Palette GetBaseDefaultPalette(this ISprite sprite)
        {
            if (sprite == null)
                return Palette.DefaultPalette;

            var p = sprite.DefaultPalettes;
            if (p == null || p.Length < 1)
                return Palette.DefaultPalette;
            else
                return p[0];
        }

        /// <summary>
        /// The animation with fewer total frames gets speed shorter/longer and the other keeps 1.
        /// Example: source 4 frames and other 8 gives sourceSpeed 1/(8/4) = 0.5 and otherSpeed 1.
        /// Equal counts take the else branch and yield 1 for both. A null sprite or a null
        /// animation info on either side yields 1 and 1.
        /// </summary>
        public static void SynchronizeAnims(this ISprite sourceSprite, AnimType sourceType, bool sourceCarrying, ISprite otherSprite, AnimType otherType, bool otherCarrying, out double sourceSpeed, out double otherSpeed)
        {
            if (sourceSprite == null || otherSprite == null)
            {
                sourceSpeed = 1.0;
                otherSpeed = 1.0;
                return;
            }

            var info1 = sourceSprite.GetAnimationInfo(sourceType, sourceCarrying);
            var info2 = otherSprite.GetAnimationInfo(otherType, otherCarrying);
            if (info1 == null || info2 == null)
            {
                sourceSpeed = 1.0;
                otherSpeed = 1.0;
                return;
            }

            // Converted to double so the ratios below are not truncated by integer division.
            double f1 = info1.TotalFrames;
            double f2 = info2.TotalFrames;

            if (f1 < f2)
            {
                sourceSpeed = 1 / (f2/f1);
                otherSpeed = 1.0;
            }
            else
            {
                otherSpeed = 1 / (f1/f2);
                sourceSpeed = 1.0;
            }
        }

        /// <summary>
        /// Each getter receives the same state and carrying flag, so the caller's AnimState carries
        /// over whichever animation is picked.
        /// </summary>
        public static ISpriteFrame GetAnimByType(this ISprite sprite,AnimType anim, AnimState state, bool carrying)
        {
            switch (anim)
            {
                case AnimType.Standing:
                    return sprite.GetStanding(state, carrying);
                case AnimType.Idle:
                    return sprite.GetIdle(state, carrying);
                case AnimType.Crouching:
                    return sprite.GetCrouching(state, carrying);
                case AnimType.Moving:
                    return sprite.GetMoving(state, carrying);
                case AnimType.Jumping:
                    return sprite.GetJumping(state, carrying);
                case AnimType.DoubleJump:
                    return sprite.GetDoubleJump(state, carrying);
                case AnimType.Apex:
                    return sprite.GetApex(state, carrying);
                case AnimType.Falling:
                    return sprite.GetFalling(state, carrying);
                case AnimType.Gliding:
                    return sprite.GetGliding(state, carrying);
                case AnimType.Sprinting:
                    return sprite.GetSprinting(state, carrying);
                case AnimType.SprintingJump:
                    return sprite.GetSprintingJump(state, carrying);
                case AnimType.SprintingApex:
                    return sprite.GetSprintingApex(state, carrying);
                case AnimType.SprintingFall:
                    return sprite.GetSprintingFall(state, carrying);
                case AnimType.Skidding:
                    return sprite.GetSkidding(state, carrying);
                case AnimType.Floating:
                    return sprite.GetFloating(state, carrying);
                case AnimType.Sinking:
                    return sprite.GetSinking(state, carrying);
                case AnimType.Swimming:
                    return sprite.GetSwimming(state, carrying);
                case AnimType.Spinning:
                    return sprite.GetSpinning(state, carrying);
                case AnimType.Dying:
                    return sprite.GetDying(state, carrying);
                case AnimType.PowerUp:
                    return sprite.GetPowerUp(state, carrying);
                case AnimType.PowerDown:
                    return sprite.GetPowerDown(state, carrying);
                case AnimType.Shoot:
                    return sprite.GetShoot(state, carrying);
                case AnimType.Curl:
                    return sprite.GetCurl(state, carrying);
                case AnimType.Rise:
                    return sprite.GetRise(state, carrying);
                case AnimType.Ball:
                    return sprite.GetBall(state, carrying);
                case AnimType.Roll:
                    return sprite.GetRoll(state, carrying);
                case AnimType.Kick:
                    return sprite.GetKick(state, carrying);
                case AnimType.SpecialWindUp:
                    return sprite.GetSpecialWindUp(state, carrying);
                case AnimType.SpecialEaseOut:
                    return sprite.GetSpecialEaseOut(state, carrying);
                case AnimType.WallSlide:
                    return sprite.GetWallSlide(state, carrying);
                case AnimType.ButtSlide:
                    return sprite.GetButtSlide(state, carrying);
            }

            // Emote types occupy sixteen consecutive enum values starting at Emote1 and map to
            // emote numbers 1 to 16; for example, Emote1 + 3 calls GetEmote with 4.
            if (anim >= AnimType.Emote1 && anim <= AnimType.Emote1 + 15)
                return sprite.GetEmote(state, carrying, (int) anim - (int) AnimType.Emote1 + 1);

            // Any AnimType that is neither listed above nor in the emote range ends here.
            throw new NotImplementedException();
        }
    }
}
