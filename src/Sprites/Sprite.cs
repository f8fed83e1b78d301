/*
 * Builds a simple frame-list sprite from up to nine optional animation strips and answers every
 * animation query from them. At construction each strip's sub-textures become fixed-duration
 * frames. A query floors the animation state's frame counter and wraps it by the strip's length. A
 * missing or empty strip falls back along a chain, such as falling to jumping to moving to
 * standing. Most specialised poses, such as sprinting, swimming or kicking, reuse one of the basic
 * strips. The carrying flag is passed along but never changes which frame is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Franca;

namespace RalsaFen.Sprites
{
    public class Sprite : ISprite
    {
        /// <summary>
        /// A strip is null when the constructor received no textures for it; the getters treat null
        /// and empty the same way.
        /// </summary>
        private List<BasicSpriteFrame> standing;
        private List<BasicSpriteFrame> moving;
        private List<BasicSpriteFrame> skidding;
        private List<BasicSpriteFrame> jumping;
        private List<BasicSpriteFrame> falling;
        private List<BasicSpriteFrame> dying;
        private List<BasicSpriteFrame> idle;
        private List<BasicSpriteFrame> crouching;
        private List<BasicSpriteFrame> powerUp;

        /// <summary>
        /// SizeX and SizeY are stored as given and are not derived from the texture rectangles;
        /// every strip argument is optional.
        /// </summary>
        public Sprite(int sizeX, int sizeY,
                      List<SubTexture> standing = null,
                      List<SubTexture> moving = null,
                      List<SubTexture> skidding = null,
                      List<SubTexture> jumping = null,
                      List<SubTexture> falling = null,
                      List<SubTexture> dying = null,
                      List<SubTexture> idle = null,
                      List<SubTexture> crouching = null,
                      List<SubTexture> powerUp = null)
        {
            SizeX = sizeX;
            SizeY = sizeY;

            this.standing = MakeFrames(standing);
            this.moving = MakeFrames(moving);
            this.skidding = MakeFrames(skidding);
            this.jumping = MakeFrames(jumping);
            this.falling = MakeFrames(falling);
            this.dying = MakeFrames(dying);
            this.idle = MakeFrames(idle);
            this.crouching = MakeFrames(crouching);
            this.powerUp = MakeFrames(powerUp);
        }

        public PackedSpriteAnimation GetAnimationInfo(AnimType type, bool carrying)
        {
            // Returns null for every animation type, because this class keeps its frames in the
            // lists rather than in packed animation data.
            return null;
        }

        private List<BasicSpriteFrame> MakeFrames(List<SubTexture> textures)
        {
            // A null strip stays null so that the getter fallbacks can detect it.
            if (textures == null)
            { return null; }

            // Each sub-texture becomes one frame with zero offset, sized to its source rectangle,
            // lasting 166666 ticks. That is about 16.7 ms, or one sixtieth of a second. For
            // example, a 16 by 32 source gives a frame 16 pixels wide and 32 tall.
            return textures.Select(t => new BasicSpriteFrame(new Frame<AnimationFrame>(new AnimationFrame(t.BaseTexture, t.Source, 0), new FrameOffset(0, 0), TimeSpan.FromTicks(166666L),
                t.Source.Width, t.Source.Height))).ToList();
        }

        /// <summary>
        /// Each overload without an out parameter calls its out version and discards the frame
        /// index; the same pairing repeats for every animation below.
        /// </summary>
        public ISpriteFrame GetStanding(AnimState state, bool carrying)
        {
            int f;
            return this.GetStanding(state, carrying, out f);
        }

        public ISpriteFrame GetStanding(AnimState state, bool carrying, out int f)
        {
            // GetStanding ends every fallback chain and uses the moving strip when standing is
            // empty. A sprite therefore needs a non-empty standing or moving strip for queries to
            // succeed. It reads the moving list directly rather than calling GetMoving, so the
            // mutual fallback cannot recurse.
            if (this.standing == null || this.standing.Count == 0)
            {
                f = Calc.Mod(Calc.Floor(state.Frame), this.moving.Count);
                return this.moving[f];
            }
            // Example: Frame 5.7 with 4 standing frames floors to 5 and wraps to index 1, which f
            // also reports to the caller.
            f = Calc.Mod(Calc.Floor(state.Frame), this.standing.Count);
            return this.standing[f];
        }

        public ISpriteFrame GetIdle(AnimState state, bool carrying)
        {
            int f;
            return this.GetIdle(state, carrying, out f);
        }

        public ISpriteFrame GetIdle(AnimState state, bool carrying, out int f)
        {
            // Idle falls back to standing, which may in turn fall back to moving.
            if (this.idle == null || this.idle.Count == 0)
            {
                return this.GetStanding(state, carrying, out f);
            }
            List<BasicSpriteFrame> list = this.idle;
            f = Calc.Mod(Calc.Floor(state.Frame), list.Count);
            return list[f];
        }

        /// <summary>
        /// True only when a non-empty crouching strip was supplied; without one, GetCrouching still
        /// answers with standing frames.
        /// </summary>
        public bool HasCrouch =>
            crouching != null && crouching.Count > 0;

        public ISpriteFrame GetCrouching(AnimState state, bool carrying)
        {
            int f;
            return this.GetCrouching(state, carrying, out f);
        }

        public ISpriteFrame GetCrouching(AnimState state, bool carrying, out int f)
        {
            List<BasicSpriteFrame> list;
            if (this.crouching == null || this.crouching.Count == 0)
            {
                return this.GetStanding(state, carrying, out f);
            }
            list = this.crouching;
            f = Calc.Mod(Calc.Floor(state.Frame), list.Count);
            return list[f];
        }

        public ISpriteFrame GetMoving(AnimState state, bool carrying)
        {
            int f;
            return this.GetMoving(state, carrying, out f);
        }

        public ISpriteFrame GetMoving(AnimState state, bool carrying, out int f)
        {
            List<BasicSpriteFrame> list;
            // Moving falls back to standing.
            if (this.moving == null || this.moving.Count == 0)
            {
                return this.GetStanding(state, carrying, out f);
            }
            list = this.moving;
            f = Calc.Mod(Calc.Floor(state.Frame), list.Count);
            return list[f];
        }

        public ISpriteFrame GetSprinting(AnimState state, bool carrying)
        {
            int f;
            return this.GetSprinting(state, carrying, out f);
        }

        public ISpriteFrame GetSprinting(AnimState state, bool carrying, out int f)
        {
            // Sprinting has no strip of its own and shows the moving chain.
            return GetMoving(state, carrying, out f);
        }

        public ISpriteFrame GetSprintingJump(AnimState state, bool carrying)
        {
            int f;
            return this.GetSprintingJump(state, carrying, out f);
        }

        public ISpriteFrame GetSprintingJump(AnimState state, bool carrying, out int f)
        {
            // The sprinting jump and the sprinting apex both show the jumping chain; the sprinting
            // fall shows the falling chain.
            return GetJumping(state, carrying, out f);
        }

        public ISpriteFrame GetSprintingApex(AnimState state, bool carrying)
        {
            int f;
            return this.GetSprintingApex(state, carrying, out f);
        }

        public ISpriteFrame GetSprintingApex(AnimState state, bool carrying, out int f)
        {
            return GetJumping(state, carrying, out f);
        }

        public ISpriteFrame GetSprintingFall(AnimState state, bool carrying)
        {
            int f;
            return this.GetSprintingFall(state, carrying, out f);
        }

        public ISpriteFrame GetSprintingFall(AnimState state, bool carrying, out int f)
        {
            return GetFalling(state, carrying, out f);
        }

        public ISpriteFrame GetSkidding(AnimState state, bool carrying)
        {
            int f;
            return this.GetSkidding(state, carrying, out f);
        }

        public ISpriteFrame GetSkidding(AnimState state, bool carrying, out int f)
        {
            List<BasicSpriteFrame> list;
            // Skidding falls back to the moving chain, which is moving and then standing.
            if (this.skidding == null || this.skidding.Count == 0)
            {
                return this.GetMoving(state, carrying, out f);
            }
            list = this.skidding;
            f = Calc.Mod(Calc.Floor(state.Frame), list.Count);
            return list[f];
        }

        public ISpriteFrame GetJumping(AnimState state, bool carrying)
        {
            int f;
            return this.GetJumping(state, carrying, out f);
        }

        public ISpriteFrame GetJumping(AnimState state, bool carrying, out int f)
        {
            List<BasicSpriteFrame> list;
            // Jumping falls back to moving. Double jump, apex, swimming and spinning all route
            // here as well.
            if (this.jumping == null || this.jumping.Count == 0)
            {
                return this.GetMoving(state, carrying, out f);
            }
            list = this.jumping;
            f = Calc.Mod(Calc.Floor(state.Frame), list.Count);
            return list[f];
        }

        public ISpriteFrame GetDoubleJump(AnimState state, bool carrying)
        {
            int f;
            return this.GetDoubleJump(state, carrying, out f);
        }

        public ISpriteFrame GetDoubleJump(AnimState state, bool carrying, out int f)
        {
            return GetJumping(state, carrying, out f);
        }
        /// <summary>
        /// Fixed to false, like every Has flag here except HasCrouch; GetApex still returns jumping
        /// frames.
        /// </summary>
        public bool HasApex => false;

        public ISpriteFrame GetApex(AnimState state, bool carrying)
        {
            int f;
            return this.GetApex(state, carrying, out f);
        }

        public ISpriteFrame GetApex(AnimState state, bool carrying, out int f)
        {
            return GetJumping(state, carrying, out f);
        }

        public bool HasFloat => false;

        public ISpriteFrame GetFloating(AnimState state, bool carrying)
        {
            int f;
            return this.GetFloating(state, carrying, out f);
        }

        public ISpriteFrame GetFloating(AnimState state, bool carrying, out int f)
        {
            // Floating goes through sinking to the falling chain: falling, jumping, moving,
            // standing.
            return GetSinking(state, carrying, out f);
        }

        public ISpriteFrame GetSinking(AnimState state, bool carrying)
        {
            int f;
            return this.GetSinking(state, carrying, out f);
        }

        public ISpriteFrame GetSinking(AnimState state, bool carrying, out int f)
        {
            return GetFalling(state, carrying, out f);
        }

        public ISpriteFrame GetSwimming(AnimState state, bool carrying)
        {
            int f;
            return this.GetSwimming(state, carrying, out f);
        }

        public ISpriteFrame GetSwimming(AnimState state, bool carrying, out int f)
        {
            return GetJumping(state, carrying, out f);
        }

        public ISpriteFrame GetSpinning(AnimState state, bool carrying)
        {
            int f;
            return this.GetSpinning(state, carrying, out f);
        }

        public ISpriteFrame GetSpinning(AnimState state, bool carrying, out int f)
        {
            return GetJumping(state, carrying, out f);
        }

        public ISpriteFrame GetFalling(AnimState state, bool carrying)
        {
            int f;
            return this.GetFalling(state, carrying, out f);
        }

        public ISpriteFrame GetFalling(AnimState state, bool carrying, out int f)
        {
            List<BasicSpriteFrame> list;
            // Falling falls back to jumping, giving the chain falling, jumping, moving, standing.
            if (this.falling == null || this.falling.Count == 0)
            {
                return this.GetJumping(state, carrying, out f);
            }
            list = this.falling;
            f = Calc.Mod(Calc.Floor(state.Frame), list.Count);
            return list[f];
        }

        public ISpriteFrame GetGliding(AnimState state, bool carrying)
        {
            int f;
            return this.GetGliding(state, carrying, out f);
        }

        public ISpriteFrame GetGliding(AnimState state, bool carrying, out int f)
        {
            // Gliding and wall sliding both reuse the falling chain.
            return GetFalling(state, carrying, out f);
        }
        public ISpriteFrame GetDying(AnimState state, bool carrying)
        {
            int f;
            return this.GetDying(state, carrying, out f);
        }

        public ISpriteFrame GetDying(AnimState state, bool carrying, out int f)
        {
            List<BasicSpriteFrame> list;
            // Dying falls back to standing directly, skipping moving, so a sprite without death
            // frames shows its standing frames.
            if (this.dying == null || this.dying.Count == 0)
            {
                return this.GetStanding(state, carrying, out f);
            }
            list = this.dying;
            f = Calc.Mod(Calc.Floor(state.Frame), list.Count);
            return list[f];
        }

        public ISpriteFrame GetPowerUp(AnimState state, bool carrying)
        {
            int f;
            return this.GetPowerUp(state, carrying, out f);
        }

        public ISpriteFrame GetPowerUp(AnimState state, bool carrying, out int f)
        {
            List<BasicSpriteFrame> list;
            // Plays the powerUp strip forward with the frame counter.
            if (this.powerUp == null || this.powerUp.Count == 0)
            {
                return this.GetStanding(state, carrying, out f);
            }
            list = this.powerUp;
            f = Calc.Mod(Calc.Floor(state.Frame), list.Count);
            return list[f];
        }

        public ISpriteFrame GetPowerDown(AnimState state, bool carrying)
        {
            int f;
            return this.GetPowerDown(state, carrying, out f);
        }

        public ISpriteFrame GetPowerDown(AnimState state, bool carrying, out int f)
        {
            List<BasicSpriteFrame> list;
            // Power-down has no strip of its own; it shares powerUp and the same standing
            // fallback.
            if (this.powerUp == null || this.powerUp.Count == 0)
            {
                return this.GetStanding(state, carrying, out f);
            }
            list = this.powerUp;
            // The frame counter is negated, so the strip steps in the opposite direction from
            // GetPowerUp. The 0.0001 offset moves exact values down one step: Frame 0.0 gives
            // Floor(-0.0001) = -1 and Frame 1.0 gives -2, before Calc.Mod wraps them by the strip
            // length.
            f = Calc.Mod(Calc.Floor(-state.Frame - 0.0001), list.Count);
            return list[f];
        }

        public bool HasShoot => false;

        public ISpriteFrame GetShoot(AnimState state, bool carrying)
        {
            int f;
            return this.GetShoot(state, carrying, out f);
        }

        public ISpriteFrame GetShoot(AnimState state, bool carrying, out int f)
        {
            // Shooting shows the idle chain: idle, standing, moving.
            return GetIdle(state, carrying, out f);
        }

        public ISpriteFrame GetCurl(AnimState state, bool carrying)
        {
            int f;
            return this.GetCurl(state, carrying, out f);
        }

        public ISpriteFrame GetCurl(AnimState state, bool carrying, out int f)
        {
            // Curl, rise and ball all show the standing frames, while roll shows moving.
            return GetStanding(state, carrying, out f);
        }

        public ISpriteFrame GetRise(AnimState state, bool carrying)
        {
            int f;
            return this.GetRise(state, carrying, out f);
        }

        public ISpriteFrame GetRise(AnimState state, bool carrying, out int f)
        {
            return GetStanding(state, carrying, out f);
        }
        public ISpriteFrame GetBall(AnimState state, bool carrying)
        {
            int f;
            return this.GetBall(state, carrying, out f);
        }

        public ISpriteFrame GetBall(AnimState state, bool carrying, out int f)
        {
            return GetStanding(state, carrying, out f);
        }
        public ISpriteFrame GetRoll(AnimState state, bool carrying)
        {
            int f;
            return this.GetRoll(state, carrying, out f);
        }

        public ISpriteFrame GetRoll(AnimState state, bool carrying, out int f)
        {
            return GetMoving(state, carrying, out f);
        }

        public bool HasKick => false;

        public ISpriteFrame GetKick(AnimState state, bool carrying)
        {
            int f;
            return this.GetKick(state, carrying, out f);
        }

        public ISpriteFrame GetKick(AnimState state, bool carrying, out int f)
        {
            // Kick, special wind-up and special ease-out all reuse the moving chain.
            return GetMoving(state, carrying, out f);
        }

        public bool HasSpecialWindUp => false;

        public ISpriteFrame GetSpecialWindUp(AnimState state, bool carrying)
        {
            int f;
            return this.GetSpecialWindUp(state, carrying, out f);
        }

        public ISpriteFrame GetSpecialWindUp(AnimState state, bool carrying, out int f)
        {
            return GetMoving(state, carrying, out f);
        }

        public bool HasSpecialEaseOut => false;

        public ISpriteFrame GetSpecialEaseOut(AnimState state, bool carrying)
        {
            int f;
            return this.GetSpecialEaseOut(state, carrying, out f);
        }

        public ISpriteFrame GetSpecialEaseOut(AnimState state, bool carrying, out int f)
        {
            return GetMoving(state, carrying, out f);
        }

        public bool HasWallSlide => false;

        public ISpriteFrame GetWallSlide(AnimState state, bool carrying)
        {
            int f;
            return this.GetWallSlide(state, carrying, out f);
        }

        public ISpriteFrame GetWallSlide(AnimState state, bool carrying, out int f)
        {
            return GetFalling(state, carrying, out f);
        }

        public ISpriteFrame GetButtSlide(AnimState state, bool carrying)
        {
            int f;
            return this.GetButtSlide(state, carrying, out f);
        }

        public ISpriteFrame GetButtSlide(AnimState state, bool carrying, out int f)
        {
            // Butt sliding reuses crouching, which falls back to standing.
            return GetCrouching(state, carrying, out f);
        }

        public ISpriteFrame GetEmote(AnimState state, bool carrying, int emoteIndex)
        {
            // emoteIndex is ignored, so every emote shows the standing frames.
            return GetStanding(state, carrying);
        }

        public ISpriteFrame GetEmote(AnimState state, bool carrying, int emoteIndex, out int f)
        {
            return GetStanding(state, carrying, out f);
        }

        /// <summary>
        /// Cuts a sub-texture on a 16-pixel grid, with charX, charY, width and height all in cells.
        /// Example: charX 2, charY 1, width 1 and height 2 give a rectangle at (32, 16) sized 16 by
        /// 32 pixels.
        /// </summary>
        public static SubTexture MakeFrame(Texture tex, int charX, int charY, int width, int height)
        {
            return new SubTexture(tex, new Rectangle(charX * 16,
                charY * 16, width * 16, height * 16));
        }

        /// <summary>
        /// The same grid cut, shifted by a pixel origin. Example: left 8, top 4, charX 1, charY 0,
        /// width 1 and height 1 give (24, 4) sized 16 by 16.
        /// </summary>
        public static SubTexture MakeFrame(Texture tex, int left, int top, int charX, int charY, int width, int height)
        {
            return new SubTexture(tex, new Rectangle(
              left + charX * 16,
              top + charY * 16, width * 16, height * 16));
        }
        public int SizeX { get; private set; }

        public int SizeY { get; private set; }

        public int PowerUpFrames
        {
            get
            {
                // Without a powerUp strip the count is reported as 8; an empty list supplied by
                // the caller reports 0.
                if (this.powerUp == null)
                {
                    return 8;
                }
                return this.powerUp.Count;
            }
        }

        /// <summary>
        /// IsHighFramerate is fixed to false, CanMirror is a plain settable flag, and
        /// DefaultPalettes returns null.
        /// </summary>
        public bool IsHighFramerate => false;

        public bool CanMirror { get; set; }

        public Palette[] DefaultPalettes => null;
    }
}
