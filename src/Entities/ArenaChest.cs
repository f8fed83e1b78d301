/*
 * Provides a chest block that ends an arena once its reward is taken. It either starts a
 * configured cutscene or sends the player back to the overworld, and it sets its story and reward
 * flags along the way. SetProperties reads the JSON options and marks the chest spent if its
 * reward flag is already held. The popped item is driven by the PopOut coroutine, exposed through
 * IBangCustomPopOut: it grants the item, animates it, waits, removes it and then runs the shared
 * EndArena step. Reveal takes a shortcut for chests whose reward flag is already in the game
 * state, running EndArena and both flag setters immediately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalsaFen.Sprites;
using RalsaFen.GUI;
using Franca;
using Easing = Franca.Easing;
using Coroutines;
using System.Reflection;
using Franca.Easing;

namespace RalsaFen.Entities
{
    public class ArenaChest : BangBlock, IBangCustomPopOut
    {
        public override List<FieldInfo> GatherFields(List<FieldInfo> fields)
        {
            // Adds the fields declared on ArenaChest, using the PubPrivInst binding flags, and
            // then lets the base class add its own.
            return base.GatherFields(fields.Add(typeof(ArenaChest).GetFields(PubPrivInst)));
        }

        /// <summary>
        /// Defaults to true when the JSON omits it; while true, GetCutscene never reports a
        /// cutscene, so ending always returns to the overworld.
        /// </summary>
        private bool endLevel;
        private string triggerScene;
        private string setFlag;
        private string rewardFlag;
        /// <summary>
        /// Read from the JSON key "doorGame", defaulting to false; nothing else in this class reads
        /// it.
        /// </summary>
        public bool DoorGame { get; set; }
        /// <summary>
        /// When true, a popped PowerUp is queued in Inventory.Pending instead of being added
        /// straight to the inventory.
        /// </summary>
        private bool deferReward;

        public ArenaChest(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area))
        {
        }

        public ArenaChest(int id, JVal data, Vector2 pos)
            : base(id, data, pos)
        {
            Sprite = Assets.Get<ISprite>(AssetType.ArenaChestSprite);
            RenderOffset = new Vector2(0, 16);
        }

        public override void Activate()
        {
            base.Activate();
            // Passing true bypasses Reveal's visible check, so an already visible chest whose
            // reward flag is held ends the arena as soon as it activates.
            if (Visible)
            {
                Reveal(true);
            }
        }

        public void Reveal()
        {
            Reveal(false);
        }
        /// <summary>
        /// Without force, an already visible chest is left alone. If rewardFlag is empty or not yet
        /// in the game state, the chest only becomes visible. Otherwise the reward was already
        /// collected, so the arena ends and both flags are added again.
        /// </summary>
        private void Reveal(bool forceIfVisible)
        {
            if (Visible && !forceIfVisible)
            {
                return;
            }

            bool gotReward = false;
            if (!rewardFlag.IsNullOrEmpty())
                gotReward = Core.GameState.HasFlag(rewardFlag);

            if (!gotReward)
            {
                if (!Visible)
                {
                    // The emote plays only on the hidden-to-visible change, so a forced reveal of
                    // a visible chest does not replay it.
                    Emote(new EmoteAnim(2, 1.5, false));
                }
                Visible = true;
                return;
            }

            EndArena();
            SetFlag();
            SetRewardFlag();
        }

        public override void SetProperties(JVal json)
        {
            base.SetProperties(json);
            // Each bool option falls back to a default when it is missing or not a bool:
            // deferReward false, endLevel true, doorGame false.
            if (json.ContainsKey("deferReward") &&
                json["deferReward"].IsBool)
            {
                deferReward = (bool)json["deferReward"];
            }
            else
            {
                deferReward = false;
            }

            if (json.ContainsKey("endLevel") &&
                json["endLevel"].IsBool)
            {
                endLevel = (bool)json["endLevel"];
            }
            else
            {
                endLevel = true;
            }

            if (json.ContainsKey("doorGame") &&
                json["doorGame"].IsBool)
            {
                DoorGame = (bool)json["doorGame"];
            }
            else
            {
                DoorGame = false;
            }

            // String options are only assigned when present as strings; otherwise the earlier
            // value is kept.
            if (json.ContainsKey("triggerScene") &&
                json["triggerScene"].IsString)
            {
                triggerScene = (string)json["triggerScene"];
            }
            if (json.ContainsKey("setFlag") &&
                json["setFlag"].IsString)
            {
                setFlag = (string)json["setFlag"];
                if (!setFlag.IsNullOrEmpty())
                    DebugRectMain.DetectedFlags.Add(setFlag);
            }
            if (json.ContainsKey("rewardFlag") &&
                json["rewardFlag"].IsString)
            {
                rewardFlag = (string)json["rewardFlag"];
                if (!rewardFlag.IsNullOrEmpty())
                    DebugRectMain.DetectedFlags.Add(rewardFlag);
            }

            // A reward flag that is already held at load gives the chest the "treasurespent"
            // palette and marks it Spent; the GameState null check lets this run before any game
            // state exists.
            if (!rewardFlag.IsNullOrEmpty() && Core.GameState != null && Core.GameState.HasFlag(rewardFlag))
            {
                Pal = Palette.GetPalette("treasurespent");
                Spent = true;
                setPal = true;
            }
        }

        protected override ISpriteFrame GetTex()
        {
            // When the emote is permanently frozen, it is stopped before base.GetTex picks the
            // frame, and the spent palette is applied afterwards.
            bool occupied = false;
            if (IsEmotePermaFrozen)
            {
                StopEmoting();
                occupied = true;
            }

            var result = base.GetTex();

            if (occupied)
            {
                Pal = Palette.GetPalette("treasurespent");
            }

            return result;
        }

        Coroutine<int> IBangCustomPopOut.PopOut(Entity entity, bool down)
        {
            // Wraps the iterator below; each yield returns control until the coroutine is stepped
            // again.
            return Coroutine.Create<int>(PopOut(entity, down));
        }

        private bool GetCutscene(out Scenes.Scene scene)
        {
            // A cutscene needs endLevel false, a non-empty triggerScene and a scene that is still
            // non-null after FromName and PrepScene. The scene is output even when the result is
            // false, and callers start it only on true.
            bool doCutscene = !endLevel && !triggerScene.IsNullOrEmpty();
            scene = Scenes.Scene.FromName(triggerScene);
            Scenes.Scene.PrepScene(ref scene, triggerScene);
            if (scene == null)
            {
                doCutscene = false;
            }
            return doCutscene;
        }

        private void EndArena()
        {
            Scenes.Scene scene;
            bool triggerCutscene = GetCutscene(out scene);
            EndArena(scene, triggerCutscene);
        }

        //Functions that we want to do BOTH inside and outside of Coroutine invocation.
        private void EndArena(Scenes.Scene scene, bool triggerCutscene)
        {
            // On maps that are not arenas the chest is only marked spent. In an arena, the
            // cutscene runs only if the current mode is a Game and a scene was chosen; otherwise
            // the overworld is re-entered.
            if (!Map.Parent.Arena)
            {
                Spent = true;
                return;
            }

            Game game = Core.CurrentMode as Game;
            if (scene != null && game != null && triggerCutscene)
            {
                game.StartScene(scene);
                return;
            }
            else
            {
                // Leaving this one named map also unlocks an achievement.
                if (Map.Parent.MapName == "g-4a")
                {
                    Core.Achievements.Unlock(Achievement.GetAchievement("GOBLINS_GROTTO"));
                }

                // The current overworld entry is cleared before the overworld is entered with this
                // map.
                Core.GameState.CurrentOverworld.ClearCurrent();
                Core.Container.EnterOverworld(Map, true, false);
            }
        }

        private void SetFlag()
        {
            // Adding is skipped for an empty flag or missing game state, so SetFlag can run before
            // a game state exists.
            if (!setFlag.IsNullOrEmpty() && Core.GameState != null && Core.GameState.Flags != null)
            {
                Core.GameState.Flags.Add(setFlag);
            }
        }

        private void SetRewardFlag()
        {
            if (!rewardFlag.IsNullOrEmpty() && Core.GameState != null && Core.GameState.Flags != null)
            {
                Core.GameState.Flags.Add(rewardFlag);
            }
        }

        private IEnumerable<int> PopOut(Entity entity, bool down)
        {
            // The reward flag is added before the first yield, so it is recorded as soon as the
            // coroutine first runs.
            SetRewardFlag();

            // Coins use the coin pickup; any other entity plays the reveal sound.
            if (entity is Coin)
                Coin.PickedUpCoin();
            else
                Audio.PlaySound(AssetType.SfxReveal);

            SetFlag();

            // A PowerUp is shown as an icon; its item is granted only when its ItemType has props.
            PowerUp powerUp = entity as PowerUp;
            if (powerUp != null)
            {
                powerUp.IsIcon = true;

                if (powerUp.ItemType.GetProps() != null)
                {
                    if (deferReward)
                    {
                        // The pending reward counts as a new item only when the chest has no
                        // rewardFlag.
                        bool isNewItem = rewardFlag.IsNullOrEmpty();
                        Core.GameState.Inventory.Pending.Add(new PendingReward(powerUp.ItemType, isNewItem));
                    }
                    else
                    {
                        Core.GameState.Inventory.Add(powerUp.ItemType);
                    }
                }
            }

            Emote(new EmoteAnim(1, TimeSpan.FromSeconds(-1), 1.67));

            TimeSpan popOutStart = Time.Game;
            TimeSpan popOutDuration = TimeSpan.FromSeconds(1);
            // The item rises 2.5 units (negative Y) over one second, eased with BackEase.Out, and
            // yields one frame per step until Calc.Alpha reaches 1.
            if (entity != null)
            {
                Vector2 entStartPos = entity.Position;
                Vector2 entEndPos = entity.Position + new Vector2(0, -2.5);
                while (true)
                {
                    //Wait the pop up time
                    double popOutAlpha = Calc.Alpha(Time.Game - popOutStart, popOutDuration);
                    entity.Position = Vector2.Lerp(entStartPos, entEndPos, Easing.BackEase.Out.Ease(popOutAlpha));
                    if (popOutAlpha >= 1.0)
                    {
                        break;
                    }
                    yield return 1;
                }
            }

            Scenes.Scene scene;
            // The cutscene decision is made after the rise; it shortens the celebration wait to
            // 0.25 seconds instead of 2.
            bool triggerCutscene = GetCutscene(out scene);

            //Wait for music & then enter...
            TimeSpan celebrateStart = Time.Game;
            TimeSpan celebrateDuration = TimeSpan.FromSeconds(triggerCutscene ? .25 : 2);
            while (Time.Game < celebrateStart + celebrateDuration)
            {
                yield return 1;
            }

            if (entity != null)
            {
                // The entity stays on screen through the wait and is removed only just before the
                // arena ends.
                entity.Dead = true;
            }

            // This is the same end path as Reveal, reusing the scene already resolved above.
            EndArena(scene, triggerCutscene);
        }

        protected override Entity _Clone()
        {
            return new ArenaChest(this.ID, this.data, new Vector2(this.X, this.Y));
        }
    }
}
