using Franca;
using Franca.Audio;
using Franca.Localization;
using RalsaFen.Dialogue;
using RalsaFen.Entities;
using RalsaFen.Maps;
using RalsaFen.Scenes.Actions;
using RalsaFen.Sprites;
using RalsaFen.Transitions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace RalsaFen.Scenes
{
	public abstract class Scene
    {
        /// <summary>
        /// Whether the player has seen this scene before
        /// </summary>
        public bool SeenBefore { get; set; }

        /// <summary>
        /// Whether this scene is empty
        /// </summary>
        public virtual bool IsEmpty { get { return false; } }

        /// <summary>
        /// Whether this scene should be suppressable
        /// </summary>
        public virtual bool CanSuppress { get { return true; } }

        /// <summary>
        /// Whether this scene can be skipped.
        /// </summary>
        public virtual bool CanSkip { get { return true; } }

        public virtual bool StopAllPlayerThings { get { return true; } }

        /// <summary>
        /// Whether this scene was skipped.
        /// </summary>
        public bool WasSkipped { get { return skipped; } }
        private bool skipped = false;
        private bool finished = false;

        public Character Yuzu { get { return Character.GetCharacter("yuzu"); } }
        public Character Kiri { get { return Character.GetCharacter("kiri"); } }
        public Character Akko { get { return Character.GetCharacter("akko"); } }
        public Character Ghost { get { return Character.GetCharacter("ghost"); } }
        public Character Elder { get { return Character.GetCharacter("elder"); } }
        public Character Kamino { get { return Character.GetCharacter("kamino"); } }
        public Character Erin { get { return Character.GetCharacter("erin"); } }
        public Character Foxling { get { return Character.GetCharacter("foxling"); } }
        public Character Merchant { get { return Character.GetCharacter("merchant"); } }

        public PlayerType ActivePlayer { get { return Core.GetActivePlayer(); } }
        public MapInstance Map { get { return (Core.CurrentMode as IMapProvider)?.Map; } }
        public Entity ActivePlayerEntity { get { return Map?.GetNearestPlayer(0, 0, double.MaxValue); } }
        public Camera Camera { get { return (Core.CurrentMode as IRenderProvider)?.Renderer?.Camera; } }

        private static Dictionary<string, Type> scenesByName;
        private static Dictionary<string, Func<Scene>> sceneFactories;

        public DialogManager Dialogue(DialogSequence sequence)
        {
            Core.DialogManager.StartSequence(sequence, this);
            return Core.DialogManager;
        }

        public void Skip()
        {
            if (finished) return;
            skipped = true;
            OnSkip();
        }

        public virtual void OnSkip() { }

        public abstract IEnumerable<ISceneAction> Script();

        /// <summary>
        /// Set up all required data to play the scene.
        /// </summary>
		public virtual void Setup() { }

        /// <summary>
        /// Call this function to finish the scene.
        /// </summary>
        public virtual void Finish()
        {
            if (finished) return;
            finished = true;
            OnFinish();
        }

        protected virtual void OnFinish() { }
        public virtual void OnSuppressed(MapInstance map = null) { Finish(); }
        public virtual void OnPreRender(SpriteBatch batch, GameRenderer renderer) { }
        public virtual void OnPostRender(SpriteBatch batch, GameRenderer renderer) { }

        /// <summary>
        /// Face the entity toward the nearest player.
        /// </summary>
		public void FacePlayer(Entity entity)
        {
            if (entity == null)
            {
                return;
            }

            Entity nearest = entity.Map?.GetNearestPlayer(entity.X, entity.Y, double.MaxValue);
            if (nearest != null)
            {
                entity.Face(nearest);
            }
        }

        public void ChangeScene(Map map, Scene scene = null)
        {
            Core.Container.ChangeMode(new Game(Core.Container, map, new PointF(), scene, false));
        }

        public void TransitionOut(Transition transition)
        {
            if (Core.CurrentMode != null)
            {
                Core.CurrentMode.Transition = transition;
            }
        }

        public void AdvanceToWorld(string name, OverworldState overworld)
        {
            Core.GameState.OverworldStates.Add(name, overworld);
            Core.GameState.ActiveState.OverworldName = name;
        }

        public void EnterCurrentLevel()
        {
            MapInstance overworld = Core.GameState.CurrentOverworld.Map;
            int levelKey = Core.GameState.CurrentOverworld.CurrentLevel;

            if (!overworld.LevelMap.TryGetValue(levelKey, out string path))
            {
                Console.WriteLine("Warning! Failed to enter current level from cutscene of type '" + GetType().Name + "'");
                ExitToOverworld(true);
                return;
            }

            Core.Container.EnterLevel(path, levelKey, true);
        }


        public void ExitToOverworld(bool clearCurrentLevel = false)
        {
            if (clearCurrentLevel)
            {
                Core.GameState.CurrentOverworld.ClearCurrent();
            }
            Core.Container.EnterOverworld(null, false);
        }

        public PauseAction Pause(double seconds = 1, bool realTime = false, Action<double> onTick = null)
        {
            return Pause(TimeSpan.FromTicks((long)(1e7 * seconds)), realTime, onTick);
        }

        public PauseAction Pause(TimeSpan duration, bool realTime = false, Action<double> onTick = null)
        {
            return new PauseAction(duration, realTime, onTick);
        }

        public EmoteAction Emote(Character character, int index = 1, double animSpeed = 1)
        {
            character = character ?? Core.DialogManager.Current.Character;
            if (character != null)
            {
                Entity entity = character.GetEntity();
                if (entity != null)
                {
                    return Emote(entity, index, animSpeed);
                }
            }
            return null;
        }

        public EmoteAction Emote(Entity entity, int index = 1, double animSpeed = 1)
        {
            if (entity == null)
            {
                return null;
            }
            return new EmoteAction(entity, new EmoteAnim(index, animSpeed));
        }

        public EmoteAction VictoryEmote(Character character)
        {
            character = character ?? Core.DialogManager.Current.Character;
            if (character != null)
            {
                Entity entity = character.GetEntity();
                if (entity is Player player)
                {
                    return Emote(player, player.VictoryEmote, player.VictoryAnimSpeed);
                }
                return Emote(entity);
            }
            return null;
        }

        public void LockCamera()
        {
            Camera?.Lock();
        }

        public void CenterCameraOn(double x, double y)
        {
            CenterCameraOn(new Vector2(x, y));
        }

        public void CenterCameraOn(Vector2 pos)
        {
            Camera?.CenterOn(pos * Core.TileSize);
            LockCamera();
        }


        public CameraUnlock UnlockCamera(double lerpSeconds)
        {
            return UnlockCamera(TimeSpan.FromSeconds(lerpSeconds));
        }

        public CameraUnlock UnlockCamera(TimeSpan lerpTime)
        {
            return new CameraUnlock(lerpTime);
        }

        public CameraMove MoveCamera(double x, double y, bool center, double lerpSeconds)
        {
            return MoveCamera(x, y, center, TimeSpan.FromSeconds(lerpSeconds));
        }

        public CameraMove MoveCamera(double x, double y, bool center, TimeSpan lerpTime)
        {
            return new CameraMove(x * Core.TileSize, y * Core.TileSize, center, lerpTime);
        }

        public CameraMove MoveCamera(Vector2 pos, bool center = true, double lerpSeconds = 1)
        {
            return MoveCamera(pos.X, pos.Y, center, TimeSpan.FromSeconds(lerpSeconds));
        }

        public CameraMove MoveCamera(Vector2 pos, bool center, TimeSpan lerpTime)
        {
            return MoveCamera(pos.X, pos.Y, center, lerpTime);
        }

        public CameraShake ShakeCamera(float amount, TimeSpan frequency, TimeSpan duration, Action onTick = null)
        {
            return new CameraShake(amount, frequency, duration, onTick);
        }

        public MoveEntityTo MoveEntityTo(Entity entity, double x, Direction direction, Action<Entity> onMove = null)
        {
            return new MoveEntityTo(entity, x, direction, onMove);
        }

        public MoveEntityTo MoveEntityTo(Entity entity, double x, Direction direction, double speed, Action<Entity> onMove = null)
        {
            return new MoveEntityTo(entity, x, direction, speed, onMove);
        }

        public FadeInOut FadeIn(double seconds, bool realTime = false, Action<double> onTick = null)
        {
            return FadeIn(TimeSpan.FromTicks((long)(1e7 * seconds)), realTime, onTick);
        }

        public FadeInOut FadeIn(TimeSpan duration, bool realTime = false, Action<double> onTick = null)
        {
            return new FadeInOut(false, duration, realTime, onTick);
        }

        public FadeInOut FadeOut(double seconds, bool realTime = false, Action<double> onTick = null)
        {
            return FadeOut(TimeSpan.FromTicks((long)(1e7 * seconds)), realTime, onTick);
        }

        public FadeInOut FadeOut(TimeSpan duration, bool realTime = false, Action<double> onTick = null)
        {
            return new FadeInOut(true, duration, realTime, onTick);
        }

        public void SetAlpha(double value)
        {
            if (Core.CurrentMode != null)
            {
                Core.CurrentMode.Alpha = value;
            }
        }

        public void PlayMusic(AssetType type, bool loop = true)
        {
            Music music;
            try
            {
                music = Assets.Get<Music>(type);
            }
            catch
            {
                Console.WriteLine($"Warning! Missing music '{type}' in cutscene of type {GetType().Name}");
                music = null;
            }
            PlayMusic(music, loop);
        }

        public void PlayMusic(Music music, bool loop)
        {
            if (music == null)
            {
                return;
            }

            Audio.PlayMusic(music, loop, MusicTag.Base);
            Core.CurrentMode?.OnPlayMusic();
        }

        public void StopMusic()
        {
            Audio.StopAllMusic();
            Core.CurrentMode?.OnPlayMusic();
        }

        public virtual string MapFile { get { return null; } }
        public virtual PlayerType? RequiredPlayer { get { return null; } }
        public virtual IEnumerable<PlayerType> PossiblePlayers { get { return null; } }

        /// <summary>
        /// Check all the scenes and register them by name.
        /// </summary>
		public static void CheckScenes()
        {
            scenesByName = new Dictionary<string, Type>(StringHelper.CaseInsensitiveComparer);
            sceneFactories = new Dictionary<string, Func<Scene>>(StringHelper.CaseInsensitiveComparer);
            if (Core.CanReflect)
            {
                foreach (Type type in Assembly.GetExecutingAssembly().ExportedTypes)
                {
                    if (typeof(Scene).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        scenesByName[type.Name] = type;
                        sceneFactories[type.Name] = () => (Scene)Activator.CreateInstance(type);
                    }
                }
            }
        }

        public static Map PrepScene(ref Scene scene, string sceneName, Map sceneMap = null)
        {
            if (scene != null)
            {
                if (!scene.CanSuppress || !Core.GameState.IsSuppressedCutscene(sceneName))
                {
                    scene.SeenBefore = Core.GameState.IsSuppressedCutscene(sceneName);
                    Core.GameState.SuppressCutscene(sceneName);
                    if (scene != null && sceneMap != null)
                    {
                        return sceneMap;
                    }
                }
                else
                {
                    scene.SeenBefore = true;
                    scene.OnSuppressed(null);
                    scene = null;
                }
            }
            return null;
        }

        public static Scene FromName(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (sceneFactories.TryGetValue(name, out Func<Scene> factory))
            {
                return factory();
            }
            if (!Core.CanReflect)
            {
                return null;
            }

            if (!scenesByName.TryGetValue(name, out Type type))
            {
                return null;
            }
            return (Scene)Activator.CreateInstance(type);
        }

        public static List<Scene> GetAllScenes()
        {
            List<Scene> result = sceneFactories.Values.Select(f => f()).ToList();
            if (Core.CanReflect)
            {
                for (int i = result.Count - 1; i >= 0; i--)
                {
                    if (result[i].GetType().GetNestedType("Sequence1") == null)
                    {
                        result.RemoveAt(i);
                    }
                }
            
                result.Sort((a, b) =>
                {
                    try
                    {
                        Type aType = a.GetType().GetNestedType("Sequence1");
                        Type bType = b.GetType().GetNestedType("Sequence1");
                        LocalizableClassOrderAttribute aAttrib = aType.GetAttribute<LocalizableClassOrderAttribute>(true);
                        LocalizableClassOrderAttribute bAttrib = bType.GetAttribute<LocalizableClassOrderAttribute>(true);
                        if (aAttrib != null && bAttrib != null)
                        {
                            return aAttrib.OrderKey.CompareTo(bAttrib.OrderKey);
                        }
                        else if (aAttrib != null)
                        {
                            return -1;
                        }
                        else if (bAttrib != null)
                        {
                            return 1;
                        }
                        else
                        {
                            return a.GetType().Name.CompareTo(b.GetType().Name);
                        }
                    }
                    catch { }

                    return 0;
                });
            }

			return result;
        }

        public static void InitScenes()
        {
            sceneFactories["AdvanceToEnd"] = () => new AdvanceToEnd();
            sceneFactories["AdvanceToPortalRealm"] = () => new AdvanceToPortalRealm(-1);
            sceneFactories["AdvanceToWorld1"] = () => new AdvanceToWorld1();
            sceneFactories["AdvanceToWorld2"] = () => new AdvanceToWorld2();
            sceneFactories["AdvanceToWorld3"] = () => new AdvanceToWorld3();
            sceneFactories["AdvanceToWorld4"] = () => new AdvanceToWorld4();
            sceneFactories["AdvanceToWorld5"] = () => new AdvanceToWorld5();
            sceneFactories["AdvanceToWorld6"] = () => new AdvanceToWorld6();
            sceneFactories["AdvanceToBonusRealm"] = () => new AdvanceToBonusRealm();
            sceneFactories["AnnounceNewArcadeGames"] = () => new AnnounceNewArcadeGames();
            sceneFactories["IntroOniFightSetup"] = () => new IntroOniFightSetup();
            sceneFactories["FinalFightSetup"] = () => new FinalFightSetup();
            sceneFactories["GhostArmorMiniboss"] = () => new GhostArmorMiniboss();
            sceneFactories["BootStompTutorialScene"] = () => new BootStompTutorialScene();
            sceneFactories["HighBounceTutorialScene"] = () => new HighBounceTutorialScene();
            sceneFactories["SpecialButtonTutorialScene"] = () => new SpecialButtonTutorialScene();
            sceneFactories["AkkoKiriElder"] = () => new Vignettes.AkkoKiriElder();
            sceneFactories["DreamingFoxling"] = () => new Vignettes.DreamingFoxling();
            sceneFactories["KyoRen"] = () => new Vignettes.KyoRen();
            sceneFactories["YuzuAkkoKiri"] = () => new Vignettes.YuzuAkkoKiri();
            sceneFactories["CatMerchantPango"] = () => new Vignettes.CatMerchantPango();
            sceneFactories["YuzuMushrooms"] = () => new Vignettes.YuzuMushrooms();
            sceneFactories["Developer01"] = () => new MainScript.DeveloperAllie();
            sceneFactories["Developer02"] = () => new MainScript.DeveloperAnthony();
            sceneFactories["Developer03"] = () => new MainScript.DeveloperCade();
            sceneFactories["Developer04"] = () => new MainScript.DeveloperColapso();
            sceneFactories["Developer05"] = () => new MainScript.DeveloperDarkfry();
            sceneFactories["Developer06"] = () => new MainScript.DeveloperEd();
            sceneFactories["Developer07"] = () => new MainScript.DeveloperEniko();
            sceneFactories["Developer08"] = () => new MainScript.DeveloperGary();
            sceneFactories["Developer09"] = () => new MainScript.DeveloperHope();
            sceneFactories["Developer10"] = () => new MainScript.DeveloperJosh();
            sceneFactories["Developer11"] = () => new MainScript.DeveloperJoyces();
            sceneFactories["Developer12"] = () => new MainScript.DeveloperLiz();
            sceneFactories["Developer13"] = () => new MainScript.DeveloperManuela();
            sceneFactories["Developer14"] = () => new MainScript.DeveloperNjord();
            sceneFactories["Developer15"] = () => new MainScript.DeveloperTaldezo();
            sceneFactories["Developer16"] = () => new MainScript.DeveloperBrinolor();
            sceneFactories["Developer17"] = () => new MainScript.DeveloperZentadex();
            sceneFactories["Developer18"] = () => new MainScript.DeveloperRennelix();
            sceneFactories["Developer19"] = () => new MainScript.DeveloperCaldavel();
            sceneFactories["GoblinGuideCongrats"] = () => new MainScript.GoblinGuideCongrats();
            sceneFactories["GoblinGuideFinalTest"] = () => new MainScript.GoblinGuideFinalTest();
            sceneFactories["GoblinGuideShellChain"] = () => new MainScript.GoblinGuideShellChain();
            sceneFactories["GoblinGuideShellJump"] = () => new MainScript.GoblinGuideShellJump();
            sceneFactories["KaminofindsErinpostcreditsstinger"] = () => new MainScript.KaminofindsErinpostcreditsstinger();
            sceneFactories["YuzuDeliversSamuraisLetterToKyo"] = () => new MainScript.YuzuDeliversSamuraisLetterToKyo();
            sceneFactories["KiriAkkoKiss"] = () => new MainScript.KiriAkkoKiss();
            sceneFactories["NotTheHauntedManor"] = () => new MainScript.NotTheHauntedManor();
            sceneFactories["YuzutalkstotheelderaboutKyo"] = () => new MainScript.YuzutalkstotheelderaboutKyo();
            sceneFactories["TheElderIsOutRightNow"] = () => new MainScript.TheElderIsOutRightNow();
            sceneFactories["AnnounceNewArcadeGamesDialog"] = () => new MainScript.AnnounceNewArcadeGamesDialog();
            sceneFactories["ArcadeWelcome"] = () => new MainScript.ArcadeWelcome();
            sceneFactories["MicrogameWheelofFortune"] = () => new MainScript.MicrogameWheelofFortune();
            sceneFactories["MicrogameMemoryGame"] = () => new MainScript.MicrogameMemoryGame();
            sceneFactories["FinaleOniIsDownYuzuAwakens"] = () => new MainScript.FinaleOniIsDownYuzuAwakens();
            sceneFactories["FinaleYuzuGetsKnockedDown"] = () => new MainScript.FinaleYuzuGetsKnockedDown();
            sceneFactories["FinaleKiriIsDown"] = () => new MainScript.FinaleKiriIsDown();
            sceneFactories["CutsceneKiridefeatedtheOni"] = () => new MainScript.CutsceneKiridefeatedtheOni();
            sceneFactories["ConvertTickets"] = () => new MainScript.ConvertTickets();
            sceneFactories["KiriTutorialBase"] = () => new MainScript.KiriTutorialBase();
            sceneFactories["OniPowerDownSequence"] = () => new MainScript.OniPowerDownSequence();
            sceneFactories["OpenArcade"] = () => new MainScript.OpenArcade();
            sceneFactories["OpenShop"] = () => new MainScript.OpenShop();
            sceneFactories["YuzuremarkstoherselfafterEarthWorldGhostHouse"] = () => new MainScript.YuzuremarkstoherselfafterEarthWorldGhostHouse();
            sceneFactories["YuzumeetstheCatMerchant"] = () => new MainScript.YuzumeetstheCatMerchant();
            sceneFactories["MicrogameMontyHallDoorOpen"] = () => new MainScript.MicrogameMontyHallDoorOpen();
            sceneFactories["MicrogameMontyHallIntro"] = () => new MainScript.MicrogameMontyHallIntro();
            sceneFactories["CutsceneKiriandtheOni"] = () => new MainScript.CutsceneKiriandtheOni();
            sceneFactories["ErinInterceptsKiripartwaytohergoalinFireWorld"] = () => new MainScript.ErinInterceptsKiripartwaytohergoalinFireWorld();
            sceneFactories["ErinInterceptsKiripartwaytohergoalinAirWorld"] = () => new MainScript.ErinInterceptsKiripartwaytohergoalinAirWorld();
            sceneFactories["ErinInterceptsKiripartwaytohergoalinIceWorld"] = () => new MainScript.ErinInterceptsKiripartwaytohergoalinIceWorld();
            sceneFactories["ErinInterceptsKiripartwaytohergoalinWaterWorld"] = () => new MainScript.ErinInterceptsKiripartwaytohergoalinWaterWorld();
            sceneFactories["CatMerchantmeetsKiri"] = () => new MainScript.CatMerchantmeetsKiri();
            sceneFactories["ErinInterceptsKiripartwaytohergoalinEarthWorld"] = () => new MainScript.ErinInterceptsKiripartwaytohergoalinEarthWorld();
            sceneFactories["KaminosDefeat"] = () => new MainScript.KaminosDefeat();
            sceneFactories["KiriandtheEarthGuardianFight"] = () => new MainScript.KiriandtheEarthGuardianFight();
            sceneFactories["KiriarrivesattheAirGuardian"] = () => new MainScript.KiriarrivesattheAirGuardian();
            sceneFactories["KiriarrivesattheEarthGuardian"] = () => new MainScript.KiriarrivesattheEarthGuardian();
            sceneFactories["KiriarrivesattheFireGuardian"] = () => new MainScript.KiriarrivesattheFireGuardian();
            sceneFactories["KiriarrivesattheIceGuardian"] = () => new MainScript.KiriarrivesattheIceGuardian();
            sceneFactories["KiriarrivesattheWaterGuardian"] = () => new MainScript.KiriarrivesattheWaterGuardian();
            sceneFactories["Kiriconcoctsherscheme"] = () => new MainScript.Kiriconcoctsherscheme();
            sceneFactories["KiriInTheCaveBridgeOut"] = () => new MainScript.KiriInTheCaveBridgeOut();
            sceneFactories["KiriInTheCaveGetaStomp"] = () => new MainScript.KiriInTheCaveGetaStomp();
            sceneFactories["KiriInTheCaveTightSqueeze"] = () => new MainScript.KiriInTheCaveTightSqueeze();
            sceneFactories["KirisAftermathpart1"] = () => new MainScript.KirisAftermathpart1();
            sceneFactories["KirisAftermathpart2KirimeetsAkko"] = () => new MainScript.KirisAftermathpart2KirimeetsAkko();
            sceneFactories["KiritalkswithAkkoaftershedefeatstheAirWorld"] = () => new MainScript.KiritalkswithAkkoaftershedefeatstheAirWorld();
            sceneFactories["KiritalkswithAkkoaftershedefeatstheEarthWorld"] = () => new MainScript.KiritalkswithAkkoaftershedefeatstheEarthWorld();
            sceneFactories["KiritalkswithAkkoaftershedefeatstheFireWorld"] = () => new MainScript.KiritalkswithAkkoaftershedefeatstheFireWorld();
            sceneFactories["KiritalkswithAkkoaftershedefeatstheIceWorld"] = () => new MainScript.KiritalkswithAkkoaftershedefeatstheIceWorld();
            sceneFactories["KiritalkswithAkkoaftershedefeatstheWaterWorld"] = () => new MainScript.KiritalkswithAkkoaftershedefeatstheWaterWorld();
            sceneFactories["YuzuArrivesattheElementalPrison"] = () => new MainScript.YuzuArrivesattheElementalPrison();
            sceneFactories["YuzuArrivesattheElementalPrisonKiriMode"] = () => new MainScript.YuzuArrivesattheElementalPrisonKiriMode();
            sceneFactories["Level1KirilearnsthatYuzuhasbeenhurtbytheOni"] = () => new MainScript.Level1KirilearnsthatYuzuhasbeenhurtbytheOni();
            sceneFactories["KiriandErinbeforeitallbegan"] = () => new MainScript.KiriandErinbeforeitallbegan();
            sceneFactories["YuzuarrivesattheAirGuardian"] = () => new MainScript.YuzuarrivesattheAirGuardian();
            sceneFactories["YuzuarrivesattheFireGuardian"] = () => new MainScript.YuzuarrivesattheFireGuardian();
            sceneFactories["YuzuarrivesattheWaterGuardian"] = () => new MainScript.YuzuarrivesattheWaterGuardian();
            sceneFactories["YuzumeetswiththeIceguardian"] = () => new MainScript.YuzumeetswiththeIceguardian();
            sceneFactories["YuzutalkstoherDadaftertheiceWorld"] = () => new MainScript.YuzutalkstoherDadaftertheiceWorld();
            sceneFactories["YuzutalkstohermomaftertheAirWorld"] = () => new MainScript.YuzutalkstohermomaftertheAirWorld();
            sceneFactories["YuzutalkstohermomaftertheFireWorld"] = () => new MainScript.YuzutalkstohermomaftertheFireWorld();
            sceneFactories["YuzutalkstohermomaftertheWaterWorld"] = () => new MainScript.YuzutalkstohermomaftertheWaterWorld();
            sceneFactories["YuzutalkstohermomaftertheEarthWorld"] = () => new MainScript.YuzutalkstohermomaftertheEarthWorld();
            sceneFactories["YuzudefeatedtheEarthGuardian"] = () => new MainScript.YuzudefeatedtheEarthGuardian();
            sceneFactories["YuzuarrivesattheEarthGuardian"] = () => new MainScript.YuzuarrivesattheEarthGuardian();
            sceneFactories["YuzutalkstotheSamuraiaftertheIceWorld"] = () => new MainScript.YuzutalkstotheSamuraiaftertheIceWorld();
            sceneFactories["YuzutalkstotheSamuraiaftertheWaterWorld"] = () => new MainScript.YuzutalkstotheSamuraiaftertheWaterWorld();
            sceneFactories["YuzutalkstotheSamuraiinAirWorld"] = () => new MainScript.YuzutalkstotheSamuraiinAirWorld();
            sceneFactories["YuzutalkstotheSamuraipartwaythroughthefireworld"] = () => new MainScript.YuzutalkstotheSamuraipartwaythroughthefireworld();
            sceneFactories["YuzutalkstotheSamuraiduringtheEarthWorld"] = () => new MainScript.YuzutalkstotheSamuraiduringtheEarthWorld();
            sceneFactories["YuzuModeDanceAftermathpart1"] = () => new MainScript.YuzuModeDanceAftermathpart1();
            sceneFactories["SamuraiChat"] = () => new MainScript.SamuraiChat();
            sceneFactories["GhostHoustEnableFloorSupports"] = () => new MainScript.GhostHoustEnableFloorSupports();
            sceneFactories["YuzuWhacked"] = () => new MainScript.YuzuWhacked();
            sceneFactories["CutSceneYuzumeetsLordYamamoto"] = () => new MainScript.CutSceneYuzumeetsLordYamamoto();
            sceneFactories["CutsceneAkkoAsksYuzutotheDance"] = () => new MainScript.CutsceneAkkoAsksYuzutotheDance();
            sceneFactories["CutsceneAkkoFlirtsWithYuzu"] = () => new MainScript.CutsceneAkkoFlirtsWithYuzu();
            sceneFactories["CutsceneAkkoHelpsFindtheGhosts"] = () => new MainScript.CutsceneAkkoHelpsFindtheGhosts();
            sceneFactories["CutsceneAkkoNeedsaMcGuffin"] = () => new MainScript.CutsceneAkkoNeedsaMcGuffin();
            sceneFactories["CutsceneAkkosCharmpt2"] = () => new MainScript.CutsceneAkkosCharmpt2();
            sceneFactories["CutsceneAkkosCharmpt1"] = () => new MainScript.CutsceneAkkosCharmpt1();
            sceneFactories["CutsceneKiriCantExpressHerFeelings"] = () => new MainScript.CutsceneKiriCantExpressHerFeelings();
            sceneFactories["CutsceneKiriForbidsYuzu"] = () => new MainScript.CutsceneKiriForbidsYuzu();
            sceneFactories["CutsceneKiriScoldsYuzu"] = () => new MainScript.CutsceneKiriScoldsYuzu();
            sceneFactories["CutsceneOniCrisispt1"] = () => new MainScript.CutsceneOniCrisispt1();
            sceneFactories["CutsceneOniCrisispt2inthecave"] = () => new MainScript.CutsceneOniCrisispt2inthecave();
            sceneFactories["CutsceneYuzusFirstMessage"] = () => new MainScript.CutsceneYuzusFirstMessage();
            sceneFactories["DanceClimaxtheAbductionofAkko"] = () => new MainScript.DanceClimaxtheAbductionofAkko();
            sceneFactories["Level1YuzusFirstMessage"] = () => new MainScript.Level1YuzusFirstMessage();
        }

		#region Scene Codegen
		/// <summary>
		// The code generation template used when creating partial implementations of this class
		// </summary>
		private const string sceneCodeGenTemplate = @"
#if !MAY2024NEXTFESTDEMO && !MAY2024PRESSDEMO
using Franca;

namespace RalsaFen.Scenes {{
    partial class Scene {{
        public static void InitScenes() {{
{0}
        }}
    }}
}}
#endif
";

        /// <summary>
        // the code gen template for a single scene entry
        // </summary>
        private const string sceneCodeGenEntryTemplate = @"sceneFactories[""{0}""] = () => new {1}();";
        #endregion Scene Codegen
    }
}
