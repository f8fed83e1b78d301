using System;
using System.Collections.Generic;

namespace RalsaFen.Maps
{
    /// <summary>
    /// Represents the state of an optional arena combat challenge
    /// </summary>
    public class ArenaState
    {
        private MapInstance map;
        private TimeSpan lastChecked;
        private List<Entities.Entity> instantFinishEntities;
        
        /// <summary>
        /// Gets if arena mode is started
        /// </summary>
        public bool Started { get; private set; }
        
        /// <summary>
        /// Gets if this arena was completed and the reward activated
        /// </summary>
        public bool RewardActivated { get; private set; }
        
        /// <summary>
        /// Gets if this map is actually an arena or not
        /// </summary>
        public bool IsArena
        {
            // An arena is a property of the parent map definition, so a missing map or parent
            // counts as "not an arena" rather than throwing.
            get { return this.map != null && this.map.Parent != null && this.map.Parent.Arena; }
        }

        /// <summary>
        /// Gets or sets if the door prize was chosen, used when <see cref="RalsaFen.Entities.ArenaChest.DoorGame"/> is true for the reward chest
        /// </summary>
        public bool DoorPrizeChosen { get; set; }

        /// <summary>
        /// Creates a new arena state for the provided map
        /// </summary>
        /// <param name="map"></param>
        public ArenaState(MapInstance map)
        {
            this.map = map;
        }
        
        /// <summary>
        /// Starts the arena gamemode
        /// </summary>
        public void Start()
        {
            // Already started
            if (this.Started)
            {
                return;
            }
            
            // Set before the scan so a repeated call returns early and never adds the same
            // entities to the list twice.
            this.Started = true;

            // Preprocess for entities that will trigger an arena finish immediately
            foreach (var entity in this.map.Entities)
            {
                // The list stays null when no such entity exists, and IsBeaten checks for null
                // before walking it.
                if (entity.AlwaysFinishArena)
                {
                    if (this.instantFinishEntities == null)
                    {
                        this.instantFinishEntities = new List<Entities.Entity>();
                    }
                    
                    this.instantFinishEntities.Add(entity);
                }
            }
        }

        /// <summary>
        /// Gets the arena reward chest in the map if there is one
        /// </summary>
        /// <returns></returns>
        public Entities.ArenaChest GetRewardChest()
        {
            Entities.ArenaChest rewardChest = null;
                
            // Look for a hidden arena chest
            if (this.map != null && this.map.Entities != null)
            {
                foreach (var entity in this.map.Entities)
                {
                    // Only a hidden chest counts as the reward; once revealed it is no longer
                    // returned, which lets a door-game chest be told apart before and after
                    // reveal.
                    if (entity is Entities.ArenaChest checkChest && !checkChest.Visible)
                    {
                        rewardChest = checkChest;
                        break;
                    }
                }
            }
            
            return rewardChest;
        }
        
        /// <summary>
        /// If the arena has finished then reveal its reward and start any arena end scene
        /// </summary>
        public void TryBeat()
        {
            // Not started or already beaten
            if (!this.Started || this.RewardActivated)
            {
                return;
            }
            
            // Is it beat?
            if (this.IsBeaten())
            {
                // Unlock achievements for beaten arenas
                if (!Achievement.HitThisLevel && Achievement.FlawlessVictory.TryGetValue(map.Parent.MapName, out var flawlessStatusID))
                {
                    // Flawless achievements apply only when the player took no hit this level and
                    // the map name has an entry in the table.
                    Core.Achievements.Unlock(Achievement.GetAchievement(flawlessStatusID));
                }
                if (Franca.StringHelper.CaseInsensitiveComparer.Equals(map.Parent.MapName, "erin-fire"))
                {
                    Core.Achievements.Unlock(Achievement.GetAchievement("THE_HARD_GOODBYE"));
                }
                
                // Look for a hidden arena chest
                var rewardChest = this.GetRewardChest();
                // With no chest, the completion is saved and the player is sent straight to the
                // overworld, since no reward can be revealed.
                if (rewardChest == null)
                {
                    // Missing arena chest, should have one by now!
                    Console.WriteLine("Warning! Missing arena chest in map '" + (map?.Parent?.MapName ?? "unknown map") + "'");
                    
                    // Save arena complete state
                    Core.GameState.CurrentOverworld.ClearCurrent();
                  
                    // Enter the overworld
                    Core.Container.EnterOverworld(map, true);
                }
                else
                {
                    // Reveal reward chest
                    rewardChest.Reveal();
                }

                // Are they trying to start an arena end cutscene?
                var endscene = map?.Parent?.ArenaEndScene;
                // A null or unknown end-scene name yields no scene, and then nothing is started.
                var scene = Scenes.Scene.FromName(endscene);
                Scenes.Scene.PrepScene(ref scene, endscene);
                if (scene != null && Core.CurrentMode is Game ingame) ingame.StartScene(scene);
                // Set even when no chest or scene exists, so the finish logic runs only once per
                // arena.
                this.RewardActivated = true;
            }
        }
        
        /// <summary>
        /// Gets if the current state of the arena has finished
        /// </summary>
        /// <returns></returns>
        public bool IsBeaten()
        {
            // Not an arena
            if (!this.IsArena)
            {
                return false;
            }
            
            // Missing entities?
            if (this.map == null || this.map.Entities == null)
            {
                // A map with no entity list is treated as beaten, so an arena with nothing in it
                // cannot get stuck.
                return true;
            }

            var rewardChest = this.GetRewardChest();
            if (rewardChest != null && rewardChest.DoorGame)
            {
                // A door-game chest replaces the enemy count: the arena ends only once a door
                // prize has been picked.
                return this.DoorPrizeChosen;
            }
            
            // Only check once per second
            if (Time.Game - this.lastChecked >= TimeSpan.FromSeconds(1))
            {
                // Throttled to one scan per second; calls in between return false, so a finish can
                // be noticed up to a second late.
                this.lastChecked = Time.Game;
                
                // Look for any preprocessed InstantFinish signal entities that are now dead
                if (this.instantFinishEntities != null)
                {
                    foreach (var entity in this.instantFinishEntities)
                    {
                        if (entity.Dead)
                        {
                            // One dead instant-finish entity ends the arena, whatever enemies
                            // remain.
                            return true;
                        }
                    }
                }
                
                // Look for remaining enemies in a visited map
                bool enemiesActive = false;
                for (int i = 0; i < this.map.Entities.Count; i++)
                {
                    var entity = this.map.Entities[i];
                    
                    // Is an enemy? And not invisible?
                    var arenaEntity = entity as Entities.IArenaEntity;
                    // Arena entities decide for themselves whether they count; others count when
                    // they are enemies. Exempt and temporary entities, such as spawned
                    // projectiles, never hold the arena open.
                    if ((arenaEntity != null ? arenaEntity.CountsAsArenaEnemy : entity.IsEnemy) && !entity.ArenaExempt && !entity.IsTemporary)
                    {
                        bool defeatedIfInvisible = arenaEntity != null ? arenaEntity.DefeatedIfInvisible : true;
                        if (!entity.IsArenaDefeated())
                        {
                            // An invisible undefeated enemy counts as gone unless it opts out
                            // through DefeatedIfInvisible; entities without the interface are
                            // always treated as defeated when invisible.
                            if (entity.Visible || !defeatedIfInvisible)
                            {
                                enemiesActive = true;
                            }
                        }
                    }
                }

                return !enemiesActive;
            }

            return false;
        }
    }
}
