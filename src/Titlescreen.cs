/*
 * Runs the title screen: the scene waits for any keyboard key, gamepad button or tilted axis, then
 * opens the shared title menu, and from then on forwards menu actions to it. Update watches
 * whether the menu is on its main page and tells the backdrop to animate only when that changes.
 * The menu calls StartNewGame or ContinueGame to hand a GameState to the parent container. Music
 * stops on Pause and restarts on Continue.
 */
using System;
using Franca;
using Franca.Audio;
using Franca.Localization;
using RalsaFen.Sprites;
using RalsaFen.Transitions;

namespace RalsaFen
{
	public class Titlescreen : Mode, IActivateCheatsMode
	{
		[Localizable(false, "Shown on the title screen before main menu")]
		public static string PressButtonText = "Press any button to start";

		[Localizable(false, "Error shown if the achievement manager (such as Steamworks) was not properly initialized")]
		public static string AchievementBadInitText = "Achievements disabled (init error)";

		GUI.TitlescreenMenu menu;
		TitlescreenBackdrop backdrop;

		/// <summary>
		/// Remembers the last page kind the backdrop was animated to, so AnimateToRoot and
		/// AnimateToInMenus fire once per change and not every frame.
		/// </summary>
		bool wasRootMenu;

		public Titlescreen(Container parent) : base(parent)
		{
			Console.WriteLine("Creating 'TitleScreen' mode");
			menu = GUI.TitlescreenMenu.Instance;
			backdrop = new TitlescreenBackdrop();
		}

		public override void Pause()
		{
			Audio.StopAllMusic();
		}

		public override void Continue()
		{
			Audio.PlayMusic(AssetType.MusFestival);
		}

		/// <summary>
		/// Raw button handlers consume input without acting; the "press any button" check polls
		/// devices in Update instead.
		/// </summary>
		public override bool AltButton(bool held, GameInput e)
		{
			return true;
		}

		public override bool MainButton(bool held, GameInput e)
		{
			return true;
		}

		public override bool BackButton(GameInput e, bool held)
		{
			return true;
		}

		public override bool StartButton(GameInput e)
		{
			return true;
		}

		public override bool Move(InputDirection dir, bool held, GameInput e)
		{
			return true;
		}

		public override bool Navigate(InputDirection dir, GameInput e)
		{
			// Menu actions are forwarded only while a menu is open; otherwise false reports the
			// input as unhandled.
			if (menu.InMenu())
			{
				menu.Move(dir, e);
				return true;
			}

			return false;
		}

		public override bool Accept(GameInput e)
		{
			if (menu.InMenu())
			{
				menu.Accept(e);
				return true;
			}

			return false;
		}

		public override bool OpenUrl(InputDevice device, GameInput e)
		{
			if (menu.InMenu())
			{
				menu.OpenUrl(device, e);
				return true;
			}

			return false;
		}

		public override bool Cancel(GameInput e)
		{
			if (menu.InMenu())
			{
				menu.Cancel(e);
				return true;
			}

			return false;
		}

		public override bool MenuSpecial(GameInput e)
		{
			if (menu.InMenu())
			{
				menu.Special(e);
				return true;
			}

			return false;
		}

		public void StartNewGame(Palette postcardPalette, int stamp, int icon, bool arcadeRevive, bool inLevelInventory)
		{
			// Spaces become dashes and colons and dots are removed, so the timestamp text can be
			// used in a file name.
			string filename = $"save-{UtcDate.Now.ToString().Replace(' ', '-').Replace(":", "").Replace(".", "")}.sav";
			Parent.StartGame(new GameState(postcardPalette) {
				Stamp = stamp,
				StampIcon = icon,
				Filename = filename,
				ArcadeRevive = arcadeRevive,
				InLevelInventory = inLevelInventory
			});
		}

		public void ContinueGame(GameState state)
		{
			Parent.StartGame(state, false);
		}

		public override void Start()
		{
			Console.WriteLine("Starting 'TitleScreen' mode");
			var musTitleScreen = Assets.Get<Music>(AssetType.MusFestival);
			Audio.StopAllMusic(musTitleScreen);
			Audio.PlayMusic(musTitleScreen);
			Audio.StopAllSfx();
			
			menu.EnterMode();
			menu.Reset();
		}

		/// <summary>
		/// The keyboard preset window is offered only with a keyboard controller and when the
		/// config lacks a ChoseKbPreset value of true; a missing or non-bool value counts as not
		/// yet chosen. Program.ShowKeyPresets forces the window in every case.
		/// </summary>
		public void OpenMenu()
		{
			// If playing on PC, ask for preset
			bool shouldRedefine = (Core.ControllerType == ControllerType.Keyboard);

			// If user's already made a choice in the past, don't ask again
			if (DeviceConfig.ConfigRoot.IsObject &&
				DeviceConfig.ConfigRoot.ContainsKey("ChoseKbPreset"))
			{
				if (DeviceConfig.ConfigRoot["ChoseKbPreset"].IsBool &&
					(bool)DeviceConfig.ConfigRoot["ChoseKbPreset"])
				{
					shouldRedefine = false;
				}
			}

			if (Program.ShowKeyPresets)
			{
				shouldRedefine = true;
			}

			menu.OpenMain();
			if (shouldRedefine)
			{
				Console.WriteLine("Showing keyboard preset selection window");
				menu.OpenKbPreset();
			}
		}

		public override void Update()
		{
			backdrop.Update();

			if (!wasRootMenu && menu.IsMainMenu)
			{
				wasRootMenu = true;
				backdrop.AnimateToRoot();
			}
			else if (wasRootMenu && !menu.IsMainMenu)
			{
				wasRootMenu = false;
				backdrop.AnimateToInMenus();
			}

			// Once a menu is open, polling stops and input reaches the menu through the handlers
			// above.
			if (menu.InMenu())
				return;

			// Check inputs
			var pressed = Parent.Input.GetKey(Key.Any).State == KeyState.Pressed;
			// Up to four gamepad slots are checked; with |= any single pressed button, or any axis
			// at or beyond the default press threshold, is enough.
			for (int i = 0; i < 4; i++)
			{
				var gamepad = Parent.Input.Gamepad(i);
				if (gamepad.Connected)
				{
					foreach (var button in gamepad.Buttons)
					{
						pressed |= button.IsPressed;
					}

					foreach (var axis in gamepad.Axes)
					{
						pressed |= Math.Abs(axis.Value) >= GamepadButton.DefaultPressThreshold;
					}
				}
			}

			// Open main menu
			if (pressed)
			{
				OpenMenu();
				backdrop.AnimateToStart();
				// Setting the flag here keeps the next Update from also calling AnimateToRoot,
				// which would otherwise replace the start animation once the main menu reports
				// IsMainMenu.
				wasRootMenu = true;
			}
		}

		public override void RenderHD(SpriteBatch batch, Rectangle viewport, double alpha)
		{
			// Drawing uses a rectangle at the origin because the viewport itself supplies the
			// offset; the old viewport is restored afterwards.
			var oldViewport = batch.GraphicsDevice.Viewport;
			batch.GraphicsDevice.Viewport = viewport;

			var rect = new Rectangle(0, 0, viewport.Width, viewport.Height);

			batch.Begin(TextureFilter.Nearest);
			batch.Draw(Assets.Get<Texture>(AssetType.TitlescreenBackground), rect, Color.White * alpha);
			backdrop.Render(batch, rect, alpha);
			batch.End();

			batch.GraphicsDevice.Viewport = oldViewport;
		}

		public override void Render(SpriteBatch batch)
		{
			// Fancy above title!
			menu.Render(batch, Palette.GetPalette("dialog-yuzu"));

			if (!menu.InMenu())
			{
				// Flash this periodically
				if (Calc.Wave(Time.Game, 5) <= 0.5)
				{
					MainFont.DrawInto(PressButtonText, new Rectangle(0, 231, Core.ScreenWidth, 0), Core.Colors.TextColor, HAlign.Center, VAlign.Center, true, true, Core.Colors.TextStroke);
				}
			}
			else if (menu.IsMainMenu &&
				!Core.Achievements.WasProperlyInitialized)
			{
				MainFont.DrawInto(AchievementBadInitText, new Rectangle(0, 0, Core.ScreenWidth, 48), Core.Colors.TextColor, HAlign.Center, VAlign.Center, true, true, Core.Colors.TextStroke);
			}
		}

		public override Transition DefaultTransitionIn => new FadeTransition(false, 0.15);
		public override Transition DefaultTransitionOut => new FadeTransition(true, 0.15);
		public override Color? ClearColor => Color.Transparent;

		public bool CanActivateCheats => menu.InMenu() && !menu.Current.CanClose;
	}
}
