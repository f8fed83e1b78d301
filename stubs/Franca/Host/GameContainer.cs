// Stand-in for the Franca engine's GameContainer, its window and the keyboard (written from its callers).
using System;
using System.Collections.Generic;
using System.Linq;
using Franca.Audio;

namespace Franca
{
    public enum ScreenState
    {
        Windowed,
        Windowed2X,
        FillMonitor,
        FullMonitor,
    }

    public enum FullscreenMode
    {
        Borderless,
        Exclusive,
    }

    public enum VSyncStyle
    {
        None,
        VerticalSync,
    }

    public delegate void ResolutionChangedHandler(GameContainer container, int width, int height);

    /// <summary>
    /// The game's window and main loop. The stand-in window shows nothing and its keyboard is a
    /// text stream, one line at a time: a line names the keys held together and for how many
    /// frames (<c>Right+X 40</c>, <c>wait 120</c> for no key, an empty line for one frame). After
    /// a line's frames its keys are released for one frame. <c>hold KEY</c> keeps a key down across
    /// the lines that follow, until <c>release KEY</c>; each takes one frame. After each line one
    /// line is printed, <c>screen: </c> and the strings drawn in the last frame, joined by
    /// <c> | </c>. At the end of the input the window closes as if the user closed it.
    /// </summary>
    public class GameContainer
    {
        /// <summary>The size of the stand-in monitor, for the fullscreen states.</summary>
        private const int MonitorWidth = 1920;
        private const int MonitorHeight = 1080;

        private readonly int windowWidth;
        private readonly int windowHeight;
        private bool closing;
        private bool exited;
        private List<string> lastFrame = new List<string>();

        public GameContainer(string anchor, int width, int height)
        {
            this.windowWidth = width;
            this.windowHeight = height;
            this.Width = width;
            this.Height = height;
            this.GraphicsDevice = new GraphicsDevice(width, height);
            this.Content = new ContentManager(this.GraphicsDevice, Platform.CombinePaths(Platform.AppContentPath, "Content"));
            this.Input = new InputHandler();
            this.AudioContext = new AudioContext();
        }

        public event ResolutionChangedHandler OnResolutionChanged;

        public string Title { get; set; }

        public bool Resizable { get; set; }

        public bool VSync { get; set; }

        public VSyncStyle VSyncStyle { get; set; }

        public bool IsMouseVisible { get; set; } = true;

        public bool IsFixedTimeStep { get; set; }

        /// <summary>The game time of one frame.</summary>
        public TimeSpan TimeStep { get; set; } = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        public int FPS => (int)Math.Round(TimeSpan.TicksPerSecond / (double)this.TimeStep.Ticks);

        public ScreenState ScreenState { get; private set; } = ScreenState.Windowed;

        /// <summary>The fullscreen state Alt+Enter switches to.</summary>
        public FullscreenMode AltEnterFullscreenMode { get; set; }

        public bool DisableAltEnter { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public InputHandler Input { get; }

        public GraphicsDevice GraphicsDevice { get; }

        public ContentManager Content { get; }

        public AudioContext AudioContext { get; }

        public virtual void Init()
        {
        }

        public virtual void LoadContent()
        {
        }

        public virtual void BindKeys()
        {
        }

        public virtual void Update(TimeSpan gameTime, TimeSpan elapsed)
        {
        }

        public virtual void Render(TimeSpan gameTime, TimeSpan elapsed)
        {
        }

        /// <summary>
        /// Ends the game; Run calls it when the window closes.
        /// </summary>
        public virtual void Exit()
        {
            this.exited = true;
            this.closing = true;
        }

        /// <summary>
        /// Closes the window, as the user would: the current frame ends, then Exit runs.
        /// </summary>
        public void Close()
        {
            this.closing = true;
        }

        /// <summary>
        /// Sizes the window for the state: the size given at start, twice that, or the monitor.
        /// </summary>
        public void SetResolution(ScreenState state)
        {
            this.ScreenState = state;
            switch (state)
            {
                case ScreenState.Windowed:
                    this.Width = this.windowWidth;
                    this.Height = this.windowHeight;
                    break;
                case ScreenState.Windowed2X:
                    this.Width = this.windowWidth * 2;
                    this.Height = this.windowHeight * 2;
                    break;
                default:
                    this.Width = MonitorWidth;
                    this.Height = MonitorHeight;
                    break;
            }
            this.OnResolutionChanged?.Invoke(this, this.Width, this.Height);
        }

        /// <summary>
        /// Runs the game with standard input as the keyboard and standard output as the screen.
        /// </summary>
        public void Run()
        {
            this.Init();
            this.LoadContent();
            this.BindKeys();
            TimeSpan gameTime = TimeSpan.Zero;
            string line;
            var held = new List<Key>();
            while (!this.closing && (line = Console.In.ReadLine()) != null)
            {
                if (!ParseLine(line, held, out var keys, out int frames))
                    Console.Error.WriteLine("Keyboard: cannot read line '" + line + "'");
                for (int i = 0; i < frames && !this.closing; i++)
                    this.Frame(keys.Union(held).ToList(), ref gameTime);
                if (keys.Count > 0 && !this.closing)
                    this.Frame(new List<Key>(held), ref gameTime);
                Console.WriteLine("screen: " + string.Join(" | ", this.lastFrame));
            }
            if (!this.exited)
                this.Exit();
        }

        private void Frame(List<Key> keys, ref TimeSpan gameTime)
        {
            TimeSpan elapsed = this.TimeStep;
            if (!this.DisableAltEnter && keys.Contains(Key.Lalt) && keys.Contains(Key.Enter) && this.Input.GetKey(Key.Enter).State == KeyState.Up)
            {
                this.SetResolution(this.ScreenState == ScreenState.Windowed
                    ? (this.AltEnterFullscreenMode == FullscreenMode.Exclusive ? ScreenState.FullMonitor : ScreenState.FillMonitor)
                    : ScreenState.Windowed);
            }
            this.Input.SetHeldKeys(keys);
            ScreenLog.TakeFrame();
            this.Update(gameTime, elapsed);
            this.Render(gameTime, elapsed);
            this.lastFrame = ScreenLog.TakeFrame();
            this.AudioContext.Update(elapsed);
            gameTime += elapsed;
        }

        /// <summary>
        /// Reads "Key+Key count", "wait count" or an empty line (one frame, no key). Unknown key
        /// names are left out. "hold KEY" and "release KEY" change the held keys for one frame.
        /// </summary>
        private static bool ParseLine(string line, List<Key> held, out List<Key> keys, out int frames)
        {
            keys = new List<Key>();
            frames = 1;
            bool ok = true;
            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return true;
            if (parts.Length == 2 && (parts[0] == "hold" || parts[0] == "release") && Enum.TryParse(parts[1], true, out Key heldKey))
            {
                held.Remove(heldKey);
                if (parts[0] == "hold")
                    held.Add(heldKey);
                return true;
            }
            if (parts.Length > 2 || (parts.Length == 2 && (!int.TryParse(parts[1], out frames) || frames < 0)))
            {
                frames = 1;
                ok = false;
            }
            if (parts[0].Equals("wait", StringComparison.OrdinalIgnoreCase))
                return ok;
            foreach (string name in parts[0].Split('+'))
            {
                if (Enum.TryParse(name, true, out Key key) && key != Key.Unknown && key != Key.Any && !int.TryParse(name, out _))
                    keys.Add(key);
                else
                    ok = false;
            }
            return ok;
        }
    }
}
