/*
 * Places a floating soul sphere the Oni fight depends on. Each super, melee or stomp hit that
 * lands takes away one HP, tells the Oni's AIOniFinal through SoulSphereHit, and starts a fade
 * cycle. Animate plays the fade by swapping palettes and visibility, and while it runs the sphere
 * ignores further hits. Update removes the sphere once its HP is used up and it is invisible, and
 * it can play a one-time scene for Yuzu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Franca;
using RalsaFen.Maps;
using RalsaFen.Particles;
using RalsaFen.Scenes;
using RalsaFen.Sprites;

namespace RalsaFen.Entities
{
	public class KaminoSoul : Entity
	{
		public override List<FieldInfo> GatherFields(List<FieldInfo> fields) { return base.GatherFields(fields.Add(typeof(KaminoSoul).GetFields(PubPrivInst))); }

		public KaminoSoul(int id, JVal data, RectangleF area) : this(id, data, PositionFromArea(area)) {}
		public KaminoSoul(int id, JVal data, Vector2 pos) : base(id, Assets.Get<RalsaFen.Sprites.ISprite>(AssetType.PeltenoPowerUpSprite), data, pos)
		{
			CanCollide = false;
			GravityScalar = 0;
		}

		/// <summary>
		/// Freezing does nothing, so the sphere can't be frozen.
		/// </summary>
		public override void Freeze() { }

		public override void Die(bool fade)
		{
			// Only marks the sphere as dying and removes any AI; it skips the base death handling.
			Dying = true;
			SetAI(null);
		}

		static readonly TimeSpan fadeOutDuration = TimeSpan.FromSeconds(0.25);
		static readonly TimeSpan fadeInvisDuration = TimeSpan.FromSeconds(4);
		static readonly TimeSpan fadeInDuration = TimeSpan.FromSeconds(0.25);
		static string[] _fadeInPalettes;
		static string[] fadeInPalettes {
			get {
				if(_fadeInPalettes == null) {
					_fadeInPalettes = Palette.GetPaletteNamesStartingWith("kamino-soul-in");
				}
				return _fadeInPalettes;
			}
		}
		static string[] _fadeOutPalettes;
		static string[] fadeOutPalettes {
			get {
				if(_fadeOutPalettes == null) {
					_fadeOutPalettes = Palette.GetPaletteNamesStartingWith("kamino-soul-out");
				}
				return _fadeOutPalettes;
			}
		}
		/// <summary>
		/// Kiri gets half, 3 HP, through SetInitialHP when the sphere activates.
		/// </summary>
		const int initialHP = 6;
		Palette defaultPalette;
		int hp = initialHP;
		TimeSpan activatedTime;

		bool Fading()
		{
			// True for the whole fade: while invisible, or while the palette is still not the
			// default. Every damage handler refuses hits while this is true.
			return !Visible || Pal != defaultPalette;
		}

		void OnDamaged(Entity source)
		{
			--hp;
			if(source != null) {
				AddImmunity(source, TimeSpan.FromSeconds(-0.33));
			}
			// Interrupts the Oni's attack cycle when an Oni entity running AIOniFinal exists.
			var oni = Character.GetEntity("Oni", true);
			if(oni != null) {
				var ai = oni.AI as AIOniFinal;
				if(ai != null) {
					ai.SoulSphereHit();
				}
			}
			fading = true;
			fadeTime = TimeSpan.Zero;
		}

		public override SuperDamageResult OnTakeSuperDamage(Entity source)
		{
			if(IsImmuneTo(source) || Fading())
				return SuperDamageResult.Invincible;
			OnDamaged(source);
			return SuperDamageResult.SfxOnly;
		}
		/// <summary>
		/// Projectiles always miss.
		/// </summary>
		public override ProjectileDamageResult OnTakeProjectileDamage(Entity source) { return ProjectileDamageResult.Missed; }
		public override MeleeDamageResult OnTakeMeleeDamage(Entity source)
		{
			if(IsImmuneTo(source) || Fading())
				return MeleeDamageResult.Missed;
			OnDamaged(source);
			return MeleeDamageResult.PlaySfx;
		}
		public override StompResult Stomped(StompEventInfo eventInfo)
		{
			if(IsImmuneTo(eventInfo.Stomper) || Fading())
				return StompResult.None;
			OnDamaged(eventInfo.Stomper);
			return StompResult.Bounce;
		}


		public override void SetProperties(JVal json)
		{
			base.SetProperties(json);
			if(!json.ContainsKey("palette") || !json["palette"].IsString)
				Pal = Palette.GetPalette("kamino-soul");
			// Taken after base properties and any palette from data are applied, so Fading()
			// compares against the palette this sphere really starts with.
			defaultPalette = Pal;
		}

		bool fading;
		TimeSpan fadeTime;
		public override void Animate()
		{
			base.Animate();
			if(fading) {
				fadeTime += Time.GameElapsed;
				// The fade timeline: 0–0.25 s uses fade-out palettes, 0.25–4.25 s is invisible,
				// 4.25–4.5 s uses fade-in palettes, then the default palette comes back.
				if(fadeTime >= fadeOutDuration + fadeInvisDuration + fadeInDuration) {
					Visible = true;
					fading = false;
					Pal = defaultPalette;
				}
				else if(fadeTime >= fadeOutDuration + fadeInvisDuration) {
					Visible = true;
					var alpha = Calc.Alpha(fadeTime - fadeOutDuration - fadeInvisDuration, fadeInDuration, true);
					var palKeys = fadeInPalettes;
					// Lerping from 0 to the palette count can give an index equal to the count
					// when alpha is 1. The range check then keeps the previous palette. With four
					// palettes, an alpha of 0.6 gives 2.4, which picks index 2.
					var palIndex = (int)Calc.Lerp(0, palKeys.Length, alpha);
					if(palIndex >= 0 && palIndex < palKeys.Length)
						Pal = Palette.GetPalette(palKeys[palIndex]);
				}
				else if(fadeTime >= fadeOutDuration) {
					Visible = false;
				}
				else {
					var alpha = Calc.Alpha(fadeTime, fadeOutDuration, true);
					var palKeys = fadeOutPalettes;
					var palIndex = (int)Calc.Lerp(0, palKeys.Length, alpha);
					if(palIndex >= 0 && palIndex < palKeys.Length)
						Pal = Palette.GetPalette(palKeys[palIndex]);
				}
			}
			if(!fading) {
				Visible = true;
			}
			// Bobs the sprite: rounding the sine gives -1, 0 or 1, so the Y offset moves among -3,
			// -2 and -1 with a period of about 0.785 s, timed from activation.
			RenderOffset = new Vector2(RenderOffset.X, -2+Calc.Round(Math.Sin((Time.Game - activatedTime).TotalSeconds*8)) );
		}

		bool whackedYuzu;
		public override void Update()
		{
			base.Update();
			// HP can reach 0 on a hit, but removal waits for the invisible part of the fade.
			if(hp <= 0 && !Visible) {
				Dead = true;
				Console.WriteLine("Kamino soul sphere destroyed");
			}
			// With Yuzu active and HP at 3 or below, a nearby Yuzu within 2.5 tiles starts the
			// scene once; whackedYuzu and CanBeKilled stop it from happening again.
			if(Core.GetActivePlayer() == PlayerType.Yuzu && hp <= 3 && !Fading() && !Dead && !Dying && !whackedYuzu) {
				var yuzu = Map.GetNearestPlayer<Yuzu>(X, Y);
				if(yuzu != null) {
					if((yuzu.Position - Position).Length() < 2.5) {
						var game = Core.CurrentMode as Game;
						if(game != null) {
							CanBeKilled = false;
							whackedYuzu = true;
							game.StartScene(Scene.FromName("YuzuWhacked"));
						}
					}
				}
			}
		}

		public override Rectangle GetHitbox() {
			// The hitbox is 0.75 tiles wide, centred on X, and runs from 0.75 tiles above Y down
			// to Y. It is converted to pixels through TileSize and floored.
			return Rectangle.FromLTRB(Calc.Floor((X-0.375)*Core.TileSize), Calc.Floor((Y-0.75)*Core.TileSize),
			                          Calc.Floor((X+0.375)*Core.TileSize), Calc.Floor((Y    )*Core.TileSize));
		}
		protected override BaseAI CreateAI() { return null; }
		protected override Entity _Clone() { return new KaminoSoul(ID, data, new Vector2(X, Y)); }
		public void SetInitialHP()
		{
			if(Core.GetActivePlayer() == PlayerType.Kiri)
				hp = initialHP/2;
		}

		public override void Activate()
		{
			base.Activate();
			activatedTime = Time.Game;
			SetInitialHP();
		}

		public override bool ApplyMovementPhysics { get { return false; } }
		public override bool DamagesWhenTouched { get { return false; } }
		/// <summary>
		/// Halves the remaining HP, but never goes below 0.5: 6 HP gives 3, and 1 or 0 HP gives
		/// 0.5.
		/// </summary>
		public double PaletteAnimSpeed { get { return Math.Max(1, hp)/2.0; } }
	}
}
