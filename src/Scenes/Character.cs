/*
 * Keeps a case-insensitive registry of dialogue characters and finds their actors on the current
 * map. Each character pairs an internal name with a display name, a dialog box palette and a
 * portrait asset. The static constructor seeds the registry with the None character, which
 * GetCharacter returns for null or unknown names. Every AddCharacter overload ends in the one that
 * stores by InternalName, replacing any earlier entry with that name. Actor lookup scans the
 * current mode's map.
 */
using System;
using EntityShim = RalsaFen.Entities.Entity;
using RalsaFen.Entities;
using Franca;
using RalsaFen.Dialogue;
using RalsaFen.Sprites;
using static Franca.Calc;
using RalsaFen.Maps;

namespace RalsaFen.Scenes {
	public class Character {
		public const string NoneChar = "None";

		private MapInstance entMap;
		private EntityShim entity;
		/// <summary>
		/// The comparer makes names that differ only in letter case resolve to the same entry.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, Character> characters;

		public Character(string internalName, string displayName, Palette dialogBoxPal, AssetType portrait) {
			InternalName = internalName;
			DisplayName = displayName;
			DialogBoxPal = dialogBoxPal;
			Portrait = portrait;
		}

		/// <summary>
		/// Returns the cached actor while the current map is unchanged and the actor is not
		/// removed. Otherwise it searches again and remembers the map only when a match was found,
		/// so a miss is retried on the next call.
		/// </summary>
		public EntityShim GetEntity() {
			var mp = Core.CurrentMode as IMapProvider;
			if (mp == null) return null;
			var map = mp.Map;
			if (map == entMap && !entity.IsRemoved) return entity;
			entity = GetEntity(InternalName, true);
			entMap = entity != null ? map : null;
			return entity;
		}

		public virtual void DecorateDialogBoxBackground(SpriteBatch batch, Vector2 pos, bool mirror) { }

		public string InternalName { get; set; }
		public string DisplayName { get; set; }
		public virtual Palette DialogBoxPal { get; set; }
		public AssetType Portrait { get; set; }
		public virtual ISpriteFrame CustomBackground => null;
		public virtual Point BackgroundOffset => Point.Zero;

		static Character() {
			characters = new System.Collections.Generic.Dictionary<string, Character>(StringHelper.CaseInsensitiveComparer);
			AddCharacter(NoneChar, "", Palette.DefaultPalette, AssetType.None);
		}

		/// <summary>
		/// Both names then refer to one Character object, so later edits to its properties show
		/// under either name. The dictionary indexer throws if internalName is not registered.
		/// </summary>
		public static void AliasCharacter(string internalName, string alias) {
			characters[alias] = characters[internalName];

		}

		public static void AddCharacter(string name, AssetType portrait = AssetType.None) {
			AddCharacter(name, name, Palette.DefaultPalette, portrait);
		}

		public static void AddCharacter(string name, Palette pal, AssetType portrait = AssetType.None) {
			AddCharacter(name, name, pal, portrait);
		}

		public static void AddCharacter(string internalName, string displayName, AssetType portrait = AssetType.None) {
			AddCharacter(internalName, displayName, Palette.DefaultPalette, portrait);
		}

		public static void AddCharacter(string internalName, string displayName, Palette pal, AssetType portrait = AssetType.None) {
			AddCharacter(new Character(internalName, displayName, pal, portrait));
		}

		public static void AddCharacter(Character character) {
			characters[character.InternalName] = character;
		}

		public static Character GetCharacter(string internalName) {
			if (internalName == null) return characters[NoneChar];
			if (!characters.TryGetValue(internalName, out var ret)) return characters[NoneChar];
			return ret;
		}

		/// <summary>
		/// Matching on ActorName is exact and case-sensitive, unlike the registry. It returns the
		/// first match in map order, or null when the current mode provides no map.
		/// </summary>
		public static EntityShim GetEntity(string actorName, bool warn = true) {
			if (actorName == null) return null;
			var mp = Core.CurrentMode as IMapProvider;
			if (mp == null) return null;
			var map = mp.Map;
			foreach (var e in map.Entities) {
				if (e.ActorName == actorName) return e;
			}
			if (warn) Console.WriteLine($"Did not find actor of name '{actorName}' in map '{map.Parent.MapName}'");
			return null;
		}
	}
}
