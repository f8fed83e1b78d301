/*
 * Runs a door that is both an enterable object and a zone destination. SetProperties reads the
 * destination and the door's flags from the same JSON. GetEnterPrompt and TryEnter both gate on
 * CanEnter. Enter either hands a door-game door to the current Game or opens the door, plays the
 * sound and then moves to Destination or exits to the overworld. The open flag also picks the
 * sprite frame in GetTex.
 */
using Coroutines;
using Franca;
using Franca.Audio;
using Franca.Localization;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Sprites;
using RalsaFen.Transitions;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalsaFen.Entities {
    #region Door

    public class Door : Entity, IEnterableDestination, IEnterable {
        bool open;
        bool wrongWarp;
        bool unhide;
        bool exitToOverworld;

        public override List<FieldInfo> GatherFields(List<FieldInfo> fields) {
            return base.GatherFields(fields.Add(typeof(Door).GetFields(Entity.PubPrivInst)));
        }

        /// <summary>
        /// Custom prompt returned for door-game doors that have not been opened yet.
        /// </summary>
        [Localizable(false, "Button hint shown when player can pick a door for a prize in a game of chance")]
        public static string ChooseText = "[[UP]]Choose";

        #region IEnterableDestination Members

        public ZoneDestination Destination { get; private set; }

        #endregion

        public Door(int id, JVal data, RectangleF area)
            : this(id, data, PositionFromArea(area)) {
        }

        public Door(int id, JVal data, Vector2 pos)
            : base(id, Assets.Get<ISprite>(AssetType.DoorSprite), data, pos) {
            ApplyPhysics = false;
            CanBeKilled = false;
            DoNotAutoActivate = true;
            CanBeLit = true;
            HasDropShadow = false;
            DrawOrder = Sprites.SpriteDrawOrder.UnderBlocks;
        }

        public override void SetProperties(JVal json) {
            base.SetProperties(json);
            // The destination is parsed from the same JSON object as the door's own flags.
            this.Destination = ZoneDestination.FromJson(json);

            if (json.ContainsKey("wrongWarp")) {

                if (json["wrongWarp"].IsBool) {
                    wrongWarp = (bool)json["wrongWarp"];
                }

            }

            if (json.ContainsKey("exitToOverworld")) {

                if (json["exitToOverworld"].IsBool) {
                    exitToOverworld = (bool)json["exitToOverworld"];
                }

            }

            if (json.ContainsKey("unhide")) {

                if (json["unhide"].IsBool) {
                    unhide = (bool)json["unhide"];
                }

            }

            // A positive index marks the door as a door-game choice; the default of 0 keeps it an
            // ordinary door.
            if(json.ContainsKey("doorGameIndex")) {
                if(json["doorGameIndex"].IsNumber) {
                    this.DoorGameIndex = (int)json["doorGameIndex"];
                }
            }


            if (json.ContainsKey("hidePrompt")) {

                if (json["hidePrompt"].IsBool) {
                    this.HideEnterPrompt = true;
                }

            }

        }

        protected override BaseAI CreateAI() {
            return null;
        }

        protected override Entity _Clone() {
            return new Door(ID, data, new Vector2(X, Y));
        }

        /// <summary>
        /// The door must be visible: unhidden, lit, or on a map without lighting. The source must
        /// also stand within 0.75 horizontally and within 1 of the point one unit above the door.
        /// With the door at Y=10, a source at 9.5 gives |9.5-10+1| = 0.5, which passes; a source at
        /// 10.5 gives 1.5, which fails.
        /// </summary>
        private bool CanEnter(Entity source) {
            return (unhide || IsLit || !Map.Parent.HasLighting)
                && Math.Abs(source.X - X) <= 0.75
                && Math.Abs(source.Y - Y + 1) <= 1;
        }

        #region IEnterable Members

        public EnterPrompt GetEnterPrompt(Entity source) {
            if (!CanEnter(source)) {
                // The default prompt stands for no prompt when the door cannot be entered.
                return default(EnterPrompt);
            }

            return new EnterPrompt(InputDirection.Up, TimeSpan.Zero);
        }

        /// <summary>
        /// Returns null for ordinary doors, ChooseText for unopened door-game doors, and an empty
        /// string once such a door is open.
        /// </summary>
        public string GetCustomEnterPrompt(Entity source) {
            if(DoorGameIndex > 0) {
                if (!this.IsOpen) {
                    return ChooseText;
                } else {
                    return "";
                }
            } else {
                return null;
            }
        }

        public bool TryEnter(Entity source, InputDirection input, bool held) {
            // Only a fresh press enters; holding the input never does.
            if (held) {
                return false;
            }

            return input == InputDirection.Up && CanEnter(source);
        }

        public bool Enter(Entity source) {
            // Door-game doors never return true. An unopened one passes control to the game's door
            // game instead of zoning.
            if(DoorGameIndex > 0) {
                if (this.open) {
                    return false;
                }
                else {
                    (Core.CurrentMode as Game).EnterDoorGame(this);
                    return false;
                }
            }
            if (source != null) {
                // Stop the source so it does not keep walking while the transition runs.
                source.Move(InputDirection.None);
                source.SpeedX = 0;
            }

            this.open = true;
            Audio.PlaySound(AssetType.SfxDoorOpen, 1, 1);
            if (exitToOverworld) {
                Core.GameState.CurrentOverworld.ClearCurrent();
                Core.Container.EnterOverworld(null, false, false);
            } else {
                // Fades out over 0.25 s, pauses 0.05 s, then fades back in over 0.25 s without
                // stopping the music. A wrong-warp door adds the wrong sound.
                Core.Zone(Destination,
                    new FadeTransition(true, 0.25) {
                        NextTransition = new FadeTransition(false, 0.25),
                        TransitionPauseTime = TimeSpan.FromSeconds(0.05),
                        StopMusic = false,
                        Sound = wrongWarp ? Assets.Get<Sound>(AssetType.SfxWrong) : null
                    }
                );
            }
            return true;
        }

        /// <summary>
        /// Opens the door without zoning; the sound is optional.
        /// </summary>
        public void ForceOpen(bool playSfx) {
            this.open = true;
            if(playSfx) {
                Audio.PlaySound(AssetType.SfxDoorOpen, 1, 1);
            }
        }

        /// <summary>
        /// Yields 1 once, then 1 minus progress over 1.5 s of real time, then 0 for 0.5 s with the
        /// door shown shut again. After that it zones to Destination with no transition.
        /// </summary>
        private IEnumerable<double> EnterRoutine(Entity source) {
            source.Move(InputDirection.None);
            source.SpeedX = 0;

            this.open = true;
            Audio.PlaySound(AssetType.SfxDoorOpen, 1, 1);

            yield return 1;

            CoDelay delay = new CoDelay(TimeSpan.FromSeconds(1.5), CoDelay.DelayType.Real);

            while (!delay.Done) {
                delay.Update();

                yield return 1 - delay.Progress;
            }

            delay = new CoDelay(TimeSpan.FromSeconds(0.5), CoDelay.DelayType.Real);

            while (!delay.Done) {
                this.open = false;
                delay.Update();
                yield return 0;
            }

            Core.Zone(Destination, null);
        }

        #endregion

        protected override ISpriteFrame GetTex() {
            // An open door shows the sprite's moving frame.
            if (!open) {
                return base.GetTex();
            } else {
                return Sprite.GetMoving(animState, Carrying);
            }
        }
        #region overrides

        public override bool ApplyMovementPhysics {
            get {
                return false;
            }
        }

        public override bool IsEnemy {
            get {
                return false;
            }
        }

        /// <summary>
        /// The door is hidden unless the JSON set unhide.
        /// </summary>
        public override bool Hidden {
            get {
                return !unhide;
            }
        }

        public bool WrongWarp { get { return wrongWarp; } }
        public int DoorGameIndex { get; set; }
        public bool DoorGamePrize { get; set; }
        public bool IsOpen { get { return open; } }
        public bool HideEnterPrompt { get; set; }
        public bool ExitToOverworld { get { return exitToOverworld; } }
        #endregion
    }
    #endregion
}
