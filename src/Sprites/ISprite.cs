/*
 * Supplies animation frames for a character sprite: each animation has a getter taking the
 * AnimState and a carrying flag, plus an overload that also outputs an int through f. Several
 * animations carry a Has flag declared just before their getters, and the sprite also reports its
 * size, its power-up frame count, a framerate flag, a settable mirroring flag and its default
 * palettes.
 */
using Franca;

namespace RalsaFen.Sprites
{
    public interface ISprite
    {
        /// <summary>
        /// Unlike the per-animation getters, this takes the animation as an AnimType value and
        /// returns packed animation data instead of a single frame, so callers can choose the
        /// animation from data.
        /// </summary>
        PackedSpriteAnimation GetAnimationInfo(AnimType type, bool carrying);

        /// <summary>
        /// Standing, Idle and Moving are the only getters whose carrying argument has a default,
        /// false; a call that omits it binds to the overload without f.
        /// </summary>
        ISpriteFrame GetStanding(AnimState state, bool carrying = false);
        ISpriteFrame GetStanding(AnimState state, bool carrying, out int f);

        ISpriteFrame GetIdle(AnimState state, bool carrying = false);
        ISpriteFrame GetIdle(AnimState state, bool carrying, out int f);

        /// <summary>
        /// HasCrouch is one of eight Has flags (Crouch, Apex, Float, Shoot, Kick, SpecialWindUp,
        /// SpecialEaseOut, WallSlide), each placed before the getters it describes so callers can
        /// test it before asking for that frame.
        /// </summary>
        bool HasCrouch { get; }
        ISpriteFrame GetCrouching(AnimState state, bool carrying);
        ISpriteFrame GetCrouching(AnimState state, bool carrying, out int f);

        ISpriteFrame GetMoving(AnimState state, bool carrying = false);
        ISpriteFrame GetMoving(AnimState state, bool carrying, out int f);

        /// <summary>
        /// The four Sprinting getters match the Sprinting, SprintingJump, SprintingApex and
        /// SprintingFall members of AnimType, alongside the plain Moving, Jumping, Apex and Falling
        /// getters.
        /// </summary>
        ISpriteFrame GetSprinting(AnimState state, bool carrying);
        ISpriteFrame GetSprinting(AnimState state, bool carrying, out int f);

        ISpriteFrame GetSprintingJump(AnimState state, bool carrying);
        ISpriteFrame GetSprintingJump(AnimState state, bool carrying, out int f);

        ISpriteFrame GetSprintingApex(AnimState state, bool carrying);
        ISpriteFrame GetSprintingApex(AnimState state, bool carrying, out int f);

        ISpriteFrame GetSprintingFall(AnimState state, bool carrying);
        ISpriteFrame GetSprintingFall(AnimState state, bool carrying, out int f);

        ISpriteFrame GetSkidding(AnimState state, bool carrying);
        ISpriteFrame GetSkidding(AnimState state, bool carrying, out int f);

        ISpriteFrame GetJumping(AnimState state, bool carrying);
        ISpriteFrame GetJumping(AnimState state, bool carrying, out int f);

        ISpriteFrame GetDoubleJump(AnimState state, bool carrying);
        ISpriteFrame GetDoubleJump(AnimState state, bool carrying, out int f);

        bool HasApex { get; }
        ISpriteFrame GetApex(AnimState state, bool carrying);
        ISpriteFrame GetApex(AnimState state, bool carrying, out int f);

        bool HasFloat { get; }
        ISpriteFrame GetFloating(AnimState state, bool carrying);
        ISpriteFrame GetFloating(AnimState state, bool carrying, out int f);


        ISpriteFrame GetSinking(AnimState state, bool carrying);
        ISpriteFrame GetSinking(AnimState state, bool carrying, out int f);

        ISpriteFrame GetSwimming(AnimState state, bool carrying);
        ISpriteFrame GetSwimming(AnimState state, bool carrying, out int f);

        ISpriteFrame GetSpinning(AnimState state, bool carrying);
        ISpriteFrame GetSpinning(AnimState state, bool carrying, out int f);

        ISpriteFrame GetFalling(AnimState state, bool carrying);
        ISpriteFrame GetFalling(AnimState state, bool carrying, out int f);

        ISpriteFrame GetGliding(AnimState state, bool carrying);
        ISpriteFrame GetGliding(AnimState state, bool carrying, out int f);

        ISpriteFrame GetDying(AnimState state, bool carrying);
        ISpriteFrame GetDying(AnimState state, bool carrying, out int f);

        ISpriteFrame GetPowerUp(AnimState state, bool carrying);
        ISpriteFrame GetPowerUp(AnimState state, bool carrying, out int f);

        ISpriteFrame GetPowerDown(AnimState state, bool carrying);
        ISpriteFrame GetPowerDown(AnimState state, bool carrying, out int f);

        bool HasShoot { get; }
        ISpriteFrame GetShoot(AnimState state, bool carrying);
        ISpriteFrame GetShoot(AnimState state, bool carrying, out int f);

        ISpriteFrame GetCurl(AnimState state, bool carrying);
        ISpriteFrame GetCurl(AnimState state, bool carrying, out int f);

        ISpriteFrame GetRise(AnimState state, bool carrying);
        ISpriteFrame GetRise(AnimState state, bool carrying, out int f);

        ISpriteFrame GetBall(AnimState state, bool carrying);
        ISpriteFrame GetBall(AnimState state, bool carrying, out int f);

        ISpriteFrame GetRoll(AnimState state, bool carrying);
        ISpriteFrame GetRoll(AnimState state, bool carrying, out int f);

        bool HasKick { get; }
        ISpriteFrame GetKick(AnimState state, bool carrying);
        ISpriteFrame GetKick(AnimState state, bool carrying, out int f);

        bool HasSpecialWindUp { get; }
        ISpriteFrame GetSpecialWindUp(AnimState state, bool carrying);
        ISpriteFrame GetSpecialWindUp(AnimState state, bool carrying, out int f);

        bool HasSpecialEaseOut { get; }
        ISpriteFrame GetSpecialEaseOut(AnimState state, bool carrying);
        ISpriteFrame GetSpecialEaseOut(AnimState state, bool carrying, out int f);

        bool HasWallSlide { get; }
        ISpriteFrame GetWallSlide(AnimState state, bool carrying);
        ISpriteFrame GetWallSlide(AnimState state, bool carrying, out int f);

        ISpriteFrame GetButtSlide(AnimState state, bool carrying);
        ISpriteFrame GetButtSlide(AnimState state, bool carrying, out int f);

        /// <summary>
        /// A call through ISprite that omits emoteIndex passes 1, because an optional value comes
        /// from the declaration the call binds to; the overload with f has no default and needs an
        /// explicit index.
        /// </summary>
        ISpriteFrame GetEmote(AnimState state, bool carrying, int emoteIndex = 1);
        ISpriteFrame GetEmote(AnimState state, bool carrying, int emoteIndex, out int f);

        int SizeX { get; }
        int SizeY { get; }
        int PowerUpFrames { get; }
        bool IsHighFramerate { get; }

        /// <summary>
        /// CanMirror is the only settable member, so users of one sprite instance can switch its
        /// mirroring on or off.
        /// </summary>
        bool CanMirror { get; set; }

        Palette[] DefaultPalettes { get; }
    }
}
