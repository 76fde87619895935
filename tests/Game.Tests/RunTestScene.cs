using System;
using System.Collections.Generic;
using System.IO;
using SonicDash;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Player.Components;
using SonicDash.Progress;
using SonicDash.Templates;
using SonicDash.Track;
using SonicDash.Utils;
using SonicDash.UI;
using SonicDash.Vip;
using UnityEngine;
using static Host.Scenes;

namespace Game.Tests
{
    /// <summary>
    /// The run's scene for tests: the host's track (Host.Scenes.Tracks) with the main track's
    /// sections a test gives (one plain section when none), the host's run managers
    /// (Host.Scenes.Game) and pages, and the app's managers the run reads.
    /// </summary>
    public static class RunTestScene
    {
        public static GameObject Root;

        /// <summary>Sets a serialized field as the inspector would.</summary>
        public static void Set(object target, string field, object value)
        {
            UITestScene.Set(target, field, value);
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>Puts these runners in the profile's team slots (left, middle, right).</summary>
        public static void SetTeam(params CharacterDefines.Type[] slots)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Test team"))
            {
                writer.PlayerState.SetCharacterSlots(slots);
            }
        }

        /// <summary>
        /// Builds the scene: call inside EngineHost.Build. The main track's templates are the
        /// given sections (one plain section when none are given); the speed has one level per
        /// entry of levelSeconds (20 units a second, one level of 1000 seconds by default).
        /// </summary>
        public static void Build(TemplateSection[] sections = null, float[] levelSeconds = null)
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "run-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Application.persistentDataPath);
            List<SpeedDescriptor.SpeedHolder> levels = new List<SpeedDescriptor.SpeedHolder>();
            foreach (float seconds in levelSeconds ?? new[] { 1000f })
            {
                levels.Add(Speed(seconds, 20f, 20f));
            }

            UITestScene.BuildPageBase();
            RunPages();
            CharacterInformation();
            Root = new GameObject("Game");
            GameObject device = Child(Root, "Device");
            device.AddComponent<SupportedDevices>();
            device.AddComponent<SupportedFeatures>();
            Child(Root, "Time").AddComponent<TimeScaler>();
            Child(Root, "Profile").AddComponent<PlayerStateManager>();
            Child(Root, "Stats").AddComponent<PlayerStats>();
            Child(Root, "Vip").AddComponent<VipManager>();
            Child(Root, "Character information").AddComponent<CharacterInformationController>();
            Child(Root, "Features").AddComponent<FeatureUnlockManager>();
            ProgressLadderManager ladder = Child(Root, "Progress").AddComponent<ProgressLadderManager>();
            Set(ladder, "m_progressLadderItemList", new List<ProgressLadderItem>
            {
                new ProgressLadderItem { m_levelXpMin = 0, m_levelXpMax = 1000, m_levelMultiplier = 1f },
                new ProgressLadderItem { m_levelXpMin = 1000, m_levelXpMax = 2000, m_levelMultiplier = 2f },
            });
            Child(Root, "Settings").AddComponent<GlobalSettings>();
            GameObject music = Child(Root, "Music");
            Set(music.AddComponent<SonicDash.Audio.MusicManager>(), "m_audioPlayer", music.AddComponent<AudioSource>());

            Tracks(Child(Root, "Tracks"), sections ?? new[] { PlainSection("Plain") }, levels.ToArray());
            Host.Scenes.Game(Root);
            Root.GetComponentInChildren<CharacterDefaultParameters>().m_invincibilityParameters = new InvincibilityParameters { m_invincibleDuration = 0.5f, m_respawnInvincibleDuration = 1f };

            GameObject gameplay = Root.transform.Find("Gameplay").gameObject;
            gameplay.AddComponent<SonicDash.Missions.MissionManager>();
            GameObject vendor = Child(Root, "Vendor");
            vendor.AddComponent<Vendor>();
            ProfileTestScene.Product(vendor, "GoldRing", VendorProduct.ProductCategory.GoldRing, "GoldRings", 1, VendorProduct.ProductCost.Type.GoldRings, 0);
            ProfileTestScene.Product(vendor, "Revive", VendorProduct.ProductCategory.InGameProduct, "Revive", 1, VendorProduct.ProductCost.Type.RedStarRings, 1);
            ProfileTestScene.Product(vendor, "Revive_UsedFreeRevive", VendorProduct.ProductCategory.InGameProduct, "Revive", 1, VendorProduct.ProductCost.Type.RedStarRings, 1);
            gameplay.AddComponent<TicketManager>();
            gameplay.AddComponent<SonicDash.Events.EventsController>();
            Child(gameplay, "Mission A").AddComponent<SonicDash.Missions.Mission>().m_IsChainA = true;
            Child(gameplay, "Mission B").AddComponent<SonicDash.Missions.Mission>();
            gameplay.AddComponent<ServerDispatchEvents>();
            gameplay.AddComponent<SLPluginSocial>();
            gameplay.AddComponent<SonicDash.Flow.BootFlow>();
            gameplay.AddComponent<SonicDash.Sprites.SpriteLoader>();

            GameObject menus = Child(Root, "Menus");
            MenuPage landing = Child(menus, "Landing page").AddComponent<MenuPage>();
            landing.Identifier = MenuPageIdentifier.landing.ToString();
            Child(menus, "Results page").AddComponent<MenuPage>().Identifier = MenuPageIdentifier.results.ToString();
            gameplay.AddComponent<SonicDash.UI.Content.FloatingScoreManager>();
            gameplay.AddComponent<FTUEManager>();
            gameplay.AddComponent<SpriteInventory>();
        }

        /// <summary>
        /// Boots as the game does: the (empty) profile loads, the first track is laid and the
        /// landing page opens.
        /// </summary>
        public static void Boot()
        {
            EngineHost.Step();
            HLPropertyStore.Load();
            EngineHost.Step();
            HLEventDispatch.GenerateEvent("InitialGameLoadComplete");
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.landing);
            if (!EngineHost.RunUntil(() => TracksManager.Instance.IsReadyForRun && MenuSystem.Instance.IsOpen, 10f))
            {
                throw new InvalidOperationException("the game never finished booting");
            }
        }

        public static Character Runner
        {
            get { return Team.Instance != null ? Team.Instance.CurrentCharacter : null; }
        }

        /// <summary>
        /// Starts a free run from the landing page as the play button does; the swipe animation's
        /// end is reported as its animation event would.
        /// </summary>
        public static void StartRun(SonicDash.Events.Event runEvent = null)
        {
            GameFlow.Instance.GameStartSelected(runEvent != null ? RunType.Event : RunType.FreeRun, runEvent);
            EngineHost.Step();
            GameFlow.Instance.OnGameSwipeComplete();
            if (!EngineHost.RunUntil(() => GameFlow.Instance.RunInProgress, 10f))
            {
                throw new InvalidOperationException("the run never started");
            }
        }

        /// <summary>A second tap: the screen reports a tap count of two.</summary>
        public static void DoubleTap()
        {
            Vector2 at = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            EngineHost.Touch(0, TouchPhase.Began, at, 2);
            EngineHost.Step();
            EngineHost.Touch(0, TouchPhase.Ended, at, 2);
            EngineHost.Step();
        }

        /// <summary>A swipe as a finger gives it: down, moved, up over three frames.</summary>
        public static void Swipe(Vector2 direction)
        {
            Vector2 start = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            EngineHost.Touch(0, TouchPhase.Began, start);
            EngineHost.Step();
            EngineHost.Touch(0, TouchPhase.Moved, start + direction * 300f);
            EngineHost.Step();
            EngineHost.Touch(0, TouchPhase.Ended, start + direction * 300f);
            EngineHost.Step();
        }
    }
}
