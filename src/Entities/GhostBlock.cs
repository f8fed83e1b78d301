/*
 * Defines a timed platform that cycles Awake, Warn, Sleep and back to Awake. It is lit only while
 * awake, solid through awake and warn, and passable while asleep except to ghostly entities. The
 * constructor takes the durations from the JSON-derived starting values, defaulting to 4, 1.5 and
 * 4 seconds. It then applies sleepOffset and steps through zero-time updates so that blocks with
 * different offsets run out of phase. UpdateSleepState accumulates game time each update, and
 * GetPhysicsVolume and GetTex read the resulting state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalsaFen.Sprites;
using Franca;

namespace RalsaFen.Entities
{
    public class GhostBlock : TileEntity
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(GhostBlock).GetFields(PubPrivInst)));
        }

        public GhostBlock(int id, JVal data, RectangleF area) :
            this(id, data, PositionFromArea(area))
        {
        }

        public GhostBlock(int id, JVal data, Vector2 pos) :
            base(id, Assets.Get<ISprite>(AssetType.GhostBlockSprite), data, pos)
        {
            IsLight = true;
            LightSize = new SizeF(sqrtTwo, sqrtTwo);
            IsPlatform = true;
            sleepOffset = startingSleepOffset ?? TimeSpan.FromSeconds(0);
            awakeDuration = startingAwakeDuration ?? TimeSpan.FromSeconds(4);
            warnDuration = startingWarnDuration ?? TimeSpan.FromSeconds(1.5);
            sleepDuration = startingSleepDuration ?? TimeSpan.FromSeconds(4);

            animSpeed = defaultAnimSpeed;
            // The block starts Awake, the enum's first value, so it begins solid.
            hasCollision = (sleepState == SleepState.Awake);

            int numIters = 0;
            UpdateSleepState(sleepOffset);
            // Example with defaults and a 5 s offset: the first call moves Awake to Warn with 1 s
            // left over, and the next zero call stops because 1 < 1.5. The Int16.MaxValue cap ends
            // the loop if every duration is zero, since each call would otherwise always change
            // state.
            while (UpdateSleepState(TimeSpan.Zero) && (numIters < Int16.MaxValue))
            {
                //Advance until the first state change...
                numIters += 1;
            }

            Emote(default(EmoteAnim)); // Reset the emote so it gets updated.
        }

        private enum SleepState
        {
            Awake,
            Warn,
            Sleep
        }

        private const double sqrtTwo = 1.41421356237309504880168872420969807856967187537694;
        private const double defaultAnimSpeed = 0.66;

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            if (json.ContainsKey("sleepOffset") &&
                json["sleepOffset"].IsNumber)
            {
                // JSON keys map as follows: sleepSolidDuration to awake, sleepWarnDuration to
                // warn, sleepEmptyDuration to sleep; keys that are missing or not numbers leave
                // the value unset.
                startingSleepOffset = TimeSpan.FromSeconds((double)json["sleepOffset"]);
            }
            if (json.ContainsKey("sleepSolidDuration") &&
                json["sleepSolidDuration"].IsNumber)
            {
                startingAwakeDuration = TimeSpan.FromSeconds((double)json["sleepSolidDuration"]);
            }
            if (json.ContainsKey("sleepWarnDuration") &&
                json["sleepWarnDuration"].IsNumber)
            {
                startingWarnDuration = TimeSpan.FromSeconds((double)json["sleepWarnDuration"]);
            }
            if (json.ContainsKey("sleepEmptyDuration") &&
                json["sleepEmptyDuration"].IsNumber)
            {
                startingSleepDuration = TimeSpan.FromSeconds((double)json["sleepEmptyDuration"]);
            }
        }

        public override RectangleF GetPhysicsVolume(Entity physicsTarget)
        {
            // Ghostly entities always get the volume, even when the block is asleep; a null target
            // counts as not ghostly.
            bool isGhostly = (physicsTarget != null) ? physicsTarget.IsGhostly : false;
            if (!hasCollision && !isGhostly)
            {
                return RectangleF.Empty;
            }

            //Return a thinner box
            var r = base.GetPhysicsVolume(physicsTarget);
            // Keeps the top edge and width of the base volume but is only 0.375 tall, a thin ledge
            // at the top.
            return new RectangleF(r.Left, r.Top, r.Width, 0.375);
        }

        //STARTING STATE VALUES
        TimeSpan? startingSleepOffset;
        TimeSpan? startingAwakeDuration;
        TimeSpan? startingWarnDuration;
        TimeSpan? startingSleepDuration;

        //ONGOING STATE VALUES
        //What's our offset away from being Awake...?
        TimeSpan sleepOffset;
        TimeSpan awakeDuration;
        TimeSpan warnDuration;
        TimeSpan sleepDuration;
        SleepState sleepState;
        /// <summary>
        /// Time spent in the current state, reduced by that state's duration on each change so any
        /// leftover time carries over.
        /// </summary>
        TimeSpan sleepTime;

        bool hasCollision;

        private bool UpdateSleepState(TimeSpan elapsed)
        {
            //Calculate our time offset
            sleepTime += elapsed;

            //Does that mean we need to change state...?
            TimeSpan stateDuration;
            SleepState nextSleepState;
            switch (sleepState)
            {
                case SleepState.Awake:
                default:
                    stateDuration = awakeDuration;
                    nextSleepState = SleepState.Warn;
                    break;
                case SleepState.Warn:
                    stateDuration = warnDuration;
                    nextSleepState = SleepState.Sleep;
                    break;
                case SleepState.Sleep:
                    stateDuration = sleepDuration;
                    nextSleepState = SleepState.Awake;
                    break;
            }

            // At most one transition happens per call. For example, with a 4 s awake duration and
            // sleepTime 4.3, the block moves to Warn with 0.3 s carried; a larger surplus is
            // handled on later calls.
            if (sleepTime >= stateDuration)
            {
                sleepTime -= stateDuration;
                sleepState = nextSleepState;

                switch (sleepState)
                {
                    case SleepState.Awake:
                        // Waking restores the light, collision and platform behaviour together.
                        Emote(new EmoteAnim(1, 1.5, true));
                        IsLight = true;
                        hasCollision = true;
                        IsPlatform = true;
                        break;
                    case SleepState.Warn:
                        // Warn only turns the light off; collision and platform stay on from
                        // Awake.
                        Emote(new EmoteAnim(2, defaultAnimSpeed, true));
                        IsLight = false;
                        break;
                    case SleepState.Sleep:
                    default:
                        // Sleep removes collision and the platform; no emote is set here, so
                        // GetTex's ball frame shows.
                        hasCollision = false;
                        IsPlatform = false;
                        break;
                }

                return true;
            }
            return false;
        }

        public override void Update()
        {
            // The cycle runs on Time.GameElapsed, so it follows game time.
            UpdateSleepState(Time.GameElapsed);
            base.Update();
        }

        protected override ISpriteFrame GetTex()
        {
            // Without a sprite there is no frame to draw.
            if (Sprite.IsRefNull())
                return null;

            var r = base.GetTex();
            // Emote frames take priority; otherwise each state has its own pose.
            if (IsEmoting)
                return r;

            switch (sleepState)
            {
                case SleepState.Awake:
                    return Sprite.GetStanding(animState, Carrying);
                case SleepState.Warn:
                    return Sprite.GetCurl(animState, Carrying);
                case SleepState.Sleep:
                default:
                    return Sprite.GetBall(animState, Carrying);
            }
        }

        protected override Entity _Clone()
        {
            return new GhostBlock(this.ID, this.data, new Vector2(this.X, this.Y));
        }

        protected override BaseAI CreateAI()
        {
            // The block has no AI; its behaviour comes entirely from UpdateSleepState.
            return null;
        }
    }
}
