using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using File = System.IO.File;
using Franca;
using Franca.Audio;
using Franca.Localization;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Transitions;
using RalsaFen.Sprites;
using RalsaFen.Scenes;
using RalsaFen.Scenes.MainScript;
using RalsaFen.Scenes.Vignettes;
using static RalsaFen.StringMacros;

namespace RalsaFen
{
	/// <summary>
	/// Scrolling credits mode. Entries scroll at a speed set so that the whole list plus one screen
	/// height passes in the length of the song. Vignette entries reserve a line and show a live
	/// scene clip at that position.
	/// </summary>
	public class Credits : Mode
	{
		public const int VignetteHeight = 112;

		[Localizable(false, "Prompt to push a button to continue after credits ended")]
		public static string CreditsEndText = "Press any button to continue";

		int lineHeight = 16;
		List<Credit> credits = new List<Credit>();
		double creditsScroll = 0;
		bool playingMusic;
		TimeSpan requiredTime;
		double scrollSpeed;
		AssetType musAsset;
		bool finished;
		bool changingScene;
		bool portraitsVisible;

		bool isEndOfGameCredits;
		Dictionary<string, Game> vignettes;
		HashSet<Vignette> activeVignettes;
		RenderTarget vignetteTarget;
		double sfxVolume;

		double skipperProgress;
		bool skipperIncreased;

		public Credits(Container parent, bool isEndOfGameCredits) : base(parent)
		{
			Console.WriteLine("Creating 'Credits' mode");

			this.isEndOfGameCredits = isEndOfGameCredits;
			// Vignette and comment lines are only kept for end-of-game credits, so the credits
			// opened from the menu show plain text only.
			var skipSpecialEntries = !this.isEndOfGameCredits;

			// Read and parse credits file
			{
				const string creditsFilePath = "credits.txt";

				if (File.Exists(creditsFilePath))
				{
					try
					{
						// Any read or parse error is swallowed. If reading fails partway, credits
						// keeps only the entries added so far.
						var lines = File.ReadAllLines(creditsFilePath).ToList();

						credits = new List<Credit>();
						foreach (var line in lines)
						{
							var credit = Credit.FromText(line);

							if (credit.IsSpecial && skipSpecialEntries)
								continue;

							credits.Add(Credit.FromText(line));
						}
					}
					catch
					{
						// Ignore reading errors
					}
				}
			}

			// Strip Kyo's ending if the player didn't deliver the letter yet
			if (Core.GameState == null || !Core.GameState.HasFlag("Delivered Kyo's letter"))
			{
				for (int i = 0; i < credits.Count; i++)
				{
					var credit = credits[i];

					// This replaces the Kyo entry in place, keeping its slot and scroll height.
					// The replacement has a '#' raw text, so it counts as a vignette named
					// "yuzu/shrooms".
					if (credit.IsVignette && credit.Name == "ren/kyo")
					{
						// Skip the proper ending and leave a link to the shrooms cutscene credit
						credits[i] = new Credit("yuzu/shrooms", "", Color.Transparent, "# yuzu/shrooms");
					}
					else if (credit.IsVignette && credit.Name == "yuzu/shrooms")
					{
						// If we're displaying a shrooms credit but there is still more after the end of the Kyo and Ren stuff,
						// we need to delete all the remaining special instructions to avoid them becoming accessible after entering the credits a second time
						while (i < credits.Count && credits[i].IsSpecial)
						{
							credits.RemoveAt(i);
						}

						// Re-examine index i, since the entry now at i was shifted down by the
						// removals.
						i--;
					}
				}
			}

			// Determine length of the song to play during credits
			musAsset = AssetType.MusCredits;
			var song = Assets.Get<Music>(musAsset);

			if (song != null)
			{
				requiredTime = song.Duration;
			}
			else
			{
				// Fallback in case no song is assigned
				requiredTime = TimeSpan.FromSeconds(215);
			}

			// Determine speed and stopping point of the credits
			int totalLength = (credits.Count * lineHeight) + (Core.ScreenHeight);
			// Example: 100 entries give 100*16 + 270 = 1870 pixels. Over the 215 second fallback
			// that is about 8.7 pixels per second.
			scrollSpeed = totalLength / requiredTime.TotalSeconds;

			vignetteTarget = new RenderTarget(Core.ScreenWidth, Core.ScreenHeight);
			activeVignettes = new HashSet<Vignette>();

			// Make vignettes
			vignettes = new Dictionary<string, Game>()
			{
				{ "yuzu/shrooms", MakeVignette("vignette-yuzu", new YuzuMushrooms())},
				{ "yuzu/akko", MakeVignette("akko-shop-vignette", new YuzuAkkoKiri())},
				{ "akko/elder", MakeVignette("eldershouse-vignette", new AkkoKiriElder())},
				{ "cat merchant", MakeVignette("village-vignette", new CatMerchantPango())},
				{ "foxling", MakeVignette("vignette-foxling", new DreamingFoxling())},
				{ "ren/kyo", MakeVignette("vignette-kyo", new KyoRen())}
			};
		}

		/// <summary>
		/// Each vignette is a separate Game mode on its own map at the origin, with Silence set so
		/// it plays quietly behind the credits.
		/// </summary>
		Game MakeVignette(string mapName, Scene scene)
		{
			var map = Assets.GetMap(mapName);
			return new Game(Parent, map, default(PointF), scene)
			{
				Silence = true
			};
		}

		public override void Start()
		{
			Console.WriteLine("Starting 'Credits' mode");

			// Set up player
			Core.GameState?.SwapPlayer(PlayerType.Yuzu, false);

			// This is restored in Stop, so any volume change made while the credits run does not
			// persist.
			sfxVolume = Audio.SfxVolume;
		}

		public override void Stop()
		{
			Audio.SfxVolume = sfxVolume;

			// Clean up render target
			if (vignetteTarget != null)
			{
				try
				{
					vignetteTarget.Dispose();
				}
				catch
				{
					// Ignore render target disposal errors
				}
			}
		}

		/// <summary>
		/// This does nothing until the credits are finished, and it only runs once because
		/// changingScene latches.
		/// </summary>
		void Next()
		{
			if (!finished ||
				changingScene)
				return;

			changingScene = true;

			if (isEndOfGameCredits)
			{
				Parent.ChangeMode(new Game(Parent, Assets.Get<Map>(AssetType.MapErinKaminoStinger), default(PointF), new KaminofindsErinpostcreditsstinger()));
			}
			else
			{
				Parent.ChangeMode(new Titlescreen(Parent));
			}
		}

		/// <summary>
		/// In the end-of-game credits the face buttons can only leave after the scroll has
		/// finished. In the other credits, releasing a button ends them at once.
		/// </summary>
		public override bool AltButton(bool held, GameInput e)
		{
			if (!isEndOfGameCredits)
			{
				if (!held)
					finished = true;
			}
			
			Next();
			return true;
		}

		public override bool MainButton(bool held, GameInput e)
		{
			if (!isEndOfGameCredits)
			{
				if (!held)
					finished = true;
			}
			
			Next();
			return true;
		}

		public override bool SpecialButton(bool held, GameInput e)
		{
			if (!isEndOfGameCredits)
			{
				if (!held)
					finished = true;
			}
			
			Next();
			return true;
		}

		public override bool BackButton(GameInput e, bool held)
		{
			if (isEndOfGameCredits)
			{
				// In the end-of-game credits, Back has to be held to fill the skip meter, and it
				// fills at a quarter of real elapsed time. Skipping only happens once the meter
				// reports it is full.
				if (SceneManager.IncreaseSkipper(true, ref skipperProgress, ref skipperIncreased, Time.RealElapsed.Divide(4)))
				{
					finished = true;
					Next();
				}
			}
			else
			{
				if (!held)
				{
					finished = true;
					Next();
				}
			}

			return true;
		}

		public override bool StartButton(GameInput e)
		{
			if (!isEndOfGameCredits)
			{
				finished = true;
			}
			
			Next();
			return true;
		}

		public override bool Move(InputDirection dir, bool held, GameInput e)
		{
			return true;
		}

		public override bool Navigate(InputDirection dir, GameInput e)
		{
			Next();
			return true;
		}

		public override bool Accept(GameInput e)
		{
			Next();
			return true;
		}

		public override bool OpenUrl(InputDevice device, GameInput e)
		{
			Next();
			return true;
		}

		public override bool Cancel(GameInput e)
		{
			Next();
			return true;
		}

		public override bool MenuSpecial(GameInput e)
		{
			Next();
			return true;
		}

		/// <summary>
		/// Each active vignette is pushed as the current mode while it updates, then popped in
		/// finally, so the mode stack stays balanced if it throws. Sound effects are muted for the
		/// whole pass and the previous setting is restored afterwards.
		/// </summary>
		public override void Update()
		{
			// Start playing music
			if (!playingMusic)
			{
				playingMusic = true;
				Audio.PlayMusic(musAsset, false, MusicTag.Base);
			}

			// Update scrolling
			creditsScroll += Time.RealElapsed.TotalSeconds * scrollSpeed;

			// Update vignettes
			bool sfxFlag = Audio.SfxDisabled;
			try
			{
				Audio.SfxDisabled = true;

				// activeVignettes is rebuilt by Render, so Update works on the set from the
				// previous frame.
				foreach (var vignette in activeVignettes)
				{
					if (!vignettes.TryGetValue(vignette.Name, out var game))
						continue;

					Parent.PushMode(game, false);
					try
					{
						if (!game.Started)
							game.Start();
						game.Update();
					}
					finally
					{
						Parent.PopMode(false);
					}
				}
			}
			finally
			{
				Audio.SfxDisabled = sfxFlag;
			}

			SceneManager.UpdateSkipper(ref skipperProgress, ref skipperIncreased, Time.RealElapsed);
		}

		public override void Render(SpriteBatch batch)
		{
			var device = batch.GraphicsDevice;

			// Clear screen with key color
			if (!Core.NTSC)
			{
				device.Clear(Color.Transparent);
			}

			// Render vignettes
			bool sfxFlag = Audio.SfxDisabled;
			try
			{
				Audio.SfxDisabled = true;

				foreach (var vignette in activeVignettes)
				{
					if (!vignettes.TryGetValue(vignette.Name, out var game))
						continue;

					// Make sure HUD element flag is set
					bool wasHidden = Core.HideUI;
					try
					{
						Core.HideUI = true;

						// Render into the render target and then copy the translating part in a scrolled effect
						using (var rt = device.SetRenderTarget(vignetteTarget))
						{
							// Scene renderer translates all sprite positions automatically
							device.Clear();
							game.Render(batch);
						}

						if (game.Player != null)
						{
							// Limit vignette height to focus on the player
							Vector2 playerPosition;
							// In topdown maps the render position is taken with Y swapped for Z,
							// and Y is restored straight after.
							if (game.Map.Parent.Topdown)
							{
								var y = game.Player.Y;
								game.Player.Y = game.Player.Z;
								playerPosition = game.Renderer.GetRenderPosition(game.Player);
								game.Player.Y = y;
							}
							else
							{
								playerPosition = game.Renderer.GetRenderPosition(game.Player);
							}
							int height = VignetteHeight;

							// Vignette input/output positions
							int playerHeight = (game.Player.Sprite != null) ? game.Player.Sprite.SizeY : 2;
							// The window is centered on the player's middle. For example, a player
							// at Y 150 with a 2-tile sprite gives inY = 150 - 16 - 56 = 78.
							double inY = playerPosition.Y - ((playerHeight * Core.TileSize) / 2) - (height / 2);
							const int margin = 48;
							// vignette.Y is stored as an absolute scroll position, so subtracting
							// the current scroll places the vignette on screen.
							int outY = vignette.Y - Calc.Floor(creditsScroll);

							// Draw parts of the source image with adjusted scroll offset
							batch.Begin(TextureFilter.Nearest);
							batch.DrawSrc(vignetteTarget, new RectangleF(margin, inY, Core.ScreenWidth - (margin * 2), height), new Vector2(margin, outY), Color.White * game.Alpha);
							batch.End();
						}
					}
					finally
					{
						Core.HideUI = wasHidden;
					}
				}
			}
			finally
			{ 
				Audio.SfxDisabled = sfxFlag;
			}
			
			// Render credits
			if (credits != null && credits.Count > 0)
			{
				// Limit viewport so we don't need to worry about any bounds checking
				// (also it looks a bit nicer when entries fly by beyond the edges of the screen, I'll admit)
				var viewport = new Rectangle(0, 0, Core.ScreenWidth, Core.ScreenHeight);
				var oldViewport = device.Viewport;
				device.Viewport = viewport;
				int curIndex = 0;
				int curY = viewport.Height - Calc.Floor(creditsScroll);

				// Don't render credits that we don't need to use if we're already past them during the ending
				if ((curY + lineHeight) < 0)
				{
					// Index to start from (limited so we don't jump beyond the ending)
					int startIndex = Math.Abs(curY + lineHeight) / lineHeight;
					startIndex = Math.Max(0, startIndex - VignetteHeight / lineHeight);

					// Don't render anything until the highest vignette reaches the top of the screen
					curIndex += startIndex;
					curY += lineHeight * startIndex;
				}

				// Build active vignette list
				activeVignettes.Clear();

				while (curIndex < credits.Count)
				{
					// Stop rendering if we're offscreen already
					if (curY >= viewport.Height)
						break;

					if (credits[curIndex].IsVignette)
					{
						// Vignettes are queued for later so we can render overlay graphics on top
						activeVignettes.Add(new Vignette(curY + Calc.Floor(creditsScroll), credits[curIndex].Name));
					}
					else if (!credits[curIndex].IsSpecial)
					{
						// Actual shown text; comment lines keep their row but show nothing
						int prefixWidth = 8;

						// Bi-aligned string
						if (!string.IsNullOrEmpty(credits[curIndex].Title))
						{
							MainFont.DrawInto(credits[curIndex].Name, new Rectangle(0, curY, 240 - prefixWidth, lineHeight), credits[curIndex].Color, HAlign.Right, VAlign.Center, true, true, Core.Colors.CreditsStroke);
							MainFont.DrawInto(credits[curIndex].Title, new Rectangle(240 + prefixWidth, curY, 240 - prefixWidth, lineHeight), credits[curIndex].Color, HAlign.Left, VAlign.Center, true, true, Core.Colors.CreditsStroke);
						}
						// Regular centered string
						else if (!string.IsNullOrEmpty(credits[curIndex].Name))
						{
							MainFont.DrawInto(credits[curIndex].Name, new Rectangle(0, curY, 480, lineHeight), credits[curIndex].Color, HAlign.Center, VAlign.Center, true, true, Core.Colors.CreditsStroke);
						}
					}

					// Advance to next line
					curIndex++;
					curY += lineHeight;
				}

				// Exit the credits after the end has been reached
				if (curIndex == credits.Count && curY < 0)
				{
					finished = true;
				}

				// Restore viewport
				device.Viewport = oldViewport;
			}

			// Render letterboxing at top and bottom
			int letterSize = 16;
			
			batch.Begin(TextureFilter.Nearest);
			batch.DrawRectangle(new RectangleF(0, 0, Core.ScreenWidth, letterSize), new HdrColors(Color.Black, Color.Black, Color.Transparent, Color.Transparent));
			batch.DrawRectangle(new RectangleF(0, Core.ScreenHeight - letterSize, Core.ScreenWidth, letterSize), new HdrColors(Color.Transparent, Color.Transparent, Color.Black, Color.Black));
			batch.End();

			// Render "Continue" text
			if (finished)
			{
				MainFont.DrawAligned(CreditsEndText.ProcessBinds(), new Vector2(240, 16), Core.Colors.CreditsColor, HAlign.Center, VAlign.Center, Core.Colors.CreditsStroke);
			}

			SceneManager.RenderSkip(batch, true, ref skipperProgress, 0);
		}

		public override void RenderHD(SpriteBatch batch, Rectangle viewport, double alpha)
		{
			batch.GraphicsDevice.Clear(Color.Black);

			// Portraits appear with the "portraits" entry and stay visible afterwards
			int vignetteOffsetY = 0;
			// The loop body always runs only once; each break just exits. Once the portraits have
			// been seen, they stay drawn after their entry scrolls away.
			while (true)
			{
				bool found = false;
				foreach (var vignette in activeVignettes)
				{
					if (vignette.Name == "portraits")
					{
						vignetteOffsetY = vignette.Y;
						found = true;
						break;
					}
				}

				if (!found)
				{
					if (!portraitsVisible)
						return;
					break;
				}

				portraitsVisible = true;
				break;
			}

			// Grab all three needed textures
			Texture yuzu, kiri, akko;
			try
			{
				yuzu = Assets.Get<Texture>(AssetType.HighResYuzu);
				kiri = Assets.Get<Texture>(AssetType.HighResKiri);
				akko = Assets.Get<Texture>(AssetType.HighResAkko);
			}
			catch
			{
				akko = null;
				kiri = null;
				yuzu = null;
			}

			if (yuzu == null || kiri == null || akko == null)
				return;

			// Vertical margins, start when a scroll event starts and end when the current vignette is totally offscreen
			double offset = (vignetteOffsetY - Calc.Floor(creditsScroll)) / 270.0;

			const double scale = (1.0 / 1.35);
			// The top margin is the larger of the centered margin and the entry's position
			// relative to the screen, so the portraits slide in from below and then stay put.
			double margin = Math.Max((1.0 - scale) / 2.0, offset) * viewport.Height;
			double height = scale * viewport.Height;
			double width = yuzu.Width * (height / yuzu.Height);

			// Horizontal margins
			const double marginX = 0.06 / 3.6;
			double offsetX = marginX * viewport.Width;
			// Centers the three portraits with two gaps between them.
			double x = (viewport.Width - (width * 3) - (offsetX * 2)) / 2;

			// Render Yuzu, Kiri and Akko next to each other, off to the sides with some distance in-between
			batch.Begin(TextureFilter.Nearest);
			for (int i = 0; i < 3; i++)
			{
				Texture texture;
				if (i == 0)
					texture = yuzu;
				else if (i == 1)
					texture = kiri;
				else
					texture = akko;
				
				batch.Draw(texture, new RectangleF(x + viewport.X, margin, width, height), Color.White * alpha);
				x += width + offsetX;
			}
			batch.End();
		}

		struct Credit
		{
			public readonly string Name;
			public readonly string Title;
			public readonly Color Color;
			public readonly string RawText;

			public Credit(string name, string title, Color color, string rawText)
			{
				Name = name;
				Title = title;
				Color = color;
				RawText = rawText;
			}

			/// <summary>
			/// Prefixes are handled in this order: '=' for an uppercase highlight, '*' for a
			/// highlight, '#' for a vignette, '//' for a comment. Text after '|' becomes the Title,
			/// and anything after a second '|' is dropped.
			/// </summary>
			public static Credit FromText(string text)
			{
				if (string.IsNullOrEmpty(text))
					return new Credit("", "", Color.White, "");

				string raw = text;

				// Text color
				Color color = Core.Colors.CreditsColor;

				if (text.Length > 0 && text[0] == '=')
				{
					text = text.Substring(1);
					text = text.Trim();
					text = text.ToUpperInvariant();
					color = Core.Colors.CreditsHighlight;
				}

				if (text.Length > 0 && text[0] == '*')
				{
					text = text.Substring(1);
					text = text.Trim();
					color = Core.Colors.CreditsHighlight;
				}

				// Vignette
				if (text.Length > 0 && text[0] == '#')
				{
					text = text.Substring(1);
					text = text.Trim();
				}

				// Comment
				if (text.Length > 1 && text[0] == '/' && text[1] == '/')
				{
					text = text.Substring(2);
					text = text.Trim();
				}

				if (text.Contains('|'))
				{
					var parts = text.Split('|');
					return new Credit(parts[0].Trim(), parts[1].Trim(), color, raw);
				}
				else
				{
					return new Credit(text, "", color, raw);
				}
			}

			public override string ToString()
			{
				if (IsSpecial)
					return "";
				else if (string.IsNullOrEmpty(Title))
					return Name;
				else
					return $"{Name} | {Title}";
			}

			public bool IsSpecial
			{
				get
				{
					if (RawText == null)
						return false;
					if (RawText.Length >= 1 && RawText[0] == '#') // Vignette
						return true;
					if (RawText.Length >= 2 && RawText[0] == '/' && RawText[1] == '/') // Comment
						return true;
					return false;
				}
			}

			public bool IsVignette
			{
				get
				{
					if (RawText == null)
						return false;
					if (RawText.Length >= 1 && RawText[0] == '#') // Vignette
						return true;
					return false;
				}
			}
		}

		/// <summary>
		/// Equality and hash use Name only, so a HashSet holds one entry per vignette name whatever
		/// its Y.
		/// </summary>
		readonly struct Vignette : IEquatable<Vignette>
		{
			public readonly int Y;
			public readonly string Name;

			public Vignette(int y, string name)
			{
				Y = y;
				Name = name;
			}

			public override bool Equals(object obj)
			{
				return obj is Vignette vignette && Name == vignette.Name;
			}

			public bool Equals(Vignette vignette)
			{
				return Name == vignette.Name;
			}

			public override int GetHashCode() => unchecked(879897274 * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name));

			public static bool operator ==(Vignette left, Vignette right) => left.Equals(right);

			public static bool operator !=(Vignette left, Vignette right) => !(left == right);
		}

		public override Transition DefaultTransitionIn => null;
		public override Transition DefaultTransitionOut => null;
		public override Color? ClearColor => null;
	}
}
