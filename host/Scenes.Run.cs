using System;
using System.Collections.Generic;
using SonicDash;
using SonicDash.Boss;
using SonicDash.Cameras;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.Player.Components;
using SonicDash.Rings;
using SonicDash.Skybox;
using SonicDash.Splines;
using SonicDash.Templates;
using SonicDash.Track;
using SonicDash.Utils;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The run's content: one zone of placeholder track (straight pieces of 10 units with a spline
    /// per lane), template sections of rings, obstacles and power-ups, the runners' prefabs and the
    /// game scene's managers.
    /// </summary>
    public static partial class Scenes
    {
        const float PieceLength = 10.0f;

        public static AnimationCurve Line(float endTime, float from, float to)
        {
            return AnimationCurve.Linear(0f, from, endTime, to);
        }

        static GameObject At(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = Child(parent, name);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>A track piece prefab: its spline runs 10 units straight ahead.</summary>
        public static TrackPiece Piece(string name, TrackPiece.Type type, bool rail = false, bool enerbeam = false)
        {
            GameObject go = EngineHost.CreatePrefab(name);
            TrackPiece piece = go.AddComponent<TrackPiece>();
            Spline spline = Child(go, "Spline").AddComponent<Spline>();
            for (int i = 0; i < 3; i++)
            {
                GameObject knot = At(spline.gameObject, "Knot" + i, new Vector3(0f, 0f, i * PieceLength * 0.5f));
                if (type == TrackPiece.Type.Gap && i < 2)
                {
                    knot.AddComponent<KnotTrackType>().m_type = KnotTrackType.Type.Gap;
                }
            }
            Set(piece, "m_type", type);
            Set(piece, "m_lane", TrackPiece.Lane.Any);
            Set(piece, "m_spline", spline);
            Set(piece, "m_isRail", rail);
            Set(piece, "m_isEnerbeam", enerbeam);
            return piece;
        }

        static TemplateSegment Segment(string name, TrackSegment.Type type, bool rail, bool enerbeam, TrackPiece.Type lanes)
        {
            GameObject go = EngineHost.CreatePrefab(name);
            TemplateSegment segment = go.AddComponent<TemplateSegment>();
            segment.m_type = type;
            for (int lane = 0; lane < 3; lane++)
            {
                TrackPiece piece = At(go, "Piece" + lane, new Vector3((lane - 1) * TrackPiece.Width, 0f, 0f)).AddComponent<TrackPiece>();
                Set(piece, "m_type", lanes);
                Set(piece, "m_lane", (TrackPiece.Lane)lane);
                Set(piece, "m_isRail", rail);
                Set(piece, "m_isEnerbeam", enerbeam);
                segment.Pieces[lane] = piece;
            }
            return segment;
        }

        static TemplateSection Section(string name, TrackSegment.Type type, int count, bool rail = false, bool enerbeam = false, TrackPiece.Type pieces = TrackPiece.Type.Straight)
        {
            TemplateSegment[] segments = new TemplateSegment[count];
            for (int i = 0; i < count; i++)
            {
                segments[i] = Segment(name + "-" + i, type, rail, enerbeam, pieces);
            }
            TemplateSection section = EngineHost.CreatePrefab(name).AddComponent<TemplateSection>();
            section.m_templateSegments = segments;
            section.m_difficultyMin = 1f;
            section.m_difficultyMax = 10f;
            return section;
        }

        static T AddObject<T>(TemplateSegment segment, string name, TrackPiece.Lane lane, float z) where T : Component
        {
            GameObject go = At(segment.gameObject, name, new Vector3(((int)lane - 1) * TrackPiece.Width, 0f, z));
            go.AddComponent<TrackObject>().m_lane = lane;
            T component = go.AddComponent<T>();
            segment.Objects.Add(go);
            return component;
        }

        /// <summary>A ring streak in a lane: gold rings a unit and a half apart from z.</summary>
        static void AddRings(TemplateSegment segment, TrackPiece.Lane lane, float z, int count)
        {
            RingStreak streak = AddObject<RingStreak>(segment, "Streak", lane, z);
            Reference start = AddObject<Reference>(segment, "Streak start", lane, z);
            streak.StreakSections = new List<Reference> { start };
            Ring[] points = new Ring[count];
            for (int i = 0; i < count; i++)
            {
                points[i] = new Ring(Ring.Type.Gold, new Vector3(0f, 0f, i * 1.5f), Vector3.up, Vector3.zero);
            }
            Set(streak, "m_ringPoints", points);
        }

        static void AddPowerUp(TemplateSegment segment, PowerUp.Type type, TrackPiece.Lane lane, float z)
        {
            Set(AddObject<PowerUp>(segment, type.ToString(), lane, z), "m_type", type);
        }

        /// <summary>An obstacle across one lane that a runner must jump, roll under or dodge.</summary>
        static void AddObstacle(TemplateSegment segment, TrackPiece.Lane lane, float z)
        {
            GameObject go = At(segment.gameObject, "Obstacle", new Vector3(((int)lane - 1) * TrackPiece.Width, 0f, z));
            TrackObstacle obstacle = go.AddComponent<TrackObstacle>();
            obstacle.m_type = TrackObstacle.Type.Block;
            obstacle.m_lane = lane;
            segment.Obstacles.Add(go);
        }

        /// <summary>A zone's obstacle prefab: a hard block across a lane.</summary>
        static TrackObstacle ZoneObstacle(string name, TrackObstacle.Type type)
        {
            GameObject go = EngineHost.CreatePrefab(name);
            TrackObstacle obstacle = go.AddComponent<TrackObstacle>();
            obstacle.m_type = type;
            obstacle.m_lane = TrackPiece.Lane.Any;
            GameObject collision = Child(go, "Collision");
            BoxCollider box = collision.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(TrackPiece.Width * 0.8f, 2f, 1f);
            box.center = new Vector3(0f, 1f, 0f);
            Set(collision.AddComponent<ObstacleCollision>(), "m_collisionType", ObstacleCollision.Density.Hard);
            return obstacle;
        }

        public static GameObject PooledObject<T>(string name) where T : Component
        {
            GameObject go = EngineHost.CreatePrefab(name);
            go.AddComponent<TrackObject>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<T>();
            return go;
        }

        public static nwPrefabPool.PoolProperties Pool(string name, GameObject prefab)
        {
            nwPrefabPool.PoolProperties properties = new nwPrefabPool.PoolProperties();
            properties.m_poolName = name;
            properties.m_prefab = prefab;
            properties.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
            properties.m_behaviour = nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
            properties.m_initialSize = 1;
            return properties;
        }

        public static void RegisterZoneData(string zone, TrackPiece[] pieces, params TrackObstacle[] obstacles)
        {
            TrackResourcesZoneData zoneData = ScriptableObject.CreateInstance<TrackResourcesZoneData>();
            Set(zoneData, "m_zoneObstacles", obstacles);
            GameObject skybox = EngineHost.CreatePrefab("Skybox");
            Child(skybox, "Rotator");
            SkyboxController skyboxController = skybox.AddComponent<SkyboxController>();
            Set(skyboxController, "m_verticalRotator", skybox.transform.GetChild(0).gameObject);
            Set(skyboxController, "m_model", skybox.transform.GetChild(0).gameObject);
            Set(zoneData, "m_skyboxController", skyboxController);
            Set(zoneData, "m_zoneLighting", EngineHost.CreatePrefab("Light " + zone).AddComponent<ZoneLighting>());

            TrackResourcesTrackData trackData = ScriptableObject.CreateInstance<TrackResourcesTrackData>();
            Set(trackData, "m_zonePieces", pieces);

            TrackResourcesScenicData scenicData = ScriptableObject.CreateInstance<TrackResourcesScenicData>();
            List<ScenicSegment> scenics = new List<ScenicSegment>();
            foreach (ScenicSegment.Type type in Enum.GetValues(typeof(ScenicSegment.Type)))
            {
                ScenicSegment scenic = EngineHost.CreatePrefab(zone + " scenic " + type).AddComponent<ScenicSegment>();
                scenic.m_type = type;
                scenics.Add(scenic);
            }
            Set(scenicData, "m_zoneScenics", scenics.ToArray());

            foreach (string suffix in new[] { "", "_low", "_ultralow" })
            {
                EngineHost.RegisterResource("zones/" + zone + "_data" + suffix, zoneData);
                EngineHost.RegisterResource("zones/" + zone + "_tracks_data" + suffix, trackData);
                EngineHost.RegisterResource("zones/" + zone + "_scenic_data" + suffix, scenicData);
            }
        }

        public static Track BuildTrack(GameObject parent, Track.Type type, string templateFolder)
        {
            GameObject go = Child(parent, type + " track");
            Set(go.AddComponent<TrackGeneratorTemplates>(), "m_subFolder", templateFolder);
            Track track = go.AddComponent<Track>();
            Set(track, "m_trackType", type);
            go.AddComponent<TrackGenerator>();
            return track;
        }

        /// <summary>The runner prefab CharacterLoader finds for this character.</summary>
        public static GameObject CharacterPrefab(CharacterDefines.Type type)
        {
            GameObject go = EngineHost.CreatePrefab(type.ToString());
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<Animator>();
            GameObject renderable = Child(go, "Renderable");
            GameObject skeleton = Child(renderable, "Skeleton");
            At(skeleton, "Head", new Vector3(0f, 1.5f, 0f));
            At(skeleton, "Hand", new Vector3(0.5f, 1f, 0f));
            Character character = go.AddComponent<Character>();
            go.AddComponent<CharacterSwapController>();
            Set(character, "m_renderableGameObject", renderable);
            Set(character, "m_skeletonRoot", skeleton);
            Set(character, "m_headBone", skeleton.transform.GetChild(0).gameObject);
            Set(character, "m_handBone", skeleton.transform.GetChild(1).gameObject);
            Set(character, "m_shieldObject", Child(go, "Shield"));
            GameObject nearMiss = Child(go, "Near miss");
            nearMiss.AddComponent<BoxCollider>().isTrigger = true;
            Set(nearMiss.AddComponent<NearMissController>(), "m_collider", nearMiss.GetComponent<BoxCollider>());
            Set(character, "m_nearMissDetector", nearMiss.GetComponent<NearMissController>());
            GameObject jumpDetector = At(go, "Jump detector", new Vector3(0f, -1f, 0f));
            jumpDetector.AddComponent<BoxCollider>().isTrigger = true;
            Set(character, "m_jumpDetector", jumpDetector.AddComponent<JumpDetectionController>());
            AnimationController animation = new AnimationController();
            Set(animation, "m_animator", new List<Animator> { go.GetComponent<Animator>() });
            Set(character, "m_animationController", animation);
            Set(character, "m_MainTrackMovementController", new MainTrackMovementController());
            EngineHost.RegisterResource("Characters/" + CharacterDefines.GetProductName(type) + "/" + CharacterDefines.GetSceneName(type), go);
            return go;
        }

        public static CharacterDefaultParameters BuildParameters(GameObject parent)
        {
            CharacterDefaultParameters defaults = Child(parent, "Character parameters").AddComponent<CharacterDefaultParameters>();
            MainTrackMovementControllerParameters movement = new MainTrackMovementControllerParameters();
            movement.m_laneChangeRatio = Line(0.25f, 0f, 1f);
            movement.m_laneChangeRatioRails = Line(0.25f, 0f, 1f);
            movement.m_jumpingHeight = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f), new Keyframe(0.6f, 0f));
            movement.m_slamSpeed = Line(0.3f, 20f, 20f);
            movement.m_rollingSpeedMultiplier = Line(0.6f, 1f, 1f);
            movement.m_dashpaddingSpeedMultiplier = Line(1f, 2f, 1f);
            movement.m_postEventAcceleration = Line(0.5f, 0f, 1f);
            movement.m_jumpGradientMultiplier = Line(1f, 1f, 1f);
            movement.m_deathReboundVelocityY = Line(0.5f, 4f, -4f);
            movement.m_deathTripVelocityY = Line(0.5f, 2f, -4f);
            movement.m_railsLaneChangeJumpHeight = Line(1f, 0f, 0f);
            movement.m_animatedReviveHorizontalMovement = Line(1f, 0f, 1f);
            movement.m_speedMultiplierOnRevive = new SpeedDescriptor.SpeedHolder { m_ProgressCurve = Line(1f, 0f, 1f), m_minSpeed = 1f, m_MaxSpeed = 1f, m_Duration = 1f };
            defaults.m_mainTrackMovementControllerParameters = movement;
            defaults.m_characterParameters = new CharacterParameters();
            defaults.m_animationControllerParameters = new AnimationControllerParameters { m_leanCurve = Line(1f, 0f, 1f), m_gradientAnimationMultiplier = Line(360f, 1f, 1f) };
            defaults.m_characterSwapControllerParameters = new CharacterSwapControllerParameters();
            defaults.m_enerbeamControllerParameters = new EnerbeamControllerParameters();
            GameObject whip = EngineHost.CreatePrefab("Whip");
            Child(whip, "enerbeam_mesh").AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            defaults.m_enerbeamControllerParameters.m_enerbeamWhipModel = whip;
            defaults.m_invincibilityParameters = new InvincibilityParameters();
            GameObject collidables = Child(parent, "Collidables");
            collidables.AddComponent<CapsuleCollider>().isTrigger = true;
            collidables.AddComponent<SphereCollider>().isTrigger = true;
            collidables.SetActive(false);
            defaults.m_characterCollidables = collidables;
            return defaults;
        }

        /// <summary>The track: zone data and templates as Resources holds them, the pools, generators and tracks manager.</summary>
        static void BuildTracks()
        {
            TrackPiece straight = Piece("Straight", TrackPiece.Type.Straight);
            TrackPiece gap = Piece("Gap", TrackPiece.Type.Gap);
            TrackPiece tunnel = Piece("Tunnel", TrackPiece.Type.Tunnel);
            TrackPiece rail = Piece("Rail", TrackPiece.Type.Straight, true);
            TrackPiece beamPiece = Piece("Beam", TrackPiece.Type.Straight, false, true);
            TrackObstacle[] obstacles = { ZoneObstacle("Block", TrackObstacle.Type.Block) };
            RegisterZoneData("Common", new[] { straight, gap, tunnel, rail, beamPiece }, obstacles);
            foreach (string zone in TrackResourcesManager.s_normalZones)
            {
                RegisterZoneData(zone, new TrackPiece[0], obstacles);
            }

            TemplateSection start = Section("Start", TrackSegment.Type.Normal, 2);
            TemplateSection tunnelSection = Section("Tunnel", TrackSegment.Type.Tunnel, 2, false, false, TrackPiece.Type.Tunnel);
            EngineHost.RegisterResource("Track/Rails/Rails", Section("Rails", TrackSegment.Type.Rail, 3, true));
            EngineHost.RegisterResource("Track/Enerbeam/Beam", Section("Beam", TrackSegment.Type.Energy, 6, false, true));

            // The main track's template: rings in the middle, a power-up, and an obstacle in the middle lane.
            TemplateSection rings = Section("Rings", TrackSegment.Type.Normal, 3);
            AddRings(rings.m_templateSegments[0], TrackPiece.Lane.Middle, 1f, 5);
            AddRings(rings.m_templateSegments[1], TrackPiece.Lane.Left, 1f, 5);
            AddPowerUp(rings.m_templateSegments[1], PowerUp.Type.Magnet, TrackPiece.Lane.Right, 5f);
            AddObstacle(rings.m_templateSegments[2], TrackPiece.Lane.Middle, 5f);
            EngineHost.RegisterResource("Track/Main/Rings", rings);

            foreach (CharacterDefines.Type type in Enum.GetValues(typeof(CharacterDefines.Type)))
            {
                if (type != CharacterDefines.Type.None)
                {
                    CharacterPrefab(type);
                }
            }

            GameObject root = Object("Tracks");
            // Lighting and the bend start before the track resources load the first zone.
            GameObject lighting = Child(root, "Lighting");
            Set(lighting.AddComponent<LightingManager>(), "m_tunnelLight", EngineHost.CreatePrefab("Tunnel light").AddComponent<ZoneLighting>());
            GameObject bend = Child(root, "Bend");
            bend.AddComponent<Animation>();
            Animation bends = EngineHost.CreatePrefab("Bends").AddComponent<Animation>();
            bends.AddClip(new AnimationClip { name = "Bend_X" }, "Bend_X");
            Set(bend.AddComponent<GlobalBendShader>(), "m_defaultAnim", bends);
            nwPrefabPool trackPools = Child(root, "Track pools").AddComponent<nwPrefabPool>();
            GameObject pooledSegment = EngineHost.CreatePrefab("PooledSegment");
            pooledSegment.AddComponent<TrackSegment>();
            GameObject pooledSection = EngineHost.CreatePrefab("PooledSection");
            pooledSection.AddComponent<TrackSection>();
            Set(trackPools, "m_poolProperties", new List<nwPrefabPool.PoolProperties> { Pool(TrackResourcesManager.PooledSegmentPoolName, pooledSegment), Pool(TrackResourcesManager.PooledSectionPoolName, pooledSection) });
            nwPrefabPool objectPools = Child(root, "Object pools").AddComponent<nwPrefabPool>();
            List<nwPrefabPool.PoolProperties> objectPoolList = new List<nwPrefabPool.PoolProperties>
            {
                Pool("Ring Streak", PooledObject<RingStreak>("Ring Streak")),
                Pool("Reference", PooledObject<Reference>("Reference")),
                Pool("Dashpad", PooledObject<Dashpad>("Dashpad")),
                Pool("Spring", PooledObject<Spring>("Spring")),
            };
            foreach (PowerUp.Type type in Enum.GetValues(typeof(PowerUp.Type)))
            {
                objectPoolList.Add(Pool("PowerUp" + type, PooledObject<PowerUp>("PowerUp" + type)));
            }
            Set(objectPools, "m_poolProperties", objectPoolList);

            GameObject resources = Child(root, "Track resources");
            TrackResourcesManager trackResources = resources.AddComponent<TrackResourcesManager>();
            Set(trackResources, "m_trackPools", trackPools);
            Set(trackResources, "m_objectPools", objectPools);
            SpeedDescriptor speed = resources.AddComponent<SpeedDescriptor>();
            Set(speed, "m_speeds", new[] { new SpeedDescriptor.SpeedHolder { m_ProgressCurve = Line(1f, 0f, 1f), m_minSpeed = 15f, m_MaxSpeed = 25f, m_Duration = 120f } });
            Set(trackResources, "m_speedDescriptor", speed);

            ScenicGenerator scenicGenerator = Child(root, "Scenics").AddComponent<ScenicGenerator>();
            Track main = BuildTrack(root, Track.Type.Main, "Main/");
            Track rails = BuildTrack(root, Track.Type.Rails, "Rails/");
            Track beam = BuildTrack(root, Track.Type.Enerbeam, "Enerbeam/");
            TracksManager tracksManager = root.AddComponent<TracksManager>();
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
        }

        /// <summary>The run's managers: team, cameras, scoring, combo, dash, lighting, audio.</summary>
        static void BuildGame()
        {
            GameObject root = Object("Game", "GameFlow", "PauseSystem", "SimpleGestureMonitor", "TimeDelta", "BossLoader", "PowerUpManager", "BonusReviveController", "RingExplosion");
            BuildParameters(root);

            GameObject camera = Child(root, "Camera");
            Set(camera.AddComponent<CameraController>(), "m_mainCamera", camera.AddComponent<Camera>());
            CameraStateMachine cameras = Child(root, "Camera states").AddComponent<CameraStateMachine>();
            GameObject follow = Child(root, "Follow camera");
            follow.AddComponent<CameraFollow>();
            Set(cameras, "m_stateCameras", new[] { new CameraStateMachine.StateCamera { m_state = CameraStates.Following, m_proxies = new[] { follow.AddComponent<CameraProxy>() } } });

            GameObject ringAudio = Child(root, "Ring audio");
            GameObject audioSource = EngineHost.CreatePrefab("AudioSource");
            audioSource.AddComponent<AudioSource>();
            Set(ringAudio.AddComponent<nwPrefabPool>(), "m_poolProperties", new List<nwPrefabPool.PoolProperties> { Pool("AudioSource", audioSource) });
            ringAudio.AddComponent<SonicDash.Rings.Audio>();


            GameObject team = Child(root, "Team");
            Set(team.AddComponent<Team>(), "m_cameraDummy", Child(team, "Camera dummy").transform);
            team.AddComponent<CharacterLoader>();

            GameObject gameplay = Child(root, "Gameplay");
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
            Set(gameplay.AddComponent<StageScoreMultiplier>(), "m_possibleCriteriasDescriptions", new Lorsalio.Localisation.LanguageStringIdentifier[4]);
        }
    }
}
