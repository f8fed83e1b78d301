using System;
using System.Linq;

namespace RalsaFen.Maps
{
    /// <summary>
    /// Represents a point in a <see cref="Path" />
    /// </summary>
    public readonly struct PathNode
    {
        /// <summary>
        /// Gets the unique identifier for this node
        /// </summary>
        public readonly int ID;
        
        /// <summary>
        /// Gets the position of this node
        /// </summary>
        public readonly Franca.Vector2 Position;
        
        /// <summary>
        /// Gets the next <see cref="ID" /> for the next node of this path
        /// </summary>
        public readonly int NextID;

        /// <summary>
        /// Gets the type of movement for this node in the path
        /// </summary>
        public readonly PathType Type;
        
        /// <summary>
        /// Gets the speed multiplier of movement as a pass on this node
        /// </summary>
        public readonly float Speed;

        /// <summary>
        /// Gets if to auto-pause this path when this node is passed and the player is not within a certain distance
        /// </summary>
        /// <remarks>
        /// If <c>null</c> is inherited from the previous node. Set to <c>false</c> to disable when this node is passed and continue enabled for the next node.
        /// </remarks>
        public readonly bool? PauseOffscreen;
        
        /// <summary>
        /// Gets if to pause this path when this node is passed and the player has died
        /// </summary>
        /// <remarks>
        /// If <c>null</c> is inherited from the previous node. Set to <c>false</c> to disable when this node is passed and continue enabled for the next node.
        /// </remarks>
        public readonly bool? PauseOnPlayerDeath;
        
        /// <summary>
        /// Gets the distance in pixels to auto-unpause this path when this node is passed and <see cref="PauseOffscreen" /> is <c>true</c>
        /// </summary>
        /// <remarks>
        /// If <c>null</c> is inherited from the previous node. Set to <c>false</c> to disable when this node is passed and continue enabled for the next node.
        /// </remarks>
        public readonly float? UnpauseRange;
        
        /// <summary>
        /// Creates a new node for a path
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pos"></param>
        /// <param name="nextID"></param>
        public PathNode(int id, Franca.Vector2 pos, int nextID, PathType type, float speed, bool? pauseOffscreen = null, bool? pauseOnPlayerDeath = null, float? unpauseRange = null)
        {
            ID = id;
            Position = pos;
            NextID = nextID;
            Type = type;
            Speed = speed;
            PauseOffscreen = pauseOffscreen;
            PauseOnPlayerDeath = pauseOnPlayerDeath;
            // Null pause values are stored unchanged, so whatever walks the path has to resolve
            // inheritance from earlier nodes.
            UnpauseRange = unpauseRange;
        }

        /// <summary>
        /// Converts path node to string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses invariant formatting so logs look the same in every locale; the pause fields
            // are left out.
            return "PathNode(" + this.ID.ToStringInvariant() + ", " + this.Position.ToStringInvariant() + ", " + NextID.ToStringInvariant() + ", " + this.Type.ToStringInvariant() + ", x" + this.Speed.ToStringInvariant() + ")";
        }
    }
}
