/*
 * Defines four stationary tile entities that players touch or bonk. The treasure chest pays a coin
 * per bonk until a timer, started by the first bonk, runs out. The falling block forwards anchor
 * contacts to its falling AI and recolours itself while shaking or falling. The button runs,
 * pauses or resumes a named map layer's script and looks pressed while that script is in the state
 * it asked for. The bounce mushroom lets a spring AI shift its physics position while its picture
 * stays put and its frame shows the squash.
 */
using System;
using System.Collections.Generic;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
    public class TreasureChest : TileEntity
    {
        /// <summary>
        /// How long coins keep coming after the first bonk: 3 seconds unless the coinTime property
        /// overrides it.
        /// </summary>
        private TimeSpan duration;
        /// <summary>
        /// Game time of the first bonk; zero means the timer has not started.
        /// </summary>
        private TimeSpan startTime;

        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(TreasureChest).GetFields(PubPrivInst)));
		}

        public TreasureChest(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }
        
        public TreasureChest(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.TreasureChestSprite), data, pos)
        {
            duration = TimeSpan.FromSeconds(3.0);
        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            if (json.ContainsKey("coinTime") && json["coinTime"].IsNumber)
            {
                // coinTime is in seconds, so 1.5 becomes 15,000,000 ticks at TimeSpan's 10,000,000
                // ticks per second.
                duration = TimeSpan.FromTicks((long)(((double)json["coinTime"]) * TimeSpan.TicksPerSecond));
            }
        }

        public override bool Bonk(Entity player)
        {
            if (Dead)
            {
                return false;
            }
            if (startTime == TimeSpan.Zero)
            {
                startTime = Time.Game;
            }
            Core.SpawnParticle(AssetType.ParticleCoinBounce, Position - new Vector2(0.0, 1.0));
            Coin.PickedUpCoin();
            Emote(new(1, 1.75, false));
            // The bonk that finds the time used up still pays its coin before the chest closes.
            // Example: with duration 3 s and a first bonk at 10 s, a bonk at 12 s pays and stays
            // open, a bonk at 13.2 s pays and marks the chest dead, and later bonks return false.
            if (Time.Game >= startTime + duration)
            {
                Dead = true;
                this.Pal = Palette.GetPalette("treasurechest");
            }
            return true;
        }

        /// <summary>
        /// Ignores fade and only marks the chest dead, leaving its palette unchanged.
        /// </summary>
        public override void Die(bool fade)
        {
            Dead = true;
        }
        
        protected override BaseAI? CreateAI()
        {
            return null;
        }
        
        /// <summary>
        /// Only ID, data and position are passed on, so a clone's startTime is zero and its timer
        /// is unstarted.
        /// </summary>
        protected override Entity _Clone()
        {
            return new TreasureChest(ID, data, new(X, Y));
        }

        public override bool ApplyMovementPhysics => false;
    }

    public class FallingBlock : TileEntity, IAnchor, IFallingBlock
    {
        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(FallingBlock).GetFields(PubPrivInst)));
		}

        public FallingBlock(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }
        
        public FallingBlock(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.FallingBlockSprite), data, pos)
        {
        }
        
        protected override Entity _Clone()
        {
            return new FallingBlock(ID, data, new(X, Y));
        }

        protected override BaseAI? CreateAI()
        {
            return new AIFallingBlock(this);
        }

        public void Despawn()
        {
            Dead = true;
        }
        
        public void Anchoring(Entity ent)
        {
        }

        /// <summary>
        /// Contacts are handed to OnAnchor only when the AI is an AIFallingBlock; with any other AI
        /// they are ignored.
        /// </summary>
        public void AnchorTouched(Entity ent)
        {
            if (AI is AIFallingBlock fall)
            {
                fall.OnAnchor(ent);
            }
        }

        /// <summary>
        /// Falling and Shaking both use the active palette; any other state restores the default
        /// palette.
        /// </summary>
        public void FallState(FallingBlockState state)
        {
            switch (state)
            {
                default:
                    this.Pal = Palette.DefaultPalette;
                    break;
                case FallingBlockState.Falling:
                case FallingBlockState.Shaking:
                    this.Pal = Palette.GetPalette("fallblock-active");
                    break;
            }
        }

        public Vector2 AnchorMovement => Vector2.Zero;
        public bool Crusher => false;
        public bool IsWallSticker => false;
    }

    public class Button : TileEntity, IAnchor
    {
        /// <summary>
        /// Names read from the level properties; GetLayerAndFunc clears each one after looking it
        /// up.
        /// </summary>
        private string? targetLayerName, scriptFuncName;
        private MapLayer? targetLayer;
        private Maps.LayerScript.LSFunc? scriptFunc;
        /// <summary>
        /// Null leaves the script's run state alone; true pauses it when pressed and false resumes
        /// it.
        /// </summary>
        private bool? scriptPause;
        private double scriptPauseTime = 0.0;

        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(Button).GetFields(PubPrivInst)));
		}

        /// <summary>
        /// Set once lookup has run against a loaded map, so the names are resolved at most once.
        /// </summary>
        private bool cachedLayer;

        public Button(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }
        
        public Button(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.ButtonSprite), data, pos)
        {
        }
        
        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);

            if (json.ContainsKey("targetLayer") && json["targetLayer"].IsString)
            {
                targetLayerName = json["targetLayer"];
            }
            if (json.ContainsKey("scriptFunc") && json["scriptFunc"].IsString)
            {
                scriptFuncName = json["scriptFunc"];
            }
            if (json.ContainsKey("scriptPause") && json["scriptPause"].IsBool)
            {
                scriptPause = json["scriptPause"];
            }
            if (json.ContainsKey("scriptPauseTime") && json["scriptPauseTime"].IsNumber)
            {
                scriptPauseTime = json["scriptPauseTime"];
            }
        }
        
        /// <summary>
        /// Nothing happens unless the layer, its script and its runtime all exist and the button
        /// has at least one action. The function call comes before the pause or resume. The
        /// pressing entity is placed after both, so it lands on the volume for whatever IsActive
        /// now reports.
        /// </summary>
        public void Pressed(Entity? ent)
        {
            GetLayerAndFunc();
            if (targetLayer == null || targetLayer.Script == null || targetLayer.Runtime == null || (scriptFunc == null && !scriptPause.HasValue))
            {
                return;
            }
            if (scriptFunc != null)
            {
                targetLayer.Runtime.Call(targetLayer.Script, scriptFunc.Name);
            }
            if (scriptPause.HasValue)
            {
                if (scriptPause.Value)
                {
                    targetLayer.Runtime.Pause(scriptPauseTime);
                }
                else
                {
                    targetLayer.Runtime.Resume(scriptPauseTime);
                }
            }
            if (ent != null)
            {
                ent.Y = GetPhysicsVolume(ent).Top;
            }
            Audio.PlaySound(AssetType.SfxButtonPress, 2.0);
        }

        /// <summary>
        /// Inactive: a half-tile-tall box starting at Y - 0.5. Active: a quarter-tile box starting
        /// at Y - 0.25, so a rider placed on it drops a quarter tile once the press takes effect.
        /// </summary>
        public override RectangleF GetPhysicsVolume(Entity physicsTarget)
        {
            if (!IsActive)
            {
                return new RectangleF(X - 0.5, Y - 0.5, 1.0, 0.5);
            }
            return new RectangleF(X - 0.5, Y - 0.25, 1.0, 0.25);
        }
        
        protected override Entity _Clone()
        {
            return new Button(ID, data, new(X, Y));
        }

        protected override ISpriteFrame? GetTex()
        {
            if (Sprite == null)
            {
                return base.GetTex();
            }

            if (IsActive)
            {
                return Sprite.GetCrouching(animState, false);
            }
            return Sprite.GetStanding(animState, false);
        }
        
        /// <summary>
        /// Draws the button, then the fringe sprite over it with the default palette. The finally
        /// block restores Sprite and Pal even if drawing throws.
        /// </summary>
        public override void Render(SpriteBatch batch, Vector2 pos, SpriteDrawOrder order)
        {
            base.Render(batch, pos, order);
            var prevSprite = Sprite;
            var prevPal = Pal;
            try
            {
                Sprite = Assets.Get<ISprite>(AssetType.ButtonFringeSprite);
                Pal = Palette.DefaultPalette;
                base.Render(batch, pos, order);
            }
            finally
            {
                Sprite = prevSprite;
                Pal = prevPal;
            }
        }
        
        protected override BaseAI? CreateAI()
        {
            return null;
        }

        /// <summary>
        /// Resolution waits for a map and then runs only once. If the layer has no runtime or
        /// script at that moment, the function name is never looked up. A name missing from Funcs
        /// leaves scriptFunc null.
        /// </summary>
        private void GetLayerAndFunc()
        {
            if (cachedLayer)
            {
                return;
            }
            if (Map == null)
            {
                return;
            }
            cachedLayer = true;
            if (targetLayerName != null)
            {
                targetLayer = Map.GetLayer(targetLayerName);
                targetLayerName = null;
            }
            if (targetLayer == null || targetLayer.Runtime == null || targetLayer.Script == null)
            {
                return;
            }
            if (scriptFuncName != null)
            {
                targetLayer.Script.Funcs.TryGetValue(scriptFuncName, out scriptFunc);
                scriptFuncName = null;
            }
        }

        /// <summary>
        /// Only a Player whose IsPlayer is true can press it, and only while it does not already
        /// read active.
        /// </summary>
        public void AnchorTouched(Entity ent)
        {
            if (IsActive)
            {
                return;
            }
            if (ent is Player plr && plr.IsPlayer)
            {
                Pressed(ent);
            }
        }

        public void Anchoring(Entity ent)
        {
        }

        public void Despawn()
        {
            Dead = true;
        }

        /// <summary>
        /// Active while the runtime is executing the configured function (if one is set) and is in
        /// the run state scriptPause asks for (if that is set); both must hold. Example: with
        /// scriptPause true and no function, it is active exactly while the runtime is Paused. This
        /// drives both the texture and the physics volume.
        /// </summary>
        public bool IsActive
        {
            get
            {
                GetLayerAndFunc();
                if (targetLayer == null || targetLayer.Runtime == null || (scriptFunc == null && !scriptPause.HasValue))
                {
                    return false;
                }
                bool funcRes = true;
                bool pauseRes = true;
                if (scriptFunc != null)
                {
                    funcRes = targetLayer.Runtime.CurFunc == scriptFunc.Name;
                }
                if (scriptPause.HasValue)
                {
                    pauseRes = targetLayer.Runtime.State == (scriptPause.Value ? Maps.LayerScript.LSRunState.Paused : Maps.LayerScript.LSRunState.Running);
                }
                return funcRes && pauseRes;
            }
        }
        
        public Vector2 AnchorMovement => Vector2.Zero;
        public bool Crusher => false;
        public bool IsWallSticker => false;
    }

    public class BounceShroom : TileEntity, ISpring, IAnchor
    {
        /// <summary>
        /// Rest position; spring height is always applied from here, not from the current Position.
        /// </summary>
        private Vector2 originalPos;
        private int shroomFrame;

        public override List<System.Reflection.FieldInfo> GatherFields(List<System.Reflection.FieldInfo> fields)
		{
			return base.GatherFields(fields.Add(typeof(BounceShroom).GetFields(PubPrivInst)));
		}

        public BounceShroom(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area))
        {
        }
        
        public BounceShroom(int id, JVal data, Vector2 pos) : base(id, Assets.Get<ISprite>(AssetType.BounceShroomSprite), data, pos)
        {
            originalPos = pos;
        }
        
        protected override Entity _Clone()
        {
            return new BounceShroom(ID, data, new(X, Y));
        }

        protected override BaseAI? CreateAI()
        {
            return new AISpring(this);
        }

        /// <summary>
        /// Shifts the physics position by springHeight along Y and sets RenderOffset to cancel that
        /// shift on screen, so the picture stays at the rest spot. Without a game renderer, the
        /// offset is springHeight converted with TileSize.
        /// </summary>
        public void SetSpringHeight(double springHeight, double springAlpha)
        {
            Position = originalPos + new Vector2(0.0, springHeight);
            if (Core.CurrentMode is not Game gm || gm.Renderer == null)
            {
                RenderOffset = new Vector2(0.0, springHeight * -Core.TileSize);
            }
            else
            {
                var currentRenderPos = gm.Renderer.GetRenderPosition(this);
                var originalRenderPos = gm.Renderer.GetRenderPosition(originalPos.X, originalPos.Y);
                RenderOffset = originalRenderPos - currentRenderPos;
            }
            // Frame = floor(springHeight × 18), clamped to 0..8. A height of 0.25 gives floor(4.5)
            // = 4, 8 is reached at 8/18 ≈ 0.444 and held beyond, and negative heights give 0.
            this.shroomFrame = Calc.Clamp(Calc.Floor(springHeight * 2.0 * 9.0), 0, 8);
        }

        /// <summary>
        /// A fixed box 0.75 tall ending at Y, the same at every spring height.
        /// </summary>
        public override RectangleF GetPhysicsVolume(Entity physicsTarget)
        {
            double yoff = 0.75;
            return new RectangleF(X - 0.5, Y - yoff, 1.0, yoff);
        }
        
        protected override ISpriteFrame? GetTex()
        {
            if (Sprite == null)
            {
                return null;
            }
            animState.Frame = shroomFrame;
            return Sprite.GetStanding(animState, false);
        }

        public void Despawn()
        {
            Dead = true;
        }

        public void AnchorTouched(Entity ent)
        {
        }

        /// <summary>
        /// Each anchoring entity is passed to the spring AI's Pressed; without an ISpringAI nothing
        /// happens.
        /// </summary>
        public void Anchoring(Entity ent)
        {
            if (AI is not ISpringAI spr)
            {
                return;
            }
            spr.Pressed(ent);
        }

        /// <summary>
        /// SpringHeight minus LastSpringHeight, so anchored riders move with the cap; zero without
        /// an ISpringAI.
        /// </summary>
        public Vector2 AnchorMovement
        {
            get
            {
                if (AI is not ISpringAI spr)
                {
                    return Vector2.Zero;
                }
                return new Vector2(0.0, spr.SpringHeight - spr.LastSpringHeight);
            }
        }
        
        public bool Crusher => false;
        public bool IsWallSticker => false;
    }
}
