using System;
using System.Collections.Generic;
using SonicDash;
using SonicDash.Boss;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Objects;
using SonicDash.Rings;
using SonicDash.Templates;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Utils;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// What the run meets: the main track's sections, the junction, the tutorial sections, the
    /// boss, the characters' abilities, the revive dialog and the run's overlays.
    /// </summary>
    public static partial class Scenes
    {
        const TrackPiece.Lane Left = TrackPiece.Lane.Left;
        const TrackPiece.Lane Middle = TrackPiece.Lane.Middle;
        const TrackPiece.Lane Right = TrackPiece.Lane.Right;

        /// <summary>
        /// The main track, a section for each of the first four difficulty levels and two from the
        /// fifth on: rings in every lane, orbs, a red star ring and a wall; the power-ups; a dashpad and a
        /// spring onto the rails; foes, a mine, a hurdle and a wall; walls; the enerbeam and more.
        /// </summary>
        public static TemplateSection[] MainSections()
        {
            TemplateSegment[] rings = Segments("Rings", 4);
            AddRingStreak(rings[0], Middle, 1f, Rings(Ring.Type.Blue, 6));
            AddRingStreak(rings[1], Left, 1f, Rings(Ring.Type.Gold, 5));
            AddRingStreak(rings[1], Right, 1f, Rings(Ring.Type.Gold, 5));
            AddRingStreak(rings[2], Middle, 1f, Rings(Ring.Type.Blue, 6));
            AddRingStreak(rings[3], Middle, 1f, Rings(Ring.Type.Gold, 3));
            AddPowerUp(rings[3], PowerUp.Type.RedStarRing, Middle, 7f);
            AddObstacle(rings[3], TrackObstacle.Type.Block, Middle, 9f);

            TemplateSegment[] powerUps = Segments("PowerUps", 3);
            AddPowerUp(powerUps[0], PowerUp.Type.Magnet, Middle, 2f);
            AddPowerUp(powerUps[0], PowerUp.Type.RingsSmall, Middle, 6f);
            AddPowerUp(powerUps[1], PowerUp.Type.Shield, Middle, 2f);
            AddPowerUp(powerUps[1], PowerUp.Type.RingsLarge, Middle, 6f);
            AddPowerUp(powerUps[2], PowerUp.Type.ScoreDoubler, Middle, 2f);
            AddPowerUp(powerUps[2], PowerUp.Type.Dashpad, Middle, 6f);

            // The rails land on plain track.
            TemplateSegment[] launch = Segments("Launch", 9);
            AddObject<Dashpad>(launch[1], "Dashpad", Middle, 5f);
            AddRingStreak(launch[2], Middle, 1f, Rings(Ring.Type.Gold, 5));
            Spring spring = AddObject<Spring>(launch[3], "Spring", Middle, 5f);
            Set(spring, "m_type", Spring.Type.Arcing);
            Set(spring, "m_targetLevel", Track.Type.Rails);
            Set(spring, "m_numSegmentsToSpawn", 3);

            TemplateSegment[] foes = Segments("Foes", 4);
            AddRingStreak(foes[0], Middle, 1f, Rings(Ring.Type.Gold, 3));
            AddObject<Enemy>(foes[0], "Bee", Left, 8f).m_kind = Enemy.Kind.Bee;
            AddObstacle(foes[1], TrackObstacle.Type.Mine, Left, 5f);
            AddObject<Enemy>(foes[1], "Crab", Right, 5f).m_kind = Enemy.Kind.Crab;
            AddRingStreak(foes[2], Middle, 1f, Rings(Ring.Type.Blue, 3));
            AddObstacle(foes[2], TrackObstacle.Type.Low, Left, 5f);
            AddObject<Enemy>(foes[2], "MotoBug", Right, 8f).m_kind = Enemy.Kind.MotoBug;
            AddObstacle(foes[3], TrackObstacle.Type.Block, Middle, 5f);
            AddRingStreak(foes[3], Left, 1f, Rings(Ring.Type.Gold, 5));

            TemplateSegment[] walls = Segments("Walls", 3);
            AddRingStreak(walls[0], Left, 1f, Rings(Ring.Type.Gold, 5));
            AddObstacle(walls[0], TrackObstacle.Type.Block, Middle, 5f);
            AddRingStreak(walls[1], Right, 1f, Rings(Ring.Type.Blue, 5));
            AddObstacle(walls[1], TrackObstacle.Type.Mine, Left, 5f);
            AddObstacle(walls[2], TrackObstacle.Type.Block, Right, 5f);
            AddObject<Enemy>(walls[2], "Bee", Middle, 8f).m_kind = Enemy.Kind.Bee;

            TemplateSegment[] mixed = Segments("Mixed", 3);
            AddRingStreak(mixed[0], Middle, 1f, Rings(Ring.Type.Gold, 5));
            AddPowerUp(mixed[0], PowerUp.Type.Enerbeam, Right, 5f);
            AddObstacle(mixed[1], TrackObstacle.Type.Block, Left, 5f);
            AddRingStreak(mixed[1], Middle, 1f, Rings(Ring.Type.Blue, 5));
            AddObject<Enemy>(mixed[2], "Crab", Right, 5f).m_kind = Enemy.Kind.Crab;
            AddPowerUp(mixed[2], PowerUp.Type.RedStarRing, Middle, 5f);

            return new[]
            {
                Section("Rings", 1f, 1f, rings),
                Section("PowerUps", 2f, 2f, powerUps),
                Section("Launch", 3f, 3f, launch),
                Section("Foes", 4f, 4f, foes),
                Section("Walls", 5f, 10f, walls),
                Section("Mixed", 5f, 10f, mixed),
            };
        }

        /// <summary>
        /// The junction the main track takes when its timer runs out: rings, then a split fork
        /// whose side lanes lead into the tunnel where the team swaps; the tunnel exit that starts
        /// the next zone.
        /// </summary>
        static TemplateSection Junction()
        {
            TemplateSegment approach = Segment("Junction-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddRingStreak(approach, Left, 1f, Rings(Ring.Type.Gold, 5));
            AddRingStreak(approach, Right, 1f, Rings(Ring.Type.Gold, 5));
            TemplateSegment fork = Segment("Junction-1", TrackSegment.Type.ForkSplit, TrackPiece.Type.Straight);
            Set(fork, "m_goingToTunnels", new[] { true, false, true });
            TemplateSection junction = Section("Junction", 1f, 10f, approach, fork);
            EngineHost.RegisterResource("Track/Junctions/Junction", junction);
            TemplateSection exit = PlainSection("Exit");
            Set(exit, "m_isTunnelExit", true);
            EngineHost.RegisterResource("Track/Main/Exit", exit);
            return junction;
        }

        /// <summary>A checkpoint that slows time to a stop until the runner makes this move.</summary>
        static SlowdownCheckpoint Checkpoint(TemplateSegment segment, float z, bool left, bool right, bool up, bool down)
        {
            SlowdownCheckpoint checkpoint = AddObject<SlowdownCheckpoint>(segment, "Checkpoint", Middle, z);
            checkpoint.SlowDownTime = 0.5f;
            checkpoint.EndOnDash = !(left || right || up || down);
            checkpoint.EndOnSwipeLeft = left;
            checkpoint.EndOnSwipeRight = right;
            checkpoint.EndOnSwipeUp = up;
            checkpoint.EndOnSwipeDown = down;
            return checkpoint;
        }

        /// <summary>
        /// The first run's track while the gameplay tutorial is on (TracksManager's FTUE section,
        /// taken after the start section when FTUEManager.GameplayTutorialInProgress): time slows
        /// to a stop at each checkpoint until the runner swipes left, right, up, down (met where
        /// the jump has landed: a swipe down in the air slams, and a slam only ends in a roll,
        /// which the tutorial keeps locked), and at the next, past the orbs and clear of where the
        /// roll's checkpoint stops the runner, until a double tap dashes; the last, met dashing
        /// (a tutorial-end checkpoint never stops time), ends the tutorial.
        /// </summary>
        public static TemplateSection TutorialSection()
        {
            TemplateSegment[] tutorial = Segments("Tutorial", 7);
            Checkpoint(tutorial[0], 5f, true, false, false, false);
            AddRingStreak(tutorial[1], Left, 1f, Rings(Ring.Type.Gold, 5));
            Checkpoint(tutorial[1], 8f, false, true, false, false);
            Checkpoint(tutorial[2], 5f, false, false, true, false);
            AddObstacle(tutorial[2], TrackObstacle.Type.Low, Middle, 8f);
            Checkpoint(tutorial[4], 8f, false, false, false, true);
            AddRingStreak(tutorial[4], Middle, 1f, Rings(Ring.Type.Blue, 6));
            Checkpoint(tutorial[5], 5f, false, false, false, false);
            Checkpoint(tutorial[6], 5f, false, false, false, false).TutorialEndCheckpoint = true;
            TemplateSection section = Section("Tutorial", 1f, 10f, tutorial);
            Set(section, "m_isTutorial", true);
            return section;
        }

        /// <summary>
        /// A character's (or the boss's) first-run lesson: a checkpoint that waits for a swipe
        /// down, then a foe and a mine to try it on.
        /// </summary>
        static TemplateSection AbilityTutorialSection(string name)
        {
            TemplateSegment[] lesson = Segments(name, 2);
            Checkpoint(lesson[0], 2f, false, false, false, true);
            AddObject<Enemy>(lesson[0], "Bee", Left, 8f).m_kind = Enemy.Kind.Bee;
            AddObstacle(lesson[1], TrackObstacle.Type.Mine, Middle, 5f);
            return Section(name, 1f, 10f, lesson);
        }

        /// <summary>
        /// The boss scene a boss event loads: Eggman with a hand that fires interactable mines onto
        /// the spots of his track section (a spot in the middle lane of its first segment). His
        /// animator goes from idle into its "Fire" state while he can fire; the state's sound plays
        /// as it is entered, and a mine is released as it is left at its clip's end.
        /// </summary>
        static void Boss()
        {
            TemplateSegment spots = Segment("Boss-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            Set(AddObject<BossMine>(spots, "Spot", Middle, 5f), "m_type", BossMine.MineType.Interactable);
            EngineHost.RegisterResource("Track/Boss/Mines", Section("Boss", 1f, 10f, spots, Segment("Boss-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight)));
            GameObject mine = EngineHost.CreatePrefab("Boss mine");
            mine.AddComponent<SphereCollider>().isTrigger = true;
            BossInteractableMineController mineController = mine.AddComponent<BossInteractableMineController>();
            Set(mineController, "m_renderableGameObject", Child(mine, "Renderable"));
            Set(mineController, "m_returnSpeed", 60f);
            EngineHost.RegisterScene("s_eggmanBoss", () =>
            {
                GameObject boss = new GameObject("Eggman");
                boss.tag = "Boss";
                boss.AddComponent<Rigidbody>().isKinematic = true;
                Animator animator = boss.AddComponent<Animator>();
                SMBPlayBossAudio fireSound = ScriptableObject.CreateInstance<SMBPlayBossAudio>();
                Set(fireSound, "m_playOnEnterAudioClip", AudioClip.Create("Fire", 4410, 1, 44100, false));
                RuntimeAnimatorController controller = new RuntimeAnimatorController { name = "Eggman" };
                controller.AddState("Idle", null);
                controller.AddState("Fire", Clip("Fire", 0.25f), ScriptableObject.CreateInstance<SMBMineFiring>(), fireSound);
                controller.AddTransition("Idle", "Fire", "CanFire");
                animator.runtimeAnimatorController = controller;
                Set(boss.AddComponent<BossEggmanAnimationController>(), "m_animator", animator);
                Set(boss.AddComponent<BossEggmanEffectsController>(), "m_animationDriveSFXSource", boss.AddComponent<AudioSource>());
                boss.AddComponent<BossMovementController>();
                BossEggmanWeaponController weapon = boss.AddComponent<BossEggmanWeaponController>();
                Set(weapon, "m_interactableMineObjectPrefab", mineController);
                Set(weapon, "m_permanentMineObjectPrefab", mineController);
                Set(weapon, "m_mineEmittingBone", At(boss, "Hand", new Vector3(0f, 2f, 0f)));
                Set(weapon, "m_rotationCurve", Line(1f, 0f, 1f));
                Set(weapon, "m_rotationCurve2", Line(1f, 0f, 1f));
                // Mines are primed 20 to 30 units ahead: within reach of the track laid ahead.
                Set(weapon, "m_firingDuration", 0.5f);
                Set(weapon, "m_fallToGroundDuration", 0.25f);
                Set(weapon, "m_timeToDodgeMine", 0.5f);
                Set(weapon, "m_stagingPauseDuration", 0.25f);
                Set(weapon, "m_invalidTimeToDodgeMine", 0.5f);
                Set(boss.AddComponent<BossEggmanBehaviour>(), "m_introInitialPause", 0.5f);
                Set(boss.AddComponent<TrackGeneratorTemplates>(), "m_subFolder", "Boss/");
                boss.AddComponent<BossController>();
            });
        }

        /// <summary>
        /// The characters' abilities: Sonic's dash attack, the dash's ring magnet (Sonic, Tails),
        /// the unbreakable combo (Knuckles, Amy), Knuckles' slam smash and Shadow's mine sweep with
        /// their effect pools (the sweep a shot that runs along its lane at 40 units a second).
        /// Sticks' bonus revive is BonusReviveController's.
        /// </summary>
        static void Abilities(GameObject gameplay)
        {
            Set(gameplay.AddComponent<DashAttackController>(), "m_characterSetups", new[] { new DashAttackController.DashAttackCharacterSetup { m_character = CharacterDefines.Type.Sonic, m_abilityNameStringID = "SIGNATURE_ABILITY_SONIC" } });
            Set(gameplay.AddComponent<Magnetizer>(), "m_characterSetups", new[]
            {
                new Magnetizer.MagnetizerCharacterSetup { m_character = CharacterDefines.Type.Sonic, m_abilityNameStringID = "SIGNATURE_ABILITY_SONIC" },
                new Magnetizer.MagnetizerCharacterSetup { m_character = CharacterDefines.Type.Tails, m_abilityNameStringID = "SIGNATURE_ABILITY_TAILS" },
            });
            Set(gameplay.AddComponent<UnbreakableComboController>(), "m_characterSetups", new[]
            {
                new UnbreakableComboController.UnbreakableComboCharacterSetup { m_character = CharacterDefines.Type.Knuckles, m_abilityNameStringID = "SIGNATURE_ABILITY_KNUCKLES" },
                new UnbreakableComboController.UnbreakableComboCharacterSetup { m_character = CharacterDefines.Type.Amy, m_abilityNameStringID = "SIGNATURE_ABILITY_AMY" },
            });

            GameObject shot = EngineHost.CreatePrefab("Sweep");
            shot.AddComponent<Rigidbody>().isKinematic = true;
            shot.AddComponent<BoxCollider>().isTrigger = true;
            Set(shot.AddComponent<SpeedDescriptor>(), "m_speeds", new[] { Speed(1000f, 40f, 40f) });
            shot.AddComponent<TrackMovable>();
            ShadowAttack attack = shot.AddComponent<ShadowAttack>();
            Set(attack, "m_attack", Child(shot, "Attack"));
            Set(attack, "m_attackFade", Child(shot, "Fade"));
            Set(attack, "m_attackExplosion", Child(shot, "Explosion"));
            GameObject abilities = Child(gameplay, "Abilities");
            Set(abilities.AddComponent<nwPrefabPool>(), "m_poolProperties", new List<nwPrefabPool.PoolProperties>
            {
                Pool("smash_enemy", EngineHost.CreatePrefab("Smash")),
                Pool("WaveMineExplosion_PFX", EngineHost.CreatePrefab("Blast")),
                Pool("ShadowMineSweepAttack", shot),
            });
            abilities.AddComponent<KnucklesSmashController>();
            abilities.AddComponent<ShadowMineSweepController>();
        }

        /// <summary>
        /// The run's dialog and overlays: the revive dialog as its scene wires it (its show sets up
        /// which revive buttons stand), the character's free revive and the sprite's feedback.
        /// </summary>
        public static void RunPages()
        {
            Page("revive", PageType.Dialog, "ReviveDialog", page =>
            {
                ReviveDialog revive = (ReviveDialog)Get(page, "ReviveDialog");
                revive.m_onShow.AddPersistentListener(revive, "ReviveDialogButtonSetup");
                GameObject standard = Child(page, "StandardRevive");
                Named(revive, "StandardRevive", standard);
                Named(revive, "Button_ringrevive", Button(standard, "Button_ringrevive", revive, "Revive", false).gameObject);
                Named(revive, "Button_freerevive", Button(standard, "Button_freerevive", revive, "Revive", true).gameObject);
                Named(revive, "Button_BuyVIP", Button(standard, "Button_BuyVIP", revive, "ShowVipDialog").gameObject);
                Named(revive, "VIPRevive", Button(page, "VIPRevive", revive, "Revive", false).gameObject);
                foreach (string container in new[] { "MissionContainer", "ProgressEventContainer", "RankingEventContainer" })
                {
                    Named(revive, container, Child(page, container));
                }
                Button(page, "Cancel", revive, "DontRevive");
            });
            Page("ingame_freerevive", PageType.Overlay, "OverlayPage", ClosesItself(OverlayPageIdentifier.ingame_freerevive));
            Page("ingame_switch", PageType.Overlay, "OverlayPage", SwitchOverlay);
            Page("sprite_ingame_feedback", PageType.Overlay, "SpriteBehaviourOverlay", page =>
            {
                Component overlay = Get(page, "SpriteBehaviourOverlay");
                Set(overlay, "m_behaviourText", Text(page, "Behaviour"));
                Set(overlay, "m_spriteImage", Child(page, "Sprite").AddComponent<UnityEngine.UI.Image>());
                Set(overlay, "m_backgroundImage", Child(page, "Background").AddComponent<UnityEngine.UI.Image>());
                ClosesItself(OverlayPageIdentifier.sprite_ingame_feedback)(page);
            });
        }

        /// <summary>
        /// The team swap's picker: a button for each lane, shown for the lanes with a runner, that
        /// picks its runner and plays the overlay's animation, which starts loading the next zone
        /// (CharacterSwitchEvents) and then closes the overlay.
        /// </summary>
        static void SwitchOverlay(GameObject page)
        {
            OverlayPage overlay = page.GetComponent<OverlayPage>();
            IngameHUDCharacterSwitcher switcher = page.AddComponent<IngameHUDCharacterSwitcher>();
            overlay.m_onShow.AddPersistentListener(switcher, "ShowTeam");
            Animator animator = page.AddComponent<Animator>();
            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            RuntimeAnimatorController controller = new RuntimeAnimatorController { name = "Switch" };
            controller.AddState("Shown", null);
            controller.AddState("Selected", Clip("Selected", 0.5f, ClipEvent("StartLoadingNextZone", 0.25f), ClipEvent("ClosePage", 0.5f)));
            controller.AddTransition("Shown", "Selected", "Selected");
            animator.runtimeAnimatorController = controller;
            page.AddComponent<CharacterSwitchEvents>();
            Set(page.AddComponent<CloseOverlayPage>(), "m_pageToClose", OverlayPageIdentifier.ingame_switch);
            overlay.m_onHideComplete.AddPersistentListener(OpensHud(page), "OpenPage");
            GameObject runners = Child(page, "Runners");
            runners.SetActive(false);
            overlay.m_objectsToActivate.Add(runners);
            GameObject[] buttons = new GameObject[3];
            for (int lane = 0; lane < buttons.Length; lane++)
            {
                UnityEngine.UI.Button button = Button(runners, ((TrackPiece.Lane)lane).ToString(), switcher, "SwitchCharacter", lane);
                button.onClick.AddPersistentListener(animator, "SetTrigger", "Selected");
                buttons[lane] = button.gameObject;
            }
            Set(switcher, "m_laneButtons", buttons);
        }

        /// <summary>
        /// The runners' animation controller: running, the tunnel, and the way out of it, whose
        /// end tells the team that the swap's in-run animation has finished. The reset trigger
        /// leads back to running, where a leftover tunnel exit trigger is used up.
        /// </summary>
        static RuntimeAnimatorController RunnerController()
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController { name = "Runner" };
            controller.AddState("Run", null);
            controller.AddState("Tunnel", null);
            controller.AddState("Tunnel exit", Clip("Tunnel exit", 0.5f, ClipEvent("FinishedTransitionAnim", 0.5f)));
            controller.AddTransition(null, "Run", "On_Reset");
            controller.AddTransition("Run", "Tunnel", "On_EnterTunnel");
            controller.AddTransition("Run", "Run", "On_ExitTunnel");
            controller.AddTransition("Tunnel", "Tunnel exit", "On_ExitTunnel");
            return controller;
        }

        /// <summary>A blank clip of that length with these events.</summary>
        static AnimationClip Clip(string name, float length, params AnimationEvent[] events)
        {
            return new AnimationClip { name = name, length = length, events = events };
        }

        /// <summary>An animation event calling the function by name at that time of its clip.</summary>
        static AnimationEvent ClipEvent(string function, float time)
        {
            return new AnimationEvent { functionName = function, time = time };
        }

        /// <summary>A widget the page's code finds by name (GuiPage.GetNamedReference).</summary>
        static void Named(GuiPage page, string name, GameObject value)
        {
            List<NamedReference> references = (List<NamedReference>)typeof(GuiPage).GetField("m_namedReferences", AllFields).GetValue(page);
            references.Add(new NamedReference { m_referenceName = name, m_referenceValue = value });
        }

        /// <summary>Opens the run's HUD (ingameHUD, which the team swap hides).</summary>
        static OpenOverlayPage OpensHud(GameObject page)
        {
            OpenOverlayPage open = page.AddComponent<OpenOverlayPage>();
            Set(open, "m_pageToOpen", OverlayPageIdentifier.ingameHUD);
            return open;
        }

        /// <summary>An in-run overlay that hides itself once shown.</summary>
        static Action<GameObject> ClosesItself(OverlayPageIdentifier identifier)
        {
            return page =>
            {
                Component close = page.AddComponent(TypeOf("CloseOverlayPage"));
                Set(close, "m_pageToClose", identifier);
                ((OverlayPage)page.GetComponent<OverlayPage>()).m_onShowComplete.AddPersistentListener(close, "ClosePage");
            };
        }

        /// <summary>
        /// The device's features (SupportedFeatures' list), as a high-end device has them: adverts,
        /// full scenery, skybox, bend, shadows, particles and detailed pages.
        /// </summary>
        public static void Features(GameObject devices)
        {
            Component features = Get(devices, "SupportedFeatures");
            Type featureType = features.GetType().GetNestedType("Feature", System.Reflection.BindingFlags.NonPublic);
            System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(featureType));
            foreach (SupportedFeatures.FeatureType type in new[]
            {
                SupportedFeatures.FeatureType.Ads, SupportedFeatures.FeatureType.HighQualitySetting, SupportedFeatures.FeatureType.Target60FPS,
                SupportedFeatures.FeatureType.HighEndScenics, SupportedFeatures.FeatureType.DenseScenics, SupportedFeatures.FeatureType.HighEndTrackPieces,
                SupportedFeatures.FeatureType.SkyboxEnabled, SupportedFeatures.FeatureType.TrackBendShader, SupportedFeatures.FeatureType.CharacterProjectorShadows,
                SupportedFeatures.FeatureType.HighEndParticles, SupportedFeatures.FeatureType.DetailedUI,
            })
            {
                object feature = Activator.CreateInstance(featureType, true);
                Set(feature, "m_featureType", type);
                list.Add(feature);
            }
            Set(features, "m_features", list);
        }

        /// <summary>Prints the run's moments as the game raises them, and at its end what the run met.</summary>
        class RunReport
        {
            public RunReport()
            {
                foreach (string name in new[] { "StartRunning", "OnDashFilled", "OnDashActivated", "EnterTunnel", "ExitTunnel", "StartBankRings", "StartTeamSwap", "OnGroundSlam", "OnEnemyAttacked", "OnRevive", "EndRunning" })
                {
                    HLEventDispatch.RegisterInterest(name, this);
                }
            }

            void Event_StartRunning()
            {
                SonicDash.Player.Team team = SonicDash.Player.Team.Instance;
                Moment("team " + team.GetCharacterType(0) + ", " + team.GetCharacterType(1) + ", " + team.GetCharacterType(2) + (BossLoader.Instance.IsBossLoaded() ? "; the boss is here" : ""));
            }

            void Event_OnDashFilled() { Moment("dash meter full"); }
            void Event_OnDashActivated() { Moment("dash"); }
            void Event_EnterTunnel() { Moment("tunnel"); }
            void Event_ExitTunnel() { Moment("out of the tunnel, zone " + TrackResourcesManager.Instance.CurrentZoneID + ", runner " + SonicDash.Player.Team.Instance.CurrentCharacterType); }
            void Event_StartBankRings() { Moment("rings banked"); }
            void Event_StartTeamSwap()
            {
                List<string> lanes = new List<string>();
                for (int lane = 0; lane < 3; lane++)
                {
                    if (SonicDash.Player.Team.Instance.GetCharacterType(lane) != CharacterDefines.Type.None)
                    {
                        lanes.Add(lane + " " + SonicDash.Player.Team.Instance.GetCharacterType(lane));
                    }
                }
                Moment("team swap: in 2 s the picker shows, press ingame_switch SwitchCharacter <lane> (" + string.Join(", ", lanes) + ")");
            }

            void Event_OnGroundSlam() { Moment("slam"); }
            void Event_OnEnemyAttacked() { Moment("foe destroyed"); }
            void Event_OnRevive() { Moment("revived"); }

            void Event_EndRunning()
            {
                List<string> met = new List<string>();
                foreach (string name in new[]
                {
                    "RingsCollected", "OrbsCollected", "RSRCollected", "RingsBundleSmallCollected", "RingsBundleBigCollected", "CollectedMagnet",
                    "CollectedShield", "CollectedScoreDoubler", "UsedEnerbeam", "UsedDashpad", "UsedSpring", "RailGrindDistance", "UsedDash",
                    "ComboAccumulation", "DroppedRings", "MinesDestroyed", "EnemiesDestroyed", "BossHit", "Junctions", "RingsBanked",
                    "FreeVideoRevive", "PaidRevive", "FreeCharacterAbilityRevive", "FreeSpriteRevive",
                })
                {
                    long value = PlayerStats.Instance.GetStat((PlayerStats.Stat)Enum.Parse(typeof(PlayerStats.Stat), name + "_Run"));
                    if (value != 0)
                    {
                        met.Add(name + "=" + value);
                    }
                }
                Console.WriteLine("[run] " + string.Join(" ", met));
            }

            static void Moment(string text)
            {
                Console.WriteLine("[run] " + text);
            }
        }
    }
}
