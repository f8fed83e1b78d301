/*
 * Block tile that is bonked once and then stays spent, optionally tied to a named switch. The main
 * constructor builds spawn data from the entity's JSON: "spawn-" keys with the prefix removed, and
 * "incompatible-" keys unchanged. SetProperties decides from the switch type and the game state
 * whether the block is active, and reads the spawn type and the compatibility string. GetTex shows
 * an inactive switch frame, a spent frame with the default palette, or the normal frame. Clones
 * receive the already built spawn data through the second constructor instead of parsing it again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class BangBlock : TileEntity
{
    /// <summary>
    /// Becomes true on the first successful Bonk and is not reset in this class.
    /// </summary>
    public bool Spent { get; protected set; } = false;
    public string? SpawnType { get; set; } = null;
    public string? CompatibleWith { get; protected set; } = null;
    public JVal SpawnData { get; protected set; }
    public string? SwitchType { get; protected set; }

    /// <summary>
    /// Starts false. SetProperties sets it true when there is no switch type or when the named
    /// switch is active.
    /// </summary>
    private bool active = false;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(BangBlock).GetFields(PubPrivInst)));
    }

    /// <summary>
    /// Makes sure the palette is switched to the default only once after the block is spent.
    /// </summary>
    protected bool setPal = false;

    public BangBlock(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
    {
    }

    public BangBlock(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.BangBlockSprite), data, pos, null, true)
    {
        var sd = JVal.NewObject();

        if (this.data.IsObject)
        {
            foreach (var k in this.data.Keys)
            {
                // Example: "spawn-speed" is stored as "speed". "spawn-type" is skipped because
                // SetProperties reads it into SpawnType.
                if (k.StartsWith("spawn-") && k != "spawn-type")
                {
                    sd[k.Substring("spawn-".Length)] = this.data[k];
                }
                else if (k.StartsWith("incompatible-"))
                {
                    sd[k] = this.data[k];
                }
            }
        }
        else
        {
            sd = JVal.NewObject();
        }

        this.SpawnData = sd;

        // Uses the value of active at the time the constructor runs.
        HasPhysicsVolume = active;
    }

    public BangBlock(int id, JVal data, Vector2 pos, JVal spawnData) : base(id, Assets.Get<ISprite>(AssetType.BangBlockSprite), data, pos, null, true)
    {
        this.SpawnData = spawnData;

        HasPhysicsVolume = active;
    }

    public override void SetProperties(JVal json)
    {
        base.SetProperties(json);

        if (json.ContainsKey("switchType") && !json["switchType"].IsNull)
        {
            var val = json["switchType"];
            // Non-string values are turned into text with the invariant culture, then trimmed and
            // lower-cased, so " Red" and "red" select the same switch and palette.
            this.SwitchType = (val.IsString ? (string)val : val.ToValueString(CultureInfo.InvariantCulture)).Trim().ToLowerInvariant();
            if (!this.SwitchType.IsNullOrEmpty())
            {
                // Without a game state, a block with a switch type starts inactive.
                active = (Core.GameState is null) ? false : Core.GameState.IsSwitchBlockActive(this.SwitchType);
                this.Pal = Palette.GetPalette($"switch-{this.SwitchType}");
            }
            else
            {
                active = true;
            }
        }
        else
        {
            active = true;
        }

        if (json.ContainsKey("spawn-type"))
        {
            if (json.ContainsKey("spawn-type") && json["spawn-type"].IsString)
            {
                SpawnType = (string)json["spawn-type"];
            }
        }

        if (json.ContainsKey("compatibleWith"))
        {
            if (json.ContainsKey("compatibleWith") && json["compatibleWith"].IsString)
            {
                CompatibleWith = (string)json["compatibleWith"];
            }
        }
    }

    public override bool Bonk(Entity player)
    {
        // Returns false on repeat bonks, so callers can tell that nothing happened.
        if (Spent)
            return false;

        Spent = true;

        if (AI is IBangAI ai)
            ai.Bonk(player);

        return true;
    }

    public static ISpriteFrame? GetInactiveSwitch(ISprite? sprite, AnimState? anim)
    {
        if (sprite is null || anim is null)
            return null;

        // Inactive switches use the crouching frame; GetActiveSwitch uses the standing frame.
        return sprite.GetCrouching(anim, false);
    }

    public static ISpriteFrame? GetActiveSwitch(ISprite? sprite, AnimState? anim)
    {
        if (sprite is null || anim is null)
            return null;

        return sprite.GetStanding(anim, false);
    }

    protected override ISpriteFrame? GetTex()
    {
        if (!active)
        {
            return GetInactiveSwitch(Sprite, this.animState);
        }
        else if (Spent && !IsEmoting)
        {
            if (!setPal)
            {
                Pal = Palette.DefaultPalette;
                setPal = true;
            }
            return Sprite!.GetMoving(this.animState);
        }
        return base.GetTex();
    }

    protected override BaseAI CreateAI()
    {
        return new AIBang(this);
    }

    protected override Entity _Clone()
    {
        return new BangBlock(ID, data, new Vector2(X, Y), SpawnData);
    }

    public override bool ApplyMovementPhysics => false;
}
