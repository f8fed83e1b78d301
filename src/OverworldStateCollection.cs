/*
 * Holds one player's overworld states by name and records two names: the first one ever added and
 * the most recently added new one. It saves as a single object with one entry per name, and Load
 * clears and refills this same instance.
 */
using Franca;
using RalsaFen;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RalsaFen
{
    public class OverworldStateCollection : ISavable,ILoadable<OverworldStateCollection>
    {
        Dictionary<string,OverworldState> states;
        PlayerType player;

        public OverworldStateCollection(PlayerType player)
        {
            this.player=player;
            this.states=new Dictionary<string, OverworldState>();
        }

        public void Add(string name,OverworldState state)
        {
            if(states.ContainsKey(name))
                Console.WriteLine($"Warning! Overwriting overworld state for name '{name}'");

            // Goes through the indexer so the first and last names are updated; an existing name
            // is still overwritten after the warning.
            this[name]=state;
        }
        public bool HasWorld(int index)
        {
            foreach(var s in states.Values)
                if(s.WorldIndex==index)
                    return true;

            return false;
        }
        public OverworldState GetFallback()
        {
            // The last value the dictionary enumerates, or null when the collection is empty.
            return states.Values.LastOrDefault();
        }

        public void Save(BinJsonWriter writer)
        {
            using(writer.OpenObject())
            {
                foreach(var kv in states)
                    kv.Value.Save(writer,kv.Key);
            }
        }

        public OverworldStateCollection Load(JVal json)
        {
            if(!json.IsObject)
                throw new SaveCorruptionException($"OverworldStateCollection must be an object");

            states=states??new Dictionary<string, OverworldState>();
            states.Clear();

            foreach(var p in json.Pairs)
            {
                var name=p.Key;
                // Each entry is built for this collection's player.
                var state=new OverworldState(player).Load(p.Value);
                this[name]=state;
            }

            return this;
        }

        public OverworldState this[string name]
        {
            get
            {
                // A missing name gives null rather than throwing.
                if(!states.TryGetValue(name,out var state))
                    return null;

                return state;
            }
            set
            {
                // Only a name not yet present moves LastOverworldName: setting "a", then "b", then
                // "a" again leaves first "a" and last "b".
                if(!states.ContainsKey(name)){
                    if(FirstOverworldName==null)
                        FirstOverworldName=name;

                    LastOverworldName=name;
                }
                states[name]=value;
                
            }
        }
        public string FirstOverworldName { get; private set; }
        public string LastOverworldName { get; private set; }
    }
}
