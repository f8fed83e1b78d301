/*
 * Defines one scene per overworld that moves the player into that world when the scene finishes or
 * is suppressed. Each subclass supplies the world's name, index, map asset and an optional
 * switch-block type. The base class adds the switch type, clears the current overworld, then
 * reuses or builds the target world's state and transfers the player there. Most world subclasses
 * also set an arcade-game unlock flag in OnFinish after the move. The portal realm variant instead
 * marks a level cleared and sets a flag chosen by the index it was built with.
 */
using RalsaFen.Dialogue;
using RalsaFen.Sprites;
using System;
using System.Collections.Generic;

namespace RalsaFen.Scenes
{
    public abstract class AdvanceToWorld : Scene
    {
        /// <summary>
        /// Warp scenes keyed by their NextWorldName, so "earthworld" maps to an AdvanceToWorld2.
        /// Each entry creates one instance only to read the key and a second one as the value. Keys
        /// must be distinct, because a repeated name would make the initializer throw when the
        /// class is first used. The portal realm entry uses the default clearIndex of -1, so
        /// warping through it clears no level.
        /// </summary>
        public static readonly Dictionary<string, AdvanceToWorld> Warps = new Dictionary<string, AdvanceToWorld>()
        {
            { new AdvanceToPortalRealm().NextWorldName, new AdvanceToPortalRealm() },
            { new AdvanceToWorld2().NextWorldName, new AdvanceToWorld2() },
            { new AdvanceToWorld3().NextWorldName, new AdvanceToWorld3() },
            { new AdvanceToWorld4().NextWorldName, new AdvanceToWorld4() },
            { new AdvanceToWorld5().NextWorldName, new AdvanceToWorld5() },
            { new AdvanceToWorld6().NextWorldName, new AdvanceToWorld6() },
            { new AdvanceToBonusRealm().NextWorldName, new AdvanceToBonusRealm() },
        };

        /// <summary>
        /// Key into GameState.OverworldStates and the name passed to AdvanceToWorld.
        /// </summary>
        public abstract string NextWorldName { get; }

        /// <summary>
        /// Passed only to a newly built OverworldState; it has no effect when the world's state
        /// already exists.
        /// </summary>
        public abstract int WorldIndex { get; }

        /// <summary>
        /// The map is loaded and instanced for the player only when the world has no state yet.
        /// </summary>
        public abstract AssetType MapAsset { get; }

        /// <summary>
        /// Added to GameState.SwitchBlocks on every advance into this world; null adds nothing.
        /// </summary>
        public abstract string SwitchUnlockType { get; }

        /// <summary>
        /// Applied only to newly created world states through the object initializer. It is null by
        /// default and "1" for the portal realm.
        /// </summary>
        public virtual string CustomWorldIndex => null;

        /// <summary>
        /// There are no script steps; the scene acts only through its finish and suppress handlers.
        /// </summary>
        public override IEnumerable<ISceneAction> Script()
        {
            yield break;
        }

        protected virtual void AdvanceToNextWorld()
        {
            if (SwitchUnlockType != null)
            { Core.GameState.SwitchBlocks.Add(SwitchUnlockType); }

            Core.GameState.CurrentOverworld.ClearCurrent();

            var plr = Core.GetActivePlayer();
            // An existing state for NextWorldName is reused as is, so a revisited world keeps its
            // earlier state. Only when the lookup gives null is a new state built from MapAsset
            // for the active player, with WorldIndex and CustomWorldIndex set.
            var world = Core.GameState.OverworldStates[NextWorldName] ?? new OverworldState(plr, Assets.Get<RalsaFen.Maps.Map>(MapAsset).MakeInstance(plr), WorldIndex)
            {
                CustomWorldIndex = CustomWorldIndex
            };

            this.AdvanceToWorld(NextWorldName, world);
        }

        /// <summary>
        /// Suppression runs only the move. It skips EnterOverworld and the unlock flags that
        /// subclasses add in OnFinish.
        /// </summary>
        public override void OnSuppressed(Maps.MapInstance map = null)
        {
            AdvanceToNextWorld();
        }

        /// <summary>
        /// Calls OnFinish directly instead of going through the base Scene.Finish.
        /// </summary>
        public override void Finish()
        {
            OnFinish();
        }

        protected override void OnFinish()
        {
            // AdvanceToNextWorld updates the game state first, and EnterOverworld then runs with
            // the target world already switched in.
            AdvanceToNextWorld();
            Core.Container.EnterOverworld(null, false, true);
        }

        /// <summary>
        /// These values hold for every subclass below, since none overrides them.
        /// </summary>
        public override bool IsEmpty => true;


        public override bool CanSuppress => false;
    }

    public class AdvanceToPortalRealm : AdvanceToWorld
    {
        public const int EarthIndex = 100;
        public const int WaterIndex = 101;
        public const int IceIndex = 102;
        public const int AirIndex = 103;
        public const int FireIndex = 104;

        public const int BonusIndex = 99;

        /// <summary>
        /// Level index cleared in the portal realm on arrival. The default of -1, or any negative
        /// value, skips both the clearing and the flag.
        /// </summary>
        private int clearIndex;

        public AdvanceToPortalRealm(int clearIndex = -1)
        {
            this.clearIndex = clearIndex;
        }

        protected override void AdvanceToNextWorld()
        {
            base.AdvanceToNextWorld();

            // Re-fetches the portal realm state after the base move; the null check covers a
            // lookup that yields nothing.
            var world = Core.GameState.OverworldStates[NextWorldName];

            if (world != null && clearIndex >= 0)
            {
                world.ClearLevel(clearIndex);

                // Index 100 unlocks Kappa Quest, 101 Barkanoid, 102 Tengu Thump and 103 Magma
                // Marathon. Every other non-negative index, including 104 and 99, takes the
                // default branch and unlocks Beetle Dash.
                switch (clearIndex)
                {
                    case EarthIndex:
                        if (Core.GameState != null && Core.GameState.Flags != null)
                        {
                            Core.GameState.Flags.Add("KappaQuestUnlocked");
                        }
                        break;
                    case WaterIndex:
                        if (Core.GameState != null && Core.GameState.Flags != null)
                        {
                            Core.GameState.Flags.Add("BarkanoidUnlocked");
                        }
                        break;
                    case IceIndex:
                        if (Core.GameState != null && Core.GameState.Flags != null)
                        {
                            Core.GameState.Flags.Add("TenguThumpUnlocked");
                        }
                        break;
                    case AirIndex:
                        if (Core.GameState != null && Core.GameState.Flags != null)
                        {
                            Core.GameState.Flags.Add("MagmaMarathonUnlocked");
                        }
                        break;
                    default:
                        if (Core.GameState != null && Core.GameState.Flags != null)
                        {
                            Core.GameState.Flags.Add("BeetleDashUnlocked");
                        }
                        break;
                }
            }
        }

        public override string NextWorldName => "portalrealm";

        /// <summary>
        /// The portal realm uses BonusIndex, 99, as its world index.
        /// </summary>
        public override int WorldIndex => BonusIndex;

        public override AssetType MapAsset => AssetType.OverworldPortalRealm;


        public override string SwitchUnlockType => null;

        public override string CustomWorldIndex => "1";

    }

    public class AdvanceToWorld1 : AdvanceToWorld
    {
        /// <summary>
        /// The intro world has no switch type and no unlock flag on finish.
        /// </summary>
        public override string NextWorldName => "introworld";

        public override int WorldIndex => 1;

        public override AssetType MapAsset => AssetType.OverworldIntro;


        public override string SwitchUnlockType => null;
    }

    public class AdvanceToWorld2 : AdvanceToWorld
    {
        public override string NextWorldName => "earthworld";

        public override int WorldIndex => 2;

        public override AssetType MapAsset => AssetType.OverworldEarth;

        public override string SwitchUnlockType => null;

        protected override void OnFinish()
        {
            // base.OnFinish moves the player and enters the overworld first; the flag is added
            // only afterwards, and only on this finish path.
            base.OnFinish();

            // Unlock the Beetle Dash 
            if (Core.GameState != null)
            {
                Core.GameState.Flags.Add("BeetleDashUnlocked");
            }
        }
    }

    public class AdvanceToWorld3 : AdvanceToWorld
    {
        public override string NextWorldName => "waterworld";

        public override int WorldIndex => 3;

        public override AssetType MapAsset => AssetType.OverworldWater;

        /// <summary>
        /// Entering world 3 adds "earth" to the switch blocks; worlds 4, 5 and 6 add "water", "ice"
        /// and "air" in turn.
        /// </summary>
        public override string SwitchUnlockType => "earth";

        protected override void OnFinish()
        {
            base.OnFinish();

            // Unlock Kappa Quest
            if (Core.GameState != null)
            {
                Core.GameState.Flags.Add("KappaQuestUnlocked");
            }
        }
    }

    public class AdvanceToWorld4 : AdvanceToWorld
    {
        public override string NextWorldName => "iceworld";

        public override int WorldIndex => 4;

        public override AssetType MapAsset => AssetType.OverworldIce;

        public override string SwitchUnlockType => "water";

        protected override void OnFinish()
        {
            base.OnFinish();

            // Unlock Barkanoid
            if (Core.GameState != null)
            {
                Core.GameState.Flags.Add("BarkanoidUnlocked");
            }
        }
    }

    public class AdvanceToWorld5 : AdvanceToWorld
    {
        public override string NextWorldName => "airworld";

        public override int WorldIndex => 5;

        public override AssetType MapAsset => AssetType.OverworldAir;

        public override string SwitchUnlockType => "ice";

        protected override void OnFinish()
        {
            base.OnFinish();

            // Unlock Tengu Thump
            if (Core.GameState != null)
            {
                Core.GameState.Flags.Add("TenguThumpUnlocked");
            }
        }
    }

    public class AdvanceToWorld6 : AdvanceToWorld
    {
        public override string NextWorldName => "fireworld";

        public override int WorldIndex => 6;

        public override AssetType MapAsset => AssetType.OverworldFire;

        public override string SwitchUnlockType => "air";

        protected override void OnFinish()
        {
            base.OnFinish();

            // Unlock Magma Marathon
            if (Core.GameState != null)
            {
                Core.GameState.Flags.Add("MagmaMarathonUnlocked");
            }
        }
    }

    public class AdvanceToBonusRealm : AdvanceToWorld
    {
        public const string AvailableFlag = "bonus realm now available";
        public const string EffectDoneFlag = "bonus realm effect done";

        public override string NextWorldName => "bonusrealm";

        public override int WorldIndex => 7;

        public override AssetType MapAsset => AssetType.OverworldBonus;

        /// <summary>
        /// Shares the "air" switch type with AdvanceToWorld6, so advancing to either world adds it.
        /// </summary>
        public override string SwitchUnlockType => "air";
    }
}
