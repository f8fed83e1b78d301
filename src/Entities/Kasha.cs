/*
 * Defines a floating enemy that throws skulls. Throw spawns pooled skulls and tracks them in a
 * list capped by maxSkulls from level data, with 5 as the default. The oldest tracked skull is
 * exploded when the cap is reached. Stomped records whether a stomp exploded the kasha. Die reads
 * that flag and leaves a cloud, made immune for the nearest player, only on a death that neither
 * fades nor explodes.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Kasha : Entity, ISkullThrower {
    public const int DefaultMaxSkulls = 5;
    /// <summary>
    /// Holds the skulls thrown by this kasha, oldest first. Throw removes dead entries before
    /// checking the cap.
    /// </summary>
    private List<Entity> skulls;
    private bool exploded;
    private int? maxSkulls;
    private bool stealthImmune;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(Kasha).GetFields(Entity.PubPrivInst)));

    public Kasha(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }

    public Kasha(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.KashaSprite), data, pos) {
        ApplyPhysics = true;
        GravityScalar = 0;
        CanBeKilled = true;
        CanCollide = false;
        skulls = new List<Entity>();
    }// End of Constructor

    public override void SetProperties(JVal json) {
        base.SetProperties(json);
        // Reset to null so that a missing or non-integer value falls back to DefaultMaxSkulls.
        maxSkulls = null;
        if (json.ContainsKey("maxSkulls")) {
            if (json["maxSkulls"].IsInt)
                maxSkulls = (int)json["maxSkulls"];
        }
        if (json.ContainsKey("stealthImmune")) {
            if (json["stealthImmune"].IsBool)
                stealthImmune = (bool)json["stealthImmune"];
        }
    }// End of SetProperties()

    public override StompResult Stomped(StompEventInfo eventInfo) {
        var result = base.Stomped(eventInfo);
        if (result == StompResult.Exploded)
            exploded = true;
        return result;
    }// End of Stomped()

    public override void Die(bool fade) {
        base.Die(fade);
        if (!fade && !exploded)
            LeaveCloud();
    }// End of Die()

    private void LeaveCloud() {
        Cloud cloud = EntityPool.Get<Cloud>(JVal.Null, Position);
        cloud.Mirror = Mirror;
        // Shifts the cloud by its render offset divided by the tile size.
        cloud.Position -= cloud.RenderOffset / Core.TileSize;
        // The cloud is temporary only when the kasha respawns.
        cloud.IsTemporary = Respawns;
        cloud.FlickerTime = TimeSpan.FromSeconds(8);
        cloud.DespawnTime = TimeSpan.FromSeconds(10);
        Core.SpawnEntity(cloud);
        Entity target = null;
        // The nearest player at any distance becomes immune to the cloud. With no map or no
        // player, no immunity is added.
        if (Map != null)
            target = Map.GetNearestPlayer(X, Y, double.MaxValue);
        if (target != null)
            target.AddImmunity(cloud);
    }// End of LeaveCloud()

    protected override ISpriteFrame GetTex() {
        if (Dying || Dead) {
            // A dying or dead kasha shows its emote frame with flipping cleared.
            Flipped = false;
            return Sprite.GetEmote(animState, false);
        }
        return base.GetTex();
    }// End of GetTex()

    protected override BaseAI CreateAI() => new AIKasha(this, stealthImmune);

    protected override Entity _Clone() => new Kasha(ID, data, new Vector2(X, Y));

    /// <summary>
    /// Example: with maxSkulls 3 and three live skulls, the oldest is exploded and removed before
    /// the new one is added, so the count stays at 3.
    /// </summary>
    public void Throw(int direction) {
        // Remove any dead skulls first to make sure they don't cause the max number of skulls to be surpassed.
        for (int i = skulls.Count - 1; i >= 0; i--)
            if (skulls[i].Dead) skulls.RemoveAt(i);

        // If the max number of skulls has been surpassed, pop an old skull.
        if (skulls.Count >= (maxSkulls ?? DefaultMaxSkulls)) {
            StompResult.Exploded.ApplyDefaultEffects(skulls[0]);
            skulls[0].DeathAudioPlayed = true;
            skulls.RemoveAt(0);
        }

        Skull skull = EntityPool.Get<Skull>(JVal.Null, Position);
        skull.Thrown = true;
        skull.IsTemporary = true;
        // The skull is activated and set thrown before it is spawned. A negative direction also
        // flips it.
        skull.Activate();
        skull.AIThrown(direction);
        if (direction < 0)
            skull.Flip();
        skulls.Add(skull);
        Core.SpawnEntity(skull);
    }// End of Throw()

    #region Properties
    public override bool ApplyMovementPhysics => true;
    public override int Points => 2000;
    #endregion Properties
}// End of Class Kasha
