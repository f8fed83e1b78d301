/*
 * Plays the victory cutscene in the elemental prison, with Yuzu as the required player. Setup
 * places Kamino seven units to Yuzu's left and Kiri four units to her right, centers the camera
 * near Kamino and initializes the prison with every orb powered. Script plays Kamino's parting
 * line, walks him off and pans to the heroes. It then holds a shared victory pose until all three
 * poses freeze, before the team dialogue and the closing emotes. OnFinish clears a level, makes
 * Yuzu the player and opens an epilogue screen that wraps a new game on the village dance map.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
namespace RalsaFen.Scenes.MainScript
{
    using Localization = Franca.Localization;

    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KaminosDefeat : Scene
    {
        public override string MapFile { get { return "elemental-prison"; } }
        public override PlayerType? RequiredPlayer { get { return PlayerType.Yuzu; } }

        public override void Setup()
        {
            Entity akko = Akko.GetEntity();
            Entity kiri = Kiri.GetEntity();
            Entity yuzu = Yuzu.GetEntity();
            Entity kamino = Kamino.GetEntity();

            // Kamino is placed on Yuzu's row, seven units to her left, and made visible; with Yuzu
            // at X 30 he lands at X 23.
            kamino.X = yuzu.X - 7.0;
            kamino.Y = yuzu.Y;
            kamino.Visible = true;
            kamino.Face(yuzu);

            // The camera centers two units right of Kamino, between him and Yuzu: with Kamino at X
            // 23 it centers on X 25.
            CenterCameraOn(kamino.Position + new Franca.Vector2(2, 0));

            // Kiri stands four units right of Yuzu, and the later Face(kamino) call sets which way
            // she finally faces.
            kiri.Face(Direction.Left);
            kiri.X = yuzu.X + 4.0;
            kiri.Y = yuzu.Y;

            yuzu.Face(kamino);
            yuzu.Visible = true;

            // Akko is only turned, not moved, so she keeps her position from the map.
            akko.Face(kamino);
            kiri.Face(kamino);

            // All five orb states are passed as Powered.
            ElementalPrison.Initialize(Map, true, EleOrbState.Powered, EleOrbState.Powered, EleOrbState.Powered, EleOrbState.Powered, EleOrbState.Powered);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // The entities are fetched again because Setup's locals are out of scope here. Kiri
            // and Yuzu are cast to Player for their VictoryEmote and VictoryAnimSpeed members.
            Entity akko = Akko.GetEntity();
            Player kiri = Kiri.GetEntity() as Player;
            Player yuzu = Yuzu.GetEntity() as Player;
            Entity kamino = Kamino.GetEntity();

            yield return this.Dialogue(new Sequence1("Kamino")); // Scene 068, Sequence 01
            // Kamino moves 15 units left, so from X 23 he ends at X 8.
            yield return MoveEntityTo(kamino, kamino.X - 15.0, Direction.Right, 1.35);
            // The camera pans to the midpoint of Yuzu and Akko; with them at X 30 and X 40 it
            // moves to X 35.
            yield return MoveCamera((yuzu.Position + akko.Position) / 2.0, true);
            PlayMusic(AssetType.MusVictory);
            // VictoryEmote
            yuzu.Emote(new Sprites.EmoteAnim(yuzu.VictoryEmote, System.TimeSpan.FromSeconds(-1), yuzu.VictoryAnimSpeed));
            kiri.Emote(new Sprites.EmoteAnim(kiri.VictoryEmote, System.TimeSpan.FromSeconds(-1), kiri.VictoryAnimSpeed));
            // Akko is held only as an Entity, so she gets a fixed emote index of 1 at 1.33, while
            // the other two use their Player victory values. All three are given a duration of -1
            // seconds.
            akko.Emote(new Sprites.EmoteAnim(1, System.TimeSpan.FromSeconds(-1), 1.33));
            // The loop yields null on each pass until every one of the three poses reports
            // IsEmotePermaFrozen. It has no timeout, so it exits only when all three have frozen.
            while (!yuzu.IsEmotePermaFrozen || !kiri.IsEmotePermaFrozen || !akko.IsEmotePermaFrozen)
                yield return null;
            // The poses are cleared before the dialogue, and Yuzu turns to face Akko.
            yuzu.StopEmoting();
            kiri.StopEmoting();
            akko.StopEmoting();
            yuzu.Face(akko);
            yield return this.Dialogue(new Sequence2("Yuzu")); // Scene 068, Sequence 02
            // Akko's emote is started without yielding, so it runs alongside Kiri's yielded emote,
            // and the 1.5 pause comes after that.
            akko.Emote(new Sprites.EmoteAnim(1, 1.33));
            yield return Emote(kiri, 1, 1.5);
            yield return Pause(1.5);
        }

        protected override void OnFinish()
        {
            // Level 105 is marked cleared on the current overworld before the player swap and the
            // mode change.
            Core.GameState.CurrentOverworld.ClearLevel(105);
            Core.GameState.SwapPlayer(PlayerType.Yuzu);
            Maps.Map map = Assets.Get<Maps.Map>(AssetType.MapVillageDance);
            // The new Game starts on the village dance map at the default point with the
            // KiriAkkoKiss scene, wrapped in an ActScreen that shows the epilogue text.
            Core.Container.ChangeMode(new ActScreen(Core.Container, new Game(Core.Container, map, default(Franca.PointF), new KiriAkkoKiss()), ActScreen.EpilogueText));
        }


        #region Dialogue Sequences

        #region Scene 068, Sequence 01
        /// <summary>
        /// The order string links this class to scene 068, sequence 01.
        /// </summary>
        [Localization.LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 068, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kamino", true)]
            public static string LineID1 = "This is but a minor setback. Nothing can stop my glorious destiny!";
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kamino", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KaminosDefeat+Sequence1.LineID1")));
            }
        }
        #endregion
        #region Scene 068, Sequence 02
        [Localization.LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 068, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "It's kind of nice how we defeated him as a team.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Akko", true)]
            public static string LineID2 = "It really is. We should have a team name. How about, ‘The Best Friends Squad?’";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 = "I feel like someone else is already using that name, Akko.";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID4 = "How about…";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Yuzu", true)]
            public static string LineID5 = "How about we talk about it over…";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Yuzu", true)]
            public static string LineID6 = "Ramen!";
            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            /// <summary>
            /// This sequence has three speakers, and each speaker string must match the Character
            /// metadata of its field; for example, LineID4 is Kiri's and LineID6 is Yuzu's.
            /// </summary>
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KaminosDefeat+Sequence2.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KaminosDefeat+Sequence2.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KaminosDefeat+Sequence2.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KaminosDefeat+Sequence2.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KaminosDefeat+Sequence2.LineID5")));
                lines.Add(new DialogInfo(LineID6, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KaminosDefeat+Sequence2.LineID6")));
            }
        }
        #endregion

        #endregion

    }
}
