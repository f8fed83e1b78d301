/*
 * Loads a user-made level from disk and then either starts a game on it or shows an error screen.
 * Start finds the map file and begins loading it into a content manager this loader owns. Update
 * polls that manager each frame; once the map is ready it builds a fresh game state and replaces
 * this mode with a Game. Any failure is stored in error, which halts Update, makes Render draw the
 * message, and lets Cancel run Exit to restore the previous mode.
 */
using Franca;
using Franca.Localization;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.MiniGames;
using RalsaFen.Sprites;
using RalsaFen.Transitions;
using System;
using System.IO;
using File = System.IO.File;

namespace RalsaFen
{
    public class CustomLevelLoader : Mode
    {
        [Localizable(false, "Shown when there is an error in a custom level, after displaying the error message")]
        public static string ErrorExitText = "Press [[CANCEL]] to exit";

        public CustomLevelLoader(Container parent, string levelName, string levelFilePath, Mode prevMode) : base(parent)
        {
            this.levelName = levelName;
            this.levelFilePath = levelFilePath;
            this.prevMode = prevMode;
            // A separate ContentManager on the same device and root, so the level's assets are
            // released together in Exit.
            this.content = new ContentManager(Core.Content.GraphicsDevice, Core.Content.ContentRoot);
        }

        public override void Start()
        {
            Alpha = 1;

            Core.CustomLevelLoader = this;

            // Try finding levelpath with tmj extension
            string levelFilename = TiledMapReader.GetTiledFilename(levelFilePath, levelFilePath, "tmj");
            // With no map file, error is set and no load starts, so Update returns early from then
            // on.
            if (!File.Exists(levelFilename))
            {
                error = "Could not locate 'level.json' or 'level.tmj' file for custom user level '" + levelName + "'";
                return;
            }

            this.levelResource = MiniGame.LoadResource(content, MiniGameResourceType.TileMap, levelFilename);
        }

        /// <summary>
        /// Every input handler here claims the input without acting on it; only Cancel does
        /// anything, and only once an error is set.
        /// </summary>
        public override bool Accept(GameInput e) => true;
        public override bool AltButton(bool held, GameInput e) => true;
        public override bool BackButton(GameInput e, bool held) => true;
        public override bool MainButton(bool held, GameInput e) => true;
        public override bool MenuSpecial(GameInput e) => true;
        public override bool Move(InputDirection dir, bool held, GameInput e) => true;
        public override bool Navigate(InputDirection dir, GameInput e) => true;
        public override bool OpenUrl(InputDevice device, GameInput e) => true;
        public override bool StartButton(GameInput e) => true;

        public override bool Cancel(GameInput e)
        {
            if (error != null) Exit();
            return true;
        }

        public override void Render(SpriteBatch batch)
        {
            if (error != null)
            {
                // error message
                string message = StringMacros.ProcessBinds(StringCache.Format("{0}\n\n{1}", error, ErrorExitText));
                // Text area inset 32 pixels from each screen edge.
                Rectangle errorTextBounds = new Rectangle(0, 0, Core.ScreenWidth, Core.ScreenHeight).Deflate(32);
                MainFont.DrawInto(message, errorTextBounds, Core.Colors.TextColor, HAlign.Center, VAlign.Center, true, true, Core.Colors.TextStroke);
            }
        }

        public override void Update()
        {
            if (error != null) return;

            // Nothing happens until the content manager reports the map loaded.
            if (content.IsContentReady)
            {
                Map map = (Map)levelResource.Asset;

                // A player-controlled Kiri anywhere in the map's entities switches the game to
                // Kiri and unlocks its moves. A null entity list counts as none.
                bool foundKiriPlayer = false;
                if (map.Entities != null)
                {
                    foreach (var entity in map.Entities)
                    {
                        if (entity is Kiri kiri && kiri.IsPlayer)
                        {
                            foundKiriPlayer = true;
                            break;
                        }
                    }
                }

                // The new GameState replaces any earlier one, so each custom level starts from
                // fresh state.
                Core.GameState = new GameState(Palette.RegisterPalette(GameState.DefaultPostcardColors));
                if (foundKiriPlayer)
                {
                    Core.GameState.SwapPlayer(PlayerType.Kiri);
                    Core.GameState.UnlockKiriMoves();
                }

                Parent.ChangeMode(new Game(Parent, map));
                Core.Achievements.Unlock(Achievement.GetAchievement("CUSTOM_LEVEL"));
            }
        }

        /// <summary>
        /// Restores the previous mode first and only then disposes the level's content manager.
        /// content is null afterwards.
        /// </summary>
        public void Exit()
        {
            Audio.StopAllMusic();
            Parent.ClearMode();
            Parent.PushMode(prevMode, false);
            prevMode.Continue();

            content.Dispose();
            content = null;
        }

        /// <summary>
        /// Turns a load exception into error text. Missing or unreadable files are named by file
        /// name only, without the folder, and any other exception shows its own message. Setting
        /// error here has the same effects as a failure in Start.
        /// </summary>
        public void OnError(Exception e)
        {
            // Try to get filename from exception
            if (e is BetterFileNotFoundException bfnfe)
            {
                string filename = Platform.GetFileName(bfnfe.Path);
                error = "File '" + filename + "' referenced in map not found";
            }
            else if (e is Franca.FileLoadException fle)
            {
                string filename = Platform.GetFileName(fle.Path);
                if (fle.FileNotFound) error = "File '" + filename + "' referenced in map not found";
                else error = "File error for '" + filename + "' referenced in map";
            }
            else
            {
                // Just display the generic exception message
                error = e.Message;
            }
        }

        public override Transition DefaultTransitionIn => null;
        public override Transition DefaultTransitionOut => null;

        public override Color? ClearColor => Color.Black;

        private string levelName;
        private string levelFilePath;
        private Mode prevMode;

        private MiniGame.MiniGameResource levelResource;

        private string error;

        private ContentManager content;
    }
}
