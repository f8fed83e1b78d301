/*
 * Moves one entity across an overworld tile grid, keeping its tile and entry direction in a shared
 * OverworldState looked up by the entity's Name. MovePlayer and the NPC methods choose a direction
 * and call Move, which checks the step and passes the first tile to StartTraversal. A coroutine
 * registered with Core.Coroutines then advances one tile per walk duration, interpolating
 * Parent.Position between tiles. It keeps following a corridor while exactly one unvisited
 * traversable neighbour exists. Tile queries scan the map's active layers, and TryEnter resolves
 * level entrances, warps and owning characters from the map's tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Coroutines;
using Franca;
using RalsaFen.Entities;
using RalsaFen.Maps;

namespace RalsaFen
{
    /// <summary>
    /// One instance per traversing entity; the constructor reads Parent.Map once, so the parent
    /// must already be on its map, and all tile and occupancy checks use that map.
    /// </summary>
    public class OverworldTraversal
    {
        public Entity Parent;
        /// <summary>
        /// Looked up by Parent.Name; (-1, -1) means no position is stored, and the setter writes
        /// straight into the shared OverworldState.
        /// </summary>
        public Point Current
        {
            get
            {
                if (!overworld.TryGetPosition(Parent.Name, out var current))
                {
                    return new Point(-1, -1);
                }

                return current;
            }
            set
            {
                overworld.StorePosition(Parent, value);
            }
        }

        private IOverworldEnt parOverworld;
        /// <summary>
        /// Added to tile coordinates to place the sprite; parents that aren't IOverworldEnt get
        /// half the sprite width across and 1 down, so SizeX 16 gives (8, 1).
        /// </summary>
        public Vector2 OverworldOffset
        {
            get
            {
                if (parOverworld == null)
                {
                    if (Parent.Sprite != null)
                        return new Vector2(Parent.Sprite.SizeX / 2d, 1);
                    else
                        return Vector2.Zero;
                }
                return parOverworld.OverworldOffset;
            }
        }
        public TimeSpan EnterTextStartTime { get; set; }

        private static readonly TimeSpan defaultWalkDuration = TimeSpan.FromSeconds(0.125);
        /// <summary>
        /// Sentinel for "no walk started yet"; IsTraversing stays false until StartTraversal
        /// replaces it.
        /// </summary>
        private static readonly Point noNextTarget = new Point(int.MinValue, int.MinValue);

        OverworldState overworld;
        
        MapInstance map;

        /// <summary>
        /// Tiles already visited in the current walk, so TraverseNext never offers them again and
        /// the walk cannot turn back.
        /// </summary>
        HashSet<Point> traversedTiles;
        Point nextTarget = noNextTarget;

        Coroutine<int> traversal;

        bool canSkipLevels;
        /// <summary>
        /// The coroutine loops forever, so in practice isTraversalDone is what flips this to false
        /// once a walk reaches a stop, junction or dead end.
        /// </summary>
        public bool IsTraversing => traversal.Status != CoStatus.Completed && !isTraversalDone && nextTarget != noNextTarget;
        public InputDirection TraversalDirection { get; protected set; }

        private bool npcMoving;
        private InputDirection lastNpcDir;
        /// <summary>
        /// Counts MoveNpc calls since InitMoveNpc; past 16 the NPC refuses to move at all.
        /// </summary>
        private int npcSteps;
        /// <summary>
        /// Set when the NPC starts on a player's tile, so the next MoveNpc forces a step off it.
        /// </summary>
        private bool npcMoveOffPlayer;
        public bool NpcMoving => npcMoving;

        public bool NpcDone { get; set; }

        public Random Random => Core.Random;

        /// <summary>
        /// Direction the entity was moving when it last entered a tile, None when unknown; Move
        /// uses it to pin entities on level tiles and NPCs use it to avoid doubling back.
        /// </summary>
        public InputDirection NodeEnteredDirection
        {
            get
            {
                if (!overworld.TryGetNodeDir(Parent.Name, out var current))
                {
                    return InputDirection.None;
                }

                return current;
            }
            set
            {
                overworld.StoreNodeDir(Parent, value);
            }
        }
        /// <summary>
        /// Players can also skip when both the global skip-levels and cheats flags are on; other
        /// entities only use the constructor flag.
        /// </summary>
        public bool CanSkipLevels
        {
            get
            {
                if (Parent is Player p && p.IsPlayer)
                    return canSkipLevels || (Core.SkipLevels && Core.CheatsEnabled);
                else
                    return canSkipLevels;
            }
        }


        /// <summary>
        /// Set by StartTraversal to make the running coroutine drop its current walk and restart
        /// from the top with the new nextTarget.
        /// </summary>
        bool resetTraversal;
        /// <summary>
        /// True while the coroutine idles after a walk has stopped on its own.
        /// </summary>
        bool isTraversalDone;

        public OverworldTraversal(Entity parent, OverworldState overworld, bool canSkipLevels)
        {
            this.Parent = parent;
            this.map = parent.Map;
            this.overworld = overworld;
            this.parOverworld = this.Parent as IOverworldEnt;

            traversal = CreateTraversalCoroutine();
            traversedTiles = new HashSet<Point>();

            this.canSkipLevels = canSkipLevels;
        }

        public void ForceCoords()
        {
        }

        /// <summary>
        /// Resets NPC step state before a round of MoveNpc calls; clearing NodeEnteredDirection
        /// lets the first move go any way.
        /// </summary>
        public void InitMoveNpc()
        {
            npcMoving = true;
            lastNpcDir = InputDirection.None;
            npcSteps = 0;
            NodeEnteredDirection = InputDirection.None;
            NpcDone = false;

            npcMoveOffPlayer = IsPlayerPos();
        }

        public void StopNpc()
        {
            npcMoving = false;
            NpcDone = true;
        }

        /// <summary>
        /// Each call makes one or two attempts. An unforced call leaves npcMoving equal to its
        /// result, but clears it once npcSteps reaches 4, so an unforced run stops after at most
        /// four calls. Forced calls leave npcMoving alone. A pending move-off-player turns this
        /// call into a forced one and restarts the step count.
        /// </summary>
        public bool MoveNpc(bool forceMove = false)
        {
            if (npcMoveOffPlayer)
            {
                forceMove = true;
                npcSteps = 0;
                npcMoveOffPlayer = false;
            }
            
            if (npcSteps > 16)
            {
                return false;
            }

            // Random.Next(2) is 0 or 1, giving one or two attempts; each unforced attempt draws a
            // fresh random direction.
            int numOfTries = 1 + Random.Next(2);

            bool result = false;
            for (int i = 0; i < numOfTries; i++)
            {
                result = _MoveNPC(forceMove);
                if (result)
                {
                    break;
                }
            }

            npcSteps++;
            if (!forceMove)
            {
                npcMoving = result;
                if (npcSteps >= 4)
                {
                    npcMoving = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Forced: tries to keep going, then to reverse, then Left, Up, Down, Right, taking the
        /// first that Move accepts. Unforced: one random direction, refused if it points back the
        /// way the NPC came. The direction that succeeds is remembered in lastNpcDir.
        /// </summary>
        private bool _MoveNPC(bool forceMove)
        {
            if (forceMove)
            {
                // Falls back to the last successful NPC direction when the entry direction is
                // unknown, e.g. right after InitMoveNpc.
                InputDirection nodeEnteredDirection = NodeEnteredDirection == InputDirection.None ? lastNpcDir : NodeEnteredDirection;
                bool flag = Move(nodeEnteredDirection, CanSkipLevels, false);
                if (flag)
                {
                    lastNpcDir = nodeEnteredDirection;
                    return true;
                }
                InputDirection backDirection = nodeEnteredDirection.MakeOpposite();
                    flag = Move(backDirection, CanSkipLevels, false);
                if (flag)
                {
                    lastNpcDir = backDirection;
                    return true;
                }
                flag = Move(InputDirection.Left, CanSkipLevels, false);
                if (flag)
                {
                    lastNpcDir = InputDirection.Left;
                    return true;
                }
                flag = Move(InputDirection.Up, CanSkipLevels, false);
                if (flag)
                {
                    lastNpcDir = InputDirection.Up;
                    return true;
                }
                flag = Move(InputDirection.Down, CanSkipLevels, false);
                if (flag)
                {
                    lastNpcDir = InputDirection.Down;
                    return true;
                }
                flag = Move(InputDirection.Right, CanSkipLevels, false);
                if (flag)
                {
                    lastNpcDir = InputDirection.Right;
                    return true;
                }
            }
            else
            {
                InputDirection nodeEnteredDirection = NodeEnteredDirection == InputDirection.None ? lastNpcDir : NodeEnteredDirection;
                // Draws enum value 1 to 4; a draw opposite to the entry direction counts as a
                // failed attempt rather than being redrawn.
                InputDirection inputDirection = (InputDirection)(Random.Next(4) + 1);
                if (inputDirection.IsOppositeFrom(nodeEnteredDirection))
                {
                    return false;
                }
                bool result = Move(inputDirection, CanSkipLevels, false);
                if (result)
                {
                    lastNpcDir = inputDirection;
                }
                return result;
            }
            // Reached only when a forced move finds none of the six directions accepted.
            return false;
        }

        /// <summary>
        /// Standing on a cleared tile lets the player leave in any direction, as skipping does.
        /// </summary>
        public void MovePlayer(InputDirection dir)
        {
            Move(dir, CanSkipLevels || IsCleared(Current.X, Current.Y), true);
        }

        /// <summary>
        /// Returns whether a walk was started. A player with no traversable neighbour on any side
        /// is stranded and may step anyway, even onto a non-traversable tile. On an enterable level
        /// tile with a known entry direction and no skip, only the reverse of the entry direction
        /// is allowed: after entering moving Right, only Left succeeds.
        /// </summary>
        private bool Move(InputDirection dir, bool canSkip, bool isPlayer)
        {
            bool isStranded = false;
            if (isPlayer)
            {
                isStranded = !IsTraversable(Current.Offset(InputDirection.Down))
                    && !IsTraversable(Current.Offset(InputDirection.Up))
                    && !IsTraversable(Current.Offset(InputDirection.Left))
                    && !IsTraversable(Current.Offset(InputDirection.Right));
            }
            Point next = Current.Offset(dir);
            // A direction that leaves the position unchanged, or a non-traversable target, is
            // refused unless the player is stranded.
            if ((next == Current || !IsTraversable(next.X, next.Y)) && !isStranded)
            {
                return false;
            }
            // For players the character check is applied, so a level owned by another character
            // doesn't pin them.
            if (CanEnter(Current.X, Current.Y, isPlayer) && NodeEnteredDirection != InputDirection.None && !canSkip && dir != NodeEnteredDirection.MakeOpposite())
            {
                return false;
            }
            StartTraversal(next);
            return true;
        }

        public bool IsValidNpcStop(Dictionary<Entities.Entity, OverworldTraversal> otherState)
        {
            return IsValidNpcStop(otherState, Current.X, Current.Y);
        }

        /// <summary>
        /// An NPC may not rest on a tile it could enter as a level, nor on one another entity
        /// holds.
        /// </summary>
        public bool IsValidNpcStop(Dictionary<Entities.Entity, OverworldTraversal> otherState, int x, int y)
        {
            if (CanEnter(x, y, false))
            {
                return false;
            }

            if (IsOccupied(otherState, x, y))
            {
                return false;
            }

            return true;
        }

        public bool IsPlayerPos()
        {
            return IsPlayerPos(Current.X, Current.Y);
        }

        /// <summary>
        /// Checks the stored positions of every Player entity on the map, which includes the parent
        /// itself when it is a player.
        /// </summary>
        public bool IsPlayerPos(int x, int y)
        {
            Point pos = new Point(x, y);
            foreach (Entity target in map.Entities)
            {
                if (target is Player p)
                {
                    if (overworld.Positions.TryGetValue(p.Name, out var current) && current == pos) 
                        return true;
                }
            }

            return false;
        }

        public bool IsOccupied(Dictionary<Entities.Entity, OverworldTraversal> otherState)
        {
            return IsOccupied(otherState, Current.X, Current.Y);
        }

        /// <summary>
        /// Ignores the parent. Entities listed in otherState that are still walking or moving as
        /// NPCs don't count, since they are leaving. Entities absent from otherState, or any entity
        /// when otherState is null, do block.
        /// </summary>
        public bool IsOccupied(Dictionary<Entities.Entity, OverworldTraversal> otherState, int x, int y)
        {
            Point pos = new Point(x, y);
            foreach (Entity target in map.Entities)
            {
                if (target == Parent)
                {
                    continue;
                }
                if (overworld.Positions.TryGetValue(target.Name, out var current) && current == pos)
                {
                    if (otherState != null && otherState.TryGetValue(target, out var other))
                    {
                        if (other.IsTraversing || other.npcMoving)
                        {
                            continue;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        public bool CanEnter(bool checkCorrectChar)
        {
            return CanEnter(Current.X, Current.Y, checkCorrectChar);
        }

        public bool CanEnter(int x, int y, bool checkCorrectChar)
        {
            if (TryEnter(x, y, out var _, out var _, out var _, checkCorrectChar) != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The tile must carry a level or cleared flag and appear in LevelEntrances. With no
        /// LevelMap entry it succeeds only through a warp, returning level null. A cleared level
        /// with a warp also succeeds with level null, so the warp replaces the level. Otherwise
        /// warp is nulled and the level is returned, subject to a case-insensitive owner check
        /// against Parent.ActorName. levelIndex is -1 only when IsLevel fails; a failed entrance
        /// lookup leaves it at 0 from TryGetValue.
        /// </summary>
        public TryEnterResult TryEnter(int x, int y, out int levelIndex, out string level, out string warp, bool checkCorrectChar)
        {
            level = null;
            warp = null;
            levelIndex = -1;

            if (!IsLevel(x, y))
            {
                return TryEnterResult.FailedInvalidLevel;
            }

            if (!map.LevelEntrances.TryGetValue(new Point(x, y), out levelIndex))
            {
                return TryEnterResult.FailedInvalidLevel;
            }

            if (!map.LevelWarps.TryGetValue(levelIndex, out warp))
            {
                warp = null;
            }

            if (!map.LevelMap.TryGetValue(levelIndex, out level))
            {
                level = null;
                if (StringExtensions.IsNullOrEmpty(warp, false))
                {
                    return TryEnterResult.FailedInvalidLevel;
                }
                return TryEnterResult.Success;
            }

            if (!StringExtensions.IsNullOrEmpty(warp, false) && overworld.ClearedLevels.Contains(levelIndex))
            {
                level = null;
                return TryEnterResult.Success;
            }
            warp = null;

            string owner;
            if (checkCorrectChar && map.LevelChars.TryGetValue(levelIndex, out owner))
            {
                if (!StringHelper.CaseInsensitiveComparer.Equals(Parent.ActorName, owner))
                {
                    return TryEnterResult.FailedWrongCharacter;
                }
            }

            return TryEnterResult.Success;
        }

        public bool IsCleared()
        {
            return IsCleared(Current.X, Current.Y);
        }

        /// <summary>
        /// Tiles that fail TryEnter, being no valid level, count as cleared, as do skippable tiles;
        /// otherwise the level index must be in the shared cleared set. The character check is off,
        /// so ownership doesn't matter.
        /// </summary>
        public bool IsCleared(int x, int y)
        {
            if (TryEnter(x, y, out var levelIndex, out var _, out var _, checkCorrectChar: false) != 0)
            {
                return true;
            }
            if (IsSkippable(x, y))
            {
                return true;
            }
            return overworld.ClearedLevels.Contains(levelIndex);
        }

        public bool IsTraversable(Point p)
        {
            return IsTraversable(p.X, p.Y);
        }

        /// <summary>
        /// Any active layer covering the tile with a traversable tile makes it traversable. Layer
        /// indices are world coordinates minus the area's Left and Top: for an area at (10, 5),
        /// tile (12, 7) reads Tiles[2, 2].
        /// </summary>
        public bool IsTraversable(int x, int y)
        {
            foreach (MapLayer layer in map.ActiveLayers)
            {
                if (layer.Area.Contains(x, y))
                {
                    MapTile tile = layer.Tiles[x - layer.Area.Left, y - layer.Area.Top];
                    if (map.GetTile(tile.ID).Overworld.IsTraversable)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsSkippable(Point p)
        {
            return IsSkippable(p.X, p.Y);
        }

        public bool IsSkippable(int x, int y)
        {
            foreach (MapLayer layer in map.ActiveLayers)
            {
                if (layer.Area.Contains(x, y))
                {
                    MapTile tile = layer.Tiles[x - layer.Area.Left, y - layer.Area.Top];
                    if (map.GetTile(tile.ID).Overworld.Skippable)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A tile flagged as cleared still counts as a level, so cleared levels stay entrances.
        /// </summary>
        public bool IsLevel(int x, int y)
        {
            foreach (MapLayer layer in map.ActiveLayers)
            {
                if (layer.Area.Contains(x, y))
                {
                    MapTile tile = layer.Tiles[x - layer.Area.Left, y - layer.Area.Top];
                    TileInfo info = map.GetTile(tile.ID);
                    if (!info.Overworld.IsLevel && !info.Overworld.IsCleared)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        public bool IsStop(int x, int y)
        {
            foreach (MapLayer layer in map.ActiveLayers)
            {
                if (layer.Area.Contains(x, y))
                {
                    MapTile tile = layer.Tiles[x - layer.Area.Left, y - layer.Area.Top];
                    if (map.GetTile(tile.ID).Overworld.IsStop)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removing before adding keeps a single registration of the shared coroutine. The flag
        /// makes a walk already in progress restart with this target instead of continuing.
        /// </summary>
        public void StartTraversal(Point target)
        {
            Core.Coroutines.Remove(traversal);
            
            resetTraversal = true;
            nextTarget = target;
            Core.Coroutines.Add(traversal);
        }

        /// <summary>
        /// Records the entry direction from the step just taken, then decides whether to keep
        /// walking. Stop tiles end the walk. Otherwise the walk continues only when exactly one
        /// neighbour is unvisited and traversable, so junctions and dead ends both return null. The
        /// tile just left is already in traversedTiles, so it never counts.
        /// </summary>
        private Point? TraverseNext(Point from, Point to)
        {
            //Determine the arrival directon
            if (from.X < to.X)
                NodeEnteredDirection = InputDirection.Right;
            else if (from.X > to.X)
                NodeEnteredDirection = InputDirection.Left;
            else if (from.Y < to.Y)
                NodeEnteredDirection = InputDirection.Down;
            else if (from.Y > to.Y)
                NodeEnteredDirection = InputDirection.Up;
            else
                NodeEnteredDirection = InputDirection.None;

            //If entering a stop tile, stop here
            if (IsStop(to.X, to.Y))
                return null;

            //Determine the next tile to traverse
            Point pU = new Point(to.X, to.Y - 1);
            Point pD = new Point(to.X, to.Y + 1);
            Point pL = new Point(to.X - 1, to.Y);
            Point pR = new Point(to.X + 1, to.Y);

            bool aU = !traversedTiles.Contains(pU) && IsTraversable(pU.X, pU.Y);
            bool aD = !traversedTiles.Contains(pD) && IsTraversable(pD.X, pD.Y);
            bool aL = !traversedTiles.Contains(pL) && IsTraversable(pL.X, pL.Y);
            bool aR = !traversedTiles.Contains(pR) && IsTraversable(pR.X, pR.Y);

            Point? next;

            if (aU && !aD && !aL && !aR)
            {
                next = pU;
                TraversalDirection = InputDirection.Up;
            }
            else if (!aU && aD && !aL && !aR)
            {
                next = pD;
                TraversalDirection = InputDirection.Down;
            }
            else if (!aU && !aD && aL && !aR)
            {
                next = pL;
                TraversalDirection = InputDirection.Left;
            }
            else if (!aU && !aD && !aL && aR)
            {
                next = pR;
                TraversalDirection = InputDirection.Right;
            }
            else
            {
                return null;
            }

            // Marked now so the following step cannot return here.
            traversedTiles.Add(next.Value);
            return next;
        }

        private Coroutine<int> CreateTraversalCoroutine()
        {
            return Coroutine.Create<int>(TraverseMap(), false);
        }

        /// <summary>
        /// Each outer loop pass is one walk. Game time accumulates, and every walk duration moves
        /// Current one tile and asks TraverseNext for the next one; between tiles the parent is
        /// interpolated toward nextTarget. The walk ends when TraverseNext returns null, and the
        /// coroutine then idles until StartTraversal sets resetTraversal again.
        /// </summary>
        private IEnumerable<int> TraverseMap()
        {
            while (true)
            {
                isTraversalDone = false;
                resetTraversal = false;
                traversedTiles.Clear();
                // Both the first target and the starting tile count as visited, so the walk never
                // turns back to either.
                traversedTiles.Add(nextTarget);
                traversedTiles.Add(Current);
                TimeSpan time = TimeSpan.Zero;
                TimeSpan duration = defaultWalkDuration;

                // Only sets the initial facing; when the target equals Current the previous
                // TraversalDirection is kept.
                if (nextTarget.X > Current.X)
                    TraversalDirection = InputDirection.Right;
                else if (nextTarget.X < Current.X)
                    TraversalDirection = InputDirection.Left;
                else if (nextTarget.Y > Current.Y)
                    TraversalDirection = InputDirection.Down;
                else if (nextTarget.Y < Current.Y)
                    TraversalDirection = InputDirection.Up;

                bool stopped = false;
                do
                {
                    time += Time.GameElapsed;
                    // A long frame can cover several tiles: with 0.125 s steps and 0.3 s
                    // accumulated, two steps are taken and 0.05 s carries over.
                    while (time >= duration)
                    {
                        time -= duration;
                        Point from = Current;
                        // Current must already hold the new tile before TraverseNext runs, since
                        // it computes the entry direction from the old and new tiles.
                        Current = nextTarget;
                        EnterTextStartTime = Time.Real;

                        Parent.Position = new Vector2(Current.X, Current.Y) + OverworldOffset;
                        Point? nextNullable = TraverseNext(from, Current);
                        if (!nextNullable.HasValue)
                        {
                            stopped = true;
                            break;
                        }
                        nextTarget = nextNullable.Value;
                    }
                    if (stopped)
                    {
                        break;
                    }
                    // Blends from the tile just reached toward nextTarget by the leftover time, so
                    // motion stays smooth between whole steps.
                    double alpha = Calc.Alpha(time, duration, true);
                    Parent.Position = Vector2.Lerp(new Vector2(Current.X, Current.Y), new Vector2(nextTarget.X, nextTarget.Y), alpha) + OverworldOffset;
                    yield return 1;
                }
                while (!resetTraversal);
                // Leaving the loop through resetTraversal rather than a stop starts the new walk
                // at once from the last whole tile reached.
                if (!stopped)
                    continue;
                isTraversalDone = true;
                // Idles without moving until StartTraversal requests another walk.
                do
                {
                    yield return 1;
                }
                while (!resetTraversal);
            }
        }
    }
}
