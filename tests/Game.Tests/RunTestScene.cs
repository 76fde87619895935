using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SonicDash;
using SonicDash.Boss;
using SonicDash.Cameras;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Player.Components;
using SonicDash.Objects;
using SonicDash.Progress;
using SonicDash.Rings;
using SonicDash.Skybox;
using SonicDash.Splines;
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
    /// The run's scene for tests: the managers of the game scene, one zone whose track is straight
    /// pieces of 10 units with a spline per lane, the start and a template section of three plain
    /// segments, and a character prefab for the one-runner team. Pieces, pools, zone data, tracks,
    /// the runner's prefab and parameters are built as the host builds them (Host.Scenes).
    /// </summary>
    public static class RunTestScene
    {
        public static GameObject Root;

        /// <summary>Sets a serialized field as the inspector would.</summary>
        public static void Set(object target, string field, object value)
        {
            UITestScene.Set(target, field, value);
        }

        public static T Get<T>(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return (T)info.GetValue(target);
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default(Vector3))
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>A template segment prefab with a template piece of this type in each lane.</summary>
        public static TemplateSegment Segment(string name, TrackSegment.Type type, params TrackPiece.Type[] lanes)
        {
            return Segment(name, type, false, false, lanes);
        }

        public static TemplateSegment Segment(string name, TrackSegment.Type type, bool rail, bool enerbeam, params TrackPiece.Type[] lanes)
        {
            GameObject go = EngineHost.CreatePrefab(name);
            TemplateSegment segment = go.AddComponent<TemplateSegment>();
            segment.m_type = type;
            for (int lane = 0; lane < 3; lane++)
            {
                TrackPiece piece = Child(go, "Piece" + lane, new Vector3((lane - 1) * TrackPiece.Width, 0f, 0f)).AddComponent<TrackPiece>();
                Set(piece, "m_type", lanes.Length > lane ? lanes[lane] : lanes[0]);
                Set(piece, "m_lane", (TrackPiece.Lane)lane);
                Set(piece, "m_isRail", rail);
                Set(piece, "m_isEnerbeam", enerbeam);
                segment.Pieces[lane] = piece;
            }
            return segment;
        }

        public static TemplateSection Section(string name, float difficultyMin, float difficultyMax, params TemplateSegment[] segments)
        {
            TemplateSection section = EngineHost.CreatePrefab(name).AddComponent<TemplateSection>();
            section.m_templateSegments = segments;
            section.m_difficultyMin = difficultyMin;
            section.m_difficultyMax = difficultyMax;
            return section;
        }

        /// <summary>Adds an object of the template's to a template segment, in a lane, some way along it.</summary>
        public static T AddObject<T>(TemplateSegment segment, string name, TrackPiece.Lane lane, float z) where T : Component
        {
            GameObject go = Child(segment.gameObject, name, new Vector3(((int)lane - 1) * TrackPiece.Width, 0f, z));
            go.AddComponent<TrackObject>().m_lane = lane;
            T component = go.AddComponent<T>();
            segment.Objects.Add(go);
            return component;
        }

        /// <summary>
        /// A ring streak in a lane of a template segment: its rings (gold, or blue orbs) a unit and
        /// a half apart from its reference at z.
        /// </summary>
        public static RingStreak AddRingStreak(TemplateSegment segment, TrackPiece.Lane lane, float z, params Ring.Type[] rings)
        {
            RingStreak streak = AddObject<RingStreak>(segment, "Streak", lane, z);
            Reference start = AddObject<Reference>(segment, "Streak start", lane, z);
            streak.StreakSections = new List<Reference> { start };
            Ring[] points = new Ring[rings.Length];
            for (int i = 0; i < rings.Length; i++)
            {
                points[i] = new Ring(rings[i], new Vector3(0f, 0f, i * 1.5f), Vector3.up, Vector3.zero);
            }
            Set(streak, "m_ringPoints", points);
            return streak;
        }

        public static PowerUp AddPowerUp(TemplateSegment segment, PowerUp.Type type, TrackPiece.Lane lane, float z)
        {
            PowerUp powerUp = AddObject<PowerUp>(segment, type.ToString(), lane, z);
            Set(powerUp, "m_type", type);
            return powerUp;
        }

        /// <summary>An enemy prefab: a trigger box with a model whose animator marks where it is smashed.</summary>
        static GameObject EnemyPrefab(string name)
        {
            GameObject go = PooledObject<Enemy>(name);
            Child(go, "Model").AddComponent<Animator>();
            return go;
        }

        /// <summary>An obstacle prefab: a one-unit box that hurts softly or hard.</summary>
        public static TrackObstacle Obstacle(string name, TrackObstacle.Type type, ObstacleCollision.Density density)
        {
            GameObject go = EngineHost.CreatePrefab(name);
            TrackObstacle obstacle = go.AddComponent<TrackObstacle>();
            obstacle.m_type = type;
            obstacle.m_lane = TrackPiece.Lane.Any;
            GameObject collision = Child(go, "Collision", new Vector3(0f, 0.5f, 0f));
            collision.AddComponent<BoxCollider>().isTrigger = true;
            Set(collision.AddComponent<ObstacleCollision>(), "m_collisionType", density);
            return obstacle;
        }

        /// <summary>An obstacle of the template's in a lane of a template segment, some way along it.</summary>
        public static void AddObstacle(TemplateSegment segment, TrackObstacle.Type type, TrackPiece.Lane lane, float z)
        {
            TrackObstacle obstacle = Child(segment.gameObject, type.ToString(), new Vector3(((int)lane - 1) * TrackPiece.Width, 0f, z)).AddComponent<TrackObstacle>();
            obstacle.m_type = type;
            obstacle.m_lane = lane;
            segment.Obstacles.Add(obstacle.gameObject);
        }

        /// <summary>The runner prefab CharacterLoader finds for this character.</summary>
        public static GameObject CharacterPrefab(CharacterDefines.Type type)
        {
            GameObject go = Host.Scenes.CharacterPrefab(type);
            EngineHost.RegisterResource("Characters/" + CharacterDefines.GetProductName(type) + "/" + CharacterDefines.GetSceneName(type) + "_SideRunner", go);
            return go;
        }

        /// <summary>Puts these runners in the profile's team slots (left, middle, right).</summary>
        public static void SetTeam(params CharacterDefines.Type[] slots)
        {
            foreach (CharacterDefines.Type type in slots)
            {
                if (type != CharacterDefines.Type.None && type != CharacterDefines.Type.Sonic)
                {
                    CharacterPrefab(type);
                }
            }
            using (PlayerStateWriter writer = new PlayerStateWriter("Test team"))
            {
                writer.PlayerState.SetCharacterSlots(slots);
            }
        }

        /// <summary>
        /// Call inside EngineHost.Build after Build: this character gets the dash attack, the
        /// magnetizer and the unbreakable combo; Knuckles' slam and Shadow's sweep get their effect
        /// pools, the sweep a shot that runs along its lane at 40 units a second.
        /// </summary>
        public static void AddAbilities(CharacterDefines.Type character)
        {
            GameObject gameplay = Root.transform.Find("Gameplay").gameObject;
            Set(gameplay.GetComponent<DashAttackController>(), "m_characterSetups", new[] { new DashAttackController.DashAttackCharacterSetup { m_character = character } });
            Set(gameplay.GetComponent<Magnetizer>(), "m_characterSetups", new[] { new Magnetizer.MagnetizerCharacterSetup { m_character = character } });
            Set(gameplay.GetComponent<UnbreakableComboController>(), "m_characterSetups", new[] { new UnbreakableComboController.UnbreakableComboCharacterSetup { m_character = character } });

            GameObject shot = EngineHost.CreatePrefab("Sweep");
            shot.AddComponent<Rigidbody>().isKinematic = true;
            shot.AddComponent<BoxCollider>().isTrigger = true;
            Set(shot.AddComponent<SpeedDescriptor>(), "m_speeds", new[] { new SpeedDescriptor.SpeedHolder { m_ProgressCurve = Line(1f, 0f, 1f), m_minSpeed = 40f, m_MaxSpeed = 40f, m_Duration = 1000f } });
            shot.AddComponent<TrackMovable>();
            ShadowAttack attack = shot.AddComponent<ShadowAttack>();
            Set(attack, "m_attack", Child(shot, "Attack"));
            Set(attack, "m_attackFade", Child(shot, "Fade"));
            Set(attack, "m_attackExplosion", Child(shot, "Explosion"));
            GameObject abilities = Child(Root, "Abilities");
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
        /// Call inside EngineHost.Build after Build: the boss scene a boss event loads, Eggman with
        /// a hand that fires interactable mines onto the spots of his track section (a spot in the
        /// middle lane of its first segment). His animator's "Fire" state releases a mine as it is left.
        /// </summary>
        public static void AddBoss()
        {
            TemplateSegment spots = Segment("Boss-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            Set(AddObject<BossMine>(spots, "Spot", TrackPiece.Lane.Middle, 5f), "m_type", BossMine.MineType.Interactable);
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
                animator.AddStateBehaviour("Fire", ScriptableObject.CreateInstance<SMBMineFiring>());
                Set(boss.AddComponent<BossEggmanAnimationController>(), "m_animator", animator);
                boss.AddComponent<BossEggmanEffectsController>();
                boss.AddComponent<BossMovementController>();
                BossEggmanWeaponController weapon = boss.AddComponent<BossEggmanWeaponController>();
                Set(weapon, "m_interactableMineObjectPrefab", mineController);
                Set(weapon, "m_permanentMineObjectPrefab", mineController);
                Set(weapon, "m_mineEmittingBone", Child(boss, "Hand", new Vector3(0f, 2f, 0f)));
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
        /// Call inside EngineHost.Build after Build: a junction comes every few seconds, a straight
        /// segment and a split fork whose side lanes lead into the tunnel, and a tunnel exit section.
        /// </summary>
        public static void AddJunction(float secondsBetween)
        {
            TemplateSegment fork = Segment("Junction-1", TrackSegment.Type.ForkSplit, TrackPiece.Type.Straight);
            Set(fork, "m_goingToTunnels", new[] { true, false, true });
            EngineHost.RegisterResource("Track/Junctions/Junction", Section("Junction", 1f, 10f, Segment("Junction-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight), fork));
            TemplateSection exit = PlainSection("Exit");
            Set(exit, "m_isTunnelExit", true);
            EngineHost.RegisterResource("Track/Main/Exit", exit);
            TracksManager tracks = Root.GetComponentInChildren<TracksManager>();
            Set(tracks, "m_minTimeBeforeJuntcions", secondsBetween);
            Set(tracks, "m_maxTimeBeforeJuntcions", secondsBetween);
        }

        public static TemplateSection PlainSection(string name, float difficultyMin = 1f, float difficultyMax = 10f)
        {
            return Section(name, difficultyMin, difficultyMax, Segment(name + "-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight), Segment(name + "-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight), Segment(name + "-2", TrackSegment.Type.Normal, TrackPiece.Type.Straight));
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

            TrackPiece straight = Piece("Straight", TrackPiece.Type.Straight);
            TrackPiece gap = Piece("Gap", TrackPiece.Type.Gap);
            TrackPiece tunnel = Piece("Tunnel", TrackPiece.Type.Tunnel);
            TrackPiece rail = Piece("Rail", TrackPiece.Type.Straight, true);
            TrackPiece beamPiece = Piece("Beam", TrackPiece.Type.Straight, false, true);
            RegisterZoneData("Common", new[] { straight, gap, tunnel, rail, beamPiece },
                Obstacle("Mine", TrackObstacle.Type.Mine, ObstacleCollision.Density.Soft), Obstacle("Wall", TrackObstacle.Type.Block, ObstacleCollision.Density.Hard));
            foreach (string zone in TrackResourcesManager.s_normalZones)
            {
                RegisterZoneData(zone, new TrackPiece[0]);
            }

            TemplateSection start = Section("Start", 1f, 10f, Segment("Start-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight), Segment("Start-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight));
            TemplateSection tunnelSection = Section("Tunnel", 1f, 10f, Segment("Tunnel-0", TrackSegment.Type.Tunnel, TrackPiece.Type.Tunnel), Segment("Tunnel-1", TrackSegment.Type.Tunnel, TrackPiece.Type.Tunnel));
            EngineHost.RegisterResource("Track/Rails/Rails", Section("Rails", 1f, 10f,
                Segment("Rails-0", TrackSegment.Type.Rail, true, false, TrackPiece.Type.Straight), Segment("Rails-1", TrackSegment.Type.Rail, true, false, TrackPiece.Type.Straight), Segment("Rails-2", TrackSegment.Type.Rail, true, false, TrackPiece.Type.Straight)));
            List<TemplateSegment> beamSegments = new List<TemplateSegment>();
            for (int i = 0; i < 6; i++)
            {
                beamSegments.Add(Segment("Beam-" + i, TrackSegment.Type.Energy, false, true, TrackPiece.Type.Straight));
            }
            EngineHost.RegisterResource("Track/Enerbeam/Beam", Section("Beam", 1f, 10f, beamSegments.ToArray()));
            foreach (TemplateSection section in sections ?? new[] { PlainSection("Plain") })
            {
                EngineHost.RegisterResource("Track/Main/" + section.name, section);
            }

            CharacterPrefab(CharacterDefines.Type.Sonic);
            foreach (CharacterDefines.Type type in Enum.GetValues(typeof(CharacterDefines.Type)))
            {
                GameObject info = EngineHost.CreatePrefab(type + " info");
                info.AddComponent<TeamSwapCharacterInformation>().m_character = type;
                EngineHost.RegisterResource(type == CharacterDefines.Type.None ? "Characters/None_info" : "Characters/" + CharacterDefines.GetProductName(type) + "/" + CharacterDefines.GetSceneName(type) + "_info", info);
            }

            UITestScene.BuildPageBase();
            Root = new GameObject("Game");
            GameObject device = Child(Root, "Device");
            device.AddComponent<SupportedDevices>();
            device.AddComponent<SupportedFeatures>();
            Child(Root, "Time").AddComponent<TimeScaler>();
            Root.transform.GetChild(0).gameObject.AddComponent<TimeDelta>();
            Child(Root, "Pause").AddComponent<PauseSystem>();
            Child(Root, "Gestures").AddComponent<SimpleGestureMonitor>();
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
            BuildParameters(Root).m_invincibilityParameters = new InvincibilityParameters { m_invincibleDuration = 0.5f, m_respawnInvincibleDuration = 1f };

            GameObject camera = Child(Root, "Camera");
            CameraController cameraController = camera.AddComponent<CameraController>();
            Set(cameraController, "m_mainCamera", camera.AddComponent<Camera>());
            CameraStateMachine cameras = Child(Root, "Camera states").AddComponent<CameraStateMachine>();
            GameObject follow = Child(Root, "Follow camera");
            follow.AddComponent<CameraFollow>();
            CameraStateMachine.StateCamera following = new CameraStateMachine.StateCamera { m_state = CameraStates.Following, m_proxies = new[] { follow.AddComponent<CameraProxy>() } };
            Set(cameras, "m_stateCameras", new[] { following });

            GameObject ringAudio = Child(Root, "Ring audio");
            GameObject audioSource = EngineHost.CreatePrefab("AudioSource");
            audioSource.AddComponent<AudioSource>();
            Set(ringAudio.AddComponent<nwPrefabPool>(), "m_poolProperties", new List<nwPrefabPool.PoolProperties> { Pool("AudioSource", audioSource) });
            ringAudio.AddComponent<SonicDash.Rings.Audio>();
            Child(Root, "Settings").AddComponent<GlobalSettings>();
            GameObject music = Child(Root, "Music");
            Set(music.AddComponent<SonicDash.Audio.MusicManager>(), "m_audioPlayer", music.AddComponent<AudioSource>());

            GameObject lighting = Child(Root, "Lighting");
            Set(lighting.AddComponent<LightingManager>(), "m_tunnelLight", EngineHost.CreatePrefab("Tunnel light").AddComponent<ZoneLighting>());
            GameObject bend = Child(Root, "Bend");
            bend.AddComponent<Animation>();
            Animation bends = EngineHost.CreatePrefab("Bends").AddComponent<Animation>();
            bends.AddClip(new AnimationClip { name = "Bend_X" }, "Bend_X");
            Set(bend.AddComponent<GlobalBendShader>(), "m_defaultAnim", bends);

            // The pools start before the resources manager fills them, as the game's script order has it.
            nwPrefabPool trackPools = Child(Root, "Track pools").AddComponent<nwPrefabPool>();
            GameObject pooledSegment = EngineHost.CreatePrefab("PooledSegment");
            pooledSegment.AddComponent<TrackSegment>();
            GameObject pooledSection = EngineHost.CreatePrefab("PooledSection");
            pooledSection.AddComponent<TrackSection>();
            Set(trackPools, "m_poolProperties", new List<nwPrefabPool.PoolProperties> { Pool(TrackResourcesManager.PooledSegmentPoolName, pooledSegment), Pool(TrackResourcesManager.PooledSectionPoolName, pooledSection) });
            nwPrefabPool objectPools = Child(Root, "Object pools").AddComponent<nwPrefabPool>();
            List<nwPrefabPool.PoolProperties> objectPoolList = new List<nwPrefabPool.PoolProperties>
            {
                Pool("Ring Streak", PooledObject<RingStreak>("Ring Streak")),
                Pool("Reference", PooledObject<Reference>("Reference")),
                Pool("Dashpad", PooledObject<Dashpad>("Dashpad")),
                Pool("Spring", PooledObject<Spring>("Spring")),
                Pool("SlowdownCheckpoint", PooledObject<SlowdownCheckpoint>("SlowdownCheckpoint")),
                Pool("RewindCheckpoint", PooledObject<RewindCheckpoint>("RewindCheckpoint")),
                Pool("OverlayTrigger", PooledObject<OverlayTrigger>("OverlayTrigger")),
                Pool("BossMine", PooledObject<BossMine>("BossMine")),
                Pool("EnemyBee", EnemyPrefab("EnemyBee")),
            };
            foreach (PowerUp.Type type in Enum.GetValues(typeof(PowerUp.Type)))
            {
                objectPoolList.Add(Pool("PowerUp" + type, PooledObject<PowerUp>("PowerUp" + type)));
            }
            Set(objectPools, "m_poolProperties", objectPoolList);
            GameObject resources = Child(Root, "Track resources");
            TrackResourcesManager trackResources = resources.AddComponent<TrackResourcesManager>();
            Set(trackResources, "m_trackPools", trackPools);
            Set(trackResources, "m_objectPools", objectPools);
            SpeedDescriptor speed = resources.AddComponent<SpeedDescriptor>();
            List<SpeedDescriptor.SpeedHolder> levels = new List<SpeedDescriptor.SpeedHolder>();
            foreach (float seconds in levelSeconds ?? new[] { 1000f })
            {
                levels.Add(new SpeedDescriptor.SpeedHolder { m_ProgressCurve = Line(1f, 0f, 1f), m_minSpeed = 20f, m_MaxSpeed = 20f, m_Duration = seconds });
            }
            Set(speed, "m_speeds", levels.ToArray());
            Set(trackResources, "m_speedDescriptor", speed);

            GameObject tracks = Child(Root, "Tracks");
            ScenicGenerator scenicGenerator = Child(tracks, "Scenics").AddComponent<ScenicGenerator>();
            Track main = BuildTrack(tracks, Track.Type.Main, "Main/");
            Track rails = BuildTrack(tracks, Track.Type.Rails, "Rails/");
            Track beam = BuildTrack(tracks, Track.Type.Enerbeam, "Enerbeam/");
            TracksManager tracksManager = tracks.AddComponent<TracksManager>();
            Set(tracksManager, "m_tracks", new[] { main, rails, beam });
            Set(tracksManager, "m_trackGenerators", new[] { main.GetComponent<TrackGenerator>(), rails.GetComponent<TrackGenerator>(), beam.GetComponent<TrackGenerator>() });
            Set(tracksManager, "m_numSegmentsVisible", new[] { 5, 3, 3 });
            Set(tracksManager, "m_startSection", start);
            Set(tracksManager, "m_tunnelSection", tunnelSection);
            Set(tracksManager, "m_scenicGenerator", scenicGenerator);
            Set(tracksManager, "m_segmentRatioToDespawnPrevious", 0.5f);
            Set(tracksManager, "m_minTimeBeforeJuntcions", 1000f);
            Set(tracksManager, "m_maxTimeBeforeJuntcions", 1000f);
            Set(tracksManager, "m_minTimeBeforeGroundRails", 1000f);
            Set(tracksManager, "m_maxTimeBeforeGroundRails", 1000f);

            GameObject team = Child(Root, "Team");
            Set(team.AddComponent<Team>(), "m_cameraDummy", Child(team, "Camera dummy").transform);
            team.AddComponent<CharacterLoader>();
            Child(Root, "Boss").AddComponent<BossLoader>();

            GameObject gameplay = Child(Root, "Gameplay");
            float[] scoreValues = new float[Enum.GetValues(typeof(Scoring.ScoreCriteria)).Length];
            for (int i = 0; i < scoreValues.Length; i++)
            {
                scoreValues[i] = 10f;
            }
            scoreValues[(int)Scoring.ScoreCriteria.DistanceCovered] = 1f;
            Set(gameplay.AddComponent<Scoring>(), "m_baseScoreValues", scoreValues);
            bool[] comboCriteria = new bool[Enum.GetValues(typeof(Scoring.ScoreCriteria)).Length];
            comboCriteria[(int)Scoring.ScoreCriteria.OrbsCollected] = true;
            comboCriteria[(int)Scoring.ScoreCriteria.EnemiesDestroyed] = true;
            Set(gameplay.AddComponent<Combo>(), "m_isComboCriteria", comboCriteria);
            gameplay.AddComponent<Dashing>();
            gameplay.AddComponent<Magnetizer>();
            gameplay.AddComponent<DashAttackController>();
            gameplay.AddComponent<UnbreakableComboController>();
            Set(gameplay.AddComponent<RingExplosion>(), "m_ringParticles", gameplay.AddComponent<ParticleSystem>());
            Set(gameplay.AddComponent<StageScoreMultiplier>(), "m_possibleCriteriasDescriptions", new Lorsalio.Localisation.LanguageStringIdentifier[4]);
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
            gameplay.AddComponent<GameFlow>();

            GameObject menus = Child(Root, "Menus");
            UITestScene.RegisterPage<DialogPage>(DialogPageIdentifier.revive.ToString());
            MenuPage landing = Child(menus, "Landing page").AddComponent<MenuPage>();
            landing.Identifier = MenuPageIdentifier.landing.ToString();
            Child(menus, "Results page").AddComponent<MenuPage>().Identifier = MenuPageIdentifier.results.ToString();
            gameplay.AddComponent<PowerUpManager>();
            gameplay.AddComponent<BonusReviveController>();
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
