/*
 * Builds everything a run needs: track piece and segment prefabs, template sections, zone resource
 * data, object pools, runner prefabs and the managers under the game root. Prefabs come from
 * EngineHost.CreatePrefab, and the game reaches them through the paths given to
 * EngineHost.RegisterResource, so those path strings are what link the prefabs to their loaders.
 * BuildTracks hands the main sections and five speed levels to Tracks. Tracks first registers
 * pieces, obstacles, templates and runners, and then makes the lighting, pools, resources manager,
 * three tracks and the TracksManager. BuildGame, through Game, adds flow, cameras, audio, team and
 * scoring. Lanes 0, 1 and 2 sit at x = (lane − 1) × TrackPiece.Width, so lane 1 is centred.
 */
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
        /// <summary>
        /// Each piece's three knots are half this apart, at z = 0, 5 and 10.
        /// </summary>
        const float PieceLength = 10.0f;

        public static AnimationCurve Line(float endTime, float from, float to)
        {
            // This is a straight curve from (0, from) to (endTime, to). For example, Line(0.25f,
            // 0f, 1f) reaches 1 at time 0.25.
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
                // The knots sit at z = i × 10 × 0.5, which is 0, 5 and 10. On a Gap piece only the
                // first two knots, at 0 and 5, are marked Gap, and the end knot at 10 stays plain.
                GameObject knot = At(spline.gameObject, "Knot" + i, new Vector3(0f, 0f, i * PieceLength * 0.5f));
                if (type == TrackPiece.Type.Gap && i < 2)
                {
                    knot.AddComponent<KnotTrackType>().m_type = KnotTrackType.Type.Gap;
                }
            }
            Set(piece, "m_type", type);
            // Every piece prefab takes lane Any; its rail and beam flags come from the arguments.
            Set(piece, "m_lane", TrackPiece.Lane.Any);
            Set(piece, "m_spline", spline);
            Set(piece, "m_isRail", rail);
            Set(piece, "m_isEnerbeam", enerbeam);
            return piece;
        }

        /// <summary>A template segment prefab with a template piece of this type in each lane (one type: all lanes).</summary>
        public static TemplateSegment Segment(string name, TrackSegment.Type type, params TrackPiece.Type[] lanes)
        {
            // This shorthand builds the segment with the rail and beam flags off.
            return Segment(name, type, false, false, lanes);
        }

        public static TemplateSegment Segment(string name, TrackSegment.Type type, bool rail, bool enerbeam, params TrackPiece.Type[] lanes)
        {
            GameObject go = EngineHost.CreatePrefab(name);
            TemplateSegment segment = go.AddComponent<TemplateSegment>();
            segment.m_type = type;
            for (int lane = 0; lane < 3; lane++)
            {
                // The three pieces sit at x = −Width, 0 and +Width. A lane past the end of lanes
                // falls back to lanes[0]: passing only Gap gives Gap in all three lanes, and
                // (Straight, Gap) gives Straight, Gap, Straight. An empty lanes array throws
                // IndexOutOfRangeException on lanes[0].
                TrackPiece piece = At(go, "Piece" + lane, new Vector3((lane - 1) * TrackPiece.Width, 0f, 0f)).AddComponent<TrackPiece>();
                Set(piece, "m_type", lanes.Length > lane ? lanes[lane] : lanes[0]);
                Set(piece, "m_lane", (TrackPiece.Lane)lane);
                Set(piece, "m_isRail", rail);
                Set(piece, "m_isEnerbeam", enerbeam);
                segment.Pieces[lane] = piece;
            }
            return segment;
        }

        /// <summary>Segments named name-0, name-1... of one type, as a section's list.</summary>
        public static TemplateSegment[] Segments(string name, int count, TrackSegment.Type type = TrackSegment.Type.Normal, TrackPiece.Type pieces = TrackPiece.Type.Straight, bool rail = false, bool enerbeam = false)
        {
            // Every segment is a separate prefab that uses one piece type in all its lanes. A
            // count of 0 gives an empty array, and a negative count makes the array creation throw
            // OverflowException.
            TemplateSegment[] segments = new TemplateSegment[count];
            for (int i = 0; i < count; i++)
            {
                segments[i] = Segment(name + "-" + i, type, rail, enerbeam, pieces);
            }
            return segments;
        }

        public static TemplateSection Section(string name, float difficultyMin, float difficultyMax, params TemplateSegment[] segments)
        {
            // Both difficulty bounds are stored exactly as given; nothing here checks that min is
            // no greater than max.
            TemplateSection section = EngineHost.CreatePrefab(name).AddComponent<TemplateSection>();
            section.m_templateSegments = segments;
            section.m_difficultyMin = difficultyMin;
            section.m_difficultyMax = difficultyMax;
            return section;
        }

        /// <summary>A section of three plain straight segments.</summary>
        public static TemplateSection PlainSection(string name, float difficultyMin = 1f, float difficultyMax = 10f)
        {
            // The three segments are named name-0 to name-2, with difficulty 1 to 10 unless other
            // bounds are given.
            return Section(name, difficultyMin, difficultyMax, Segments(name, 3));
        }

        /// <summary>Adds an object of the template's to a template segment, in a lane, some way along it.</summary>
        public static T AddObject<T>(TemplateSegment segment, string name, TrackPiece.Lane lane, float z) where T : Component
        {
            // The x position follows the lane as in Segment, so lane 2 sits at +Width, and z runs
            // along the segment. Objects added this way are listed in segment.Objects, not in
            // segment.Obstacles.
            GameObject go = At(segment.gameObject, name, new Vector3(((int)lane - 1) * TrackPiece.Width, 0f, z));
            go.AddComponent<TrackObject>().m_lane = lane;
            T component = go.AddComponent<T>();
            segment.Objects.Add(go);
            return component;
        }

        /// <summary>
        /// A ring streak in a lane: its rings (gold, or blue orbs) a unit and a half apart from its
        /// start reference, which sits under the streak as RingStreak.FixUp keeps it.
        /// </summary>
        public static RingStreak AddRingStreak(TemplateSegment segment, TrackPiece.Lane lane, float z, params Ring.Type[] rings)
        {
            RingStreak streak = AddObject<RingStreak>(segment, "Streak", lane, z);
            // The start reference is created at the same place as the streak and then reparented
            // under it. The true argument keeps its world position. Both objects stay listed in
            // segment.Objects.
            Reference start = AddObject<Reference>(segment, "Streak start", lane, z);
            start.transform.SetParent(streak.transform, true);
            streak.StreakSections = new List<Reference> { start };
            Ring[] points = new Ring[rings.Length];
            for (int i = 0; i < rings.Length; i++)
            {
                // Ring i sits at z = 1.5 × i from the streak, so five rings span 0 to 6 units.
                points[i] = new Ring(rings[i], new Vector3(0f, 0f, i * 1.5f), Vector3.up, Vector3.zero);
            }
            Set(streak, "m_ringPoints", points);
            return streak;
        }

        /// <summary>Gold rings, or blue orbs, in a row.</summary>
        public static Ring.Type[] Rings(Ring.Type type, int count)
        {
            // Returns count copies of one type, ready for AddRingStreak's params, as in
            // AddRingStreak(segment, lane, z, Rings(type, 5)).
            Ring.Type[] rings = new Ring.Type[count];
            for (int i = 0; i < count; i++)
            {
                rings[i] = type;
            }
            return rings;
        }

        public static PowerUp AddPowerUp(TemplateSegment segment, PowerUp.Type type, TrackPiece.Lane lane, float z)
        {
            // The object is named after the power-up type.
            PowerUp powerUp = AddObject<PowerUp>(segment, type.ToString(), lane, z);
            Set(powerUp, "m_type", type);
            return powerUp;
        }

        /// <summary>An obstacle of the template's in a lane: the zone's obstacle of that type takes its place.</summary>
        public static void AddObstacle(TemplateSegment segment, TrackObstacle.Type type, TrackPiece.Lane lane, float z)
        {
            // The obstacle is placed the same way as AddObject, but it gets no TrackObject and is
            // listed in segment.Obstacles.
            TrackObstacle obstacle = At(segment.gameObject, type.ToString(), new Vector3(((int)lane - 1) * TrackPiece.Width, 0f, z)).AddComponent<TrackObstacle>();
            obstacle.m_type = type;
            obstacle.m_lane = lane;
            segment.Obstacles.Add(obstacle.gameObject);
        }

        /// <summary>A zone's obstacle prefab: a box across a lane that hurts softly (mines, hurdles) or hard (walls).</summary>
        public static TrackObstacle Obstacle(string name, TrackObstacle.Type type, ObstacleCollision.Density density)
        {
            GameObject go = EngineHost.CreatePrefab(name);
            TrackObstacle obstacle = go.AddComponent<TrackObstacle>();
            obstacle.m_type = type;
            obstacle.m_lane = TrackPiece.Lane.Any;
            GameObject collision = Child(go, "Collision");
            BoxCollider box = collision.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // The trigger is 80% of a lane wide and one unit high and deep. It is raised by half
            // its height, so its bottom sits at the object's origin.
            box.size = new Vector3(TrackPiece.Width * 0.8f, 1f, 1f);
            box.center = new Vector3(0f, 0.5f, 0f);
            Set(collision.AddComponent<ObstacleCollision>(), "m_collisionType", density);
            return obstacle;
        }

        /// <summary>An enemy prefab: a trigger box with a model whose animator marks where it is smashed.</summary>
        public static GameObject EnemyPrefab(string name, Enemy.Kind kind)
        {
            // PooledObject already adds the Enemy, the TrackObject and the trigger box, so both
            // GetComponent calls find components. Only enemies set m_laneValid.
            GameObject go = PooledObject<Enemy>(name);
            go.GetComponent<Enemy>().m_kind = kind;
            go.GetComponent<TrackObject>().m_laneValid = true;
            Child(go, "Model").AddComponent<Animator>();
            return go;
        }

        public static GameObject PooledObject<T>(string name) where T : Component
        {
            // Every pooled prefab gets a TrackObject, a trigger BoxCollider of default size, and
            // the component T.
            GameObject go = EngineHost.CreatePrefab(name);
            go.AddComponent<TrackObject>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<T>();
            return go;
        }

        /// <summary>A track object met in whichever lane the runner is in.</summary>
        static GameObject Across(GameObject go)
        {
            // The trigger becomes three lane widths wide and two units high, spanning x = −1.5 ×
            // Width to +1.5 × Width. This relies on the BoxCollider that PooledObject adds.
            go.GetComponent<BoxCollider>().size = new Vector3(TrackPiece.Width * 3f, 2f, 1f);
            return go;
        }

        public static nwPrefabPool.PoolProperties Pool(string name, GameObject prefab)
        {
            // Each prefab pool starts with one instance and is set to ExpandIfFull.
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
            // Rotator is the skybox's only child, so GetChild(0) below finds it for both the
            // rotator field and the model field.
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
            // One scenic segment prefab is made per ScenicSegment.Type value, each named after the
            // zone and the type.
            foreach (ScenicSegment.Type type in Enum.GetValues(typeof(ScenicSegment.Type)))
            {
                ScenicSegment scenic = EngineHost.CreatePrefab(zone + " scenic " + type).AddComponent<ScenicSegment>();
                scenic.m_type = type;
                scenics.Add(scenic);
            }
            Set(scenicData, "m_zoneScenics", scenics.ToArray());

            // The same three objects are registered under three suffixes, giving nine paths. For
            // zone Common these are zones/Common_data, zones/Common_data_low,
            // zones/Common_data_ultralow, and the same pattern for the tracks and scenic data.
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
            // The template folder is stored on TrackGeneratorTemplates. Track and TrackGenerator
            // share this object, which is why Tracks later finds the generator with GetComponent.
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
            go.AddComponent<Animator>().runtimeAnimatorController = RunnerController();
            GameObject renderable = Child(go, "Renderable");
            GameObject skeleton = Child(renderable, "Skeleton");
            Set(go.AddComponent<CharacterAnimationEvents>(), "m_skeletonObject", skeleton);
            // Head and Hand are added under Skeleton in that order, so GetChild(0) and GetChild(1)
            // below return head and hand. Adding another child before them would shift both.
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
            // GetComponent finds the BoxCollider added on the line before, so the detector and the
            // collider are on the same object.
            Set(nearMiss.AddComponent<NearMissController>(), "m_collider", nearMiss.GetComponent<BoxCollider>());
            Set(character, "m_nearMissDetector", nearMiss.GetComponent<NearMissController>());
            // The jump detector sits one unit below the runner's origin.
            GameObject jumpDetector = At(go, "Jump detector", new Vector3(0f, -1f, 0f));
            jumpDetector.AddComponent<BoxCollider>().isTrigger = true;
            Set(character, "m_jumpDetector", jumpDetector.AddComponent<JumpDetectionController>());
            // The animation and movement controllers are plain objects, not components. The
            // animator list holds the Animator on the runner's root.
            AnimationController animation = new AnimationController();
            Set(animation, "m_animator", new List<Animator> { go.GetComponent<Animator>() });
            Set(character, "m_animationController", animation);
            Set(character, "m_MainTrackMovementController", new MainTrackMovementController());
            // The runner in the middle is loaded full, the two beside it as side runners.
            string path = "Characters/" + CharacterDefines.GetProductName(type) + "/" + CharacterDefines.GetSceneName(type);
            // Both paths point at the same prefab, so the full runner and the side runner load the
            // same object.
            EngineHost.RegisterResource(path, go);
            EngineHost.RegisterResource(path + "_SideRunner", go);
            return go;
        }

        public static CharacterDefaultParameters BuildParameters(GameObject parent)
        {
            CharacterDefaultParameters defaults = Child(parent, "Character parameters").AddComponent<CharacterDefaultParameters>();
            MainTrackMovementControllerParameters movement = new MainTrackMovementControllerParameters();
            // Lane changes, both on track and on rails, ramp from 0 to 1 over 0.25.
            movement.m_laneChangeRatio = Line(0.25f, 0f, 1f);
            movement.m_laneChangeRatioRails = Line(0.25f, 0f, 1f);
            // The jumping height is built from keys rather than Line: it rises from 0 to 1 at 0.3
            // and returns to 0 at 0.6.
            movement.m_jumpingHeight = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f), new Keyframe(0.6f, 0f));
            movement.m_slamSpeed = Line(0.3f, 20f, 20f);
            movement.m_rollingSpeedMultiplier = Line(0.6f, 1f, 1f);
            movement.m_dashpaddingSpeedMultiplier = Line(1f, 2f, 1f);
            movement.m_postEventAcceleration = Line(0.5f, 0f, 1f);
            movement.m_jumpGradientMultiplier = Line(1f, 1f, 1f);
            // Death rebound runs from +4 to −4 over 0.5, and death trip runs from +2 to −4 over
            // the same time.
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
            // The collidables object carries a trigger capsule and a trigger sphere and starts
            // inactive; the whole object is handed to the defaults.
            collidables.AddComponent<CapsuleCollider>().isTrigger = true;
            collidables.AddComponent<SphereCollider>().isTrigger = true;
            collidables.SetActive(false);
            defaults.m_characterCollidables = collidables;
            return defaults;
        }

        /// <summary>The track: zone data and templates as Resources holds them, the pools, generators and tracks manager.</summary>
        static void BuildTracks()
        {
            // There are five speed levels. The first four last 4 seconds each and step 16→17,
            // 17→18, 18→19 and 19→20. The last runs from 20 to 26 over 120 seconds.
            Tracks(Object("Tracks"), MainSections(), Speed(4f, 16f, 17f), Speed(4f, 17f, 18f), Speed(4f, 18f, 19f), Speed(4f, 19f, 20f), Speed(120f, 20f, 26f));
        }

        /// <summary>A speed level: from one speed to another over its seconds.</summary>
        public static SpeedDescriptor.SpeedHolder Speed(float seconds, float from, float to)
        {
            // The progress curve is always the 0-to-1 line over 1, whatever seconds is; the
            // level's length is carried by m_Duration.
            return new SpeedDescriptor.SpeedHolder { m_ProgressCurve = Line(1f, 0f, 1f), m_minSpeed = from, m_MaxSpeed = to, m_Duration = seconds };
        }

        /// <summary>
        /// The track under the root: the zones' pieces and obstacles (a hard wall, a mine and a
        /// soft hurdle), the start, tunnel, tunnel exit, rails, beam, junction, tutorial and boss
        /// templates, these sections of the main track, a difficulty level per speed level, the
        /// runners' prefabs, the pools, the generators and the tracks manager, with a junction
        /// every 20 to 30 seconds once the team has more than one runner.
        /// </summary>
        public static TracksManager Tracks(GameObject root, TemplateSection[] mainSections, params SpeedDescriptor.SpeedHolder[] levels)
        {
            // Rail is a Straight piece with the rail flag set, and Beam is a Straight piece with
            // the enerbeam flag set.
            TrackPiece straight = Piece("Straight", TrackPiece.Type.Straight);
            TrackPiece gap = Piece("Gap", TrackPiece.Type.Gap);
            TrackPiece tunnel = Piece("Tunnel", TrackPiece.Type.Tunnel);
            TrackPiece rail = Piece("Rail", TrackPiece.Type.Straight, true);
            TrackPiece beamPiece = Piece("Beam", TrackPiece.Type.Straight, false, true);
            // The obstacles are common to all zones: a zone's own are unloaded with it.
            RegisterZoneData("Common", new[] { straight, gap, tunnel, rail, beamPiece },
                Obstacle("Wall", TrackObstacle.Type.Block, ObstacleCollision.Density.Hard),
                Obstacle("Mine", TrackObstacle.Type.Mine, ObstacleCollision.Density.Soft),
                Obstacle("Hurdle", TrackObstacle.Type.Low, ObstacleCollision.Density.Soft));
            // Each normal zone gets data with no pieces and no obstacles, so every zone path
            // resolves while the pieces and obstacles live under Common. Each call still makes its
            // own skybox, lighting and scenic prefabs.
            foreach (string zone in TrackResourcesManager.s_normalZones)
            {
                RegisterZoneData(zone, new TrackPiece[0]);
            }

            // The start and tunnel sections are kept and given to the manager directly. Rails,
            // beam and the main sections are only registered under Track/ paths, and each path's
            // next folder matches a track's template folder: Main/, Rails/ or Enerbeam/.
            TemplateSection start = Section("Start", 1f, 10f, Segments("Start", 2));
            TemplateSection tunnelSection = Section("Tunnel", 1f, 10f, Segments("Tunnel", 2, TrackSegment.Type.Tunnel, TrackPiece.Type.Tunnel));
            EngineHost.RegisterResource("Track/Rails/Rails", Section("Rails", 1f, 10f, Segments("Rails", 3, TrackSegment.Type.Rail, TrackPiece.Type.Straight, true)));
            EngineHost.RegisterResource("Track/Enerbeam/Beam", Section("Beam", 1f, 10f, Segments("Beam", 6, TrackSegment.Type.Energy, TrackPiece.Type.Straight, false, true)));
            foreach (TemplateSection section in mainSections)
            {
                EngineHost.RegisterResource("Track/Main/" + section.name, section);
            }
            // Junction and Boss build their own templates. Only the junction section is kept, for
            // m_junctionFTUESection.
            TemplateSection junction = Junction();
            Boss();

            // A runner prefab is made for every character type except None.
            foreach (CharacterDefines.Type type in Enum.GetValues(typeof(CharacterDefines.Type)))
            {
                if (type != CharacterDefines.Type.None)
                {
                    CharacterPrefab(type);
                }
            }

            // Lighting and the bend start before the track resources load the first zone.
            GameObject lighting = Child(root, "Lighting");
            Set(lighting.AddComponent<LightingManager>(), "m_tunnelLight", EngineHost.CreatePrefab("Tunnel light").AddComponent<ZoneLighting>());
            GameObject bend = Child(root, "Bend");
            bend.AddComponent<Animation>();
            // The bend's default animation lives on a separate Bends prefab holding one empty clip
            // named Bend_X.
            Animation bends = EngineHost.CreatePrefab("Bends").AddComponent<Animation>();
            bends.AddClip(new AnimationClip { name = "Bend_X" }, "Bend_X");
            Set(bend.AddComponent<GlobalBendShader>(), "m_defaultAnim", bends);
            // The pools start before the resources manager fills them, as the game's script order has it.
            nwPrefabPool trackPools = Child(root, "Track pools").AddComponent<nwPrefabPool>();
            GameObject pooledSegment = EngineHost.CreatePrefab("PooledSegment");
            pooledSegment.AddComponent<TrackSegment>();
            GameObject pooledSection = EngineHost.CreatePrefab("PooledSection");
            pooledSection.AddComponent<TrackSection>();
            // The two track pools take their names from TrackResourcesManager's constants, so the
            // names stay the same ones that class defines.
            Set(trackPools, "m_poolProperties", new List<nwPrefabPool.PoolProperties> { Pool(TrackResourcesManager.PooledSegmentPoolName, pooledSegment), Pool(TrackResourcesManager.PooledSectionPoolName, pooledSection) });
            nwPrefabPool objectPools = Child(root, "Object pools").AddComponent<nwPrefabPool>();
            // There is one pool per kind of track object. Only SlowdownCheckpoint is widened
            // across all three lanes.
            List<nwPrefabPool.PoolProperties> objectPoolList = new List<nwPrefabPool.PoolProperties>
            {
                Pool("Ring Streak", PooledObject<RingStreak>("Ring Streak")),
                Pool("Reference", PooledObject<Reference>("Reference")),
                Pool("Dashpad", PooledObject<Dashpad>("Dashpad")),
                Pool("Spring", PooledObject<Spring>("Spring")),
                Pool("SlowdownCheckpoint", Across(PooledObject<SlowdownCheckpoint>("SlowdownCheckpoint"))),
                Pool("RewindCheckpoint", PooledObject<RewindCheckpoint>("RewindCheckpoint")),
                Pool("OverlayTrigger", PooledObject<OverlayTrigger>("OverlayTrigger")),
                Pool("BossMine", PooledObject<BossMine>("BossMine")),
            };
            foreach (PowerUp.Type type in Enum.GetValues(typeof(PowerUp.Type)))
            {
                // One pool is added per PowerUp.Type value, named "PowerUp" plus the value's name,
                // and likewise below with "Enemy" plus each Enemy.Kind.
                objectPoolList.Add(Pool("PowerUp" + type, PooledObject<PowerUp>("PowerUp" + type)));
            }
            // An enemy of each kind wakes with its pool, which starts the enemies' list.
            foreach (Enemy.Kind kind in Enum.GetValues(typeof(Enemy.Kind)))
            {
                objectPoolList.Add(Pool("Enemy" + kind, EnemyPrefab("Enemy" + kind, kind)));
            }
            Set(objectPools, "m_poolProperties", objectPoolList);

            GameObject resources = Child(root, "Track resources");
            TrackResourcesManager trackResources = resources.AddComponent<TrackResourcesManager>();
            // The resources manager receives both pool objects and the SpeedDescriptor on its own
            // object, which holds the levels in the order given.
            Set(trackResources, "m_trackPools", trackPools);
            Set(trackResources, "m_objectPools", objectPools);
            SpeedDescriptor speed = resources.AddComponent<SpeedDescriptor>();
            Set(speed, "m_speeds", levels);
            Set(trackResources, "m_speedDescriptor", speed);

            ScenicGenerator scenicGenerator = Child(root, "Scenics").AddComponent<ScenicGenerator>();
            Track main = BuildTrack(root, Track.Type.Main, "Main/");
            Track rails = BuildTrack(root, Track.Type.Rails, "Rails/");
            Track beam = BuildTrack(root, Track.Type.Enerbeam, "Enerbeam/");
            TracksManager tracksManager = root.AddComponent<TracksManager>();
            // m_tracks, m_trackGenerators and m_numSegmentsVisible are parallel arrays in main,
            // rails, beam order, so the main track keeps 5 segments visible and the other two keep
            // 3.
            Set(tracksManager, "m_tracks", new[] { main, rails, beam });
            Set(tracksManager, "m_trackGenerators", new[] { main.GetComponent<TrackGenerator>(), rails.GetComponent<TrackGenerator>(), beam.GetComponent<TrackGenerator>() });
            Set(tracksManager, "m_numSegmentsVisible", new[] { 5, 3, 3 });
            Set(tracksManager, "m_startSection", start);
            Set(tracksManager, "m_tunnelSection", tunnelSection);
            Set(tracksManager, "m_FTUESection", TutorialSection());
            Set(tracksManager, "m_junctionFTUESection", junction);
            Set(tracksManager, "m_KnucklesTutorial", AbilityTutorialSection("Knuckles tutorial"));
            Set(tracksManager, "m_shadowTutorial", AbilityTutorialSection("Shadow tutorial"));
            Set(tracksManager, "m_bossTutorial", AbilityTutorialSection("Boss tutorial"));
            Set(tracksManager, "m_scenicGenerator", scenicGenerator);
            Set(tracksManager, "m_segmentRatioToDespawnPrevious", 0.5f);
            // The field names must match as spelled, including "Juntcions". Junctions come every
            // 20 to 30 seconds. Ground rails use 1000 for both bounds, which fixes that time at
            // 1000 seconds.
            Set(tracksManager, "m_minTimeBeforeJuntcions", 20f);
            Set(tracksManager, "m_maxTimeBeforeJuntcions", 30f);
            Set(tracksManager, "m_minTimeBeforeGroundRails", 1000f);
            Set(tracksManager, "m_maxTimeBeforeGroundRails", 1000f);
            return tracksManager;
        }

        /// <summary>The run's managers: the flow, team, cameras, scoring, combo, dash, abilities and revives.</summary>
        static void BuildGame()
        {
            Game(Object("Game"));
            // RunReport is created once the game objects exist, and the instance is not kept.
            new RunReport();
        }

        /// <summary>The run's managers under the root.</summary>
        public static void Game(GameObject root)
        {
            // These six components are added by type name, in list order, before the parameters
            // and the other managers.
            foreach (string component in new[] { "GameFlow", "PauseSystem", "SimpleGestureMonitor", "TimeDelta", "BossLoader", "PowerUpManager" })
            {
                root.AddComponent(TypeOf(component));
            }
            BuildParameters(root);
            Set(root.AddComponent<RingExplosion>(), "m_ringParticles", Child(root, "Ring explosion").AddComponent<ParticleSystem>());
            // There is one bonus revive setup: a single character gets 1 extra revive, along with
            // its ability string id.
            Set(root.AddComponent<BonusReviveController>(), "m_characterSetups", new[] { new BonusReviveController.BonusReviveCharacterSetup { m_character = CharacterDefines.Type.Sticks, m_bonusRevives = 1, m_abilityNameStringID = "SIGNATURE_ABILITY_STICKS" } });

            GameObject camera = Child(root, "Camera");
            // The controller and Camera share the Camera object. The state machine has one state,
            // Following, whose proxy is on the follow camera.
            Set(camera.AddComponent<CameraController>(), "m_mainCamera", camera.AddComponent<Camera>());
            CameraStateMachine cameras = Child(root, "Camera states").AddComponent<CameraStateMachine>();
            GameObject follow = Child(root, "Follow camera");
            follow.AddComponent<CameraFollow>();
            Set(cameras, "m_stateCameras", new[] { new CameraStateMachine.StateCamera { m_state = CameraStates.Following, m_proxies = new[] { follow.AddComponent<CameraProxy>() } } });

            GameObject ringAudio = Child(root, "Ring audio");
            // Ring audio has its own AudioSource pool, built from a plain prefab. It uses the same
            // pool name as CommonAudio's bundle pool, but the two pools sit on different objects.
            GameObject audioSource = EngineHost.CreatePrefab("AudioSource");
            audioSource.AddComponent<AudioSource>();
            Set(ringAudio.AddComponent<nwPrefabPool>(), "m_poolProperties", new List<nwPrefabPool.PoolProperties> { Pool("AudioSource", audioSource) });
            ringAudio.AddComponent<SonicDash.Rings.Audio>();

            GameObject team = Child(root, "Team");
            // Team receives a camera dummy child, and the CharacterLoader sits on the same Team
            // object.
            Set(team.AddComponent<Team>(), "m_cameraDummy", Child(team, "Camera dummy").transform);
            team.AddComponent<CharacterLoader>();

            GameObject gameplay = Child(root, "Gameplay");
            // Every ScoreCriteria value gets a base score of 10, except DistanceCovered at 1, so
            // distance scores a tenth of each other criterion.
            float[] scoreValues = new float[Enum.GetValues(typeof(Scoring.ScoreCriteria)).Length];
            for (int i = 0; i < scoreValues.Length; i++)
            {
                scoreValues[i] = 10f;
            }
            scoreValues[(int)Scoring.ScoreCriteria.DistanceCovered] = 1f;
            Set(gameplay.AddComponent<Scoring>(), "m_baseScoreValues", scoreValues);
            bool[] comboCriteria = new bool[Enum.GetValues(typeof(Scoring.ScoreCriteria)).Length];
            // Only orbs collected and enemies destroyed count toward the combo; every other entry
            // stays false.
            comboCriteria[(int)Scoring.ScoreCriteria.OrbsCollected] = true;
            comboCriteria[(int)Scoring.ScoreCriteria.EnemiesDestroyed] = true;
            Set(gameplay.AddComponent<Combo>(), "m_isComboCriteria", comboCriteria);
            gameplay.AddComponent<Dashing>();
            // The multiplier gets four default-valued description identifiers.
            Set(gameplay.AddComponent<StageScoreMultiplier>(), "m_possibleCriteriasDescriptions", new Lorsalio.Localisation.LanguageStringIdentifier[4]);
            // Abilities adds the ability setup under the Gameplay object.
            Abilities(gameplay);
        }
    }
}
