/*
 * Pop-up enemy driven by AIPopup. On each Update it reads the player's octant from the AI and
 * turns its look direction left or right. GetTex shows the spinning frame when that direction
 * points away from the sprite's mirroring. JSON can set stealthImmune, which is handed to the AI
 * when CreateAI builds it. A stomp yields Hurt unless it comes from a Bootie vehicle or a spin
 * jump.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Rokurokubi : Entity
{
    /// <summary>
    /// Last horizontal side the player was on. It stays at its default, None, until the AI reports
    /// a side.
    /// </summary>
    Direction lookDir;
    /// <summary>
    /// Copied into the AI when CreateAI runs, so later changes don't reach an existing AIPopup.
    /// </summary>
    bool stealthImmune;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(Rokurokubi).GetFields(Entity.PubPrivInst)));
    }

    public Rokurokubi(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
    {
    }

    public Rokurokubi(int id, JVal data, Vector2 pos) :
        base(id, Assets.Get<ISprite>(AssetType.RokurokumiSprite), data, pos)
    {
        // Falls back to the default draw order when none was given.
        DrawOrder = drawOrder ?? SpriteDrawOrder.Default;
    }

    public override void SetProperties(JVal json)
    {
        base.SetProperties(json);

        if (json.ContainsKey("stealthImmune"))
        {
            if (json["stealthImmune"].IsBool)
            {
                stealthImmune = json["stealthImmune"];
            }
        }
    }

    public override StompResult Stomped(StompEventInfo eventInfo)
    {
        // A Bootie slam gives Die with a bounce sound and a plain Bootie landing gives just Die. A
        // spin jump gives Die with a bounce sound, and anything else gives Hurt.
        StompResult result =
            eventInfo.Vehicle == VehicleType.Bootie              ? (eventInfo.IsBootieSlam ? StompResult.Die.WithBounceSound() : StompResult.Die) :
            eventInfo.JumpStyle == JumpStyle.Spin                ? StompResult.Die.WithBounceSound() :
            StompResult.Hurt;

        return result.ApplyDefaultEffects(this);
    }

    public override Rectangle GetHitbox()
    {
        // Narrows the hitbox horizontally by 4 and leaves the height unchanged.
        return base.GetHitbox().Deflate(4, 0);
    }

    public override void Die(bool fade)
    {
        // Plays SfxStomp here and sets DeathAudioPlayed to record that the death sound already
        // played.
        Dead = true;
        Audio.PlaySound(AssetType.SfxStomp);
        DeathAudioPlayed = true;
        HasDropShadow = false;
    }

    public override void Update()
    {
        base.Update();

        // updates on popup AI state for look direction
        if (AI is AIPopup popup)
        {
            // Up and Bottom keep the previous lookDir, since straight above or below names no
            // side.
            switch (popup.PlayerOctant)
            {
                case RelativeOctant.Up:
                case RelativeOctant.Bottom:
                    break;
                case RelativeOctant.Left:
                case RelativeOctant.UpLeft:
                case RelativeOctant.BottomLeft:
                    lookDir = Direction.Left;
                    break;
                case RelativeOctant.UpRight:
                case RelativeOctant.Right:
                case RelativeOctant.BottomRight:
                    lookDir = Direction.Right;
                    break;
            }
        }
    }

    protected override ISpriteFrame GetTex()
    {
        // rotate the sprite using the sprite facing direction
        if (((lookDir == Direction.Right && Mirror == false) ||
             (lookDir == Direction.Left && Mirror == true)) && Sprite != null)
        {
            // The spinning frame is used when lookDir is right while unmirrored or left while
            // mirrored. With lookDir None it falls through to the normal frame.
            return Sprite.GetSpinning(animState, Carrying);
        }

        return base.GetTex();
    }

    protected override BaseAI CreateAI()
    {
        // The current stealthImmune value is passed into the new AI here.
        return new AIPopup(this, stealthImmune);
    }

    protected override Entity _Clone()
    {
        // The clone is rebuilt from the same JSON data at the current position.
        return new Rokurokubi(ID, data, new Vector2(X, Y));
    }

    public override bool ApplyMovementPhysics => false;

    public override int Points => 200;
}
