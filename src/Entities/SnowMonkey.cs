/*
 * Snow monkey enemy that hands its behavior to AISnowMonkey and mainly handles its look and
 * animation pace. SetProperties can make it a brown-fur variant with its own palette and a coconut
 * projectile sprite, and can make its AI ignore stealth. Animation speed is 0.5 at the start and
 * 0.75 after landing or falling, and during a throw it is 1 until alpha reaches 1. The
 * startsGrounded flag is kept so clones and newly created AIs also begin already past the ambush.
 */
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class SnowMonkey : Entity, IThrower
{
    public Palette? ThrowPalette { get; set; }
    public ISprite? ProjectileSprite { get; set; }
    public bool IsBrownFurMonkey { get; set; }

    private bool startGrounded = false;
    private bool stealthImmune = false;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(SnowMonkey).GetFields(PubPrivInst)));
    }

    public SnowMonkey(int id, JVal data, RectangleF area, bool startsGrounded = false) : this(id, data, PositionFromArea(area), startsGrounded)
    {
    }

    public SnowMonkey(int id, JVal data, Vector2 pos, bool startsGrounded = false) : base(id, Assets.Get<ISprite>(AssetType.SnowMonkeySprite), data, pos)
    {
        animSpeed = 0.5;
        startGrounded = startsGrounded;
    }

    public SnowMonkey(int id, JVal data, Vector2 pos) : this(id, data, pos, false)
    {
    }

    public override void SetProperties(JVal json)
    {
        base.SetProperties(json);

        if (json.ContainsKey("brownFurMonkey") && json["brownFurMonkey"].IsBool)
        {
            // The palette and coconut sprite are applied whenever the key holds a bool, whatever
            // its value.
            this.IsBrownFurMonkey = (bool)json["brownFurMonkey"];
            this.Pal = Palette.GetPalette("brown-monkey");
            this.ProjectileSprite = Assets.Get<ISprite>(AssetType.CoconutSprite);
        }

        if (json.ContainsKey("stealthImmune") && json["stealthImmune"].IsBool)
        {
            // Passed to AISnowMonkey as its ignoreStealth flag.
            stealthImmune = (bool)json["stealthImmune"];
        }
    }

    public void Fallen()
    {
        animSpeed = 0.75;
    }

    public override bool ApplyMovementPhysics => false;

    protected override ISpriteFrame? GetTex()
    {
        // While dying, the falling frame replaces the base choice.
        if (Dying)
            return Sprite!.GetFalling(animState, Carrying);
        return base.GetTex();
    }

    public override void Land()
    {
        base.Land();
        animSpeed = 0.75;
    }

    protected override Entity _Clone()
    {
        return new SnowMonkey(this.ID, this.data, new Vector2(this.X, this.Y), this.startGrounded);
    }

    protected override BaseAI CreateAI()
    {
        return new AISnowMonkey(this, stealthImmune, this.startGrounded);
    }

    public void Throw(double alpha)
    {
        this.animSpeed = 1;
        // At an alpha of 1 or more the speed drops back to 0.5; below that the throw animates at
        // speed 1.
        if (alpha >= 1)
        {
            this.animSpeed = 0.5;
        }
    }
}
