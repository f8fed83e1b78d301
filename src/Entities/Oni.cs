/*
 * A boss whose behaviour depends on Type, which map properties set to intro fight, final boss or
 * no AI. Damage callbacks are forwarded to the IOniAI when one is set, with fixed fallbacks
 * otherwise, and each Update also notifies it. It can start hidden under a lurk palette and fade
 * in through four palettes. As final boss it cycles the super palettes at a speed taken from a
 * KaminoSoul. After PrepForFinalBoop, a stomp leads to the defeat scene.
 */
using System;
using System.Collections.Generic;
using Coroutines;
using Franca;
using RalsaFen.Sprites;

namespace RalsaFen.Entities;

public class Oni : Entity, IMeleeAttacker, IBoss
{
    public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
        => base.GatherFields(fields.Add(typeof(Oni).GetFields(PubPrivInst)));

    public const double BaseSwingPitch = 0.6;
    public const double SwingPitchRange = 0.3;

    private static string[]? _superOniPalettes;
    private static string[]? _superOniPalettesLF;
    private double superPal = 0;

    public static string[] FadeInPalettes = { "oni-fade0", "oni-fade1", "oni-fade2", "oni-fade3" };
    static readonly int[] superPalFlashingIndices = { 3 };

    /// <summary>
    /// The palette names are looked up once and then cached in the backing field.
    /// </summary>
    private static string[] superOniPalettes => _superOniPalettes ??= Palette.GetPaletteNamesStartingWith("superoni");
    private static string[] superOniPalettesLF
        => ColorProfile.GetLowFlashingPalettes(ref _superOniPalettesLF, superOniPalettes, AssetType.OniSprite, superPalFlashingIndices, Core.ReducedFlashingStrength);

    bool lurking;
    Coroutine<int>? delurkCo;
    KaminoSoul? soulSphere;

    public Oni(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {
    }
    public Oni(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.OniSprite), data, pos)
    {
        animSpeed = 0.5;
        RenderOffset = new Vector2(0, 11);
        DoNotAutoActivate = true;

        animState.OnAnimEvent += AnimState_OnAnimEvent;
    }

    void AnimState_OnAnimEvent(string name)
    {
        // The "roar" animation event plays the roar sound; other event names are ignored.
        if (name is "roar")
            Audio.PlaySound(AssetType.SfxRoar, 2);
    }

    bool finalBoop;
    bool getBoopedScrub;
    public void PrepForFinalBoop()
    {
        // Clearing Dying while setting finalBoop sends the next Die and stomp down the final-boop
        // paths.
        Dying = false;
        finalBoop = true;
        renderClub = false;
    }
    
    public override SuperDamageResult OnTakeSuperDamage(Entity source)
        => AI is IOniAI oniAI ? oniAI.OnTakeSuperDamage(source) : SuperDamageResult.Invincible;
    public override ProjectileDamageResult OnTakeProjectileDamage(Entity source)
        => AI is IOniAI oniAI ? oniAI.OnTakeProjectileDamage(source) : ProjectileDamageResult.Invincible;
    public override StompResult Stomped(StompEventInfo eventInfo)
    {
        if (finalBoop)
        {
            void KaminoIntro() {
                var grandParent = Core.CurrentMode.Parent;
                Core.GameState.SwapPlayer(PlayerType.Kiri, false);
                // The mode change swaps the player to Kiri and loads the elemental prison map with
                // the KaminosDefeat scene.
                grandParent.ChangeMode(new Game(grandParent, Assets.Get<Maps.Map>(AssetType.MapElementalPrison), default, Scenes.Scene.FromName("KaminosDefeat")));
            }

            RenderOffset = new(0, 80);
            // getBoopedScrub makes later stomps still bounce, but only the first one starts the
            // 3-second pause before the mode change.
            if (!getBoopedScrub)
                Tween.Pause(3, Core.RealTimeTweens
                    ).OnFinish(KaminoIntro).Start();
            getBoopedScrub = true;

            return StompResult.Bounce.ApplyDefaultEffects(this);
        }

        return StompResult.None;
    }
    public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
        => AI is IOniAI oniAI ? oniAI.OnTakeMeleeDamage(source) : MeleeDamageResult.PlaySfx;
    public override void Die(bool fade)
    {
        // Only the final-boop path calls base.Die. Otherwise Die sets Dying, removes the AI and
        // plays emote 11.
        if (finalBoop)
        {
            base.Die(false);
            return;
        }

        Dying = true;
        SetAI(null);
        ResetAnimation();
        Emote(new EmoteAnim(11, 1));
    }
    public override bool IsArenaDefeated() => Dying;
    /// <summary>
    /// The hitbox is 6 tiles wide and 7 tall, ending at Y, and its horizontal span depends on
    /// Mirror. Unmirrored at X=10, Y=20 with TileSize 16 it spans 96 to 192 across and 208 to 320
    /// down.
    /// </summary>
    public override Rectangle GetHitbox()
    {
        return Rectangle.FromLTRB(
            Calc.Floor((Mirror ? X - 2 : X - 4) * Core.TileSize),
            Calc.Floor((Y - 7) * Core.TileSize),
            Calc.Floor((Mirror ? X + 4 : X + 2) * Core.TileSize),
            Calc.Floor(Y * Core.TileSize));
    }

    public void Delurk(bool instant = false)
    {
        // The instant path drops the lurk palette at once. Otherwise a fade coroutine starts only
        // if the Oni is lurking and no fade is already running; Animate advances it.
        if (instant)
        {
            Pal = Palette.DefaultPalette;
            lurking = false;
            return;
        }

        if (lurking && delurkCo is null)
            delurkCo = Coroutine.Create(DelurkRoutine());
    }
    public void Lurk()
    {
        lurking = true;
        Pal = Palette.GetPalette("oni-lurk");
    }
    IEnumerable<int> DelurkRoutine()
    {
        TimeSpan fadeTime = TimeSpan.FromSeconds(0.15);
        TimeSpan time = Time.Game;

        // The loop runs Length+1 times and waits 0.15 s before each step. It applies fade0 to
        // fade3, then sets the default palette: 5 waits, 0.75 s in total.
        for(int i = 0; i <= FadeInPalettes.Length; ++i) {
            while (Time.Game < time + fadeTime)
                yield return 1;

            if (i >= FadeInPalettes.Length) {
                Pal = Palette.DefaultPalette;
                yield break;
            }

            time = Time.Game;
            Pal = Palette.GetPalette(FadeInPalettes[i]);
        }
    }

    public override void SetProperties(JVal json)
        {
            base.SetProperties(json);

            // Each key is applied only when its value is a bool. If introFight and finalFight are
            // both true, FinalBoss wins because it is checked last.
            if (json.ContainsKey("lurking"))
                if (json["lurking"].IsBool)
                {
                    lurking = (bool)json["lurking"];
                    if (lurking)
                        Lurk();
                }
            if (json.ContainsKey("introFight"))
                if (json["introFight"].IsBool && ((bool)json["introFight"]))
                {
                    Type = OniType.Intro;
                }
            if (json.ContainsKey("finalFight"))
                if (json["finalFight"].IsBool && ((bool)json["finalFight"]))
                {
                    Type = OniType.FinalBoss;
                }
        }
        public override void Update()
        {
            base.Update();

            if (AI is IOniAI ioni)
                ioni.OnParentUpdate();
        }
        public override void Animate()
        {
            // While lurking, base.Animate is skipped, so the sprite does not animate until the
            // fade finishes and clears lurking.
            if (lurking)
            {
                if (delurkCo is not null && delurkCo.Resume(null).Status is CoStatus.Completed)
                {
                    delurkCo = null;
                    lurking = false;
                }
            }
            else
            {
                if (Type is OniType.FinalBoss) {
                    double paletteAnimSpeed = 4;

                    // Finding a KaminoSoul returns from Animate, so that frame skips the palette
                    // update and base.Animate. If none is found, speed 4 is used.
                    if (soulSphere is null) {
                        foreach(Entity entity in Map.Entities)
                            if ((soulSphere = entity as KaminoSoul) is not null)
                                return;
                    }

                    if (soulSphere is not null)
                        paletteAnimSpeed = soulSphere.PaletteAnimSpeed;

                    var superOniPals = Core.ReduceFlashing ?
                        superOniPalettesLF : superOniPalettes;

                    // superPal counts seconds times speed, and its floor, wrapped by the list
                    // length, picks the palette. At speed 4, 0.6 s adds 2.4, moving two palettes
                    // on.
                    superPal += Time.GameElapsed.TotalSeconds * paletteAnimSpeed;
                    Pal = Palette.GetPalette(
                        superOniPals[Calc.Floor(superPal) % superOniPals.Length]
                    );
                }

                base.Animate();
            }
        }

        bool renderClub;

        protected override ISpriteFrame GetTex()
        {
            // While dying or after the final boop, the club pass of Render draws emote frame 12
            // until the boop stomp. Otherwise the current emote frame is used, and emote 11
            // restarts when it ends so the pose loops.
            if ((Dying || finalBoop))
            {
                if (renderClub && !getBoopedScrub)
                {
                    return Sprite.GetEmote(animState, false, 12);
                }

                if (!GetEmoteTex(out ISpriteFrame tex))
                {
                    ResetAnimation();
                    Emote(new EmoteAnim(11, 1));
                    if (GetEmoteTex(out tex))
                        return tex;
                }
                else
                    return tex;
            }

            return base.GetTex();
        }

        public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
        {
            base.Render(batch, pos, order);

            // A dying Oni is drawn twice. The second pass sets renderClub, so GetTex returns the
            // club frame over the body.
            if (Dying)
            {
                renderClub = true;
                base.Render(batch, pos, order);
                renderClub = false;
            }
        }

        protected override BaseAI? CreateAI()
            => Type switch
            {
                OniType.Intro => new AIOniIntro(this),
                OniType.FinalBoss => new AIOniFinal(this),
                _ => null,
            };

    protected override Entity _Clone() => new Oni(ID, data, new Vector2(X, Y));

    public override bool ApplyMovementPhysics => false;
    public override int Points => 99999;
    public bool IsLurking => lurking;
    public OniType Type { get; set; }
    /// <summary>
    /// Touching the Oni stops hurting once the final boop is set up.
    /// </summary>
    public override bool DamagesWhenTouched => !finalBoop;
    public override bool WalkOffSideOfWorld => false;

    public void MeleeAttackEnded(MeleeAttackInst attack)
    {
    }

    public MeleeAttackInst MeleeAttack { get; set; }
    AnimState IMeleeAttacker.AnimState => animState;
    bool IMeleeAttacker.TryWallStick() => false;
    bool IMeleeAttacker.WallSticking => false;
}
