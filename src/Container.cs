/*
 * Runs the game's top-level loop: it owns a stack of Mode screens, turns raw keyboard and gamepad
 * events into one input per kind per frame, animates the switch between modes, and draws the top
 * mode scaled into the window. The constructor and LoadContent prepare config, audio, assets and
 * render targets; Update shows nothing but the loading animation until content and assets report
 * ready, then queues a splash screen. ChangeMode only records nextMode, and the next Update turns
 * it into a three-step tween sequence that plays the outgoing transition, pauses, replaces the
 * whole stack and plays the incoming transition. Bound input handlers write into the inputs
 * dictionary and the navigation fields, and Update hands those to the top mode in
 * AggregateInputType order unless a transition is running. Render draws the mode into a Core
 * render target and then upscales it through the NTSC pass, a linear downscale of an oversized
 * copy, or a plain integer scale.
 */
using System;
using System.Collections.Generic;
using Franca;
using Franca.Gif;
using Franca.Tweening;
using RalsaFen.Entities;
using RalsaFen.GUI;
using RalsaFen.Localization;
using RalsaFen.Maps;
using RalsaFen.NTSC;
using RalsaFen.NTSC.GeneratorComponents;
using RalsaFen.Particles;
using RalsaFen.Scenes;
using RalsaFen.Scenes.MainScript;
using RalsaFen.Sprites;
using RalsaFen.Transitions;

namespace RalsaFen
{
    /// <summary>
    /// Game container that holds every piece of shared screen, input and transition state; most
    /// entry points (EnterLevel, EnterOverworld, StartGame, SaveAndExitToTitle) end by queuing a
    /// new mode through ChangeMode rather than swapping it at once.
    /// </summary>
    public class Container : GameContainer
    {
        /// <summary>
        /// Extra opacity multiplied into every final draw of the picture; this class assigns it
        /// only in this initializer.
        /// </summary>
        private double screenAlpha = 1;
        /// <summary>
        /// Game-state flag name; while it is set, EnterOverworld and SaveAndExitToTitle swap the
        /// active player back to Yuzu before leaving the level.
        /// </summary>
        public const string OniFinalFightActiveFlag = "Oni final fight active";
        /// <summary>
        /// The active mode is always the last entry of modeStack; null when the stack has not been
        /// created yet or is empty, which many callers below test for.
        /// </summary>
        private Mode mode => modeStack == null || modeStack.Count == 0 ? null : modeStack[modeStack.Count - 1];
        private SpriteBatch batch;
        /// <summary>
        /// Becomes true once, in Update, after content and assets are ready; until then Update
        /// returns early and Render shows the loading animation.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Intermediate target for the non-integer scaling path; it is replaced by a new one only
        /// when it is too small, so it keeps its largest size.
        /// </summary>
        private RenderTarget scaleTarget;
        /// <summary>
        /// Default pause, in seconds, between the end of the outgoing transition and the stack
        /// swap; see GetTransitionPause.
        /// </summary>
        public const double TransitionPauseSeconds = 0.5;
        /// <summary>
        /// Entity names whose missing-map warning has already been printed, so each such warning is
        /// written at most once.
        /// </summary>
        private HashSet<string> levelWarnings;

        /// <summary>
        /// Gamepad buttons bound to the gameplay Main button; rebuilt by BindKeys and checked by
        /// Accept to tell whether the Accept press came from one of them.
        /// </summary>
        HashSet<GamepadButtons> primaryAcceptButtons = new HashSet<GamepadButtons>();
        /// <summary>
        /// Gamepad buttons bound to Alt; checked by Cancel.
        /// </summary>
        HashSet<GamepadButtons> primaryCancelButtons = new HashSet<GamepadButtons>();
        /// <summary>
        /// Gamepad buttons bound to Special; checked by MenuSpecial.
        /// </summary>
        HashSet<GamepadButtons> primarySpecialButtons = new HashSet<GamepadButtons>();

        /// <summary>
        /// Keyboard keys bound to Main, matched against the physical key of an Accept press.
        /// </summary>
        HashSet<Key> primaryAcceptKeys = new HashSet<Key>();
        /// <summary>
        /// Keyboard keys bound to Alt, matched by Cancel.
        /// </summary>
        HashSet<Key> primaryCancelKeys = new HashSet<Key>();
        /// <summary>
        /// Keyboard keys bound to Special, matched by MenuSpecial.
        /// </summary>
        HashSet<Key> primarySpecialKeys = new HashSet<Key>();
        
        /// <summary>
        /// One entry per input kind for the current frame; each handler overwrites its entry, so
        /// when several events of one kind arrive in a frame only the last is dispatched.
        /// </summary>
        private Dictionary<AggregateInputType, GameInputTuple> inputs = new Dictionary<AggregateInputType, GameInputTuple>();

        /// <summary>
        /// Modes from bottom to top; PushMode and PopMode work on it directly, while a transition
        /// replaces its whole content with the single incoming mode.
        /// </summary>
        private List<Mode> modeStack;
        /// <summary>
        /// Mode queued by ChangeMode; Update takes it, clears this field and builds the transition
        /// sequence from it.
        /// </summary>
        private Mode nextMode;
        /// <summary>
        /// Tween sequence of the running mode change; Transitioning reads its state.
        /// </summary>
        private TweenSequence transition;
        /// <summary>
        /// Largest-magnitude value seen last frame for each stick axis across all polled gamepads;
        /// passed into each new stick GameInput as the previous value.
        /// </summary>
        private Dictionary<GamepadAxis, double> lastAxisValue;
        /// <summary>
        /// Repeat gate for horizontal menu navigation; Update lets navHEvent reach the mode only
        /// when TryInput accepts it.
        /// </summary>
        private KeyRepeat keyRepeatH;
        /// <summary>
        /// Horizontal navigation direction of this frame, written by SetNav and reset with
        /// navHEvent at the end of the input step.
        /// </summary>
        private InputDirection navHDir;
        private GameInput navHEvent;
        /// <summary>
        /// Repeat gate for vertical navigation, kept apart from the horizontal one so each axis
        /// repeats on its own.
        /// </summary>
        private KeyRepeat keyRepeatV;
        private InputDirection navVDir;
        private GameInput navVEvent;
        /// <summary>
        /// Filter used by Render when Core.NTSC is on; sized to the base screen resolution in the
        /// constructor.
        /// </summary>
        private NTSCify ntscify;
        /// <summary>
        /// Platform time seen by the loading-animation clock on its previous call; zero means the
        /// clock has not run yet.
        /// </summary>
        private TimeSpan lastGifPlatformTime;
        /// <summary>
        /// Accumulated play time of the loading animation, advanced in clamped steps by the clock
        /// delegate set in LoadContent.
        /// </summary>
        private TimeSpan gifTime;
        private TextureGifInstance loadingGif;
        /// <summary>
        /// Screen state last saved to the device config; the resolution handler saves the window
        /// style only when the state differs from this.
        /// </summary>
        private ScreenState lastScreenState;

        /// <summary>
        /// Builds the window before any content is loaded: speedrun support, key-repeat gates,
        /// vsync from the saved config, axis history, window-style saving, starting screen state,
        /// particle pool and NTSC filter.
        /// </summary>
        public Container(string anchor, int width, int height, List<string> args) : base(anchor, width, height)
        {
            Console.WriteLine("Initializing SpeedrunHelper");
            SpeedrunHelper.Initialize();
            this.levelWarnings = new HashSet<string>();
            this.keyRepeatH = new KeyRepeat();
            this.keyRepeatV = new KeyRepeat();
            // The saved vsync choice is stored in Core and applied to the window right away.
            Core.VSync = DeviceConfig.GetVSync();
            this.ApplyVSync(Core.VSync);
            this.Title = "RalsaFen";
            this.Resizable = true;
            // Every stick axis starts at zero so the first frame's stick events have a previous
            // value; Update looks axes up by key in this dictionary.
            this.lastAxisValue = new Dictionary<GamepadAxis, double>()
            {
                { GamepadAxis.LeftX, 0 },
                { GamepadAxis.LeftY, 0 },
                { GamepadAxis.RightX, 0 },
                { GamepadAxis.RightY, 0 },
            };
            // On every resolution change the viewport is reset to the full new size; the window
            // style is written to the device config only when fullscreen/windowed state actually
            // changed.
            this.OnResolutionChanged += (container, width, height) =>
            {
                container.GraphicsDevice.Viewport = new Rectangle(0, 0, width, height);
                if (container.ScreenState != this.lastScreenState)
                {
                    this.lastScreenState = container.ScreenState;
                    // Any state other than Core.FullscreenState is saved as Windowed.
                    WindowType windowType = container.ScreenState == Core.FullscreenState ? WindowType.Fullscreen : WindowType.Windowed;
                    DeviceConfig.SaveOption("WindowStyle", windowType, (int)windowType);
                }
            };
            this.AltEnterFullscreenMode = Core.FullscreenMode;
            // On the platform flagged by GamePlatform.IsSteamDeck the game always starts
            // fullscreen and the Alt+Enter toggle is turned off; elsewhere the saved window style
            // decides.
            if (GamePlatform.IsSteamDeck)
            {
                this.DisableAltEnter = true;
                this.lastScreenState = Core.FullscreenState;
                this.SetResolution(Core.FullscreenState); 
            }
            else if (DeviceConfig.GetWindowStyle() == WindowType.Fullscreen)
            {
                this.lastScreenState = Core.FullscreenState;
                this.SetResolution(Core.FullscreenState);
            }
            else
            {
                // Windowed start keeps the current resolution and only records the state so the
                // first resize is compared against it.
                this.lastScreenState = ScreenState.Windowed;
            }
            // Particle pool set up with 1024 entries before any mode can spawn particles.
            ParticlePool.Init(1024);
            this.modeStack = new List<Mode>();
            this.ntscify = new NTSCify(Core.ScreenWidth, Core.ScreenHeight, SignalPreset.Composite, ScreenPreset.CurvedCRT);
            // The NTSC signal generator reads the container's live frame rate through this
            // delegate.
            SignalGenerator.GetFPS = () => this.FPS;
            Core.CheatsEnabled = Program.EnableCheats;
            this.IsMouseVisible = false;
        }

        /// <summary>
        /// Maps the stored vsync choice onto the window: Adaptive gives VSync true with
        /// VerticalSync style, Off gives VSync false with no style, and every other value gives
        /// VSync true with no style.
        /// </summary>
        public void ApplyVSync(VSyncOptions vsync)
        {
            switch (vsync)
            {
                case VSyncOptions.Adaptive:
                    Console.WriteLine("Adaptive VSync");
                    this.VSync = true;
                    this.VSyncStyle = VSyncStyle.VerticalSync;
                    break;
                case VSyncOptions.Off:
                    Console.WriteLine("VSync off");
                    this.VSync = false;
                    this.VSyncStyle = VSyncStyle.None;
                    break;
                default:
                    Console.WriteLine("VSync on");
                    this.VSync = true;
                    this.VSyncStyle = VSyncStyle.None;
                    break;
            }
        }

        /// <summary>
        /// Entry point for binding; the two-argument overload does the real work using the root of
        /// the device config.
        /// </summary>
        public override void BindKeys()
        {
            // Modifier keys are turned off before the binds are built.
            this.Input.DisableModifierKeys = true;
            this.BindKeys(DeviceConfig.ConfigRoot);
        }

        /// <summary>
        /// Callback target for every bound action; wraps the raw event info and forwards to the
        /// dispatcher.
        /// </summary>
        private void InputEventRaw(InputEvent e, BindType type)
        {
            this.InputEventHandler(e, type, new InputInfo(e.Info));
        }

        /// <summary>
        /// Routes a bound action to its handler by BindType. The four move binds share Move and the
        /// four menu binds share Navigate, both reading the direction from info.Info; OpenMenu goes
        /// to BackButton and OpenInventory to StartButton. Unknown types are only logged.
        /// </summary>
        private void InputEventHandler(InputEvent e, BindType type, InputInfo info)
        {
            switch (type)
            {
                case BindType.Up:
                case BindType.Left:
                case BindType.Down:
                case BindType.Right:
                    this.Move(e, info); break;
                case BindType.Main: this.MainButton(e, info); break;
                case BindType.Alt: this.AltButton(e, info); break;
                case BindType.Special: this.SpecialButton(e, info); break;
                case BindType.OpenMenu: this.BackButton(e, info); break;
                case BindType.OpenInventory: this.StartButton(e, info); break;
                case BindType.MenuUp:
                case BindType.MenuLeft:
                case BindType.MenuDown:
                case BindType.MenuRight:
                    this.Navigate(e, info); break;
                case BindType.Accept: this.Accept(e, info); break;
                case BindType.Cancel: this.Cancel(e, info); break;
                case BindType.Menu3: this.MenuSpecial(e, info); break;
                default: Console.WriteLine($"Unknown bind type '{type}' in InputEventHandler!"); break;
            }
        }

        /// <summary>
        /// Rebuilds all input bindings from a device config: clears change flags, rebinds debug and
        /// fullscreen keys, installs the keyboard and gamepad binds, then refreshes the primary key
        /// and button sets.
        /// </summary>
        public void BindKeys(JVal deviceConfig)
        {
            // Update rebinds whenever either flag is set, so both are cleared before the new binds
            // are installed.
            KbBindings.HaveBindsChanged = false;
            GpBindings.HaveBindsChanged = false;
            Console.WriteLine("Binding keys");
            // Cached macro strings are invalidated because they may show the old binds.
            StringMacros.InvalidateCache();
            // This calls the container base, not the override above, so there is no recursion.
            base.BindKeys();
            base.Input.SetDeadzoneProcessing(DeadzoneProcessingStyle.SquarePyramid);
            // Everything bound so far is removed, leaving only the debug key, fullscreen key and
            // config binds added below.
            base.Input.Binds.Clear();
            base.Input.Bind(
                Key.F3,
                Franca.InputType.Down,
                e =>
                {
                    // The debug menu key does nothing unless the debug menu is enabled and the top
                    // mode implements IDebugMenuCapable.
                    if (!Core.DebugMenuEnabled)
                        return;
                    IDebugMenuCapable debugMenuMode = this.mode as IDebugMenuCapable;
                    if (debugMenuMode != null)
                        debugMenuMode.OpenCloseDebugMenu(new GameInput(e));
                });
            base.Input.Bind(
                Key.F11,
                Franca.InputType.Down,
                e => {
                    // Core.DisableF11Fullscreen turns the fullscreen key off without unbinding it.
                    if (Core.DisableF11Fullscreen)
                        return;
                    Core.ToggleFullscreen();
                },
                int.MaxValue - 1
            );
            // Both keyboard and gamepad binds report through InputEventRaw, so both devices share
            // the same dispatch path.
            var cbs = new BindCallbacks(base.Input, this.InputEventRaw);
            KbBindings.SetBinds(deviceConfig, cbs);
            GpBindings.SetBinds(deviceConfig, cbs);

            {
                // The primary sets are cleared before refilling, so keys or buttons removed from
                // the config no longer count as primary.
                this.primaryAcceptButtons.Clear();
                this.primaryAcceptKeys.Clear();
                this.primaryCancelButtons.Clear();
                this.primaryCancelKeys.Clear();
                this.primarySpecialButtons.Clear();
                this.primarySpecialKeys.Clear();

                // Binding lists may hold empty slots; only slots with a value are added.
                foreach (Key? bind in Bindings.GetBinds<Key>(KbBindings.CurrentBindings, BindType.Main))
                {
                    if (bind.HasValue)
                        this.primaryAcceptKeys.Add(bind.Value);
                }
                foreach (Key? bind in Bindings.GetBinds<Key>(KbBindings.CurrentBindings, BindType.Alt))
                {
                    if (bind.HasValue)
                        this.primaryCancelKeys.Add(bind.Value);
                }
                foreach (Key? bind in Bindings.GetBinds<Key>(KbBindings.CurrentBindings, BindType.Special))
                {
                    if (bind.HasValue)
                        this.primarySpecialKeys.Add(bind.Value);
                }
                foreach (GamepadButtons? bind in Bindings.GetBinds<GamepadButtons>(GpBindings.CurrentBindings, BindType.Main))
                {
                    if (bind.HasValue)
                        this.primaryAcceptButtons.Add(bind.Value);
                }
                foreach (GamepadButtons? bind in Bindings.GetBinds<GamepadButtons>(GpBindings.CurrentBindings, BindType.Alt))
                {
                    if (bind.HasValue)
                        this.primaryCancelButtons.Add(bind.Value);
                }
                foreach (GamepadButtons? bind in Bindings.GetBinds<GamepadButtons>(GpBindings.CurrentBindings, BindType.Special))
                {
                    if (bind.HasValue)
                        this.primarySpecialButtons.Add(bind.Value);
                }
            }
        }

        /// <summary>
        /// Stops both navigation repeats; called on every stack change so a held direction does not
        /// keep repeating into the newly shown mode.
        /// </summary>
        public void StopKeyRepeat()
        {
            this.keyRepeatH.Stop();
            this.keyRepeatV.Stop();
        }

        /// <summary>
        /// Handler for the four move binds; the bound info value is the direction.
        /// </summary>
        private void Move(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            // Also called straight from the stick polling in Update, which builds its own
            // GameInput.
            this.Move(gameEvt, (InputDirection)info.Info);
        }

        /// <summary>
        /// Records a move under the aggregate type for its direction; None or any other direction
        /// is ignored, and a later move of the same direction in the same frame replaces the
        /// earlier one.
        /// </summary>
        private void Move(GameInput gameEvt, InputDirection direction)
        {
            GameInputInfo gameInfo = new GameInputInfo(direction);
            switch (direction)
            {
                case InputDirection.Down:
                    inputs[AggregateInputType.MoveDown] = new GameInputTuple(gameEvt, gameInfo);
                    break;
                case InputDirection.Up:
                    inputs[AggregateInputType.MoveUp] = new GameInputTuple(gameEvt, gameInfo);
                    break;
                case InputDirection.Left:
                    inputs[AggregateInputType.MoveLeft] = new GameInputTuple(gameEvt, gameInfo);
                    break;
                case InputDirection.Right:
                    inputs[AggregateInputType.MoveRight] = new GameInputTuple(gameEvt, gameInfo);
                    break;
            }
        }

        /// <summary>
        /// Stores a menu direction in the horizontal or vertical slot so the two axes repeat on
        /// their own; the last write in a frame wins and other directions change nothing.
        /// </summary>
        private void SetNav(InputDirection dir, GameInput e)
        {
            switch (dir)
            {
                case InputDirection.Left:
                case InputDirection.Right:
                    this.navHDir = dir;
                    this.navHEvent = e;
                    break;
                case InputDirection.Up:
                case InputDirection.Down:
                    this.navVDir = dir;
                    this.navVEvent = e;
                    break;
                default: return;
            }
        }

        /// <summary>
        /// Handler for the four menu binds; with no active mode the press still changes the
        /// controller type but is not stored.
        /// </summary>
        private void Navigate(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            if (this.mode != null)
                this.SetNav((InputDirection)info.Info, gameEvt);
        }

        /// <summary>
        /// Records an Accept press under both Accept and OpenUrl with the same tuple, so the mode
        /// receives both calls in the same frame.
        /// </summary>
        private void Accept(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            // True when the physical key or gamepad button is also bound to Main. Example: a key
            // bound to both Main and Accept gives true, so the info flag below is false; a key
            // bound only to Accept gives true for the flag.
            bool isPrimaryKey = (e.KeyBind.HasValue && primaryAcceptKeys.Contains(e.KeyBind.Value.PhysicalKey)) || (e.GamepadBind.HasValue && primaryAcceptButtons.Contains(e.GamepadBind.Value.Button));
            var gameInfo = new GameInputInfo(InputDirection.None, !isPrimaryKey);
            inputs[AggregateInputType.OpenUrl] = new GameInputTuple(gameEvt, gameInfo);
            inputs[AggregateInputType.Accept] = new GameInputTuple(gameEvt, gameInfo);
        }

        private void Cancel(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            // Same test against the Alt binds: a Cancel press from a key also bound to Alt gives
            // the flag false.
            bool isPrimaryKey = (e.KeyBind.HasValue && primaryCancelKeys.Contains(e.KeyBind.Value.PhysicalKey)) || (e.GamepadBind.HasValue && primaryCancelButtons.Contains(e.GamepadBind.Value.Button));

            var gameInfo = new GameInputInfo(InputDirection.None, !isPrimaryKey);
            inputs[AggregateInputType.Cancel] = new GameInputTuple(gameEvt, gameInfo);
        }

        private void MenuSpecial(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            // Same test against the Special binds; unlike Accept and Cancel the result is passed
            // into the info without negation.
            bool isPrimarySpecialButton = (e.KeyBind.HasValue && primarySpecialKeys.Contains(e.KeyBind.Value.PhysicalKey)) || (e.GamepadBind.HasValue && primarySpecialButtons.Contains(e.GamepadBind.Value.Button));

            var gameInfo = new GameInputInfo(InputDirection.None, isPrimarySpecialButton);
            inputs[AggregateInputType.MenuSpecial] = new GameInputTuple(gameEvt, gameInfo);
        }

        /// <summary>
        /// Main, Alt, Special, Back and Start handlers all record a bare tuple with no direction
        /// info.
        /// </summary>
        private void MainButton(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            inputs[AggregateInputType.MainButton] = new GameInputTuple(gameEvt);
        }

        private void AltButton(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            inputs[AggregateInputType.AltButton] = new GameInputTuple(gameEvt);
        }

        private void SpecialButton(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            inputs[AggregateInputType.SpecialButton] = new GameInputTuple(gameEvt);
            // Marks the special button as held for CheckCheat; Update resets this to false at the
            // start of each frame, so it only holds while the button keeps reporting held.
            cheatBtnHeld = gameEvt.IsHeld();
        }

        private void BackButton(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            inputs[AggregateInputType.BackButton] = new GameInputTuple(gameEvt);
        }

        private void StartButton(InputEvent e, InputInfo info)
        {
            var gameEvt = new GameInput(e);
            this.ChangeInputDevice(gameEvt);
            inputs[AggregateInputType.StartButton] = new GameInputTuple(gameEvt);
        }

        /// <summary>
        /// Convenience form that reads the device and gamepad from the event.
        /// </summary>
        public void ChangeInputDevice(GameInput e)
        {
            this.ChangeInputDevice(e.Device, e.Gamepad);
        }

        /// <summary>
        /// Picks the controller type used for prompts in three fallback steps: the gamepad vendor
        /// string, then a fixed list of gamepad GUIDs, then the operating system name. Keyboard
        /// input switches at once; a gamepad event with no gamepad object, or any other device,
        /// changes nothing.
        /// </summary>
        public void ChangeInputDevice(InputDevice device, Gamepad gp)
        {
            if (device == InputDevice.Keyboard)
            {
                Core.SwitchControllerType(ControllerType.Keyboard);
                return;
            }
            if (device == InputDevice.Gamepad && gp != null)
            {
                var deviceKey = gp.Vendor;
                bool changed = false;
                // Known vendor strings each map straight to one controller type.
                switch (deviceKey)
                {
                    case "Microsoft":
                        Core.SwitchControllerType(ControllerType.XboxGamepad);
                        changed = true; break;
                    case "SNES USB":
                        Core.SwitchControllerType(ControllerType.SnesUsbGamepad);
                        changed = true; break;
                    case "Nintendo":
                        Core.SwitchControllerType(ControllerType.NintendoSwitchGamepad);
                        changed = true; break;
                    case "Sony":
                        Core.SwitchControllerType(ControllerType.PlayStationGamepad);
                        changed = true; break;
                }
                if (!changed)
                {
                    // With no vendor match the GUID is compared against a fixed list, each of
                    // which maps to the SnesUsbGamepad type.
                    deviceKey = gp.Guid;
                    switch (deviceKey)
                    {
                        case "83056020":
                        case "8f0e1330":
                        case "100801e5":
                        case "79001100":
                        case "9b280300":
                            Core.SwitchControllerType(ControllerType.SnesUsbGamepad);
                            changed = true; break;
                    }
                }
                if (!changed)
                {
                    // Last fallback by operating system; desktop systems and any unlisted system
                    // use the XInputGamepad type, so this step always sets some type.
                    deviceKey = Platform.OS;
                    switch (deviceKey)
                    {
                        case "Switch":
                            Core.SwitchControllerType(ControllerType.NintendoSwitchGamepad); break;
                        case "Xbox 360":
                        case "Xbox One":
                            Core.SwitchControllerType(ControllerType.XboxGamepad); break;
                        case"PlayStation 4":
                        case "PlayStation 3":
                        case "PS Vita":
                            Core.SwitchControllerType(ControllerType.PlayStationGamepad); break;
                        case "Windows":
                        case "Mac OS X":
                        case "Linux":
                        default:
                            Core.SwitchControllerType(ControllerType.XInputGamepad); break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs once before the first Update: decompressor and scene tables first, the loading
        /// animation before base content loading so it can be shown while content arrives, then
        /// graphics, audio, Core references, render targets, assets and config options.
        /// </summary>
        public override void LoadContent()
        {
            Console.WriteLine("Initializing Decompressor");
            Decompressor.Init();
            Console.WriteLine("Reflecting cutscenes");
            Scene.CheckScenes();
            Scene.InitScenes();
            Console.WriteLine("Decoding loading gif");
            // The animation gets its own clock: the first call sets the last time so its delta is
            // zero, and each later step is clamped to 0.1 s. Example: a 2 s stall between calls
            // advances the animation by only 0.1 s.
            this.loadingGif = (TextureGifInstance)LoadingGif.Load().CreateInstance(() =>
            {
                if (this.lastGifPlatformTime == TimeSpan.Zero)
                    this.lastGifPlatformTime = Platform.Time;
                var time = Platform.Time;
                var delta = time - this.lastGifPlatformTime;
                this.lastGifPlatformTime = time;
                this.gifTime += TimeSpan.FromSeconds(Math.Min(0.1, delta.TotalSeconds));
                return this.gifTime;
            });
            Console.WriteLine("Loading content");
            base.LoadContent();
            base.GraphicsDevice.DefaultFontManager = new SpriteFontManager(base.GraphicsDevice, 1024, 1024, false, ManagerResizeMode.None);
            this.batch = new SpriteBatch(base.GraphicsDevice);
            Console.WriteLine("Initializing audio");
            Audio.Init(this.AudioContext);
            Console.WriteLine("Setting references");
            // Core references are set before Core.Init and before render targets and assets are
            // created, since those steps run after this point.
            Core.GraphicsDevice = base.GraphicsDevice;
            Core.Container = this;
            Core.Content = base.Content;
            Console.WriteLine("Setting default ColorProfile");
            Core.Colors = new ColorProfile();
            Console.WriteLine("Initializing Core");
            Core.Init();
            Console.WriteLine("Creating render targets");
            Core.CreateRenderTargets(Core.ScreenWidth, Core.ScreenHeight);
            Console.WriteLine("Initializing assets");
            Assets.Init(base.Content, this.AudioContext);
            Console.WriteLine("Initializing device config values");
            DeviceConfig.InitOptions();
        }

        /// <summary>
        /// Leaves an active custom level loader and clears it; returns true only when there was
        /// one, and callers then skip their own level or overworld change.
        /// </summary>
        public bool ExitFromLoader()
        {
            if (Core.CustomLevelLoader == null)
                return false;
            Core.CustomLevelLoader.Exit();
            Core.CustomLevelLoader = null;
            return true;
        }

        /// <summary>
        /// Enters the village by its overworld level index, not from a cutscene.
        /// </summary>
        public bool EnterVillage()
        {
            return this.EnterLevel("village", OverworldState.VillageLevelIndex, false);
        }

        /// <summary>
        /// Index-based entry: entityName stays null, so the overworld records the entry by index
        /// and a missing map is logged every time.
        /// </summary>
        public bool EnterLevel(string level, int levelIndex, bool fromCutscene)
        {
            return this.EnterLevel(new ZoneDestination(level), levelIndex, null, fromCutscene);
        }

        /// <summary>
        /// Entity-based entry: the index is -1 and the overworld records the entry by entity name.
        /// </summary>
        public bool EnterLevel(ZoneDestination level, string entityName, bool fromCutscene)
        {
            return this.EnterLevel(level, -1, entityName, fromCutscene);
        }

        /// <summary>
        /// Queues a Game mode for a destination. With a custom loader active it only exits the
        /// loader; a missing map returns false; otherwise an optional pre-cutscene is prepared, the
        /// overworld records the entry and the new Game is queued, returning true.
        /// </summary>
        private bool EnterLevel(ZoneDestination dest, int levelIndex, string entityName, bool fromCutscene)
        {
            if (Core.CustomLevelLoader != null && this.ExitFromLoader())
                return true;
            Map map = Assets.GetMap(dest.MapName);
            if (map == null)
            {
                // Index-based attempts always log; entity-based attempts log only the first time
                // for that entity name.
                bool log = true;
                if (entityName != null)
                {
                    log = !this.levelWarnings.Contains(entityName);
                    this.levelWarnings.Add(entityName);
                }
                if (log)
                    Console.WriteLine("Tried to zone to '{0}' from overworld but that map was not loaded", dest.MapName);
                return false;
            }
            Scene scene = null;
            CutsceneInfo info = map.GetCutsceneInfo(Core.GetActivePlayer());
            // The pre-cutscene is skipped when arriving from a cutscene; PrepScene may replace the
            // scene through ref and may supply its own map, which then replaces the destination
            // map.
            if (!info.PreCutscene.IsNullOrEmpty() && !fromCutscene)
            {
                scene = Scene.FromName(info.PreCutscene);
                Map preCutsceneMap = Scene.PrepScene(ref scene, info.PreCutscene, info.PreCutsceneMap);
                if (preCutsceneMap != null)
                    map = preCutsceneMap;
            }
            if (entityName == null)
                Core.GameState.CurrentOverworld.EnterLevel(levelIndex);
            else
                Core.GameState.CurrentOverworld.EnterLevel(entityName);
            // Only queues the mode; the actual swap happens in a later Update through the
            // transition sequence.
            this.ChangeMode(new Game(
                this,
                map,
                dest.Position,
                scene,
                dest.Flip
            ));
            return true;
        }

        /// <summary>
        /// Returns from a level to the overworld. It first undoes the Oni fight swap and ends any
        /// super state unless temporary state is kept; when a post-cutscene applies it may play
        /// that instead and skip the overworld, otherwise it exits the level and queues the
        /// overworld mode.
        /// </summary>
        public void EnterOverworld(MapInstance fromMap = null, bool doPostScene = false, bool preserveTemporaryState = false)
        {
            if (Core.CustomLevelLoader != null && this.ExitFromLoader())
                return;
            if (Core.GameState != null && Core.GameState.HasFlag(OniFinalFightActiveFlag))
            {
                Core.GameState.SwapPlayer(PlayerType.Yuzu, false);
            }
            // The super state is ended only when the player can go super and temporary state is
            // not being preserved.
            if (Core.GetActivePlayer().CanSuper() && !preserveTemporaryState)
                Core.GameState.Super.End(SuperState.EndType.RestoreIfCurrentlySuper, false);
            // Post-cutscenes need both the map just left and doPostScene.
            if (fromMap != null && doPostScene)
            {
                CutsceneInfo info = fromMap.Parent.GetCutsceneInfo(Core.GetActivePlayer());
                if (!info.PostCutscene.IsNullOrEmpty())
                {
                    Scene scene = Scene.FromName(info.PostCutscene);
                    Map postCutsceneMap = Scene.PrepScene(ref scene, info.PostCutscene, info.PostCutsceneMap);
                    // A post-cutscene with its own map becomes a new Game at the origin point, and
                    // the overworld level is not exited.
                    if (postCutsceneMap != null)
                    {
                        this.ChangeMode(new Game(
                            this,
                            postCutsceneMap,
                            new Franca.PointF(),
                            scene,
                            false
                        ));
                        return;
                    }
                    else if (scene != null)
                    {
                        // A post-cutscene without its own map runs inside the current Game; if the
                        // top mode is not a Game the scene is suppressed and the code falls
                        // through to the overworld.
                        Game mode = this.mode as Game;
                        if (mode == null)
                        {
                            Console.WriteLine("Warning! Tried to start post scene '"+info.PostCutscene+"' but current mode was not Game");
                            scene.OnSuppressed(null);
                        }
                        else
                        {
                            mode.StartScene(scene);
                            return;
                        }
                    }
                }
            }
            // The overworld is told the level ended before its mode is queued.
            Core.GameState.CurrentOverworld.ExitLevel();
            this.ChangeMode(new OverworldMode(this, Core.GameState.CurrentOverworld, preserveTemporaryState));
        }

        /// <summary>
        /// Installs a game state and queues the first mode. A new game picks its opening map and
        /// cutscene by the active player and shows an act screen that leads into the Game; a loaded
        /// game goes to the overworld with temporary state kept. In both cases the speedrun state
        /// marks the game as started.
        /// </summary>
        public void StartGame(GameState state, bool isNewGame = true)
        {
            Core.GameState = state;
            if (isNewGame)
            {
                Scene cutscene;
                Map map;
                string actText;
                if (Core.GetActivePlayer() == PlayerType.Kiri)
                {
                    // Starting as Kiri unlocks the ACT1_CLEAR achievement and opens on the act-two
                    // screen.
                    Core.Achievements.Unlock(Achievement.GetAchievement("ACT1_CLEAR"));
                    cutscene = Scene.FromName("KiriandErinbeforeitallbegan");
                    map = Assets.Get<Map>(AssetType.MapErinTraining);
                    actText = ActScreen.Act2Text;
                }
                else
                {
                    cutscene = new CutsceneYuzusFirstMessage();
                    map = Assets.Get<Map>(AssetType.MapKiriSummer);
                    actText = ActScreen.Act1Text;
                }
                // The Game starts at the default point with a one-argument fade transition; the
                // act screen, not the Game, is queued.
                Game g = new Game(this, map, default(PointF), cutscene, false);
                g.Transition = new FadeTransition(false, 1);
                this.ChangeMode(new ActScreen(this, g, actText));
            }
            else
            {
                this.ChangeMode(new OverworldMode(this, Core.GameState.CurrentOverworld, true));
            }
            SpeedrunHelper.State.GameStarted = 1;
        }

        public void StartTitle()
        {
            this.ChangeMode(new Titlescreen(this));
        }

        /// <summary>
        /// Saves and queues the title screen. With enterOverworld the overworld mode is queued and
        /// started at once, but the ChangeMode below then replaces nextMode with the title screen
        /// before any Update can swap the stack.
        /// </summary>
        public void SaveAndExitToTitle(bool enterOverworld = false)
        {
            if (Core.CustomLevelLoader != null && this.ExitFromLoader())
                return;
            // Same Oni fight swap as in EnterOverworld, done before saving.
            if (Core.GameState != null && Core.GameState.HasFlag(OniFinalFightActiveFlag))
            {
                Core.GameState.SwapPlayer(PlayerType.Yuzu, false);
            }
            if (enterOverworld)
            {
                this.EnterOverworld(null, false, false);
                this.StartMode(this.nextMode);
            }
            Core.GameState.Save();
            this.ChangeMode(new Titlescreen(this));
        }

        /// <summary>
        /// Looping sound effects are stopped on every mode start, even when there is no mode to
        /// start.
        /// </summary>
        private void StartMode(Mode mode)
        {
            Audio.StopAllLoopingSfx();
            if (mode == null)
                return;
            mode.Start();
        }

        /// <summary>
        /// Pops and stops every mode; each pop continues the mode it exposes before that one is
        /// popped in turn.
        /// </summary>
        public void ClearMode()
        {
            while (this.mode != null)
            {
                PopMode(true);
            }
        }

        /// <summary>
        /// Queues a mode change; Update performs it. The current mode's transition is replaced by
        /// its default out-transition when it has none or has already started, and when it still
        /// has none its alpha drops to 0 so it hides at once. Calling this twice before Update
        /// keeps only the last mode.
        /// </summary>
        public void ChangeMode(Mode nextMode)
        {
            this.nextMode = nextMode;
            if (this.mode != null)
            {
                if ((this.mode.Transition == null || this.mode.Transition.Started))
                    this.mode.Transition = this.mode.DefaultTransitionOut;
                if (this.mode.Transition == null)
                    this.mode.Alpha = 0;
            }
        }

        /// <summary>
        /// Runs right after the stack was replaced by the incoming mode: clears entity pools,
        /// collects garbage, resets the speedrun cutscene state, picks and starts the
        /// in-transition, then starts the mode.
        /// </summary>
        private void FinishTransitionMode(RalsaFen.Transitions.Transition transitionIn)
        {
            EntityPool.ClearAll();
            GC.Collect();
            SpeedrunHelper.State.Cutscene = 0;
            // A transition that has started and already finished is dropped so it is not reused as
            // the in-transition.
            if (this.mode.Transition != null && this.mode.Transition.Started && !this.mode.Transition.Transitioning)
                this.mode.Transition = null;
            // Order of choice: the outgoing mode's NextTransition, then a transition already set
            // on the incoming mode, then its default in-transition. Example: a Game created with a
            // fade that has not started keeps that fade when the outgoing mode gives no
            // NextTransition.
            this.mode.Transition = transitionIn ?? this.mode.Transition ?? this.mode.DefaultTransitionIn;
            if (this.mode.Transition != null)
                this.mode.Transition.Start();
            this.StopKeyRepeat();
            StartMode(this.mode);
        }

        /// <summary>
        /// Puts a mode on top without any transition: the previous top is paused, repeats stop and
        /// the new mode starts unless start is false. A null mode throws.
        /// </summary>
        public void PushMode(Mode mode, bool start = true)
        {
            if (mode == null)
                throw new ArgumentNullException(nameof(mode));
            Mode lastMode = this.PeekMode();
            if (lastMode != null)
                lastMode.Pause();
            this.modeStack.Add(mode);
            this.StopKeyRepeat();
            if (start)
                this.StartMode(mode);
        }

        /// <summary>
        /// Removes the top mode and returns it, or returns null on an empty stack; stops it unless
        /// stop is false and continues the mode that is now on top.
        /// </summary>
        public Mode PopMode(bool stop = true)
        {
            if (this.modeStack.Count <= 0)
                return null;
            Mode lastMode = this.modeStack[this.modeStack.Count - 1];
            this.modeStack.RemoveAt(this.modeStack.Count - 1);
            this.StopKeyRepeat();
            if (stop)
                lastMode.Stop();
            Mode topMode = this.PeekMode();
            if (topMode != null)
                topMode.Continue();
            return lastMode;
        }

        public Mode PeekMode()
        {
            return this.mode;
        }

        /// <summary>
        /// True while the mode-change sequence exists and its state is anything other than the
        /// enum's default value.
        /// </summary>
        public bool Transitioning => this.transition != null && this.transition.State != default(TweenState);

        public Mode NextMode => this.nextMode;

        /// <summary>
        /// Pause between the two transitions, taken from the outgoing mode. Examples: no mode or no
        /// transition gives 0.5 s, a pause of -1 s also gives 0.5 s, and a pause of 0.2 s is used
        /// as is.
        /// </summary>
        private TimeSpan GetTransitionPause(Mode mode)
        {
            if (mode == null || mode.Transition == null)
                return TimeSpan.FromSeconds(TransitionPauseSeconds);
            if (mode.Transition.TransitionPauseTime < TimeSpan.Zero)
                return TimeSpan.FromSeconds(TransitionPauseSeconds);
            return mode.Transition.TransitionPauseTime;
        }

        /// <summary>
        /// Twelve directions that toggle cheats when entered in order while the special button is
        /// held.
        /// </summary>
        private static readonly List<InputDirection> cheatSequence = new List<InputDirection>()
        {
            InputDirection.Up,
            InputDirection.Up,
            InputDirection.Down,
            InputDirection.Down,
            InputDirection.Left,
            InputDirection.Right,
            InputDirection.Left,
            InputDirection.Right,
            InputDirection.Up,
            InputDirection.Down,
            InputDirection.Up,
            InputDirection.Down,
        };
        /// <summary>
        /// Index of the next expected step in cheatSequence.
        /// </summary>
        private int cheatIndex;

        private bool cheatBtnHeld;

        /// <summary>
        /// Advances or resets the cheat sequence for one move press. Without the special button
        /// held, or when the top mode does not allow cheats, progress is reset. A wrong direction
        /// resets to 0 and is not retried as a first step; after all twelve matches cheats toggle,
        /// a sound plays and the index resets.
        /// </summary>
        private void CheckCheat(InputDirection dir)
        {
            if (!this.cheatBtnHeld)
            {
                this.cheatIndex = 0;
                return;
            }
            IActivateCheatsMode activateCheats = this.mode as IActivateCheatsMode;
            if (activateCheats == null || !activateCheats.CanActivateCheats)
            {
                this.cheatIndex = 0;
                return;
            }
            // Out-of-range indexes are brought back to 0 before the sequence is indexed.
            if (this.cheatIndex >= cheatSequence.Count || this.cheatIndex < 0)
                this.cheatIndex = 0;
            if (cheatSequence[this.cheatIndex] == dir)
                this.cheatIndex++;
            else
                this.cheatIndex = 0;
            if (this.cheatIndex >= cheatSequence.Count)
            {
                Core.CheatsEnabled = !Core.CheatsEnabled;
                // The reveal sound plays when cheats turn on and the menu sound when they turn
                // off.
                Audio.PlaySound(Core.CheatsEnabled ? AssetType.SfxReveal : AssetType.SfxMenu2, 2, 1, false);
                this.cheatIndex = 0;
            }
        }

        /// <summary>
        /// One frame of logic: wait for loading, start any queued mode change, advance time and
        /// tweens, read input, poll sticks, dispatch input to the top mode, update it, then rebind
        /// if the config changed.
        /// </summary>
        public override void Update(TimeSpan gameTime, TimeSpan elapsed)
        {
            this.DisableAltEnter = Core.DisableAltEnterFullscreen;
            // Reset every frame; the special button handler and the MenuSpecial dispatch set it
            // again while the button is held.
            this.cheatBtnHeld = false;
            base.Update(gameTime, elapsed);
            Core.Achievements.Update();

            // Until content and assets are ready the method returns here; the first ready frame
            // sets up entity pools, the map text code file and a fresh game state, and queues the
            // splash screen leading to the title screen.
            if (!this.loaded)
            {
                if (!base.Content.IsContentReady)
                    return;
                if (!Assets.Loaded())
                    return;
                this.loaded = true;
                EntityPool.CheckPools();
                EntityPool.InitPools();
                MapTextGenerator.GenerateCodeFile();
                GC.Collect();
                Core.GameState = new GameState(Palette.RegisterPalette(GameState.DefaultPostcardColors, -1, null));
                ChangeMode(new SplashScreen(this, new Titlescreen(this)));
            }

            // A queued mode becomes a three-step tween sequence; tweens, hitstop and time scales
            // are reset first so nothing from the old mode carries into it.
            if (this.nextMode != null)
            {
                Core.RenderTweens.Clear();
                Core.RealTimeTweens.Clear();
                Hitstop.Clear();
                Time.GameScale = Time.RealScale = 1;
                // Captured now because the step functions run on later frames, after this.mode and
                // nextMode may have changed.
                bool noPriorMode = this.mode == null;
                Mode incomingMode = this.nextMode;
                this.nextMode = null;
                this.transition = Tween.Sequence(
                    Tween.WaitUntil(t =>
                    {
                        // Step one waits for the outgoing transition. With no prior mode it passes
                        // at once; when the mode has no transition or it is not running, music
                        // stops and it passes; otherwise the transition is advanced each check
                        // until it ends, then its music and sound settings apply.
                        if (noPriorMode)
                            return true;
                        if (this.mode != null && this.mode.Transition != null)
                            this.mode.Transition.Start();
                        if (this.mode == null || this.mode.Transition == null || !this.mode.Transition.Transitioning)
                        {
                            Audio.StopAllMusic(incomingMode.Music);
                            return true;
                        }
                        
                        this.mode.Transition.Update();
                        bool ok = !this.mode.Transition.Transitioning;
                        if (ok)
                        {
                            if (this.mode.Transition.StopMusic)
                                Audio.StopAllMusic(incomingMode.Music);
                            if (this.mode.Transition.Sound != null)
                                Audio.PlaySound(this.mode.Transition.Sound);
                        }
                        return ok;
                    }),
                    Tween.Pause(GetTransitionPause(this.mode))
                    .OnFinish(() =>
                    {
                        RalsaFen.Transitions.Transition transitionIn = null;
                        if (!noPriorMode)
                            transitionIn = this.mode.Transition?.NextTransition;
                        this.StopKeyRepeat();
                        if (this.mode != null)
                            this.mode.Stop();
                        // The whole stack, including any pushed overlay modes, is replaced by the
                        // single incoming mode; only the old top mode is stopped.
                        this.modeStack.Clear();
                        this.modeStack.Add(incomingMode);
                        FinishTransitionMode(transitionIn);
                    }),
                    Tween.WaitUntil(t =>
                    {
                        // Step three waits for the incoming transition; a mode without one is made
                        // fully visible at once.
                        if (this.mode == null)
                            return true;
                        if (this.mode.Transition == null)
                        {
                            this.mode.Alpha = 1;
                            return true;
                        }
                        if (!this.mode.Transition.Transitioning)
                            return true;
                        this.mode.Transition.Update();
                        return !this.mode.Transition.Transitioning;
                    })
                );
                this.transition.Start();
            }

            // Game time for this frame comes from the mode when there is one, capped at 2,500,000
            // ticks (0.25 s). Example: a 1 s hitch advances the game by only 0.25 s.
            TimeSpan modeUpdateTime = this.mode == null ? elapsed : this.mode.GetElapsedGameTime(elapsed);
            if (modeUpdateTime.Ticks > 2500000L)
                modeUpdateTime = TimeSpan.FromTicks(2500000L);

            // While a transition runs, game time stands still unless the mode may update during
            // transitions; otherwise the capped time is scaled by the hitstop scalar.
            if (Transitioning && (this.mode == null || !this.mode.CanUpdateWhileTransitioning))
                Time.Update(TimeSpan.Zero, elapsed);
            else
                Time.Update(modeUpdateTime.Multiply((double)Hitstop.TimeScalar), elapsed);


            foreach (var kvp in InventoryItemsExtensions.Items)
            {
                var info = kvp.Value;
                if (info != null)
                    info.Update();
            }
            Coin.UpdateCoinFrame();
            if (this.mode != null)
                this.mode.NewFrame();
            // Tweens advance on game time, so they freeze whenever game time stands still above.
            Tween.Update(Time.Game, gameTime);

            // Cleared before input processing so entries left from the previous frame are not
            // dispatched again.
            this.inputs.Clear();
            Input.ProcessInput(Time.Real);

            // Typed characters are drained every frame and dropped when there is no mode or a
            // transition is running.
            while (base.Input.TextBuffer.Count > 0)
            {
                KeyPress kp = base.Input.TextBuffer.Dequeue();
                if (this.mode != null && !Transitioning)
                    this.mode.KeyPress(kp);
            }
            // Stick polling and dispatch run only with an active mode; without one the axis
            // history is not updated either.
            if (this.mode != null)
            {
                double lstickx, lsticky, rstickx, rsticky;
                lstickx = lsticky = rstickx = rsticky = 0;
                // Up to four gamepads are polled; any axis past the threshold changes the
                // controller type and sets both a navigation and a move direction.
                for (int i = 0; i < 4; i++)
                {
                    var gp = Input.Gamepad(i);
                    foreach (var axis in gp.Axes)
                    {
                        var type = axis.Type;
                        var val = axis.Value;
                        var prevVal = lastAxisValue[type];
                        var inputEvent = new GameInput(gp, type, val < 0, prevVal);
                        // Disabled sticks are skipped before their values are recorded, so their
                        // axes read 0 in the history after this frame.
                        if (Core.DisableLStickMove && (type == GamepadAxis.LeftX || type == GamepadAxis.LeftY))
                            continue;
                        if (Core.DisableRStickMove && (type == GamepadAxis.RightX || type == GamepadAxis.RightY))
                            continue;
                        // Horizontal axes map negative to Left, vertical axes map positive to
                        // Down.
                        if (Math.Abs(val) >= GameInput.AxisThreshold) {
                            if (type == GamepadAxis.LeftX || type == GamepadAxis.RightX) {
                                this.ChangeInputDevice(InputDevice.Gamepad, gp);
                                this.SetNav(val < 0 ? InputDirection.Left : InputDirection.Right, inputEvent);
                            }
                            if (type == GamepadAxis.LeftY || type == GamepadAxis.RightY) {
                                this.ChangeInputDevice(InputDevice.Gamepad, gp);
                                this.SetNav(val > 0 ? InputDirection.Down : InputDirection.Up, inputEvent);
                            }
                        }
                        if (Math.Abs(val) >= GameInput.AxisThreshold)
                        {
                            if (type == GamepadAxis.LeftY || type == GamepadAxis.RightY)
                            {
                                this.ChangeInputDevice(InputDevice.Gamepad, gp);
                                this.Move(inputEvent, val > 0 ? InputDirection.Down : InputDirection.Up);
                            }
                            if (type == GamepadAxis.LeftX || type == GamepadAxis.RightX)
                            {
                                this.ChangeInputDevice(InputDevice.Gamepad, gp);
                                this.Move(inputEvent, val < 0 ? InputDirection.Left : InputDirection.Right);
                            }
                        }
                        // Per axis, the value with the largest magnitude across all pads is kept.
                        // Example: pad 0 LeftX 0.3 and pad 1 LeftX -0.8 store -0.8.
                        if (type == GamepadAxis.LeftX)
                        {
                            if (Math.Abs(val) > Math.Abs(lstickx))
                                lstickx = val;
                        }
                        else if (type == GamepadAxis.LeftY)
                        {
                            if (Math.Abs(val) > Math.Abs(lsticky))
                                lsticky = val;
                        }
                        else if (type == GamepadAxis.RightX)
                        {
                            if (Math.Abs(val) > Math.Abs(rstickx))
                                rstickx = val;
                        }
                        else if (type == GamepadAxis.RightY)
                        {
                            if (Math.Abs(val) > Math.Abs(rsticky))
                                rsticky = val;
                        }
                    }
                }
                lastAxisValue[GamepadAxis.LeftX] = lstickx;
                lastAxisValue[GamepadAxis.LeftY] = lsticky;
                lastAxisValue[GamepadAxis.RightX] = rstickx;
                lastAxisValue[GamepadAxis.RightY] = rsticky;

                // Nothing reaches the mode while a transition runs; the navigation fields are
                // still reset below.
                if (!Transitioning)
                {
                    // Inputs go out in enum order, and each kind present this frame is dispatched
                    // once.
                    foreach (var input in AggregateInputTypeExtensions.EnumValues)
                    {
                        GameInputTuple tuple;
                        if (!this.inputs.TryGetValue(input, out tuple))
                            continue;
                        switch (input)
                        {
                            case AggregateInputType.MoveDown:
                            case AggregateInputType.MoveUp:
                            case AggregateInputType.MoveLeft:
                            case AggregateInputType.MoveRight:
                                // Only fresh presses, not held repeats, count toward the cheat
                                // sequence.
                                if (!tuple.Event.IsHeld())
                                    this.CheckCheat(tuple.Info.Direction);
                                this.mode.Move(tuple.Info.Direction, tuple.Event.IsHeld(), tuple.Event);
                                break;
                            case AggregateInputType.MainButton: this.mode.MainButton(tuple.Event.IsHeld(), tuple.Event); break;
                            case AggregateInputType.AltButton: this.mode.AltButton(tuple.Event.IsHeld(), tuple.Event); break;
                            case AggregateInputType.SpecialButton: this.mode.SpecialButton(tuple.Event.IsHeld(), tuple.Event); break;
                            case AggregateInputType.OpenUrl: this.mode.OpenUrl(tuple.Event.Device, tuple.Event); break;
                            case AggregateInputType.Accept: this.mode.Accept(tuple.Event); break;
                            case AggregateInputType.Cancel: this.mode.Cancel(tuple.Event); break;
                            case AggregateInputType.MenuSpecial:
                                // The held state of MenuSpecial also feeds the cheat check.
                                this.cheatBtnHeld = tuple.Event.IsHeld();
                                this.mode.MenuSpecial(tuple.Event);
                                break;
                            case AggregateInputType.BackButton: this.mode.BackButton(tuple.Event, tuple.Event.IsHeld()); break;
                            case AggregateInputType.StartButton: this.mode.StartButton(tuple.Event); break;
                        }
                    }
                    // A navigation direction present this frame reaches the mode only when the
                    // repeat gate accepts it; a frame without one stops that axis's repeat.
                    if (this.navHEvent.HasInput())
                    {
                        if (this.keyRepeatH.TryInput(this.navHEvent))
                        {
                            this.mode.Navigate(this.navHDir, this.navHEvent);
                        }
                    }
                    else
                        this.keyRepeatH.Stop();
                    if (this.navVEvent.HasInput())
                    {
                        if (this.keyRepeatV.TryInput(this.navVEvent))
                        {
                            this.mode.Navigate(this.navVDir, this.navVEvent);
                        }
                    }
                    else
                        this.keyRepeatV.Stop();
                }
                // Navigation is rebuilt from scratch each frame by the bound handlers and stick
                // polling.
                this.navHEvent = default(GameInput);
                this.navVEvent = default(GameInput);
            }

            Core.Coroutines.ResumeAll();
            // The mode updates unless a transition is running and it may not update during one.
            if (this.mode != null && (this.mode.CanUpdateWhileTransitioning || !Transitioning))
                this.mode.Update();
            Audio.Update();

            // Binds changed during this frame are applied at the end of the frame.
            if (KbBindings.HaveBindsChanged || GpBindings.HaveBindsChanged)
            {
                this.BindKeys(DeviceConfig.ConfigRoot);
            }
        }

        /// <summary>
        /// Draws one frame: the mode or loading animation into a Core render target, then that
        /// picture scaled into the window by one of three paths, then status text on top.
        /// </summary>
        public override void Render(TimeSpan gameTime, TimeSpan elapsed)
        {
            Palette.UpdatePaletteTexture();
            base.GraphicsDevice.Clear(Franca.Color.Black);
            // Before loading finishes, or with no mode, the loading animation is drawn instead of
            // a mode and the status text is skipped.
            bool customClear = !this.loaded || this.mode == null;
            Core.ResetRenderTargets();
            using (base.GraphicsDevice.SetRenderTarget(Core.SwitchRenderTargets(null), true))
            {
                if (!customClear)
                {
                    if (this.mode.ClearColor.HasValue)
                        base.GraphicsDevice.Clear(this.mode.ClearColor.Value);
                    // In NTSC mode the high-resolution layer is drawn at screen size and full
                    // alpha into the same target before the normal render.
                    if (Core.NTSC && this.ntscify != null)
                    {
                        this.mode.RenderHD(this.batch, new Rectangle(0, 0, Core.ScreenWidth, Core.ScreenHeight), 1);
                    }
                    this.mode.Render(this.batch);
                }
                else if (this.loadingGif != null)
                {
                    base.GraphicsDevice.Clear(Franca.Color.Black);
                    // The animation is restarted whenever it is not playing, so it loops for as
                    // long as loading lasts.
                    if (this.loadingGif.State != GifState.Playing)
                        this.loadingGif.Play();
                    this.batch.Begin();
                    this.loadingGif.Update();
                    var texture = this.loadingGif.Texture;
                    // Centred with integer division, so an odd leftover pixel goes to the right
                    // and bottom.
                    if (texture != null)
                        this.batch.Draw(texture, new Vector2((Core.ScreenWidth - texture.Width) / 2, (Core.ScreenHeight - texture.Height) / 2));
                    this.batch.End();
                }
            }
            RenderTarget picture = Core.CurrentTarget;
            // Largest uniform factor that fits the picture in the viewport. Example: a 320x180
            // picture in a 1366x768 viewport gives min(4.2667, 4.26875) = 4.2667.
            double toLarge = Math.Min(
                ((double)base.GraphicsDevice.Viewport.Height / (double)picture.Height),
                ((double)base.GraphicsDevice.Viewport.Width / (double)picture.Width)
            );
            // Blurred scaling is used only for a fractional factor and only when integer scaling
            // is off; an exact factor such as 6.0 takes the plain path.
            bool canBlur = Math.Truncate(toLarge) != toLarge && !Core.IntegerScaling;
            // Integer scaling rounds the factor down, otherwise it is rounded up. Example: 4.2667
            // gives 4 with integer scaling and 5 without.
            int scale = Core.IntegerScaling ? Calc.Floor(toLarge) : Calc.Ceiling(toLarge);
            Rectangle renderFrame;
            // NTSC path: the picture is copied with mode and screen alpha into another target,
            // then the filter renders it; the full viewport serves as the frame for the status
            // text.
            if (Core.NTSC && this.ntscify != null && !customClear)
            {
                double a = 1;
                if (this.mode != null)
                    a = this.mode.Alpha;
                using (base.GraphicsDevice.SetRenderTarget(Core.SwitchRenderTargets(null), true))
                {
                    base.GraphicsDevice.Clear(Franca.Color.Black);
                    this.batch.Begin();
                    this.batch.Draw(
                        picture,
                        new Vector2(),
                        Franca.Color.White * a * this.screenAlpha
                    );
                    this.batch.End();
                }
                renderFrame = new Rectangle(0, 0, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height);
                this.ntscify.Render(
                    base.GraphicsDevice,
                    this.mode,
                    this.batch,
                    Core.CurrentTarget
                );
            }
            else if (canBlur)
            {
                // Blur path: the picture is first scaled up by the rounded-up factor, then drawn
                // down to the exact size with linear filtering. Example: 320x180 at scale 5 is
                // 1600x900, then drawn into 1365x768 at x 0, y 0 in a 1366x768 viewport.
                Rectangle scaleRect = new Rectangle(0, 0, picture.Width * scale, picture.Height * scale);
                if (this.scaleTarget == null || this.scaleTarget.Width < scaleRect.Width ||
                        this.scaleTarget.Height < scaleRect.Height)
                {
                    if (this.scaleTarget != null)
                        this.scaleTarget.Dispose();
                    this.scaleTarget = new RenderTarget(scaleRect.Width, scaleRect.Height);
                }
                using (base.GraphicsDevice.SetRenderTarget(this.scaleTarget, true))
                {
                    base.GraphicsDevice.Clear(Franca.Color.Transparent);
                    this.batch.Begin();
                    this.batch.Draw(picture, scaleRect, Franca.Color.White);
                    this.batch.End();
                }
                int outputW = Calc.Round(picture.Width * toLarge);
                int outputH = Calc.Round(picture.Height * toLarge);
                renderFrame = new Rectangle(
                    (base.GraphicsDevice.Viewport.Width - outputW) / 2,
                    (base.GraphicsDevice.Viewport.Height - outputH) / 2, outputW, outputH);
                double a = 1;
                if (this.mode != null)
                {
                    // The high-resolution layer is drawn into the final frame before the scaled
                    // picture, with the same combined alpha.
                    this.mode.RenderHD(this.batch, renderFrame, this.mode.Alpha * this.screenAlpha);
                    a = this.mode.Alpha;
                }
                this.batch.Begin(default(BatchSortMode), TextureFilter.Linear);
                this.batch.DrawSrc(this.scaleTarget, scaleRect, renderFrame,
                    Franca.Color.White * a * this.screenAlpha);
                this.batch.End();
            }
            else
            {
                // Plain path: integer scale centred in the viewport. Example: 320x180 at scale 4
                // in 1366x768 gives 1280x720 at x 43, y 24.
                renderFrame = new Rectangle(
                    (base.GraphicsDevice.Viewport.Width - picture.Width * scale) / 2,
                    (base.GraphicsDevice.Viewport.Height - picture.Height * scale) / 2,
                    picture.Width * scale, picture.Height * scale);
                double a = 1;
                if (this.mode != null)
                {
                    this.mode.RenderHD(this.batch, renderFrame, this.mode.Alpha * this.screenAlpha);
                    a = this.mode.Alpha;
                }
                this.batch.Begin();
                this.batch.Draw(picture, renderFrame,
                    Franca.Color.White * a * this.screenAlpha);
                this.batch.End();
            }
            // Status lines sit 8 px from the frame's left edge, stacked 16, 32, 48 and 64 px above
            // its bottom; the FPS counter is placed by window size, not by the frame.
            if (!Core.HideUI && !customClear) {
                if (Core.CheatsEnabled) {
                    if (Core.GodMode) {
                        MainFont.Draw("God mode on", new Franca.Vector2(renderFrame.Left + 8, renderFrame.Bottom - 16), Franca.Color.White, Franca.Color.Black);
                    }
                    if (Core.AntiGrav) {
                        MainFont.Draw("Antigrav on", new Franca.Vector2(renderFrame.Left + 8, renderFrame.Bottom - 32), Franca.Color.White, Franca.Color.Black);
                    }
                    if (Core.SkipLevels) {
                        MainFont.Draw("Level skip on", new Franca.Vector2(renderFrame.Left + 8, renderFrame.Bottom - 48), Franca.Color.White, Franca.Color.Black);
                    }
                }
                if (Core.SwitchBlockOverride) {
                    MainFont.Draw("Switch blocks on", new Franca.Vector2(renderFrame.Left + 8, renderFrame.Bottom - 64), Franca.Color.White, Franca.Color.Black);
                }
                if (Program.ShowFPS) {
                    MainFont.DrawAligned(StringCache.ToStringCached(base.FPS), base.Width - 8, base.Height - 16, Franca.Color.White, HAlign.Right, VAlign.Top, Franca.Color.Black);
                }
            }
            base.Render(gameTime, elapsed);
        }

        /// <summary>
        /// Saves the device config before render targets and the batch are disposed and speedrun
        /// support is freed.
        /// </summary>
        public override void Exit()
        {
            Console.WriteLine("Exiting");
            DeviceConfig.Save();
            Core.DisposeRenderTargets();
            this.batch.Dispose();
            SpeedrunHelper.Free();
            base.Exit();
        }

        public override void Init()
        {
            Console.WriteLine("Initializing container");
            base.Init();
        }

        public void TryOpenUrl(string url, InputDevice device)
        {
            Platform.OpenUrl(url, false);
        }
    }
}
