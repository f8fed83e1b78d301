/*
 * Archer enemy whose shot is timed by its sprite animation. StartShoot records the direction and
 * resets the animation. GetTex then pulls shoot frames until the sprite reports a nonzero shot
 * number, and at that point tells the AIArcher to finish the shot once for that StartShoot. While
 * shooting, Render flips the sprite to face the shot direction for that draw only. On the
 * overworld it changes sprite and speed and carries a zone destination read from its JSON.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Archer : Entity, IArcher, IOverworldEnt
{
    private bool spawnedArrow = false;
    private Direction shootDir;

    private bool stealthImmune = false;
    private ZoneDestination destination;

    /// <summary>
    /// Adds this class's reflected fields (PubPrivInst) to the list and hands it up the chain so
    /// the base classes add theirs.
    /// </summary>
    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(Archer).GetFields(PubPrivInst)));
    }

    public Archer(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
    {
    }

    public Archer(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.ArcherSprite), data, pos)
    {
        GravityScalar = 0.4;
        JumpScalar = 0.75;
    }

    public override void SetProperties(JVal json)
    {
        base.SetProperties(json);

        destination = ZoneDestination.FromJson(json);
    }

    protected override ISpriteFrame? GetTex()
    {
        if (Shooting && !spawnedArrow) // shooting
        {
            var shootNum = 0;
            // shootNum comes back nonzero on the frame where the arrow should leave.
            var f = this.Sprite!.GetShoot(this.animState, Carrying, out shootNum);

            if (shootNum != 0)
            {
                // Stops FinishShot from being called again on later frames of the same shot.
                spawnedArrow = true;
                ((AIArcher)this.AI!).FinishShot();
            }

            return f;
        }

        return base.GetTex();
    }

    public void StartShoot(Direction dir)
    {
        shootDir = dir;
        spawnedArrow = false;
        Shooting = true;
        ResetAnimation();
    }

    protected override BaseAI CreateAI()
    {
        // A stealth-immune archer passes 0 instead of BossFrozenScalar.
        return new AIArcher(this, 8, AssetType.None, stealthImmune ? 0 : BossFrozenScalar);
    }

    public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
    {
        if (Shooting)
        {
            // Mirror is restored after drawing, so the facing set elsewhere is unchanged outside
            // this call.
            var oldMir = Mirror;

            if (shootDir == Direction.Left && !Mirror)
                Mirror = true;
            else if (shootDir == Direction.Right && Mirror)
                Mirror = false;

            base.Render(batch, pos, order);

            Mirror = oldMir;
        }
        else
        {
            base.Render(batch, pos, order);
        }
    }

    protected override Entity _Clone()
    {
        return new Archer(this.ID, this.data, new Vector2(this.X, this.Y));
    }

    public override bool ApplyMovementPhysics => false;

    public override int Points => 350;

    public void MakeOverworld()
    {
        // The two factors multiply to an effective scalar of 0.5.
        SpeedScalar = new SpeedScalar(0.5, 1);
        this.SetSprite(Assets.Get<ISprite>(AssetType.SoldierOverworldSprite));
    }

    public Vector2 OverworldOffset
    {
        get
        {
            if (Sprite is null)
                return Vector2.Zero;

            // Anchors at half the sprite width and one unit down, in the same units as
            // Sprite.SizeX.
            return new Vector2(Sprite.SizeX / 2d, 1);
        }
    }

    public ZoneDestination Level => destination;
}
