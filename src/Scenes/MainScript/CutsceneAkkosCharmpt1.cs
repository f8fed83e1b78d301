/*
 * Opens the Akko story chain as a short cutscene on the cave-outside map. Setup places Yuzu, holds
 * her in a fixed animation, shows Akko and starts Akko's theme. Script then yields one four-line
 * dialogue from Yuzu's point of view. OnFinish hands control straight to CutsceneAkkosCharmpt2 on
 * the Akko shop map.
 */
namespace RalsaFen.Scenes.MainScript
{
    using System.Collections.Generic;

    using Franca;
    using Franca.Localization;

    using RalsaFen;
    using RalsaFen.Dialogue;
    using RalsaFen.Sprites;

    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class CutsceneAkkosCharmpt1 : Scene
    {
        public override string MapFile => "oni-cave-outside";

        /// <summary>
        /// Only Yuzu may play this scene, and the dialogue below also takes Yuzu as its point of
        /// view.
        /// </summary>
        public override PlayerType? RequiredPlayer => PlayerType.Yuzu;

        public override void Setup()
        {
            var yuzu = Yuzu.GetEntity();
            var akko = Akko.GetEntity();

            yuzu.Position = new Vector2(11.5, 14);
            // AnimOverride holds Yuzu in Emote13 instead of her usual animation, and nothing in
            // this scene clears it.
            yuzu.AnimOverride = AnimType.Emote13;
            akko.Visible = true;

            PlayMusic(AssetType.MusThemeAkko);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            // Sequence1
            yield return Dialogue(new Sequence1("Yuzu"));
        }

        protected override void OnFinish()
        {
            // Chains straight into the second part, so the two scenes play back to back; a fresh
            // CutsceneAkkosCharmpt2 object is built on each finish.
            ChangeScene(Assets.Get<Maps.Map>(AssetType.MapAkkoShop), new CutsceneAkkosCharmpt2());
        }

        [LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 006, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localizable(false, null)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID1 = "Pelteno are so cute…";

            [Localizable(false, null)]
            [LocMetadata("Character", "Yuzu", true)]
            public static string LineID2 = "Uh... I feel dizzy...";

            [Localizable(false, null)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID3 = "Yeah, you almost died. I don’t think you would’ve survived without my healing magic.";

            [Localizable(false, null)]
            [LocMetadata("Character", "Akko", true)]
            public static string LineID4 = "We should go to my shop, so you can finish recovering.";

            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored)
            {
            }

            protected override void FillLines(List<DialogInfo> lines)
            {
                // Each VO key is this nested class's full CLR name plus the field name, as in
                // CutsceneAkkosCharmpt1+Sequence1 and LineID1, so renaming either leaves the key
                // out of step with the type. Lines are spoken in the order they are added here.
                lines.Add(new DialogInfo(LineID1, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt1+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Yuzu", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt1+Sequence1.LineID2")));
                lines.Add(new DialogInfo(LineID3, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt1+Sequence1.LineID3")));
                lines.Add(new DialogInfo(LineID4, "Akko", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.CutsceneAkkosCharmpt1+Sequence1.LineID4")));
            }
        }
    }
}
