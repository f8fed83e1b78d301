/*
 * Describes a named map rectangle whose JSON object picks a TriggerType, and performs that type's
 * action when one of the two Activate overloads is called. The constructor stores the area and the
 * JSON, and SetProperties parses the "trigger" key into Type. The Game overload handles in-level
 * types: tori level end, cutscenes, layer scripts, zoning and exiting to the overworld. The
 * OverworldMode overload handles only level entrances. Each overload throws
 * InvalidOperationException for types that belong to the other mode, and NotImplementedException
 * for values that have no case.
 */
using System;

namespace RalsaFen.Maps
{
    /// <summary>
    /// Represents a trigger area on a map for a level to start
    /// </summary>
    public sealed class Trigger : ISpecialArea
    {
        /// <summary>
        /// Kept only so that Clone can rebuild the trigger with the same map name.
        /// </summary>
        private string mapName;

        /// <summary>
        /// Creates a new Trigger area
        /// </summary>
        /// <param name="data"></param>
        /// <param name="area"></param>
        /// <param name="mapName"></param>
        public Trigger(string name, JVal data, Franca.RectangleF area, string mapName)
        {
            this.mapName = mapName;
            this.Area = area;
            this.Name = name;
            
            // Properties are parsed only for object data. Otherwise Type keeps its default enum
            // value.
            this.Data = data.NullCoalesceObject();
            if (this.Data.IsObject)
            {
                this.SetProperties(this.Data, mapName);
            }
        }

        /// <summary>
        /// Set properties by parsing a Json value object
        /// </summary>
        /// <param name="json"></param>
        public void SetProperties(JVal json, string mapName)
        {
            // A missing or non-string "trigger" leaves Type unchanged.
            if (json.ContainsKey("trigger"))
            {
                if (json["trigger"].IsString)
                {
                    var typeStr = ((string)json["trigger"]).Trim();
                    try
                    {
                        // The value is trimmed and parsed ignoring case, so " cutscene" and
                        // "Cutscene" resolve the same. A failed parse logs a warning and sets Type
                        // to None.
                        this.Type = Franca.EnumHelper.Parse<TriggerType>(typeStr, true);
                    }
                    catch
                    {
                        if (mapName != null)
                        {
                            Console.WriteLine("Warning! Invalid trigger type '" + typeStr + "' in map '" + mapName + "'");
                        }
                        else
                        {
                            Console.WriteLine("Warning! Invalid trigger type '" + typeStr + "' in map");
                        }
                        this.Type = TriggerType.None;
                    }
                }
            }
        }
        
        /// <summary>
        /// Activates the level trigger in a game
        /// </summary>
        /// <param name="game"></param>
        /// <param name="map"></param>
        /// <param name="player"></param>
        /// <returns></returns>
        public bool Activate(Game game, MapInstance map, Entities.Player player)
        {
            switch (this.Type)
            {
                // Any enum value without a case below reaches this throw.
                default: throw new NotImplementedException("Trigger of type " + Type);
                case TriggerType.None: return false;
                // Level entrances are handled only by the overworld overload.
                case TriggerType.LevelEntrance: throw new InvalidOperationException("Invalid trigger type '" + Type.ToStringInvariant() + "' for game mode");
                case TriggerType.EndOfLevelTori:
                {
                    // If a player exists, stop all active movement if it is still active
                    if (player != null)
                    {
                        // Active player movement is stopped before the transition takes over.
                        player.StopAllTheThings();
                    }

                    // Right is the default direction, and an unparsable "toriDirection" also falls
                    // back to Right without a warning.
                    var direction = InputDirection.Right;
                    if (this.Data.IsObject &&
                        this.Data.ContainsKey("toriDirection") &&
                        this.Data["toriDirection"].IsString)
                    {
                        try
                        {
                            direction =
                                Franca.EnumHelper.Parse<InputDirection>(((string) this.Data["toriDirection"]).Trim(), true);
                        }
                        catch
                        {
                            direction = InputDirection.Right;
                        }
                    }
                    
                    // Optional bonus height above the bottom of the area
                    double height = double.NaN;
                    var data = this.Data;
                    if (data.IsObject && data.ContainsKey("toriBonusHeight") && data["toriBonusHeight"].IsNumber)
                    {
                        // The height is measured up from the bottom of the area in Area's units.
                        // For example, a Bottom of 12 with a bonus of 3 gives 9. Without the key,
                        // NaN is passed on.
                        height = this.Area.Bottom - this.Data["toriBonusHeight"];
                    }
                    
                    // Setting the transition and returning true finishes this case.
                    game.Transition = new Transitions.ToriLevelEndTransition(game, player, direction, this.Area.CenterV2.X, height);
            
                    return true;
                }
                case TriggerType.Cutscene:
                {
                    if (this.Data.IsObject &&
                        this.Data.ContainsKey("sceneName") &&
                        this.Data["sceneName"].IsString)
                    {
                        var sceneName = ((string)this.Data["sceneName"]).Trim();
                        // If FromName returns null, a warning is logged instead, but the case
                        // still returns true.
                        var scene = Scenes.Scene.FromName(sceneName);
                        if (scene != null)
                        {
                            // This is the only path in this case that returns false: the scene
                            // exists but its condition rejects the player.
                            if (scene is Scenes.IConditionalScene conditional && !conditional.CanActivate(player))
                            {
                                return false;
                            }
                            
                            // PrepScene may replace the scene through ref, so the null check is
                            // repeated afterwards.
                            Scenes.Scene.PrepScene(ref scene, sceneName);
                            if (scene != null)
                            {
                                // Player movement is stopped only when the scene asks for it.
                                if (player != null && scene.StopAllPlayerThings)
                                {
                                    player.StopAllTheThings();
                                }
                                game.StartScene(scene);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Warning! Invalid cutscene named '" + sceneName + "' for cutscene trigger in map '" + map.Parent.MapName + "' at (" + this.Area.Left + "," + this.Area.Top + ")-(" + this.Area.Right + "," + this.Area.Bottom + ")");
                        }
                    }
                    else
                    {
                        // A missing or non-string sceneName also returns true after this warning.
                        Console.WriteLine("Warning! Missing 'sceneName' property value for cutscene trigger in map '" + map.Parent.MapName + "' at (" + this.Area.Left + "," + this.Area.Top + ")-(" + this.Area.Right + "," + this.Area.Bottom + ")");
                    }
            
                    return true;
                }
                case TriggerType.LayerScript:
                {
                    // Get data values
                    string targetLayer = null;
                    // target is non-null only when targetLayer was read, so the chain below can
                    // use it after the null checks pass.
                    MapLayer target = null;
                    string scriptFunc = null;
                    bool abort = false;
                    bool? pauseResume = null;
                    double scriptPauseTime = 0;

                    if (this.Data.IsObject && this.Data.ContainsKey("targetLayer") && this.Data["targetLayer"].IsString)
                    {
                        targetLayer = (string)this.Data["targetLayer"];
                        target = map.GetLayer(targetLayer);
                    }
                    // The checks stop at the first failure, logging it and setting abort. The
                    // optional keys are still read afterwards.
                    if (targetLayer == null)
                    {
                        Console.WriteLine("Warning! Missing 'targetLayer' property value for layerscript trigger in map '" + map.Parent.MapName + "' at (" + this.Area.Left + "," + this.Area.Top + ")-(" + this.Area.Right + "," + this.Area.Bottom + ")");
                        abort = true;
                    }
                    else if (target == null)
                    {
                        Console.WriteLine("Warning! Cannot find layer '" + targetLayer + "' in map for layerscript trigger in map '" + map.Parent.MapName + "' at (" + this.Area.Left + "," + this.Area.Top + ")-(" + this.Area.Right + "," + this.Area.Bottom + ")");
                        abort = true;
                    }
                    else if (target.Script == null)
                    {
                        Console.WriteLine("Warning! Layer '" + targetLayer + "' had no attached script in map for layerscript trigger in map '" + map.Parent.MapName + "' at (" + this.Area.Left + "," + this.Area.Top + ")-(" + this.Area.Right + "," + this.Area.Bottom + ")");
                        abort = true;
                    }
                    else if (target.Runtime == null)
                    {
                        Console.WriteLine("Warning! Layer '" + targetLayer + "' had no attached runtime in map for layerscript trigger in map '" + map.Parent.MapName + "' at (" + this.Area.Left + "," + this.Area.Top + ")-(" + this.Area.Right + "," + this.Area.Bottom + ")");
                        abort = true;
                    }
                    if (this.Data.IsObject && this.Data.ContainsKey("scriptFunc") && this.Data["scriptFunc"].IsString)
                    {
                        scriptFunc = (string)this.Data["scriptFunc"];
                    }
                    // A null value means neither pause nor resume; true pauses and false resumes.
                    if (this.Data.IsObject && this.Data.ContainsKey("scriptPause") && this.Data["scriptPause"].IsBool)
                    {
                        pauseResume = (bool)this.Data["scriptPause"];
                    }
                    // Defaults to 0 when absent and is passed to both Pause and Resume.
                    if (this.Data.IsObject && this.Data.ContainsKey("scriptPauseTime") && this.Data["scriptPauseTime"].IsNumber)
                    {
                        scriptPauseTime = (double)this.Data["scriptPauseTime"];
                    }
                    if (scriptFunc == null)
                    {
                        // A missing scriptFunc is fine for object data, since a pause or resume
                        // alone is allowed. With non-object data a second warning is logged.
                        if (!this.Data.IsObject)
                        {
                            abort = true;
                            Console.WriteLine("Warning! Missing 'scriptFunc' or 'scriptPause' property values for layerscript trigger in map '" + map.Parent.MapName + "' at (" + this.Area.Left + "," + this.Area.Top + ")-(" + this.Area.Right + "," + this.Area.Bottom + ")");
                        }
                    }
                    
                    // Activate
                    if (abort)
                    {
                        // A failed setup returns true, while a successful run returns false.
                        return true;
                    }
                    else
                    {
                        if (scriptFunc != null)
                        {
                            // The function is called before any pause or resume is applied.
                            target.Runtime.Call(target.Script, scriptFunc);
                        }
                        if (pauseResume is bool pauseResumeValue)
                        {
                            if (pauseResumeValue)
                            {
                                target.Runtime.Pause(scriptPauseTime);
                            }
                            else
                            {
                                target.Runtime.Resume(scriptPauseTime);
                            }
                        }
                        return false;
                    }
                }
                // A player who is airborne in a topdown map skips the zone. A null player does
                // not: player?.Map... yields null, null == true is false, so the negated test is
                // true.
                case TriggerType.Zone:
                {
                    // Zone to new map
                    if (!(player?.Map?.Parent?.Topdown == true && !player.OnGround))
                    {
                        var zone = ZoneDestination.FromJson(this.Data);
                        // A destination without a map name does nothing.
                        if (zone.MapName != null)
                        {
                            Core.Zone(zone);
                        }
                    }
                    return false;
                }
                // Same airborne-in-topdown guard as Zone, and this case also always returns false.
                case TriggerType.ExitToOverworld:
                {
                    // Exit level in hub
                    if (!(player?.Map?.Parent?.Topdown == true && !player.OnGround))
                    {
                        // Exit to overworld
                        Core.Container.EnterOverworld(null, false);
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Activates the level trigger in an overworld
        /// </summary>
        /// <param name="overworld"></param>
        /// <param name="map"></param>
        /// <param name="player"></param>
        /// <returns></returns>
        public bool Activate(OverworldMode overworld, MapInstance map, Entities.Player player, OverworldState state)
        {
            switch (this.Type)
            {
                default: throw new NotImplementedException("Trigger of type " + Type);
                case TriggerType.None: return false;
                case TriggerType.EndOfLevelTori:
                case TriggerType.Cutscene:
                case TriggerType.LayerScript: throw new InvalidOperationException("Invalid trigger type '" + Type.ToStringInvariant() + "' for game mode");
                // levelName defaults to null and levelIndex to -1 when missing or mistyped. The
                // result comes straight from EnterLevelFromTrigger.
                case TriggerType.LevelEntrance:
                    string levelName = null;
                    int levelIndex = -1;
                    if (this.Data.IsObject && this.Data.ContainsKey("levelName") && this.Data["levelName"].IsString)
                    {
                        levelName = (string)this.Data["levelName"];
                    }
                    if (this.Data.IsObject && this.Data.ContainsKey("levelIndex") && this.Data["levelIndex"].IsNumber)
                    {
                        levelIndex = (int)this.Data["levelIndex"];
                    }
                    return overworld.EnterLevelFromTrigger(levelName, levelIndex);
            }
        }

        /// <summary>
        /// Create a copy of this trigger area
        /// </summary>
        /// <returns></returns>
        public Trigger Clone()
        {
            // The copy re-parses Data, so a Type changed through the setter reverts to the JSON
            // value.
            return new Trigger(this.Name, this.Data, this.Area, this.mapName);
        }

        /// <summary>
        /// Gets the unique name of this area
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the JSON data for this trigger
        /// </summary>
        public JVal Data { get; private set; }
        
        /// <summary>
        /// Gets the primary rectangle area
        /// </summary>
        public Franca.RectangleF Area { get; set; }
        
        /// <summary>
        /// Gets the type of this level trigger area
        /// </summary>
        public TriggerType Type { get; set; }
    }
}
