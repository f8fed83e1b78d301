/*
 * Gives each sprite kind a fixed integer value set explicitly on every member; declaration order
 * does not follow value order, the values leave gaps, and five values are each shared by two
 * names. Related kinds sit in consecutive runs, such as the Yuzu forms from 22 to 44, the Kiri
 * forms from 45 to 57 and the ghosts from 72 to 83, so a new member needs a value checked against
 * the whole list.
 */
namespace RalsaFen.MiniGames
{
    public enum SpriteType
    {
        /// <summary>
        /// Coin is listed first but its value, 116, sits between BangBlock (115) and CatMerchant
        /// (118).
        /// </summary>
        Coin = 116,
        Yuzu = 22,
        YuzuShark = 23,
        YuzuSharkWaterWalk = 24,
        YuzuEarth = 25,
        YuzuFox = 26,
        YuzuSnow = 27,
        YuzuArmor = 28,
        YuzuBird = 29,
        YuzuDragon = 30,
        YuzuIceProjectile = 31,
        YuzuFireball = 32,
        YuzuSpear = 33,
        YuzuBoot = 34,
        YuzuArmorBoot = 35,
        YuzuBirdBoot = 36,
        YuzuDragonBoot = 37,
        YuzuEarthBoot = 38,
        YuzuFoxBoot = 39,
        YuzuSharkBoot = 40,
        YuzuSnowBoot = 41,
        YuzuOverworld = 42,
        YuzuDance = 43,
        YuzuInjured = 44,
        Kiri = 45,
        KiriSnorkel = 46,
        KiriStealth = 47,
        KiriScarf = 48,
        KiriFox = 49,
        KiriBoot = 50,
        KiriSnorkelBoot = 51,
        KiriStealthBoot = 52,
        KiriScarfBoot = 53,
        KiriFoxBoot = 54,
        KiriDance = 55,
        KiriInjured = 56,
        KiriOverworld = 57,
        Akko = 58,
        AkkoYuzuCatch = 59,
        AkkoDance = 60, //ldtk fix
        Pango = 64,
        Beetle = 65,
        FlyingBeetle = 66,
        Karakasa = 67,
        BootieKarakasa = 68,
        Door = 70,
        SmallLamp = 71,
        GhostHappy = 72,
        GhostBossy = 73,
        GhostShady = 74,
        GhostGrumpy = 75,
        GhostMuddly = 76,
        GhostShiny = 77,
        GhostBlechy = 78,
        GhostGrinny = 79,
        GhostRaspby = 80,
        GhostAngy = 81,
        GhostBlinky = 82,
        GhostCreepy = 83,
        /// <summary>
        /// Bootie and PowBootie both hold 84, so they are the same enum value and cannot appear as
        /// separate case labels in one switch.
        /// </summary>
        Bootie = 84,
        LanternMonster = 85,
        Hornet = 89,
        HornetNest = 90,
        Skeleton = 91,
        Porcupine = 92,
        TanukiNinja = 98,
        TanukiWell = 99,
        /// <summary>
        /// Shuriken (101) is declared before Kunai (100); values, not positions, decide their
        /// order.
        /// </summary>
        Shuriken = 101,
        Kunai = 100,
        /// <summary>
        /// The Ice run covers 253 to 260 and continues through the moving platforms (261 to 263),
        /// the snow monkeys and Snowball (264 to 266) and Coconut (267), although those are
        /// declared apart.
        /// </summary>
        IceL1x1 = 253,
        IceL1x2 = 254,
        IceL2x1 = 255,
        IceL2x2 = 256,
        IceR1x1 = 257,
        IceR1x2 = 258,
        IceR2x1 = 259,
        IceR2x2 = 260,
        HangingSnowMonkey = 264,
        GroundSnowMonkey = 265,
        Snowball = 266,
        FlamingSkull = 93,
        /// <summary>
        /// Barrel and BoomBarrel both hold 97, so (SpriteType)97 equals both names and converting
        /// it back to text yields only one of them.
        /// </summary>
        Barrel = 97,
        Foxling = 94,
        /// <summary>
        /// Apple and PowEarth both hold 102; for example, SpriteType.Apple == SpriteType.PowEarth
        /// is true.
        /// </summary>
        Apple = 102,
        BangBlock = 115,
        /// <summary>
        /// SoulSphere shares 104 with PowPelteno.
        /// </summary>
        SoulSphere = 104,
        /// <summary>
        /// Popsicle and PowIce both hold 105, the same sharing as Barrel with BoomBarrel.
        /// </summary>
        Popsicle = 105,
        CatMerchant = 118,
        CatWagon = 119,
        StagBeetle = 155,
        StagFlyingBeetle = 156,
        Boulder = 157,
        /// <summary>
        /// The power-up values are scattered from 84 to 154, with the icon variants at 152, 153 and
        /// 154 instead of beside their power-ups.
        /// </summary>
        PowPelteno = 104,
        PowSuper = 103,
        PowEarth = 102,
        PowWater = 108,
        PowIce = 105,
        PowAir = 106,
        PowFire = 107,
        PowArmor = 109,
        PowArmorIcon = 152,
        PowBootie = 84,
        PowCloud = 142,
        PowCloudIcon = 153,
        PowOnigiri = 110,
        PowTaiyaki = 112,
        PowTaiyakiIcon = 154,
        PowSnorkel = 113,
        PowStealth = 111,
        PowScarf = 114,
        TreasureChest = 148,
        AwardChest = 151,
        BronzeChest = 169,
        SilverChest = 170,
        GoldChest = 171,
        Cursor = 21,
        FoxlingDelivery = 95,
        FoxlingTaiyaki = 96,
        Tengu = 133,
        Mallet = 175,
        KappaFire = 139,
        KappaWater = 140,
        Crab = 120,
        Carp = 121,
        Pufferfish = 134,
        PufferAggro = 135,
        BoomBarrel = 97,
        WeirdYuzu = 186,
        Archer = 122,
        Arrow = 123,
        Dropshadow = 124,
        ToriBg = 125,
        ToriFg = 126,
        ToriExitBg = 127,
        ToriExitFg = 128,
        Oni = 129,
        BigBossBootie = 130,
        BigBossBootieKey = 131,
        GhostLord = 132,
        StoneLanternBlue = 136,
        StoneLanternOrng = 137,
        BigPango = 138,
        Kasha = 141,
        AirBlock = 143,
        BounceShroom = 144,
        Button = 145,
        ButtonFringe = 146,
        FallingBlock = 147,
        Rokurokubi = 149,
        SoldierOverworld = 150,
        Crane = 159,
        CraneBg = 160,
        FlyingTanuki = 161,
        Benkei = 162,
        GhostBlock = 163,
        MovingPlatform2x1 = 261,
        MovingPlatform3x1 = 262,
        MovingPlatform4x1 = 263,
        Coconut = 267,
        /// <summary>
        /// Ball through Checkpoint form one unbroken run from 371 to 401.
        /// </summary>
        Ball = 371,
        Explosion = 372,
        PowerDown = 373,
        PowerUp = 374,
        SpinBounce = 375,
        Slam = 376,
        StompPoofSmall = 377,
        StompPoofLarge = 378,
        CoinBounce = 379,
        CoinPickup = 380,
        AkkoMissile = 381,
        AkkoMissileH = 382,
        AkkoMissilePoof = 383,
        GhostLordPoof = 384,
        FireballPoof = 385,
        SpearVanish = 386,
        BigPangoDust = 387,
        KiriShoryuken = 388,
        KiriEightway = 389,
        ElePrisonGate = 390,
        OrbEarth = 391,
        OrbWater = 392,
        OrbIce = 393,
        OrbAir = 394,
        OrbFire = 395,
        BeamTarget = 396,
        CloudDissipate = 397,
        SpellBreak = 398,
        KojiroEightway = 399,
        Dust = 400,
        Checkpoint = 401,
    }
}
