/*
 * Holds everything saved for one player: vehicle, player state, switch blocks, inventory,
 * overworld states, current overworld name, second-chance type and super state. It writes and
 * reads all of this as one save object. Load can skip the secondary parts and refresh only the
 * vehicle, state, second chance and super data. CurrentOverworld finds the active overworld
 * through a chain of fallbacks.
 */
using Franca;
using System;
using RalsaFen.Entities;
using System.Collections.Generic;
using System.Text;


namespace RalsaFen
{
    public class PlayerGameState:ISavable,ILoadable<PlayerGameState>
    {
        const string defaultOverworldName="introworld";

        public PlayerGameState(PlayerType player)
        {
            this.Player=player;
            this.OverworldStates=new OverworldStateCollection(this.Player);
            this.Inventory=new InventoryState();
            // Switch block names compare case-insensitively; Load rebuilds the set with the same
            // comparer.
            this.SwitchBlocks=new HashSet<string>(StringHelper.CaseInsensitiveComparer);
            this.Super=new SuperState();

            EnsureDefaultSuperCachedState();
        }
        public PlayerGameState(PlayerType player,OverworldState firstOverworld,PlayerState defaultPlayerState)
            : this(player)
        {
            // The first overworld is stored under "introworld", the same name CurrentOverworld
            // falls back to.
            OverworldStates[defaultOverworldName]=firstOverworld;
            State=defaultPlayerState;
        }
        private void EnsureDefaultSuperCachedState()
        {
            // If the cached super state still equals YuzuDefault and GameState.DefaultPlayerStates
            // has an entry for this player, that entry replaces it; this runs after construction
            // and after every load.
            if(Super.CachedState==PlayerState.YuzuDefault&&GameState.DefaultPlayerStates.TryGetValue(Player,out var def))
                Super.CachedState=def;

        }
        public void Save(BinJsonWriter writer)
        {
            using(writer.OpenObject())
            {
                this.Vehicle.Save(writer,nameof(Vehicle));
                writer.Write(nameof(SwitchBlocks),SwitchBlocks);

                writer.Write(nameof(State),State.ToStringCached((int)State));

                Inventory.Save(writer,nameof(Inventory));
                OverworldStates.Save(writer,nameof(OverworldStates));

                // The saved name falls back from the explicit name to the last added name, then
                // the first added name, then "introworld", so a name is always written.
                writer.Write(nameof(OverworldName),OverworldName??OverworldStates.LastOverworldName??OverworldStates.FirstOverworldName??defaultOverworldName);
                writer.Write(nameof(SecondChance),SecondChance.ToStringCached((int)SecondChance));

                Super.SaveNullable(writer,nameof(Super));
            }
        }
        public PlayerGameState Load(JVal json)
            => Load(json,false);
        public PlayerGameState Load(JVal json,bool skipSecondaryState)
        {
            if(!json.IsObject)
                throw new SaveCorruptionException("PlayerGameState must be an object");

            this.Vehicle=Vehicle.Load(json["Vehicle"]);
            this.State=json.GetEnum<PlayerState>(nameof(State),PlayerState.YuzuDefault,true);

            // When skipped, the switch blocks, inventory, overworld states and OverworldName
            // already in memory are kept as they are.
            if(!skipSecondaryState)
            {
                this.SwitchBlocks=new HashSet<string>(json.GetStrings(nameof(SwitchBlocks),false,false),StringHelper.CaseInsensitiveComparer);
                this.Inventory=Inventory.Load(json[nameof(Inventory)]);
                this.OverworldStates=OverworldStates.Load(json[nameof(OverworldStates)]);

                this.OverworldName=json.GetString(nameof(OverworldName),OverworldStates.LastOverworldName??OverworldStates.FirstOverworldName??defaultOverworldName);
            }

            this.SecondChance=json.GetEnum(nameof(SecondChance),SecondChanceType.None,true);
            // An existing SuperState is reused, or a new one is created, before reading.
            this.Super=(this.Super??new SuperState()).Load(json[nameof(Super)]);

            EnsureDefaultSuperCachedState();
            return this;
        }
        public void SetToDefault(Player player)
        {
            // The super state ends first and restores the player's state, then the player, if one
            // is given, is reset; inventory and overworld states are left alone.
            Super.End(SuperState.EndType.RestorePlayerState,true);
            player?.ChangeStateDefault(true);

            Vehicle=default(VehicleState);
            SecondChance=SecondChanceType.None;
        }

        public PlayerType Player { get; set; }
        public SecondChanceType SecondChance { get; set; }
        public string OverworldName { get; set; }
        public VehicleState Vehicle { get; set; }
        public HashSet<string> SwitchBlocks { get; private set; }
        public PlayerState State { get; set; }
        public SuperState Super { get; private set; }

        public OverworldStateCollection OverworldStates { get; private set; }
        public InventoryState Inventory { get; private set; }
        public OverworldState CurrentOverworld
        {
            get
            {
                // Example: an OverworldName of "world3" with no such entry tries "introworld",
                // then GetFallback, and gives null only when the collection is empty.
                var name=OverworldName;
                if(OverworldName.IsNullOrEmpty())
                    name=defaultOverworldName;

                var state=OverworldStates[name];
                if(state==null)
                {
                    state=OverworldStates[defaultOverworldName];
                    if(state==null)
                        state=OverworldStates.GetFallback();
                }
                return state;
            }
        }
    }
}
