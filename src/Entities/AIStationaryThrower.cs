/*
 * Makes a stationary entity throw snowballs at random intervals. The routine schedules the next
 * throw and starts an emote. The snowball itself spawns only when the parent's animation raises a
 * "throw" event, which the constructor subscribes to. Throw places the snowball one unit to the
 * side chosen by Mirror, copies the parent's facing, and takes the palette and sprite from the
 * parent when it implements IThrower.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Entities;

namespace RalsaFen.Entities;

public class AIStationaryThrower : BaseAI
{
    public double ThrowPeriodScalar { get; set; }

    public AIStationaryThrower(Entity parent)
        : base(parent)
    {
        ThrowPeriodScalar = 1.0d;
        parent.ListenAnimEvent(ParentAnimEvent);
    }

    void ParentAnimEvent(string name)
    {
        if (name == "throw")
        {
            Throw();
        }
    }


    TimeSpan nextThrowTime;

    const double minThrowSeconds = 0.75d;
    const double maxThrowSeconds = 2.5d;

    protected override IEnumerable<int> Routine()
    {
        while (true)
        {
            // nextThrowTime starts at its default value, so the first check passes at once; no new
            // throw is scheduled while the parent is still emoting.
            if (Time.Game >= nextThrowTime && !Parent.IsEmoting)
            {
                // The delay is uniform between 0.75 and 2.5 seconds and then scaled. With
                // ThrowPeriodScalar 2 and NextDouble 0.5 it is (0.75 + 1.75 * 0.5) * 2 = 3.25
                // seconds.
                nextThrowTime = Time.Game + TimeSpan.FromSeconds((minThrowSeconds + ((maxThrowSeconds - minThrowSeconds) * Core.Random.NextDouble())) * ThrowPeriodScalar);
                Parent.Emote(new Sprites.EmoteAnim(1, 1));
            }
                
            yield return 1;
        }
    }

    void Throw()
    {
        var snowball = EntityPool.Get<Snowball>(JVal.Null, new(Parent.X - (Parent.Mirror ? 1 : -1), Parent.Y));
        snowball.Mirror = Parent.Mirror;
        snowball.IsTemporary = true;
        Parent.PlaySoundIfVisible(AssetType.SfxThrow);

        var ithrower = Parent as IThrower;

        // When the parent is not an IThrower, or has no throw palette, the default palette is
        // used.
        if (ithrower is not null && ithrower.ThrowPalette.HasValue)
            snowball.Pal = ithrower.ThrowPalette.Value;
        else
            snowball.Pal = Sprites.Palette.DefaultPalette;

        if (ithrower is not null && ithrower.ProjectileSprite != null)
            snowball.SetSprite(ithrower.ProjectileSprite);

        Core.SpawnEntity(snowball);
    }
}
