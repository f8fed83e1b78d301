/*
 * Gives every loadable asset one key in a single flat numbering. The keys cover textures and
 * fonts, character and enemy sprites, level props, sounds, music, particles, UI pieces, maps, NTSC
 * shader effects, keyboard presets, high-res character entries and language data. Grouping is by
 * position only; the comments between groups mean nothing to the compiler. Because the values are
 * implicit, a member's number is its place in the list, so inserting one renumbers everything
 * after it. MinLanguage and MaxLanguage are aliases that bound the language block.
 */
namespace RalsaFen;

//
// This enum simplifies asset loading. If you add:
// 1) high res support in GameAssets.LoadBoot,
// 2) mapping to filename in GameAssets.GetFilenameFromAssetType, and
// 3) preload if you want it in GameAssets.GameAssets,
// 4) low/high res difference in GameAssets.GetHighRes,
// 5) for fonts: segment caching in GameAssets.ComputeSegmentsForFont,
// you can get using Assets.Get<T>(AssetType).
//
public enum AssetType
{
    /// <summary>
    /// -1 keeps None out of the numbered range, so TexWipe gets 0. An unset field,
    /// default(AssetType), is therefore TexWipe and not None.
    /// </summary>
    None = -1,

    /// <summary>
    /// Values count up by one from here: TexWipe is 0, TexSplash1 is 1, TexSplash2 is 2, and so on
    /// through every later member.
    /// </summary>
    TexWipe,
    TexSplash1,
    TexSplash2,
    /// <summary>
    /// Main font variants named after controller families (see ControllerType), followed by the
    /// Japanese, kanji and diacritics fonts.
    /// </summary>
    MainFontKeyboard,
    MainFontXInput,
    MainFontXbox,
    MainFontNintendo,
    MainFontPlayStation,
    MainFontJA,
    MainFontJAKanji,
    MainFontDiacritics,

    CloudsGui,
    CloudsGuiUpper,
    CloudsGuiLower,

    TitlescreenBackground,
    TitlescreenLogo,
    TitlescreenYuzu,
    TitlescreenAkkoKiri,
    TitlescreenGuys,
    Logo,
    Skipper,
    Cursor,

    /// <summary>
    /// Yuzu form sprites, named like the Yuzu states in PlayerState, followed by projectile
    /// sprites.
    /// </summary>
    YuzuDefaultSprite, YuzuSharkSprite, YuzuSharkWaterWalkSprite,
    YuzuEarthSprite, YuzuFoxSprite, YuzuSnowSprite,
    YuzuArmorSprite, YuzuBirdSprite, YuzuDragonSprite,
    YuzuIceProjectileSprite, YuzuFireballSprite, YuzuSpearSprite,

    /// <summary>
    /// Boot variants of the Yuzu forms, then the overworld, dance and injured sprites.
    /// </summary>
    YuzuBootSprite,
    YuzuArmorBootSprite, YuzuBirdBootSprite, YuzuDragonBootSprite,
    YuzuEarthBootSprite, YuzuFoxBootSprite, YuzuSharkBootSprite,
    YuzuSnowBootSprite,
    YuzuOverworldSprite, YuzuDanceSprite, YuzuInjuredSprite,

    /// <summary>
    /// Kiri's form sprites match KiriSnorkel, KiriStealth and KiriScarf in PlayerState; her default
    /// sprite is the plain KiriSprite.
    /// </summary>
    KiriSprite,
    KiriSnorkelSprite, KiriStealthSprite, KiriScarfSprite, KiriFoxSprite,

    KiriBootSprite,
    KiriSnorkelBootSprite, KiriStealthBootSprite, KiriScarfBootSprite, KiriFoxBootSprite,
    KiriDanceSprite, KiriInjuredSprite,
    KiriOverworldSprite,

    AkkoSprite, AkkoYuzuCatchSprite, AkkoDanceSprite, AkkoOverworldSprite,

    FxCrossfade,
    FxIndexed,

    // enemies - grounded walkable
    PangoSprite, BeetleSprite, FlyingBeetleSprite, KarakasaSprite, BootKasaSprite, TexCircleMask,
    DoorSprite, SmallLampSprite,
    GhostSpriteHappy, GhostSpriteBossy, GhostSpriteShady, GhostSpriteGrumpy, GhostSpriteMuddly,
    GhostSpriteShiny, GhostSpriteBlechy, GhostSpriteGrinny, GhostSpriteRaspby, GhostSpriteAngy,
    GhostSpriteBlinky, GhostSpriteCreepy, BootieSprite, LanternMonsterSprite,
    HudBase, KiTick, KiSpeed, HornetSprite, HornetNestSprite, SkeletonSprite, PorcupineSprite, SkullSprite,

    FoxlingSprite, FoxlingDeliverySprite, FoxlingTaiyakiSprite,

    BoomBarrelSprite,
    TanukiNinjaSprite, TanukiWellSprite,
    TanukiKunaiSprite, TanukiShurikenSprite,

    /// <summary>
    /// Power-up sprites, named like the InventoryItems power-ups; the enum itself ties them to
    /// nothing.
    /// </summary>
    EarthPowerUpSprite,
    SuperPowerUpSprite, PeltenoPowerUpSprite,
    IcePowerUpSprite, AirPowerUpSprite,
    FirePowerUpSprite, WaterPowerUpSprite, ArmorPowerUpSprite, OnigiriPowerUpSprite, StealthPowerUpSprite, TaiyakiPowerUpSprite, SnorkelPowerUpSprite, ScarfPowerUpSprite,

    BangBlockSprite, CoinSprite, CoinTileSprite, CatMerchantSprite, CatWagonSprite,
    CrabSprite, CarpSprite,
    ArcherSprite, ArrowSprite, DropshadowSprite,

    ToriBgSprite, ToriFgSprite, ToriEndBgSprite, ToriEndFgSprite,
    OniSprite, BigBossBootieSprite, BigBossBootieKeySprite, GhostLordSprite,

    //enemies - flying, swimming
    TenguSprite, PufferfishSprite, PufferAggroSprite,
    StoneLanternBlueSprite, StoneLanternOrngSprite, BigPangoSprite,
    KappaFireSprite, KappaWaterSprite,
    KashaSprite, KashaCloudSprite,

    // level assets
    AirBlockSprite, BounceShroomSprite, ButtonSprite, ButtonFringeSprite,
    FallingBlockSprite, TreasureChestSprite,
    /// <summary>
    /// RokurokumiSprite is the key that Rokurokubi's constructor loads. Its spelling differs from
    /// the class name, so search for both when tracing it.
    /// </summary>
    RokurokumiSprite, SoldierOverworldSprite, ArenaChestSprite,

    // items

    ItemIconArmor, ItemIconCloud, ItemIconTaiyaki,

    StagBeetleSprite, FlyingStagBeetleSprite, BoulderSprite, GhostArmorSprite, CraneSprite,
    CraneBgSprite, FlyingTanukiSprite, BenkeiSprite, GhostBlockSprite, KiriArrows, ElderSprite, KaminoSprite, ErinSprite, MusashiSprite,

    MemoryChest10Sprite, MemoryChest20Sprite, MemoryChest30Sprite,

    OnibiSprite, TanukiArcadeSprite, TicketSprite, MalletSprite, KaguyaSprite, MoonBeamSprite,

    NobunyagaSprite, SpearmanSprite, KojiroSprite, KojiroAppleSprite,

    ArcadeCabFrontSprite, KiriAkkoSprite, KyoLetterSprite,

    GoblinGuideSprite, WeirdYuzuSprite,

    HMArmorSprite, HMBarrelSprite, HMCushionStackSprite, HMCushion1Sprite, HMCushion2Sprite,
    HMCushion3Sprite, HMHearthSprite, HMScreenSprite, HMShogiSprite, HMStatue1Sprite, HMStatue2Sprite,
    HMStatue3Sprite, HMSword1Sprite, HMSword2Sprite, HMTable1Sprite, HMTable2Sprite,

    // team sprites

    DevAllieSprite, DevAnthonySprite, DevDarkfrySprite, DevEnikoSprite, DevJoycesSprite, DevLizSprite,
    DevNjordSprite, DevRennelixSprite, DevCaldavelSprite, DevColapsoSprite, DevEdSprite, DevHopeSprite,
    DevJoshSprite, DevManuelaSprite, DevTaldezoSprite, DevZentadexSprite, DevCadeSprite, DevGarySprite, DevBrinolorSprite,

    BigBorgorSprite,

    Villager1Sprite,
    Villager2Sprite,
    Villager3Sprite,
    Villager4Sprite,
    Villager5Sprite,
    Villager6Sprite,
    Villager7Sprite,
    Villager8Sprite,

    Villager1DanceSprite,
    Villager2DanceSprite,
    Villager3DanceSprite,
    Villager4DanceSprite,
    Villager5DanceSprite,
    Villager6DanceSprite,
    Villager7DanceSprite,
    Villager8DanceSprite,

    VillagerBodyFSprite,
    VillagerBodyMSprite,
    VillagerHead01Sprite,
    VillagerHead02Sprite,
    VillagerHead03Sprite,
    VillagerHead04Sprite,
    VillagerHead05Sprite,
    VillagerHead06Sprite,
    VillagerHead07Sprite,
    VillagerHead08Sprite,
    VillagerHead09Sprite,
    VillagerHead10Sprite,
    VillagerHead11Sprite,
    VillagerHead12Sprite,

    IceL1x1, IceL1x2, IceL2x1, IceL2x2,
    IceR1x1, IceR1x2, IceR2x1, IceR2x2,

    MovingPlatform2x1,
    MovingPlatform3x1,
    MovingPlatform4x1,

    SnowMonkeySprite, SnowMonkeyGroundedSprite, SnowballSprite, CoconutSprite,

    // Sounds

    SfxMenu1,
    /// <summary>
    /// Sound effects, starting at SfxMenu1 above, share the same counter as the sprites, so their
    /// values shift whenever an earlier entry is added.
    /// </summary>
    SfxMenu2,
    SfxMenu3,
    SfxCoin,
    SfxFlag,
    SfxJump,
    SfxStomp,
    SfxBounce,
    SfxFire,
    SfxWrong,
    SfxShoot,
    SfxReveal,
    SfxDoorOpen,
    SfxRockSmash,
    SfxDeflect,
    SfxSlam,
    SfxExplode,
    SfxTransition,
    SfxCash,
    SfxTick,
    SfxHit,
    SfxHit2,
    SfxWhistle,
    SfxPause,
    SfxDeath,
    SfxPowerDown,
    SfxPowerUp,
    SfxPoof,
    SfxDash,
    SfxSplash,
    SfxSwim,
    SfxRoar,
    SfxShield,
    SfxButtonPress,
    SfxThunk,
    SfxBoot,
    SfxThrow,
    SfxSeasonChange,
    SfxTimeSlow,
    SfxClick,
    SfxMelee,
    SfxBladeDash,
    SfxRisingStrike,
    SfxDiveKick,
    SfxKiSpeed,
    SfxPipe,

    SfxDouse,
    SfxPing, SfxRisen, SfxShipCreak,

    SfxBuzz,

    SfxTeleportAppear, SfxTeleportVanish,
    SfxBeamOn, SfxBeam, SfxBeamOff, SfxSlice,
    SfxBurning, SfxStoneScrape,
    SfxGroundSlide, SfxSpinJump, SfxCloth, SfxClothAndArmor,

    SfxSneeze, SfxYawn, SfxGiggle, SfxSlideOpen, SfxSlideClose,

    SfxScribble,
    // Music

    MusFestival,

    /// <summary>
    /// Music tracks start with MusFestival above and run on in the same numbering.
    /// </summary>
    MusVictory, MusDeath,
    MusTown, MusShop, MusChild, MusInvincible, MusCredits,
    MusArcade, MusMiniGameA, MusMiniGameB,
    MusOniCrisis, MusOniFight,

    MusThemeYuzu, MusThemeKiri, MusThemeKiri2, MusThemeAkko,

    MusIntroWorld, MusEarthWorld, MusWaterWorld, MusIceWorld, MusAirWorld, MusFireWorld,
    MusBoss, MusHaunted, MusCave, MusUnderwater,
    MusIntroOverworld, MusEarthOverworld, MusWaterOverworld, MusIceOverworld, MusAirOverworld, MusFireOverworld,

    MusCrickets,
    // special

    ParticleBall,

    /// <summary>
    /// Particle effects, starting with ParticleBall above.
    /// </summary>
    ParticleExplosion,
    ParticlePowerDown,
    ParticlePowerUp,
    ParticleSpinBounce,
    ParticleSlam,
    ParticleStompPoofSmall,
    ParticleStompPoofLarge,
    ParticleCoinBounce,
    ParticleCoinPickup,

    ParticleAkkoMissile,
    ParticleAkkoMissileH,
    ParticleAkkoMissilePoof,
    ParticleGhostLordPoof,

    ParticleFireballPoof,
    ParticleSpearVanish,
    ParticleBigPangoDust,
    ParticleKiriShoryuken,
    ParticleKiriEightway,
    ParticleElePrisonGate,
    ParticleOrbEarth,
    ParticleOrbWater,
    ParticleOrbIce,
    ParticleOrbAir,
    ParticleOrbFire,
    ParticleBeamTarget,
    ParticleCloudDissipate,

    ParticleSpellBreak,
    ParticleKojiroEightway,
    ParticleDust,
    ParticleCheckpoint,

    // UI

    DialogBox,
    /// <summary>
    /// UI art comes first: dialog boxes, cursors, windows, postcards and the save card. Character
    /// portraits follow.
    /// </summary>
    DialogBoxNoPortrait,
    DialogBoxRope,
    KabukiCrowd,
    KabukiCurtains,
    AdvanceCursorDown,
    AdvanceCursorNext,
    AdvanceCursorUp,
    Window,
    Postcard,
    PostcardShadow,
    Stamp,
    StampIcon,
    SaveCard,

    PortraitYuzu,
    PortraitKiri,
    PortraitAkko,
    PortraitGhost,
    PortraitMerchant,
    PortraitYumi,
    PortraitYasunori,
    PortraitElder,
    PortraitKamino,
    PortraitErin,
    PortraitBenkei,
    PortraitMusashi,
    PortraitKaguya,
    PortraitKojiro,
    PortraitNobunyaga,

    /// <summary>
    /// Overworld maps for each world, then individual maps and vignette scenes.
    /// </summary>
    OverworldIntro, OverworldEarth, OverworldWater, OverworldIce, OverworldAir, OverworldFire,
    OverworldPortalRealm, OverworldBonus,

    MapOniCaveOutside, MapOniCaveInside, MapAkkoShop,
    MapKiriSummer, MapKiriAutumn, MapKiriWinter, MapKiriSpring,

    MapVillage, MapVillageDance, MapCastle,
    MapIntermissionEarth, MapErinTraining,
    MapKiriAftermath, MapElementalPrison, MapFinalFightYuzu, MapFinalFightKiri,
    MapKiriTutorial1, MapKiriTutorial2, MapKiriTutorial3, MapKiriTutorial4, MapKiriTutorial5,

    MapVignetteYuzu,
    MapVignetteYuzuAkkoKiri,
    MapVignetteAkkoKiriElder,
    MapVignetteCatMerchant,
    MapVignetteFoxling,
    MapVignetteKyoLetter,
    MapErinKaminoStinger,

    // effects
    NTSCShadowMaskTexture, NTSCUtilEffect, NTSCGeneratorEffect, NTSCDecoderEffect, NTSCCRTEffect,

    // new input
    KbPresetZXC,
    /// <summary>
    /// Keyboard binding presets, starting with KbPresetZXC above and named after key groups.
    /// </summary>
    KbPresetASD,
    KbPresetJKL,
    KbPresetMods,
    KbPresetWASD,

    HighResYuzu, HighResKiri, HighResAkko,

    /// <summary>
    /// Start of the language block. Only members from MinLanguage to MaxLanguage fall inside that
    /// range, so a new language must sit inside it or MaxLanguage must move.
    /// </summary>
    LanguageEN,
    /// <summary>
    /// Alias holding LanguageEN's value, not a new asset. The counter resumes from it, so
    /// LanguageJA is LanguageEN + 1 and no gap appears. Enum.GetValues lists this shared value
    /// twice, and ToString may return either name.
    /// </summary>
    MinLanguage = LanguageEN,

    LanguageJA,
    LanguagePB,
    /// <summary>
    /// Alias of LanguagePB. The inclusive span is MaxLanguage - MinLanguage + 1 = 3, so a loop from
    /// MinLanguage to MaxLanguage visits EN, JA and PB.
    /// </summary>
    MaxLanguage = LanguagePB,
}
