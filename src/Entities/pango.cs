/*
 * A walking enemy driven by AIMeander that can retreat into a shell. A stomp that does not explode
 * it hands control to ShellState, which then replaces the normal update and pauses the AI unless
 * the shell is bouncing. Map data can start it already shelled, or shelled and bouncing;
 * SetProperties records this in StartShelled and StartBouncing, and Activate applies it after base
 * activation, making the shell permanent and exempt from automatic despawn. Textures come from the
 * shell while it supplies one, and otherwise from the animation run 1.5 times faster.
 */
using Franca;
using RalsaFen.Sprites;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities
{
    public class Pango : Entity, IShellEntity
    {
        protected ShellState shell;

        private bool flipOnTouch;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            return base.GatherFields(fields.Add(typeof(Pango).GetFields(PubPrivInst)));
        }

        public Pango(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) { }
        public Pango(int id, JVal data, Vector2 pos) : base(id,
                                                            Assets.Get<ISprite>(AssetType.PangoSprite),
                                                            data, pos)

        {
            // Keeps the ShellState that SetProperties already created for a shellState key, and
            // creates one otherwise.
            shell = shell ?? new ShellState(this);
        }

        public override void SetProperties(JVal json)
        {
            // Reset to true before the base runs, so a missing key restores the default.
            flipOnTouch = true;
            base.SetProperties(json);

            if (json.ContainsKey("flipOnTouch") && json["flipOnTouch"].IsBool)
            {
                flipOnTouch = (bool)json["flipOnTouch"];
            }
            if (json.ContainsKey("walkOffLedges"))
            {
                if (json["walkOffLedges"].IsBool && (bool)json["walkOffLedges"])
                {
                    // A pango allowed to walk off ledges gets the careless-pango palette unless a
                    // palette is already set.
                    Pal = Pal == default ? Palette.GetPalette("careless-pango") : Pal;
                }
            }

            if (json.ContainsKey("shellState") && json["shellState"].IsString)
            {
                var shellState = (string)json["shellState"];
                shell = new ShellState(this);
                // Unrecognised values leave both start flags as they were, but the shell is still
                // replaced.
                switch (shellState)
                {
                    case "inShell":
                        StartShelled = true;
                        break;

                    case "bouncing":
                        StartShelled = true;
                        StartBouncing = true;
                        break;
                }

            }

        }

        protected override ISpriteFrame GetTex()
        {
            if (shell.GetTex(animState, out var tex))
            {
                return tex;
            }
            return GetTexFaster();
        }

        private ISpriteFrame GetTexFaster()
        {
            var oldframe = frame;
            // Scales the frame counter by 1.5 only for the lookup and then restores it, so frame 4
            // draws the texture for frame 6 without changing the stored counter.
            frame = frame * 1.5;
            var ret = base.GetTex();
            frame = oldframe;
            return ret;
        }

        public override StompResult Stomped(StompEventInfo eventInfo)
        {
            var result = eventInfo.DefaultEnemyStompResult();
            switch (result)
            {
                case StompResult.Exploded:
                    return result.ApplyDefaultEffects(this);

                default:
                    // Any non-exploding result sends the pango into its shell while the default
                    // result is still returned.
                    shell.Stomped();
                    return result;
            }
        }

        public override AssetType GetExplosionParticleType()
        {
            return shell.InShell ? AssetType.ParticleStompPoofSmall : base.GetExplosionParticleType();
        }

        public override void Update()
        {
            // A dying pango goes back to the normal update even while in its shell.
            if (shell.InShell && !Dying)
            {
                shell.Update();
            }
            else
            {
                base.Update();
            }

        }

        public override void TickAI()
        {
            if (Dead || Dying) return;

            // A resting shell does nothing; only a bouncing shell lets the meander AI run.
            if (shell.InShell && !shell.Bouncing) return;

            base.TickAI();
        }

        public override void Activate()
        {
            base.Activate();
            if (StartShelled)
            {
                shell.Stomped();
                shell.DoNotAutoDespawn = true;
                shell.PermaShell = true;
            }
            if (StartBouncing)
            {
                // Mirrored pangos bounce right and unmirrored ones bounce left.
                shell.Bounce(Mirror ? Direction.Right : Direction.Left, true);
            }

        }


        protected override BaseAI CreateAI()
        {
            // walkOffLedges defaults to false here, but the map data can override it inside
            // AIMeander.
            return new AIMeander(this, false, data)
            {
                FlipOnTouch = flipOnTouch,
            };
        }

        protected override Entity _Clone()
        {
            return new Pango(ID, data, new Vector2(X, Y));
        }

        public override bool ApplyMovementPhysics => false;

        public ShellState ShellState => shell;

        public override int Points => 125;

        public bool StartShelled { get; set; }
        public bool StartBouncing { get; set; }
    }
}
