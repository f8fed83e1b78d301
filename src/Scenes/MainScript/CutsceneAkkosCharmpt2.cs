/*
 * Plays the second part of the Akko story in her shop: five dialogue sequences between Yuzu and
 * Akko, broken up by emotes and by a pose in which Yuzu is hidden and Akko carries a catch sprite.
 * Script is one iterator whose yielded actions set the pacing, while plain statements between
 * yields take effect at once. Everything set up for the catch pose before the fade-out is undone
 * after it, together with a voice clip and two tile changes, so both halves must be kept paired.
 * Finishing returns to the overworld.
 */
namespace RalsaFen.Scenes.MainScript
{
    using System;
    using System.Collections.Generic;

    using Franca;
    using Franca.Localization;

    using RalsaFen;
    using RalsaFen.Dialogue;
    using RalsaFen.Entities;
    using RalsaFen.Maps;
    using RalsaFen.Sprites;

    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class CutsceneAkkosCharmpt2 : Scene
    {
        public override string MapFile => "akko-shop-map";

        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

        public override void Setup()
        {
            // Drop shadows stay off for most of the scene and come back on only after the
            // fade-out, at the same step that restores the normal sprites.
            Yuzu.GetEntity().HasDropShadow = false;
            Akko.GetEntity().HasDropShadow = false;
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // Both entities are fetched once into locals that every later step of the script uses.
            var yuzu = Yuzu.GetEntity();
            var akko = Akko.GetEntity();

            // Sequence1
            yield return Dialogue(new Sequence1("Yuzu"));

            // Yielded, so the script waits on this emote action before Sequence2; Yuzu's emote
            // below is not yielded.
            yield return Emote(akko, 1);

            // Sequence2
            yield return Dialogue(new Sequence2("Yuzu"));

            // Called directly rather than yielded, so the emote starts and Sequence3 follows
            // without waiting for it.
            yuzu.Emote(new EmoteAnim(16, 1));

            // Sequence3
            yield return Dialogue(new Sequence3("Yuzu"));

            // Yuzu is hidden while Akko carries the catch sprite; the flip, the (0, 16)
            // RenderOffset and the emote below belong to this pose, and each is reversed after the
            // fade-out.
            yuzu.Visible = false;
            akko.SetSprite(Assets.Get<ISprite>(AssetType.AkkoYuzuCatchSprite));
            akko.Flip();
            akko.RenderOffset = new Vector2(0, 16);
            akko.Emote(new EmoteAnim(1, TimeSpan.FromSeconds(-1), 1, false, false));

            // Polls the entity, yielding null on each pass, until its emote reports
            // IsEmotePermaFrozen. Without this loop, the pause and Sequence4 would begin before
            // the emote has frozen, and if it never freezes the script never moves on.
            while (!akko.IsEmotePermaFrozen)
            {
                yield return null;
            }

            yield return Pause(0.5);

            // Sequence4
            yield return Dialogue(new Sequence4("Yuzu", povMirrored: true));

            // Every step between here and FadeIn runs while the screen is faded, so the catch pose
            // is undone out of view.
            yield return FadeOut(1);

            yield return Pause(0.5);

            // The voice clip is started without yielding, so the restore steps below run at once
            // while it plays; the wait further down holds back the fade-in until it ends.
            Audio.PlayVoiceOver(Assets.VO.MakeFilePath("yuzu-020"));
            yuzu.Visible = true;
            yuzu.Emote(default(EmoteAnim));
            akko.SetSprite(Assets.Get<ISprite>(AssetType.AkkoSprite));
            akko.StopEmoting();
            // This second Flip pairs with the one made for the catch pose, so keep the two in step
            // if either is moved.
            akko.Flip();
            akko.RenderOffset = Vector2.Zero;

            // The chained assignment turns both shadows back on, undoing what Setup switched off.
            akko.HasDropShadow = yuzu.HasDropShadow = true;
            // Sets two Deco-layer tiles, (13,10) and (14,10), from the village-interior tileset
            // while the screen is faded out.
            Map.SetTile(13, 10, "Deco", "village-interior", 234);
            Map.SetTile(14, 10, "Deco", "village-interior", 200);

            // Waits for the voice clip started above; with the 0.5 pause after it, the fade-in
            // starts only once the clip has ended and the pause has passed.
            while (Audio.IsVoicePlaying)
            {
                yield return null;
            }

            yield return Pause(0.5);

            yield return FadeIn(1);

            // Sequence5
            yield return Dialogue(new Sequence5("Yuzu"));

            // Yielded like the other actions, so this emote is the last step of the script.
            yield return Emote(yuzu, 1);
        }

        protected override void OnFinish()
        {
            // Unlike part one, this scene chains to no further cutscene and returns to the
            // overworld instead.
            ExitToOverworld();
        }

        /// <summary>
        /// Each nested Sequence class holds one dialogue: static text fields tagged with their
        /// speaker, and a FillLines that adds them in speaking order with VO keys built from the
        /// nested type's full name plus the field name.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 007, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Thanks for saving me, that was a really tough mushroom.";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence1.LineID1")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 007, Sequence 02")]
        public class Sequence2 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID1 = "You're welcome. What’s your name, anyhow?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 = "I’m Yuzu, a pelteno.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID3 = "It’s wonderful to meet you, Yuzu. I’m Akko.";

            public Sequence2(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence2.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence2.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence2.LineID3")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 007, Sequence 03")]
        public class Sequence3 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "Whoa…";

            public Sequence3(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence3.LineID1")));
            }
        }

        /// <summary>
        /// Sequence4 is the only one of the five sequences built with povMirrored true, and it
        /// plays while Akko holds the catch pose.
        /// </summary>
        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 007, Sequence 04")]
        public class Sequence4 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID1 = "Easy, Yuzu, even with magic your body still needs a little time to heal.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 = "Maybe, but what I really need is food.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID3 = "Okay, why don’t I make you a bowl of my famous spicy ramen?";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID4 = "I… love…";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID5 = "I love... ramen!";

            public Sequence4(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence4.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence4.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence4.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence4.LineID4")));
                lines.Add(new DialogInfo(LineID5, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence4.LineID5")));
            }
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 007, Sequence 05")]
        public class Sequence5 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID1 = "I should be going now, Akko. Thanks for the healing ramen.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID2 = "I wish that you could stay a little longer. Your visit is the most exciting thing that's happened here.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID3 = "Don’t worry. This village is part of my route as one of Inari's messengers, so I'll be back in two shakes of a tail!";

            public Sequence5(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence5.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence5.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt2+Sequence5.LineID3")));
            }
        }
    }
}
