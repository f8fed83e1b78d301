#nullable disable

using System.Collections.Generic;
using System.Reflection;

using Franca;

using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

/// <summary>
/// A tile lantern; when it is a checkpoint, the first touch sets the map's checkpoint.
/// </summary>
public class StoneLantern : TileEntity {
    public enum LanternType {
        Blue,
        Orange,
    }

    private LanternType type;

    /// <summary>
    /// The sprite is offset from StoneLanternBlueSprite by the enum value, so the enum order has
    /// to match the asset order.
    /// </summary>
    private static AssetType AssetFromType(LanternType type) => AssetType.StoneLanternBlueSprite + (int)type;

    public override List<FieldInfo> GatherFields(List<FieldInfo> fields) => base.GatherFields(fields.Add(typeof(StoneLantern).GetFields(Entity.PubPrivInst)));

    public StoneLantern(int id, JVal data, RectangleF area, LanternType type, bool isCheckPoint) : this(id, data, PositionFromArea(area), type, isCheckPoint) {
    }// End of Constructor

    public StoneLantern(int id, JVal data, Vector2 pos, LanternType type, bool isCheckPoint) : base(id, Assets.Get<ISprite>(AssetFromType(type)), data, pos, null, true) {
        this.type = type;
        IsCheckpoint = isCheckPoint;
        HasPhysicsVolume = false;
    }// End of Constructor

    public StoneLantern(int id, JVal data, Vector2 pos) : this(id, data, pos, LanternType.Blue, false) {
    }// End of Constructor

    public override void Touched(Entity player) {
        // Anything other than the first touch of a checkpoint lantern is ignored, so the sound and
        // the checkpoint fire only once.
        if (!IsCheckpoint || IsChecked) return;
        Audio.PlaySound(AssetType.SfxDouse, 2, 1, false);
        Core.SpawnParticle(AssetType.ParticleCheckpoint, Position, false, false, 12, Mirror, false);
        MakeChecked();
    }// End of Touched()

    public void MakeChecked() {
        // This also serves as a way to mark the lantern checked with no sound or particle.
        IsChecked = true;
        Map.SetCheckpoint(Position);
    }// End of MakeChecked()

    protected override ISpriteFrame GetTex() {
        // A checked lantern shows its special ease-out frame.
        if (IsChecked && Sprite is not null) return Sprite.GetSpecialEaseOut(animState, Carrying);
        return base.GetTex();
    }// End of GetTex()

    protected override BaseAI CreateAI() => null;

    protected override Entity _Clone() => new StoneLantern(ID, data, new Vector2(X, Y), type, IsCheckpoint);

    #region Properties
    public bool IsCheckpoint { get; set; }
    public bool IsChecked { get; protected set; }
    #endregion Properties
}// End of Class StoneLantern
