/*
 * Base class for collectible power-ups. Subclasses supply the item type and the pickup logic,
 * while this class reads the icon and no-coin settings from JSON and handles the rise out of a
 * block. An icon power-up is kept from activating and takes its sprite from the item's props,
 * which is re-checked on every Animate. PopOutOfBlock is a coroutine that moves any entity one
 * unit over 0.3 seconds of game time. It then restores the entity's physics and draw order and
 * activates it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Franca;
using RalsaFen.Sprites;
using Coroutines;

namespace RalsaFen.Entities;

public abstract class PowerUp : Entity
{
    public abstract bool PickedUp(Player player);
    public abstract InventoryItems ItemType { get; }

    /// <summary>
    /// Show the power-up differently if it's an icon, or
    /// a normal block pop-out reveal. Used for the menu.
    /// </summary>
    public bool IsIcon { get; set; }

    /// <summary>
    /// Prevents coins from spawning with the power-up.
    /// </summary>
    public bool NoBonusCoins { get; set; }

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
    {
        return base.GatherFields(fields.Add(typeof(PowerUp).GetFields(Entity.PubPrivInst)));
    }

    public PowerUp(int id, ISprite sprite, JVal data, Vector2 pos) : base(id, sprite, data, pos)
    {
        CanBeKilled = false;
    }

    public override void SetProperties(JVal json)
    {
        base.SetProperties(json);

        if (json.ContainsKey("isIcon"))
        {
            // Non-bool values are ignored, so IsIcon keeps its earlier value.
            if (json["isIcon"].IsBool)
            {
                IsIcon = json["isIcon"];
                if (IsIcon)
                {
                    // An icon stays inactive both when spawned and automatically.
                    DoNotActivateWhenSpawned = true;
                    DoNotAutoActivate = true;

                    // If the item has no InventoryItemProps, the sprite given at construction is
                    // kept.
                    if (ItemType.GetProps() is InventoryItemProps props)
                    {
                        Sprite = Assets.Get<ISprite>(props.Sprite);
                    }
                }
            }
        }

        if (json.ContainsKey("noBonusCoins"))
        {
            if (json["noBonusCoins"].IsBool)
            {
                NoBonusCoins = json["noBonusCoins"];
            }
        }
    }

    protected virtual void SetIconSprite()
    {
        if (IsIcon)
        {
            if (ItemType.GetProps() is InventoryItemProps props)
            {
                var sprite = Assets.Get<ISprite>(props.Sprite);
                // Swaps only when the sprite differs, so repeated Animate calls don't call
                // SetSprite again.
                if (sprite != Sprite)
                {
                    SetSprite(sprite);
                }
            }
        }
    }

    public override void Animate()
    {
        // The icon sprite is settled before animating, so the frame comes from the current sprite.
        SetIconSprite();
        base.Animate();
    }

    public override void Activate()
    {
        base.Activate();
    }

    /// <summary>
    /// Power-ups get no movement physics; PopOutOfBlock moves them by hand.
    /// </summary>
    public override bool ApplyMovementPhysics => false;

    /// <summary>
    /// Hook for subclasses that runs only after a downward pop-out.
    /// </summary>
    protected virtual void OnDropOutOfBlock()
    {
    }

    public static IEnumerable<int> PopOutOfBlock(Entity ent, bool down = false)
    {
        // Don't run gravity.
        var oldFall = ent.ApplyPhysics;
        // The old setting is saved so the rise can restore it afterwards.
        ent.ApplyPhysics = false;

        // draw under walls
        var prevOrder = ent.DrawOrder;
        ent.DrawOrder = SpriteDrawOrder.UnderBlocks;

        Audio.PlaySound(AssetType.SfxReveal);

        var startTime = Time.Game;
        var dt = TimeSpan.Zero;
        var startY = ent.Y;
        const double duration = 0.30;
        // The target is startY - 1 going up, or startY + 1 when down. For example, after 0.15 s
        // the offset is 0.5 units.
        var dir = down ? -1 : 1;

        // Loops until 0.30 s of game time have passed; the clamp keeps the offset within 0 to 1.
        while ((dt = Time.Game - startTime) < TimeSpan.FromSeconds(duration))
        {
            ent.Y = startY - Calc.Clamp(dt.TotalSeconds / duration, 0, 1) * dir;
            // Each yield hands control back for one coroutine step.
            yield return 1;
        }

        // Finished!
        ent.DrawOrder = prevOrder;
        ent.ApplyPhysics = oldFall;
        ent.Activate();

        // Only power-ups dropping downward get the hook; other entities and upward pops skip it.
        if (ent is PowerUp power && down)
        {
            power.OnDropOutOfBlock();
        }
    }

    public override bool IsEnemy => false;
}
