/*
 * Plays the short exchange after Kiri's fight with the Earth Guardian on map "2-8", with Kiri as
 * the required player. Setup places Kiri and the guardian four units apart, pacifies it if it can
 * be pacified, activates it and removes its AI. Script yields one dialogue, and OnFinish moves to
 * the elemental prison map and a scene in which Kiri talks with Akko.
 */
using System.Collections.Generic;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
namespace RalsaFen.Scenes.MainScript
{
    using Localization = Franca.Localization;

    [SceneProperties(ForceDefaultPlayerSprite = true)]
    public class KiriandtheEarthGuardianFight : Scene
    {
        public override string MapFile { get { return "2-8"; } }
        public override PlayerType? RequiredPlayer { get { return PlayerType.Kiri; } }

        public override void Setup()
        {
            Entity kiri = Kiri.GetEntity();
            Entity earthGuardian = Character.GetEntity("EarthGuardian", true);
            kiri.X = 14;
            earthGuardian.X = 18;
            (earthGuardian as IPacifiable)?.Pacify();
            earthGuardian.Activate();
            earthGuardian.SetAI(null);
            // The minion is hidden only when the cast to Kiri succeeds.
            Kiri k = kiri as Kiri;
            if (k != null)
                k.Minion.Visible = false;
            PlayMusic(AssetType.MusThemeKiri);
        }

        public override IEnumerable<ISceneAction> Script()
        {
            yield return this.Dialogue(new Sequence1("Kiri")); // Scene 050, Sequence 01
        }

        protected override void OnFinish()
        {
            // Instead of entering a level, OnFinish loads the elemental prison map asset and
            // starts the follow-up scene there.
            ChangeScene(Assets.Get<Maps.Map>(AssetType.MapElementalPrison), new KiritalkswithAkkoaftershedefeatstheEarthWorld());
        }


        #region Dialogue Sequences

        #region Scene 050, Sequence 01
        [Localization.LocalizableClassOrder("RalsaFen.Scenes.MainScript Scene 050, Sequence 01")]
        public class Sequence1 : DialogSequence
        {
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Kiri", true)]
            public static string LineID1 = "Key! Now!";
            [Localization.Localizable(false), Localization.LocMetadata("Character", "Earth", true)]
            public static string LineID2 = "Here is the key. Now go! I have no wish to endure your disrespectful behavior for another moment.";
            public Sequence1(string povChar, bool povMirrored = false) : base(povChar, povMirrored) { }
            protected override void FillLines(List<DialogInfo> lines)
            {
                lines.Add(new DialogInfo(LineID1, "Kiri", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandtheEarthGuardianFight+Sequence1.LineID1")));
                lines.Add(new DialogInfo(LineID2, "Earth", Assets.VO.GetFile("RalsaFen.Scenes.MainScript.KiriandtheEarthGuardianFight+Sequence1.LineID2")));
            }
        }
        #endregion

        #endregion

    }
}
