/*
 * Keeps one object pool per concrete Entity type in a static dictionary, so callers can fetch
 * reset instances by type and hand them back later. InitPools registers a fixed list of types with
 * their minimum sizes, and each registration stores the pool and then populates it. When a type
 * was never registered, GetPool builds an EntityPool<T> by reflection on first use, as long as
 * Core.CanReflect allows it. Every pool needs an entity constructor taking (int, JVal, Vector2);
 * GetDefaultEntityConstructor finds it, and CheckPools scans the assembly to warn about types that
 * lack one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Franca;

namespace RalsaFen.Entities {
    /// <summary>
    /// Entity pool interface, regular and generic Entity pools implement this
    /// </summary>
    public abstract class EntityPool {
        public const int SoftMaxEntityCountMultiplier = 8;
        /// <summary>
        /// Shared registry for every static entry point, keyed by entity type. Register and AddPool
        /// write to it, and GetPool reads it and fills it lazily. An entry is replaced, not
        /// rejected, when the same type is added twice.
        /// </summary>
        private static Dictionary<Type, EntityPool> pools = new Dictionary<Type, EntityPool>();
        /// <summary>
        /// Gets a set of all Entity types that have been detected to have object pooling singleton constructors
        /// </summary>
        public static HashSet<Type> DetectedPooledEntityTypes = new HashSet<Type>();
        /// <summary>
        /// Its runtime type is what EntityType reports, and Register uses that as the dictionary
        /// key. The constructor rejects null, so EntityType can read it without a check.
        /// </summary>
        private Entity canonical;

        /// <summary>
        /// Gets the minimum size of the EntityPool
        /// </summary>
        public int MinCount { get; private set; }
        /// <summary>
        /// Gets the Entity constructor used to create initial Entity instances and fallback instances when the pool is empty
        /// </summary>
        public ConstructorInfo Constructor { get; private set; }
        /// <summary>
        /// Gets a <see cref="List{T}"/> of fields to gather
        /// </summary>
        public List<FieldInfo> Fields { get; private set; }
        /// <summary>
        /// The type controlled by this entity pool
        /// </summary>
        /// <remarks>This is retrieved from the canonical Entity instance</remarks>
        public Type EntityType => this.canonical.GetType();

        /// <summary>
        /// Constructs an instance of the EntityPool class
        /// </summary>
        /// <param name="minCount">Gets the minimum size of the EntityPool</param>
        /// <param name="canonical">The canonical Entity instance of the pooled type. This must not be null!</param>
        /// <param name="constructors">The constructors available for creating fallback entity instances</param>
        /// <param name="fields">The fields by which to reset entity instances before reuse</param>
        public EntityPool(int minCount, Entity canonical, ConstructorInfo[] constructors, List<FieldInfo> fields) {
            // The constructors array is checked first, then canonical, then fields, so a call with
            // several null arguments reports the constructors one. None of the three are stored
            // when any of them is null.
            if (constructors == null)
                throw new ArgumentNullException(nameof(constructors));

            // Must be set before the error message below, which reads canonical.GetType() when no
            // suitable constructor exists.
            this.canonical = canonical ?? throw new ArgumentNullException(nameof(canonical));
            // Not range-checked here. Register only treats values above zero as a count to report,
            // so zero and negative both give the plain log line.
            this.MinCount = minCount;
            this.Fields = fields ?? throw new ArgumentNullException(nameof(fields));
            // Picks the first constructor with parameters exactly (int, JVal, Vector2). An empty
            // array, or one with only a parameterless constructor, gives null and the
            // TypeReflectionException below.
            Constructor = GetDefaultEntityConstructor(constructors);
            if (Constructor == null) 
                throw new TypeReflectionException($"Couldn't find suitable constructor for type '{canonical.GetType().FullName}' for {nameof(EntityPool)}");
        }

        /// <summary>
        /// Populate the pool with the default amount of entities
        /// </summary>
        public abstract void Populate();
        /// <summary>
        /// Retrieves the next instance from the pool, and resets it using <paramref name="data"/> and <paramref name="pos"/>
        /// </summary>
        /// <param name="data">The data to reset the instance with</param>
        /// <param name="pos">The new position of the instance</param>
        /// <returns></returns>
        public abstract Entity Get(JVal data, Vector2 pos);
        /// <summary>
        /// Returns an instance of this entity type to the pool
        /// </summary>
        /// <param name="entity">The entity instance to return</param>
        public abstract void Return(Entity entity);
        /// <summary>
        /// Clear the entire pool of all entities
        /// </summary>
        public abstract void Clear();

        #region Pool types generation
        /// <summary>
        /// Format string whose doubled braces become single braces when passed through
        /// string.Format. The {0} slot takes the entry lines to be placed inside the InitPools
        /// body.
        /// </summary>
        private const string poolCodeGenTemplate = @"
using Franca;

namespace RalsaFen.Entities {{
    partial class EntityPool {{
        public static void InitPools() {{
            Entity canonical;
{0}
        }}
    }}
}}
";

        /// <summary>
        /// Each line of InitPools has this shape, with {0} the entity type name and {1} its
        /// MinCount. For example, {0}=Boulder and {1}=16 gives the Boulder line.
        /// </summary>
        private const string poolCodeGenEntryTemplate = "Register(new EntityPool<{0}>({1}, canonical = new {0}(0, JVal.Null, Vector2.Zero), typeof({0}).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));";

        /// <summary>
        /// Registers every listed type in order, and each Register call populates its pool right
        /// away through AddPool. Only a few entries ask for a non-zero minimum count:
        /// RandomVillager 128; Skull and TanukiKunai 32; Boulder, Crane, Fireball, IceProjectile,
        /// Arrow, Snowball and Hornet 16; BadApple, Bootie and SmallLamp 8; Cloud and WallSpear 4.
        /// </summary>
        public static void InitPools() {
			// Reused by every entry below. Each entry assigns it inside the argument list before
			// the fourth argument calls GatherFields on it.
			Entity canonical;
			// C# evaluates arguments left to right, so "canonical = new ArcadeCabFront(...)" runs
			// before canonical.GatherFields(null). The field list therefore comes from the
			// instance created in this same statement, not from the previous entry's instance.
			Register(new EntityPool<ArcadeCabFront>(0, canonical = new ArcadeCabFront(0, JVal.Null, Vector2.Zero), typeof(ArcadeCabFront).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<KaminoSoul>(0, canonical = new KaminoSoul(0, JVal.Null, Vector2.Zero), typeof(KaminoSoul).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<CadetSpawner>(0, canonical = new CadetSpawner(0, JVal.Null, Vector2.Zero), typeof(CadetSpawner).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			// MinCount 16, so Register logs "16 instances created" for Boulder before AddPool
			// calls Populate.
			Register(new EntityPool<Boulder>(16, canonical = new Boulder(0, JVal.Null, Vector2.Zero), typeof(Boulder).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<BadApple>(8, canonical = new BadApple(0, JVal.Null, Vector2.Zero), typeof(BadApple).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpBoot>(0, canonical = new PowerUpBoot(0, JVal.Null, Vector2.Zero), typeof(PowerUpBoot).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpCloud>(0, canonical = new PowerUpCloud(0, JVal.Null, Vector2.Zero), typeof(PowerUpCloud).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpScarf>(0, canonical = new PowerUpScarf(0, JVal.Null, Vector2.Zero), typeof(PowerUpScarf).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Spearman>(0, canonical = new Spearman(0, JVal.Null, Vector2.Zero), typeof(Spearman).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<MoonBeam>(0, canonical = new MoonBeam(0, JVal.Null, Vector2.Zero), typeof(MoonBeam).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<CatMerchant>(0, canonical = new CatMerchant(0, JVal.Null, Vector2.Zero), typeof(CatMerchant).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<ElementalOrb>(0, canonical = new ElementalOrb(0, JVal.Null, Vector2.Zero), typeof(ElementalOrb).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<CarpPath>(0, canonical = new CarpPath(0, JVal.Null, Vector2.Zero), typeof(CarpPath).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<CatWagon>(0, canonical = new CatWagon(0, JVal.Null, Vector2.Zero), typeof(CatWagon).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Erin>(0, canonical = new Erin(0, JVal.Null, Vector2.Zero), typeof(Erin).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<FlyingBeetlePath>(0, canonical = new FlyingBeetlePath(0, JVal.Null, Vector2.Zero), typeof(FlyingBeetlePath).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<GhostPath>(0, canonical = new GhostPath(0, JVal.Null, Vector2.Zero), typeof(GhostPath).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<ArcadeRen>(0, canonical = new ArcadeRen(0, JVal.Null, Vector2.Zero), typeof(ArcadeRen).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Nobunyaga>(0, canonical = new Nobunyaga(0, JVal.Null, Vector2.Zero), typeof(Nobunyaga).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Kojiro>(0, canonical = new Kojiro(0, JVal.Null, Vector2.Zero), typeof(Kojiro).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Kaguya>(0, canonical = new Kaguya(0, JVal.Null, Vector2.Zero), typeof(Kaguya).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Musashi>(0, canonical = new Musashi(0, JVal.Null, Vector2.Zero), typeof(Musashi).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			// Like every entry, this builds its canonical instance with id 0, JVal.Null and
			// Vector2.Zero. The type's (int, JVal, Vector2) constructor must cope with those
			// values while InitPools runs.
			Register(new EntityPool<GenericPlayerActor>(0, canonical = new GenericPlayerActor(0, JVal.Null, Vector2.Zero), typeof(GenericPlayerActor).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<ArenaChest>(0, canonical = new ArenaChest(0, JVal.Null, Vector2.Zero), typeof(ArenaChest).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Benkei>(0, canonical = new Benkei(0, JVal.Null, Vector2.Zero), typeof(Benkei).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Foxling>(0, canonical = new Foxling(0, JVal.Null, Vector2.Zero), typeof(Foxling).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<GhostBlock>(0, canonical = new GhostBlock(0, JVal.Null, Vector2.Zero), typeof(GhostBlock).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpSnorkel>(0, canonical = new PowerUpSnorkel(0, JVal.Null, Vector2.Zero), typeof(PowerUpSnorkel).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpTaiyaki>(0, canonical = new PowerUpTaiyaki(0, JVal.Null, Vector2.Zero), typeof(PowerUpTaiyaki).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpStealth>(0, canonical = new PowerUpStealth(0, JVal.Null, Vector2.Zero), typeof(PowerUpStealth).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpOnigiri>(0, canonical = new PowerUpOnigiri(0, JVal.Null, Vector2.Zero), typeof(PowerUpOnigiri).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PufferfishPath>(0, canonical = new PufferfishPath(0, JVal.Null, Vector2.Zero), typeof(PufferfishPath).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<RandomVillagerSpawner>(0, canonical = new RandomVillagerSpawner(0, JVal.Null, Vector2.Zero), typeof(RandomVillagerSpawner).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<GhostArmor>(0, canonical = new GhostArmor(0, JVal.Null, Vector2.Zero), typeof(GhostArmor).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<CraneSpawner>(0, canonical = new CraneSpawner(0, JVal.Null, Vector2.Zero), typeof(CraneSpawner).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<DummyItem>(0, canonical = new DummyItem(0, JVal.Null, Vector2.Zero), typeof(DummyItem).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Crane>(16, canonical = new Crane(0, JVal.Null, Vector2.Zero), typeof(Crane).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<FlyingNinja>(0, canonical = new FlyingNinja(0, JVal.Null, Vector2.Zero), typeof(FlyingNinja).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			// The largest minimum in the list, so populating this pool creates the most instances
			// at startup.
			Register(new EntityPool<RandomVillager>(128, canonical = new RandomVillager(0, JVal.Null, Vector2.Zero), typeof(RandomVillager).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<WellNinja>(0, canonical = new WellNinja(0, JVal.Null, Vector2.Zero), typeof(WellNinja).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<TreasureChest>(0, canonical = new TreasureChest(0, JVal.Null, Vector2.Zero), typeof(TreasureChest).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<FallingBlock>(0, canonical = new FallingBlock(0, JVal.Null, Vector2.Zero), typeof(FallingBlock).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Button>(0, canonical = new Button(0, JVal.Null, Vector2.Zero), typeof(Button).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<BounceShroom>(0, canonical = new BounceShroom(0, JVal.Null, Vector2.Zero), typeof(BounceShroom).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			// A minimum of 4 instances; nearly every other entry uses 0.
			Register(new EntityPool<Cloud>(4, canonical = new Cloud(0, JVal.Null, Vector2.Zero), typeof(Cloud).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<AirBlock>(0, canonical = new AirBlock(0, JVal.Null, Vector2.Zero), typeof(AirBlock).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpArmor>(0, canonical = new PowerUpArmor(0, JVal.Null, Vector2.Zero), typeof(PowerUpArmor).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<WellWarp>(0, canonical = new WellWarp(0, JVal.Null, Vector2.Zero), typeof(WellWarp).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Fireball>(16, canonical = new Fireball(0, JVal.Null, Vector2.Zero), typeof(Fireball).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Kasha>(0, canonical = new Kasha(0, JVal.Null, Vector2.Zero), typeof(Kasha).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Kappa>(0, canonical = new Kappa(0, JVal.Null, Vector2.Zero), typeof(Kappa).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpFire>(0, canonical = new PowerUpFire(0, JVal.Null, Vector2.Zero), typeof(PowerUpFire).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpAir>(0, canonical = new PowerUpAir(0, JVal.Null, Vector2.Zero), typeof(PowerUpAir).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpWater>(0, canonical = new PowerUpWater(0, JVal.Null, Vector2.Zero), typeof(PowerUpWater).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Pufferfish>(0, canonical = new Pufferfish(0, JVal.Null, Vector2.Zero), typeof(Pufferfish).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<BigPango>(0, canonical = new BigPango(0, JVal.Null, Vector2.Zero), typeof(BigPango).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<StoneLantern>(0, canonical = new StoneLantern(0, JVal.Null, Vector2.Zero), typeof(StoneLantern).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Tengu>(0, canonical = new Tengu(0, JVal.Null, Vector2.Zero), typeof(Tengu).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Carp>(0, canonical = new Carp(0, JVal.Null, Vector2.Zero), typeof(Carp).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Crab>(0, canonical = new Crab(0, JVal.Null, Vector2.Zero), typeof(Crab).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Coin>(0, canonical = new Coin(0, JVal.Null, Vector2.Zero), typeof(Coin).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<MovingPlatform>(0, canonical = new MovingPlatform(0, JVal.Null, Vector2.Zero), typeof(MovingPlatform).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<BigBossBootieKey>(0, canonical = new BigBossBootieKey(0, JVal.Null, Vector2.Zero), typeof(BigBossBootieKey).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<BigBossBootie>(0, canonical = new BigBossBootie(0, JVal.Null, Vector2.Zero), typeof(BigBossBootie).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpSuper>(0, canonical = new PowerUpSuper(0, JVal.Null, Vector2.Zero), typeof(PowerUpSuper).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<WallSpear>(4, canonical = new WallSpear(0, JVal.Null, Vector2.Zero), typeof(WallSpear).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Villager>(0, canonical = new Villager(0, JVal.Null, Vector2.Zero), typeof(Villager).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Oni>(0, canonical = new Oni(0, JVal.Null, Vector2.Zero), typeof(Oni).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpIce>(0, canonical = new PowerUpIce(0, JVal.Null, Vector2.Zero), typeof(PowerUpIce).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpPelteno>(0, canonical = new PowerUpPelteno(0, JVal.Null, Vector2.Zero), typeof(PowerUpPelteno).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<PowerUpEarth>(0, canonical = new PowerUpEarth(0, JVal.Null, Vector2.Zero), typeof(PowerUpEarth).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<FoxlingBarrelRider>(0, canonical = new FoxlingBarrelRider(0, JVal.Null, Vector2.Zero), typeof(FoxlingBarrelRider).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<BoomBarrel>(0, canonical = new BoomBarrel(0, JVal.Null, Vector2.Zero), typeof(BoomBarrel).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<IceProjectile>(16, canonical = new IceProjectile(0, JVal.Null, Vector2.Zero), typeof(IceProjectile).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<BangBlock>(0, canonical = new BangBlock(0, JVal.Null, Vector2.Zero), typeof(BangBlock).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Archer>(0, canonical = new Archer(0, JVal.Null, Vector2.Zero), typeof(Archer).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			// One of two entries with a minimum of 32; the other is TanukiKunai.
			Register(new EntityPool<Skull>(32, canonical = new Skull(0, JVal.Null, Vector2.Zero), typeof(Skull).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Arrow>(16, canonical = new Arrow(0, JVal.Null, Vector2.Zero), typeof(Arrow).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Snowball>(16, canonical = new Snowball(0, JVal.Null, Vector2.Zero), typeof(Snowball).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<SnowMonkey>(0, canonical = new SnowMonkey(0, JVal.Null, Vector2.Zero), typeof(SnowMonkey).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<TanukiKunai>(32, canonical = new TanukiKunai(0, JVal.Null, Vector2.Zero), typeof(TanukiKunai).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Akko>(0, canonical = new Akko(0, JVal.Null, Vector2.Zero), typeof(Akko).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Kiri>(0, canonical = new Kiri(0, JVal.Null, Vector2.Zero), typeof(Kiri).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<ToriBg>(0, canonical = new ToriBg(0, JVal.Null, Vector2.Zero), typeof(ToriBg).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<ToriFg>(0, canonical = new ToriFg(0, JVal.Null, Vector2.Zero), typeof(ToriFg).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Tanuki>(0, canonical = new Tanuki(0, JVal.Null, Vector2.Zero), typeof(Tanuki).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Porcupine>(0, canonical = new Porcupine(0, JVal.Null, Vector2.Zero), typeof(Porcupine).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Ghost>(0, canonical = new Ghost(0, JVal.Null, Vector2.Zero), typeof(Ghost).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Hornet>(16, canonical = new Hornet(0, JVal.Null, Vector2.Zero), typeof(Hornet).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<BootKarakasa>(0, canonical = new BootKarakasa(0, JVal.Null, Vector2.Zero), typeof(BootKarakasa).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Door>(0, canonical = new Door(0, JVal.Null, Vector2.Zero), typeof(Door).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Lantern>(0, canonical = new Lantern(0, JVal.Null, Vector2.Zero), typeof(Lantern).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Karakasa>(0, canonical = new Karakasa(0, JVal.Null, Vector2.Zero), typeof(Karakasa).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Light>(0, canonical = new Light(0, JVal.Null, Vector2.Zero), typeof(Light).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Beetle>(0, canonical = new Beetle(0, JVal.Null, Vector2.Zero), typeof(Beetle).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Skeleton>(0, canonical = new Skeleton(0, JVal.Null, Vector2.Zero), typeof(Skeleton).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Pango>(0, canonical = new Pango(0, JVal.Null, Vector2.Zero), typeof(Pango).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<FlyingBeetle>(0, canonical = new FlyingBeetle(0, JVal.Null, Vector2.Zero), typeof(FlyingBeetle).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Bootie>(8, canonical = new Bootie(0, JVal.Null, Vector2.Zero), typeof(Bootie).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<SmallLamp>(8, canonical = new SmallLamp(0, JVal.Null, Vector2.Zero), typeof(SmallLamp).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<HornetNest>(0, canonical = new HornetNest(0, JVal.Null, Vector2.Zero), typeof(HornetNest).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			Register(new EntityPool<Yuzu>(0, canonical = new Yuzu(0, JVal.Null, Vector2.Zero), typeof(Yuzu).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
			// The last registration. A type missing from this list is only pooled later, through
			// GetPool's reflection path, and only when Core.CanReflect is true.
			Register(new EntityPool<Rokurokubi>(0, canonical = new Rokurokubi(0, JVal.Null, Vector2.Zero), typeof(Rokurokubi).GetConstructors(Entity.PubPrivInst), canonical.GatherFields(null)));
		}
        #endregion

        /// <summary>
        /// Registers <paramref name="pool"/> into EntityPool system
        /// </summary>
        /// <param name="pool">The EntityPool instance to register</param>
        public static void Register(EntityPool pool) {
            // Only changes the log text. With Boulder (MinCount 16) it prints "... 16 instances
            // created"; with a MinCount of 0 it prints just the type name. The message is written
            // before AddPool runs Populate.
            if (pool.MinCount > 0)
            {
				Console.WriteLine($"Creating entity pool for type {pool.EntityType.FullName}... {pool.MinCount} instances created");
			}
            else
            {
                Console.WriteLine($"Creating entity pool for type {pool.EntityType.FullName}");
            }

            // The key is the canonical instance's runtime type. In every InitPools entry this is
            // the same type as the pool's generic argument.
            AddPool(pool.EntityType, pool);
        }
        /// <summary>
        /// Checks all <see cref="Entity"/> types and warns about those lacking an entity pool constructor
        /// </summary>
        public static void CheckPools() {
            // Without reflection support nothing is scanned, and DetectedPooledEntityTypes stays
            // as it was.
            if (Core.CanReflect) {
                // Only types defined in the assembly running this code are checked. Entity types
                // defined in other assemblies are not visited.
                Assembly assembly = Assembly.GetExecutingAssembly();

                foreach (var type in assembly.DefinedTypes) {
                    // IsAssignableFrom also accepts Entity itself, so Entity counts too unless it
                    // is abstract. Abstract subclasses are skipped because they cannot be
                    // instantiated.
                    if (typeof(Entity).IsAssignableFrom(type) && !type.IsAbstract) {

                        // Uses the same Entity.PubPrivInst binding flags and the same signature
                        // rule as pool construction. A type flagged here would fail with an
                        // exception if GetPool tried to build a pool for it.
                        if (GetDefaultEntityConstructor(type.GetConstructors(Entity.PubPrivInst)) == null)
                            Console.WriteLine($"Warning! Entity of type {type.FullName} does not have an appropriate entity pool constructor!");

                        // Runs after the check whether or not the warning was printed.
                        DetectedPooledEntityTypes.Add(type);
                    }
                }
            }
        }
        /// <summary>
        /// Adds an entity pool
        /// </summary>
        /// <param name="type">The type of entity that the pool is responsible for</param>
        /// <param name="pool">The pool instance for the type</param>
        public static void AddPool(Type type, EntityPool pool) {
            // Rejected before touching the dictionary. A null type would instead fail inside
            // Dictionary, which throws ArgumentNullException for a null key.
            if (pool == null)
                throw new ArgumentNullException(nameof(pool));

            // The message prints the pool's own class, such as EntityPool<Boulder>, not the key.
            // The existing pool is then replaced without being cleared first.
            if (pools.ContainsKey(type))
                Console.WriteLine($"{nameof(EntityPool)} of type '{pool.GetType()}' already exists, overwriting");

            // The pool is stored before it is populated. Anything Populate does that looks the
            // type up through GetPool will find this pool rather than building another.
            pools[type] = pool;
            // Runs on every add, including an overwrite, so replacing a pool populates the new one
            // as well.
            pool.Populate();
        }
        /// <summary>
        /// Gets an entity pool by type
        /// </summary>
        /// <param name="type">The type of entity pool</param>
        /// <returns></returns>
        private static EntityPool GetPool(Type type) {
            EntityPool pool;

            // Fast path: a registered pool is returned directly. Everything inside this block
            // builds a pool for a type seen for the first time.
            if (!pools.TryGetValue(type, out pool)) {
                // When reflection is off, InitPools or Register are the only ways to get a pool.
                // An unregistered type fails here instead of being created.
                if (!Core.CanReflect)
                    throw new Exception($"Missing {nameof(EntityPool)} registration for type '{type.FullName}'");

                // Closes the generic pool class over the requested type. For example, Boulder
                // gives EntityPool<Boulder>.
                Type poolGenType = typeof(EntityPool<>).MakeGenericType(type);
                ConstructorInfo poolConstructor = null;
                ConstructorInfo[] entityConstructors;
                Entity canonical;

                // Looks for a public instance constructor with exactly (int, Entity,
                // ConstructorInfo[], List<FieldInfo>), the same shape as the base constructor. The
                // first match wins.
                foreach (ConstructorInfo constructor in poolGenType.GetConstructors(BindingFlags.Instance | BindingFlags.Public)) {
                    var parameters = constructor.GetParameters();
                    if (parameters.Length == 4 
                        && parameters[0].ParameterType == typeof(int) 
                        && parameters[1].ParameterType == typeof(Entity) 
                        && parameters[2].ParameterType == typeof(ConstructorInfo[])
                        && parameters[3].ParameterType == typeof(List<FieldInfo>)) {
                        poolConstructor = constructor;
                        break;
                    }
                }

                if (poolConstructor == null)
                    throw new Exception($"No appropriate constructor found for {nameof(EntityPool)} of type '{type.FullName}'");

                // The same binding flags as InitPools, so both paths choose the entity constructor
                // from the same candidates.
                entityConstructors = type.GetConstructors(Entity.PubPrivInst);

                // Checked here, before the pool constructor runs, so that a missing (int, JVal,
                // Vector2) constructor gives this message. The base constructor would otherwise
                // throw TypeReflectionException.
                ConstructorInfo ctor = GetDefaultEntityConstructor(entityConstructors);
                if (ctor == null)
                    throw new Exception($"No appropriate constructor found for {nameof(Entity)} of type '{type.FullName}' in {nameof(EntityPool)}.{nameof(GetPool)}");

                // Builds the canonical instance with the same arguments InitPools uses (0,
                // JVal.Null, Vector2.Zero). "as Entity" turns a wrong result into null rather than
                // an InvalidCastException, which the next check reports.
                canonical = ctor.Invoke(new object[] { 0, JVal.Null, Vector2.Zero }) as Entity;
                if (canonical == null)
                    throw new Exception($"Constructor for {nameof(Entity)} of type '{type.FullName}' in {nameof(EntityPool)}.{nameof(GetPool)} did not return a valid {nameof(Entity)} instance");

                // Lazily created pools always get a minimum count of 0. Only registration through
                // InitPools or Register can ask for a larger pre-filled pool.
                pool = (EntityPool)poolConstructor.Invoke(new object[] { 0, canonical, entityConstructors, canonical.GatherFields(null) });
                // Goes through AddPool, so the new pool is cached for later calls and populated
                // before it is returned.
                AddPool(type, pool);
            }

            // Either the cached pool or the one just built; the method never returns null.
            return pool;
        }
        /// <summary>
        /// Gets an instance of <typeparamref name="T"/> and resets it using <paramref name="data"/> and <paramref name="pos"/>
        /// </summary>
        /// <typeparam name="T">The entity type to use</typeparam>
        /// <param name="data">The data to reset the instance with</param>
        /// <param name="pos">The new position of the instance</param>
        /// <returns></returns>
        public static T Get<T>(JVal data, Vector2 pos) where T : Entity {
            // The typed wrapper passes typeof(T) and casts the result. The base-class check below
            // always passes for T, because of the Entity constraint.
            return (T)Get(typeof(T), data, pos);
        }
        /// <summary>
        /// Gets an instance of <paramref name="type"/> and resets it using <paramref name="data"/> and <paramref name="pos"/>
        /// </summary>
        /// <param name="type">The entity type to use</param>
        /// <param name="data">The data to reset the instance with</param>
        /// <param name="pos">The new position of the instance</param>
        /// <returns></returns>
        public static Entity Get(Type type, JVal data, Vector2 pos) {
            // Rejects non-Entity types before any pool is looked up or built. This keeps GetPool
            // from making an EntityPool<> over an unrelated type.
            if (!typeof(Entity).IsAssignableFrom(type))
                throw new InvalidCastException($"Non {nameof(Entity)} type '{type.FullName}' in {nameof(EntityPool)}.Get");

            // May build and populate a pool on first use of a type, so the first Get for an
            // unregistered type costs more than later ones.
            return GetPool(type).Get(data, pos);
        }
        /// <summary>
        /// Returns an instance of <paramref name="type"/> to the pool
        /// </summary>
        /// <param name="type">The entity type to use</param>
        /// <param name="entity">The entity instance to return</param>
        public static void Return(Type type, Entity entity) {
            // The type is not checked against Entity or against entity.GetType(). The instance
            // goes to whichever pool the given type selects, and an unknown type goes through
            // GetPool's lazy creation first.
            GetPool(type).Return(entity);
        }
        /// <summary>
        /// Clear all pools in the system
        /// </summary>
        public static void ClearAll() {
            // Empties each pool but leaves every registration in the dictionary. Later Get calls
            // reuse the same pool objects rather than rebuilding them.
            foreach (EntityPool pool in pools.Values) {
                pool.Clear();           
            }
        }

        /// <summary>
        /// Gets the default entity constructor
        /// </summary>
        /// <param name="constructors"></param>
        /// <returns></returns>
        private static ConstructorInfo GetDefaultEntityConstructor(ConstructorInfo[] constructors) {
            // Returns the first match in array order, so when several constructors match, the
            // order of the given array decides.
            foreach (ConstructorInfo constructor in constructors) {
                var parameters = constructor.GetParameters();
                // Parameter types must match exactly. A constructor taking, for example, (long,
                // JVal, Vector2) or a base type of JVal does not count.
                if (parameters.Length == 3 
                    && parameters[0].ParameterType == typeof(int)
                    && parameters[1].ParameterType == typeof(JVal)
                    && parameters[2].ParameterType == typeof(Vector2)) {
                    return constructor;
                }
            }

            // No match, including an empty array. Callers turn this into a warning (CheckPools) or
            // an exception (the constructor and GetPool).
            return null;
        }
    }
}
