/*
 * A platform, sized 2x1, 3x1 or 4x1 by its type string, that moves along a path through
 * AIFollowPath. SetProperties reads the path options from level JSON, CreateAI copies them into
 * the AI, and a player touching the platform calls Start on the path. As an IAnchor it reports how
 * far it has moved since the AI's last physics position.
 */
using System.Collections.Generic;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class MovingPlatform : TileEntity, IAnchor
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields) => base.GatherFields(fields.Add(typeof(MovingPlatform).GetFields(PubPrivInst)));

        private string typeName;

        /// <summary>
        /// Any unrecognised type, including the null passed by the three-argument constructor,
        /// falls through to the 2x1 sprite.
        /// </summary>
        private static AssetType SpriteFromType(string type)
        {
            switch (type)
            {
                default:
                case "moving-platform-2x1":
                    return AssetType.MovingPlatform2x1;
                case "moving-platform-3x1":
                    return AssetType.MovingPlatform3x1;
                case "moving-platform-4x1":
                    return AssetType.MovingPlatform4x1;
            }
        }

        public MovingPlatform(int id, JVal data, RectangleF area, string type)
            : this(id, data, PositionFromArea(area), type)
        { }

        public MovingPlatform(int id, JVal data, Vector2 pos, string type)
            : base(id, Assets.Get<ISprite>(SpriteFromType(type)), data, pos)
        {
            CanMirror = false;
            typeName = type;
        }

        public MovingPlatform(int id, JVal data, Vector2 pos)
            : this(id, data, pos, null)
        { }

        bool pathWait;
        bool pauseOnPlayerDeath;
        double unpauseRange;
        bool pauseIfOffscreen;

        /// <summary>
        /// Each option changes only when its key exists with the right JSON type; otherwise the
        /// field keeps false or 0. The JSON keys do not match the field names, such as
        /// pausePlayerDeath for pauseOnPlayerDeath.
        /// </summary>
        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);

            if (json.ContainsKey("pathWait"))
            {
                if (json["pathWait"].IsBool)
                {
                    pathWait = json["pathWait"];
                }
            }

            if (json.ContainsKey("pausePlayerDeath"))
            {
                if (json["pausePlayerDeath"].IsBool)
                {
                    pauseOnPlayerDeath = json["pausePlayerDeath"];
                }
            }

            if (json.ContainsKey("unpauseRange"))
            {
                if (json["unpauseRange"].IsNumber)
                {
                    unpauseRange = json["unpauseRange"];
                }
            }

            if (json.ContainsKey("pauseOffscreen"))
            {
                if (json["pauseOffscreen"].IsBool)
                {
                    pauseIfOffscreen = json["pauseOffscreen"];
                }
            }
        }

        protected override Entity _Clone()
        {
            return new MovingPlatform(ID, data, new Vector2(X, Y), typeName);
        }

        /// <summary>
        /// Reads the option fields at the time of the call, so they take effect only if
        /// SetProperties has already run. pathWait is passed negated as AIFollowPath's second
        /// argument.
        /// </summary>
        protected override BaseAI CreateAI() => new AIFollowPath(this, !pathWait)
        {
            PauseOnPlayerDeath = pauseOnPlayerDeath,
            UnpauseRange = unpauseRange,
            PauseIfOffscreen = pauseIfOffscreen
        };

        public void Despawn()
        {
            Dead = true;
        }

        public void Anchoring(Entity ent) { }

        public void AnchorTouched(Entity ent)
        {
            // Only a Player whose IsPlayer is true starts the path, and Start is called again on
            // every touch.
            if (ent is Player p && p.IsPlayer)
            {
                if (AI is AIFollowPath path)
                {
                    path.Start();
                }
            }
        }

        public Vector2 AnchorMovement
        {
            get
            {
                if (AI is AIFollowPath path)
                {
                    // The displacement since the AI's last recorded physics position; zero when
                    // the AI is not an AIFollowPath.
                    return Position - path.LastPhysicsPos;
                }
                return Vector2.Zero;
            }
        }

        public bool Crusher => false;
        public bool IsWallSticker => false;
    }
}
