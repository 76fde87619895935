/*
 * Builds and tears down one pooled stretch of track with up to three lane pieces, plus the
 * obstacles and objects placed on it. SetSegmentLike copies a template segment in stages. It picks
 * a pooled piece prefab for each lane and spawns it, then derives the lane end points, then spawns
 * obstacles, and finally hands each template object to a visitor whose handlers clone it and
 * finish it in OnSpawnFinish. Pieces and obstacles are chosen by filtering the track resource
 * prefabs by type and lane, then narrowing them by flags derived from the template piece's level
 * and slope, falling back to the broader list when nothing matches exactly. The candidate lists
 * are static and shared by all segments, so each fill-and-pick pair must run back to back. Despawn
 * returns pieces, placeables and the segment itself to their pools.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Objects;
using SonicDash.SpriteBehaviour;
using SonicDash.Sprites;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Templates;
using SonicDash.Utils;
using PowerupType = SonicDash.Objects.PowerUp.Type;

namespace SonicDash.Track
{
  public class TrackSegment : MonoBehaviour
  {
    /// <summary>
    /// Set from the template in SetSegmentLike. IsFork tests the four Fork values, Energy changes
    /// how objects are hung in OnSpawnFinish, and VariableGap makes GenerateEndPoints create end
    /// points for lanes with no piece.
    /// </summary>
    public enum Type { Normal, TurnLeft, TurnRight, ForkLeft, ForkRight, ForkSplit, Fork3, Tunnel, Rail, Energy, VariableGap }


    /// <summary>
    /// Sizes every per-lane array; loops cast each index 0 to 2 to TrackPiece.Lane, and GetPiece
    /// casts a lane back to an index.
    /// </summary>
    public const int LanesPerSegment = 3;
    private const int MaxValidPieces = 5; // enough to hold all piece types in one lane without additional allocations
    private const int MaxValidObstacles = 10; // enough to hold all obstacle types in one lane without additional allocations

    /// <summary>
    /// Serialized for the inspector, but SetSegmentLike overwrites it with the template's type
    /// before end points are generated.
    /// </summary>
    [SerializeField] private Type m_type;
    [SerializeField] private bool m_suppressScoring;

    /// <summary>
    /// Created in Awake, so SetSegmentLike must not run before Awake. It carries the template being
    /// copied so the spawn handlers can read it.
    /// </summary>
    private SpawnVisitor m_spawnVisitor;
    
    /// <summary>
    /// One slot per lane. A null slot means that lane has no piece, and GenerateEndPoints,
    /// FindNearestPiece and Despawn all skip it.
    /// </summary>
    private TrackPiece[] m_pieces = new TrackPiece[LanesPerSegment];
    /// <summary>
    /// End position and orientation for each lane, filled by GenerateEndPoints. A lane with no
    /// piece keeps its old values unless the segment is a VariableGap.
    /// </summary>
    private LightweightTransform[] m_endPoints = new LightweightTransform[LanesPerSegment];
    /// <summary>
    /// Every obstacle and object spawned here is recorded in these lists. Despawn empties them into
    /// the pools, and TransferPlaceable moves entries between segments.
    /// </summary>
    private List<TrackObstacle> m_obstacles = new List<TrackObstacle>();
    private List<TrackObject> m_objects = new List<TrackObject>();

    /// <summary>
    /// SetSegmentLike replaces this with the template's own array, so afterwards it is the same
    /// array object, not a copy.
    /// </summary>
    private bool[] m_goingToTunnel = new bool[LanesPerSegment];
    
    #region Properties

    public Type SegmentType { get { return m_type; } }

    public int SegmentNumber { get; set; }

    public TrackSection Section { get; set; }

    public bool SuppressScoring { get { return m_suppressScoring; } }

    public TrackPiece[] Pieces { get { return m_pieces; } }

    public LightweightTransform[] EndPoints { get { return m_endPoints; } }

    public List<TrackObstacle> TrackObstacles { get { return m_obstacles; } }

    public List<TrackObject> TrackObjects { get { return m_objects; } }
    
    public bool[] GoingToTunnel { get { return m_goingToTunnel; } }

    #endregion

    /// <summary>
    /// Returns the first arcing spring among this segment's objects whose target is the given track
    /// type, or null when there is none; springs of other types are ignored.
    /// </summary>
    public Spring GetSpringGoingOtherTrackInSegment(Track.Type otherTrackType)
    {
      for (int i = 0; i < TrackObjects.Count; i++)
      {
        Spring s = TrackObjects[i].GetComponent<Spring>();

        if (s != null && s.SpringType == Spring.Type.Arcing && s.TargetLevel == otherTrackType)
        {
          return s;
        }
      }
      
      return null;
    }
    
    /// <summary>
    /// Scans the objects for the first power-up of the given type and returns null if none is
    /// found. Despawn calls this once for each power-up type it handles.
    /// </summary>
    public PowerUp FindPowerupInSegment(PowerupType powerupType)
    {
      for (int i = 0; i < TrackObjects.Count; i++)
      {
        PowerUp p = TrackObjects[i].GetComponent<PowerUp>();

        if (p != null && p.PowerUpType == powerupType)
        {
          return p;
        }
      }

      return null;
    }
    
    /// <summary>
    /// Finds correct owner of the placeable and transfer placeable depending
    /// on its type in inspector.
    /// </summary>
    /// <param name="fromSegment">From segment.</param>
    /// <param name="toSegment">To segment.</param>
    /// <param name="placeable">Placeable.</param>
    public static void TransferPlaceable(TrackSegment fromSegment, TrackSegment toSegment, TrackPlaceable placeable)
    {
      // The placeable is checked against both lists independently and moved only from a list that
      // actually holds it. A placeable owned by neither list is still reparented below.
      TrackObject trackObject = placeable as TrackObject;

      if (trackObject != null)
      {
        if (fromSegment.TrackObjects.Remove(trackObject) == true)
        {
          toSegment.TrackObjects.Add(trackObject);
        }
      }
      
      TrackObstacle obstacle = placeable as TrackObstacle;

      if (obstacle != null)
      {
        if (fromSegment.TrackObstacles.Remove(obstacle) == true)
        {
          toSegment.TrackObstacles.Add(obstacle);
        }
      }
      
      // need to manually reset parent because we didn't destroy the track
      placeable.transform.parent = toSegment.transform;
    }
    
    /// <summary>
    /// Spawns one extra obstacle at a given local position after the segment is built. Candidates
    /// are matched by type, placement and lane, then narrowed using the template piece's level and
    /// slope. The obstacle gets an identity rotation, and unlike obstacles copied in
    /// SetSegmentLike, no movability or lane settings are copied onto it.
    /// </summary>
    public void AddObstacleByParametersOnRuntime(TrackObstacle.Type type,
                                  TrackObstacle.Placement placement,
                                  TrackPiece.Lane lane,
                                  Vector3 localPos,
                                  TrackPiece templatePiece)
    {
      // Must come right before SelectObstacleFromValid, because it resets the shared static
      // candidate lists that the selection reads.
      GenerateListOfValidObstacles(type, placement, lane);
      
      TrackObstacle original = SelectObstacleFromValid(type, templatePiece);
      TrackObstacle obstacle = TrackObstacle.SpawnAndPlaceObstacleLike(original, this.gameObject, localPos, Quaternion.identity);
      
      m_obstacles.Add(obstacle);
    }

    public bool IsFork()
    {
      if (m_type == Type.ForkLeft ||
          m_type == Type.ForkRight ||
          m_type == Type.ForkSplit ||
          m_type == Type.Fork3)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Hides every obstacle and object but keeps them in the lists, so a later Despawn still
    /// returns them to the pools.
    /// </summary>
    public void DeactivatePlaceables()
    {
      for (int i = 0; i < m_obstacles.Count; i++)
      {
        m_obstacles[i].gameObject.SetActive(false);
      }
      for (int i = 0; i < m_objects.Count; i++)
      {
        m_objects[i].gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Deactivates placeables whose world position, projected on this segment's forward axis, lies
    /// strictly inside the range. They stay in the lists and are not despawned.
    /// </summary>
    public void RemovePlaceables(float placeablesRestrictionsStart, float placeablesRestrictionsEnd)
    {
      for (int i = 0; i < m_obstacles.Count; i++)
      {
        GameObject placeableGo = m_obstacles[i].gameObject;
        
        // The dot product measures along forward from the world origin, not from the segment.
        // Example: with forward (0,0,1), a placeable at z 50 and a range of 40 to 60 gives 50, so
        // it is hidden. At z 40 it stays active, because both bounds are exclusive.
        float placeableDistance = Vector3.Dot(transform.forward, placeableGo.transform.position);

        if (placeableDistance > placeablesRestrictionsStart && placeableDistance < placeablesRestrictionsEnd)
        {
          placeableGo.SetActive(false);
        }
      }
      for (int i = 0; i < m_objects.Count; i++)
      {
        GameObject placeableGo = m_objects[i].gameObject;
        
        float placeableDistance = Vector3.Dot(transform.forward, placeableGo.transform.position);

        if (placeableDistance > placeablesRestrictionsStart && placeableDistance < placeablesRestrictionsEnd)
        {
          placeableGo.SetActive(false);
        }
      }
    }
    
    /// <summary>
    /// Coroutine that rebuilds this pooled segment as a copy of the template. With blocking false
    /// it waits one fixed update after each piece, obstacle and object, spreading the work over
    /// frames. With blocking true it never yields, so the whole build finishes on the first step of
    /// the iterator.
    /// </summary>
    public IEnumerator SetSegmentLike(TemplateSegment template, bool restrictGaps, bool blocking)
    {
      for (int i = 0; i < LanesPerSegment; i++)
      {
        // A null template piece leaves this lane's slot null, which GenerateEndPoints and Despawn
        // then skip.
        if (template.Pieces[i] == null)
          continue;

        // Picks a pooled prefab that matches the template piece rather than cloning the template
        // itself. The template's own placement, lane and level are then copied onto the spawned
        // piece.
        TrackPiece piece = SelectPieceFromValid(template.Pieces[i], (TrackPiece.Lane)i, restrictGaps);
        m_pieces[i] = TrackPiece.SpawnPieceLike(piece);

        m_pieces[i].transform.parent = transform;
        m_pieces[i].transform.localPosition = template.Pieces[i].transform.localPosition;
        m_pieces[i].transform.localRotation = template.Pieces[i].transform.localRotation;
        m_pieces[i].PieceLane = (TrackPiece.Lane)i;
        m_pieces[i].Level = template.Pieces[i].Level;

        // Done after the transform, lane and level are set, so the recalculation sees the piece's
        // final placement.
        m_pieces[i].Spline.RecalulatePositions();

        if (blocking == false)
          yield return new WaitForFixedUpdate();
      }

      // The type must be set before GenerateEndPoints, which checks for VariableGap when a lane
      // has no piece.
      m_type = template.m_type;
      GenerateEndPoints();

      for (int i = 0; i < template.Obstacles.Count; i++)
      {
        TrackObstacle obstacleOriginal = template.Obstacles[i].GetComponent<TrackObstacle>();

        // Fills the shared candidate list from this template obstacle's type, placement and lane.
        // SelectObstacleFromValid then narrows it using the piece in the obstacle's lane.
        GenerateListOfValidObstacles(obstacleOriginal);

        // The template piece is found by casting the obstacle's lane to an index, so a template
        // obstacle needs a piece in its lane for the level checks to read.
        TrackObstacle original = SelectObstacleFromValid(obstacleOriginal.m_type, template.Pieces[(int)obstacleOriginal.m_lane]);
        TrackObstacle obstacle = TrackObstacle.SpawnAndPlaceObstacleLike(original, this.gameObject, obstacleOriginal.transform.localPosition, obstacleOriginal.transform.localRotation);
        
        m_obstacles.Add(obstacle);

        // Movement and lane settings come from the template instance, not from the chosen prefab.
        obstacle.CopyMovability(template.Obstacles[i].GetComponent<TrackMovable>());
        obstacle.SetLaneLike(obstacleOriginal);

        if (blocking == false)
          yield return new WaitForFixedUpdate();
      }

      for (int i = 0; i < template.Objects.Count; i++)
      {
        // A null template entry is skipped without waiting a fixed update.
        if (template.Objects[i] == null)
          continue;

        // Set on every pass so the handlers reached through Accept see the template being copied;
        // OnSpawnFinish reads its type.
        m_spawnVisitor.TemplateSegment = template;

        // An entry without a Visitable component spawns nothing, but when not blocking the loop
        // still waits a fixed update.
        Visitable element = template.Objects[i].GetComponent(typeof(Visitable)) as Visitable;
        if (element != null)
        {
          element.Accept(m_spawnVisitor);
        }

        if (blocking == false)
          yield return new WaitForFixedUpdate();
      }

      m_goingToTunnel = template.GoingToTunnels;
      // Scoring suppression also comes from the template, replacing the serialized value.
      m_suppressScoring = template.m_suppressScoring;
    }
    
    /// <summary>
    /// Spawns the template's obstacles the same way as SetSegmentLike, always waiting one fixed
    /// update after each one.
    /// </summary>
    private IEnumerator SetObstacles(TemplateSegment template)
    {
      for (int i = 0; i < template.Obstacles.Count; i++)
      {
        TrackObstacle obstacleOriginal = template.Obstacles[i].GetComponent<TrackObstacle>();

        GenerateListOfValidObstacles(obstacleOriginal);

        TrackObstacle original = SelectObstacleFromValid(obstacleOriginal.m_type, template.Pieces[(int)obstacleOriginal.m_lane]);
        TrackObstacle obstacle = TrackObstacle.SpawnAndPlaceObstacleLike(original, this.gameObject, obstacleOriginal.transform.localPosition, obstacleOriginal.transform.localRotation);

        m_obstacles.Add(obstacle);

        obstacle.CopyMovability(template.Obstacles[i].GetComponent<TrackMovable>());
        obstacle.SetLaneLike(obstacleOriginal);

        yield return new WaitForFixedUpdate();
      }
    }

    /// <summary>
    /// An arcing spring that targets the rail track is dropped without spawning when the tracks
    /// manager reports that no rail can spawn. Every other spring is cloned from the pool.
    /// </summary>
    private void SpawnSpring(Visitable element, Visitor visitor)
    {
      Spring script = (Spring) element;
      if (script.SpringType == Spring.Type.Arcing && script.TargetLevel == Track.Type.Rails && !TracksManager.Instance.CanSpawnRail())
      {
        return;
      }
      
      // Like Reference and RingStreak, the spring spawn receives this segment's Section as well as
      // the parent transform.
      Spring newObjectScript = Spring.Spawn(script, TrackResourcesManager.ObjectPools, transform, Section);
      OnSpawnFinish(newObjectScript, script, (visitor as SpawnVisitor).TemplateSegment);
    }
    
    private void SpawnReference(Visitable element, Visitor visitor)
    {
      Reference newObjectScript = Reference.Spawn((Reference)element, TrackResourcesManager.ObjectPools, transform, Section);
      OnSpawnFinish(newObjectScript, (Reference)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnRingStreak(Visitable element, Visitor visitor)
    {
      RingStreak newObjectScript = RingStreak.Spawn((RingStreak)element, TrackResourcesManager.ObjectPools, transform, Section);
      OnSpawnFinish(newObjectScript, (RingStreak)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnDashpad(Visitable element, Visitor visitor)
    {
      Dashpad newObjectScript = Dashpad.Spawn((Dashpad)element, TrackResourcesManager.ObjectPools, transform);
      OnSpawnFinish(newObjectScript, (Dashpad)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnHoop(Visitable element, Visitor visitor)
    {
      Hoop newObjectScript = Hoop.Spawn((Hoop)element, TrackResourcesManager.ObjectPools, transform);
      OnSpawnFinish(newObjectScript, (Hoop)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnOverlayTrigger(Visitable element, Visitor visitor)
    {
      OverlayTrigger newObjectScript = OverlayTrigger.Spawn((OverlayTrigger)element, TrackResourcesManager.ObjectPools, transform);
      OnSpawnFinish(newObjectScript, (OverlayTrigger)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnRewindCheckpoint(Visitable element, Visitor visitor)
    {
      RewindCheckpoint newObjectScript = RewindCheckpoint.Spawn((RewindCheckpoint)element, TrackResourcesManager.ObjectPools, transform);
      OnSpawnFinish(newObjectScript, (RewindCheckpoint)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnSlowdownCheckpoint(Visitable element, Visitor visitor)
    {
      SlowdownCheckpoint newObjectScript = SlowdownCheckpoint.Spawn((SlowdownCheckpoint)element, TrackResourcesManager.ObjectPools, transform);
      OnSpawnFinish(newObjectScript, (SlowdownCheckpoint)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnPowerup(Visitable element, Visitor visitor)
    {
      // The power-up material overlay is enabled only when the parent Track is the Main track.
      bool shouldSpawnPowerUpMaterialOverlay = GetComponentInParent<Track>().TrackType == SonicDash.Track.Track.Type.Main;
      
      PowerUp newObjectScript = PowerUp.Spawn((PowerUp)element, TrackResourcesManager.ObjectPools, transform, shouldSpawnPowerUpMaterialOverlay);
      OnSpawnFinish(newObjectScript, (PowerUp)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnEnemy(Visitable element, Visitor visitor)
    {
      Enemy newObjectScript = Enemy.Spawn((Enemy)element, TrackResourcesManager.ObjectPools, transform);
      OnSpawnFinish(newObjectScript, (Enemy)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnSplitter(Visitable element, Visitor visitor)
    {
      Splitter newObjectScript = Splitter.Spawn((Splitter)element, TrackResourcesManager.ObjectPools, transform);
      OnSpawnFinish(newObjectScript, (Splitter)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    private void SpawnBossMine(Visitable element, Visitor visitor)
    {
      BossMine newObjectScript = BossMine.Spawn((BossMine)element, TrackResourcesManager.ObjectPools, transform);
      OnSpawnFinish(newObjectScript, (BossMine)element, (visitor as SpawnVisitor).TemplateSegment);
    }

    /// <summary>
    /// Shared finishing step for every spawn handler. A null new component, or one without a
    /// TrackObject, is left unrecorded. Otherwise the object is recorded, parented to this segment,
    /// and given the template object's local position, enerbeam angle, rotation, movability and
    /// lane.
    /// </summary>
    private void OnSpawnFinish(MonoBehaviour newComponent, MonoBehaviour originalComponent, TemplateSegment template)
    {
      if (newComponent != null)
      {
        TrackObject newObject = newComponent.GetComponent<TrackObject>();
        TrackObject originalObject = originalComponent.GetComponent<TrackObject>();

        if (newObject != null)
        {
          // The template's enerbeam angle is copied first so the Energy branch below can clamp it.
          newObject.m_enerbeamAngle = originalObject.m_enerbeamAngle;
          m_objects.Add(newObject);

          newObject.transform.parent = transform;
          newObject.transform.localPosition = originalObject.transform.localPosition;

          // Only in Energy segments: the angle is clamped to the current character's symmetric
          // limit, and the object is hung at the character's hanging distance plus 0.75. When no
          // character is set, the default parameters' distance is used instead. Example: with a
          // limit of 30, an angle of 45 becomes 30 and -50 becomes -30, and a hanging distance of
          // 2 becomes 2.75.
          if (template.m_type == TrackSegment.Type.Energy)
          {
            if (Team.Instance != null && Team.Instance.CurrentCharacter != null)
            {
              newObject.m_enerbeamAngle = Mathf.Clamp(newObject.m_enerbeamAngle, -Team.Instance.CurrentCharacter.EnerbeamMaxAngle, Team.Instance.CurrentCharacter.EnerbeamMaxAngle);
            }
            
            float hangingHeight = (Team.Instance.CurrentCharacter != null)?
                          Team.Instance.CurrentCharacter.EnerbeamHangingDistance : CharacterDefaultParameters.Instance.m_enerbeamControllerParameters.m_enerbeamHangingDistance;

            hangingHeight += 0.75f;

            newObject.UpdateHangPosition(hangingHeight);
          }

          newObject.transform.localRotation = originalObject.transform.localRotation;

          newObject.CopyMovability(originalObject.GetComponent<TrackMovable>());
          newObject.SetLaneLike(originalObject.GetComponent<TrackPlaceable>());
        }
      }
    }

    /// <summary>
    /// Spawns the template's objects through the visitor, waiting one fixed update per entry; null
    /// entries are skipped without a wait.
    /// </summary>
    private IEnumerator SetObjects(TemplateSegment template)
    {
      for (int i = 0; i < template.Objects.Count; i++)
      {
        if (template.Objects[i] == null)
          continue;

        m_spawnVisitor.TemplateSegment = template;

        Visitable element = template.Objects[i].GetComponent(typeof(Visitable)) as Visitable;
        if (element != null)
        {
          element.Accept(m_spawnVisitor);
        }

        yield return new WaitForFixedUpdate();
      }
    }

    /// <summary>
    /// Visitor that also carries the template being copied. The spawn handlers receive only the
    /// element and the visitor, so they cast the visitor back to read the template.
    /// </summary>
    private class SpawnVisitor : Visitor
    {
      public SpawnVisitor()
      {
      }

      public TemplateSegment TemplateSegment
      {
        get;
        set;
      }
    }

    /// <summary>
    /// Fills the per-lane end points. A lane with a piece gets the end of its recalculated spline.
    /// An empty lane in a VariableGap segment gets a synthetic point ahead of the segment, and an
    /// empty lane in any other segment type is left unchanged.
    /// </summary>
    public void GenerateEndPoints()
    {
      Vector3 nextGapPoint = new Vector3(0f, 0f, 0f);
      for (int i = 0; i < LanesPerSegment; i++)
      {
        if (m_pieces[i] != null)
        {
          m_pieces[i].Spline.RecalulatePositions();
  
          m_endPoints[i].Location = m_pieces[i].GetEndOfPiece().Location;
          m_endPoints[i].Orientation = m_pieces[i].GetEndOfPiece().Orientation;
        }
        else
        {
          if (m_type == Type.VariableGap)
          {
            // Starts from the segment's world position, then overwrites x with an absolute lane
            // offset: -1.6 for Left or 1.6 for Right. Any other lane keeps the segment's x.
            nextGapPoint = transform.position;
            if (i == (int)TrackPiece.Lane.Left)
            {
              nextGapPoint.x = -1.6f;
            }
            else if (i == (int)TrackPiece.Lane.Right)
            {
              nextGapPoint.x = 1.6f;
            }
            
            Character character = Team.Instance.CurrentCharacter;
            // Needs a current character. Pushes the point forward in world z by run speed times
            // jump time times the gap proportion. Example: a speed of 20, a jump time of 0.5 and a
            // proportion of 0.8 add 8.
            nextGapPoint.z += character.TrackRunner.CurrentSpeed * character.JumpTimeLength * character.VariableGapProportionOfTotalJumpDistance;
  
            m_endPoints[i].Location = nextGapPoint;
            m_endPoints[i].Orientation = Quaternion.identity;
          }
        }
      }
    }

    /// <summary>
    /// Returns everything in order. It first switches off equipped sprite effects tied to any
    /// Enerbeam, Magnet or Shield power-up still in this segment. It then despawns and clears the
    /// lane pieces, then the obstacles and objects, and finally the segment's own GameObject.
    /// </summary>
    public void Despawn()
    {
      // Each power-up type is checked separately. The matching equipped behaviour's effect is
      // turned off only when both the behaviour and its sprite instance are found.
      PowerUp powerup = FindPowerupInSegment(PowerupType.Enerbeam);
      if (powerup != null)
      {
        SpriteInstance spriteInstance;
        EnerbeamChanceBehaviour spriteBehaviour =
          SpriteInventory.Instance.GetEquippedBehaviour<EnerbeamChanceBehaviour>(out spriteInstance);
        if (spriteBehaviour != null && spriteInstance != null)
        {
          spriteInstance.SetEffectActive(false);
        }
      }
      
      powerup = FindPowerupInSegment(PowerupType.Magnet);
      if (powerup != null)
      {
        SpriteInstance spriteInstance;
        RingMagnetChanceBehaviour spriteBehaviour =
          SpriteInventory.Instance.GetEquippedBehaviour<RingMagnetChanceBehaviour>(out spriteInstance);
        if (spriteBehaviour != null && spriteInstance != null)
        {
          spriteInstance.SetEffectActive(false);
        }
      }
      
      powerup = FindPowerupInSegment(PowerupType.Shield);
      if (powerup != null)
      {
        SpriteInstance spriteInstance;
        ShieldChanceBehaviour spriteBehaviour =
          SpriteInventory.Instance.GetEquippedBehaviour<ShieldChanceBehaviour>(out spriteInstance);
        if (spriteBehaviour != null && spriteInstance != null)
        {
          spriteInstance.SetEffectActive(false);
        }
      }
      
      // Slots are nulled so a reused segment starts with empty lanes.
      for (int i = 0; i < LanesPerSegment; i++)
      {
        if (m_pieces[i] != null)
        {
          m_pieces[i].Despawn();
          m_pieces[i] = null;
        }
      }

      TrackPlaceable placeable;
      // Iterating from the end lets each entry be removed before it is despawned without shifting
      // the indices still to visit.
      for (int i = m_obstacles.Count - 1; i >= 0; i--)
      {
        placeable = m_obstacles[i];

        m_obstacles.RemoveAt(i);
        placeable.Despawn();
      }

      for (int i = m_objects.Count - 1; i >= 0; i--)
      {
        placeable = m_objects[i];

        m_objects.RemoveAt(i);
        placeable.Despawn();
      }

      // The segment goes back to the track pool last, after everything it owned.
      TrackResourcesManager.TrackPools.Despawn(gameObject);
    }
    
    /// <summary>
    /// Returns null when the lane has no piece.
    /// </summary>
    public TrackPiece GetPiece(TrackPiece.Lane lane)
    {
      return m_pieces[(int)lane];
    }

    /// <summary>
    /// Returns the piece whose transform origin is closest to the position by squared distance,
    /// which ranks the same as true distance. Null lanes are skipped, the first non-null piece
    /// seeds the search, and ties keep the lower lane. Returns null when every lane is empty.
    /// </summary>
    public TrackPiece FindNearestPiece(Vector3 position)
    {
      TrackPiece nearestPiece = null;
      float nearestDistance = float.MaxValue;

      for (int i = 0; i < m_pieces.Length; i++)
      {
        if (nearestPiece == null)
        {
          nearestPiece = m_pieces[i];
          if (nearestPiece != null)
          {
            nearestDistance = (nearestPiece.transform.position - position).sqrMagnitude;
          }
          continue;
        }

        if (m_pieces[i] == null)
          continue;

        Vector3 vectorToSubstract = m_pieces[i].transform.position;

        Vector3 distanceToTrack = vectorToSubstract - position;
        float distance = distanceToTrack.sqrMagnitude;

        if (distance < nearestDistance)
        {
          nearestPiece = m_pieces[i];
          nearestDistance = distance;
        }
      }

      return nearestPiece;
    }
    
    /// <summary>
    /// Returns the previous piece's slope step plus the previous level minus this piece's level in
    /// the same lane; both segments must have a piece there. Slope steps are -2 for Down and
    /// SteepDown, -1 for the half-down types, 2 for Up and SteepUp, 1 for the half-up types, and 0
    /// otherwise. Example: a previous Up piece at level 0 and this piece at level 1 give 2 + 0 - 1
    /// = 1.
    /// </summary>
    public int DiffLevelWithPrevious(TrackSegment previous, int laneIndex)
    {
      int previousLevel = 0;
      switch(previous.Pieces[laneIndex].PieceType)
      {
        case TrackPiece.Type.Down:
        case TrackPiece.Type.SteepDown:       previousLevel = -2;  break;
        case TrackPiece.Type.HalfDown:
        case TrackPiece.Type.SteepHalfDown:   previousLevel = -1;  break;
        case TrackPiece.Type.Up:
        case TrackPiece.Type.SteepUp:         previousLevel = 2;   break; 
        case TrackPiece.Type.HalfUp:
        case TrackPiece.Type.SteepHalfUp:     previousLevel = 1;   break;
      }

      previousLevel += previous.Pieces[laneIndex].Level - m_pieces[laneIndex].Level;
      
      return previousLevel;
    }


    /// <summary>
    /// Valid pieces and obstacles to use with the track's pooling system
    /// </summary>
    private static List<TrackPiece> s_validPieces = new List<TrackPiece>(MaxValidPieces);
    /// <summary>
    /// Scratch lists shared by all segments. The valid lists hold type and lane matches, and the
    /// final lists hold the subset that also fits the template's level flags. Each selection clears
    /// and refills them, so a result must be used before the next selection.
    /// </summary>
    private static List<TrackPiece> s_finalValidPieces = new List<TrackPiece>(MaxValidPieces);
    private static List<TrackObstacle> s_validObstacles = new List<TrackObstacle>(MaxValidObstacles);
    private static List<TrackObstacle> s_finalValidObstacles = new List<TrackObstacle>(MaxValidObstacles);
    
    
    /// <summary>
    /// Clear the lists from references to track prefabs
    /// </summary>
    public static void RemoveReferenceToTrackPrefabs()
    {
      // Between selections these lists keep prefab references taken from the track resources;
      // clearing all four drops them.
      s_validPieces.Clear();
      s_finalValidPieces.Clear();
      s_validObstacles.Clear();
      s_finalValidObstacles.Clear();
    }

    /// <summary>
    /// Pairs each placeable component type with the handler that spawns its clone. SetSegmentLike
    /// depends on this having run.
    /// </summary>
    private void Awake()
    {
      m_spawnVisitor = new SpawnVisitor();
      m_spawnVisitor.AddVisitor(typeof(Spring), SpawnSpring);
      m_spawnVisitor.AddVisitor(typeof(Reference), SpawnReference);
      m_spawnVisitor.AddVisitor(typeof(RingStreak), SpawnRingStreak);
      m_spawnVisitor.AddVisitor(typeof(Dashpad), SpawnDashpad);
      m_spawnVisitor.AddVisitor(typeof(Hoop), SpawnHoop);
      m_spawnVisitor.AddVisitor(typeof(OverlayTrigger), SpawnOverlayTrigger);
      m_spawnVisitor.AddVisitor(typeof(RewindCheckpoint), SpawnRewindCheckpoint);
      m_spawnVisitor.AddVisitor(typeof(SlowdownCheckpoint), SpawnSlowdownCheckpoint);
      m_spawnVisitor.AddVisitor(typeof(PowerUp), SpawnPowerup);
      m_spawnVisitor.AddVisitor(typeof(Enemy), SpawnEnemy);
      m_spawnVisitor.AddVisitor(typeof(Splitter), SpawnSplitter);
      m_spawnVisitor.AddVisitor(typeof(BossMine), SpawnBossMine);
    }

    /// <summary>
    /// Generate a list of valid pieces from the templatePiece
    /// </summary>
    /// <param name="templatePiece">The template piece.</param>
    /// <param name="lane">Lane to SpawnPiece this piece</param>
    /// <param name="restrictGaps">If set to <c>true</c> restrict gaps.</param>
    private TrackPiece SelectPieceFromValid(TrackPiece templatePiece, TrackPiece.Lane lane, bool restrictGaps)
    {
      s_finalValidPieces.Clear();
      s_validPieces.Clear();

      // Gap template pieces are never spawned as real gaps when restrictGaps is true; they become
      // Straight pieces instead. A non-gap template keeps its own type either way.
      TrackPiece.Type pieceType = (restrictGaps)? TrackPiece.Type.Straight : TrackPiece.Type.Gap;
      TrackPiece.Type altPieceType = (templatePiece.PieceType == TrackPiece.Type.Gap) ? pieceType : templatePiece.PieceType;
      bool isOverGround;
      bool isSecondLevel;
      // Example: a level 0 HalfUp template needs over-ground only and no transition ground. A
      // candidate is preferred only if IsOnlyOverGround is true, IsOnlySecondLvel is false and
      // IsTransitionGround is false.
      IsOverGroundNeeded(templatePiece, out isOverGround, out isSecondLevel);
      bool isTransitionGround = IsTransitionGroundNeeded(templatePiece);

      for (int i = 0; i < TrackResourcesManager.Instance.Pieces.Count; i++)
      {
        TrackPiece piece = TrackResourcesManager.Instance.Pieces[i];

        if (piece.PieceType == altPieceType 
          && piece.IsRail == templatePiece.IsRail 
          && piece.IsEnerbeam == templatePiece.IsEnerbeam)
        {
          if (piece.PieceLane == TrackPiece.Lane.Any || piece.PieceLane == templatePiece.PieceLane)
          {
            s_validPieces.Add(piece);

            if (piece.IsOnlyOverGround == isOverGround
              && piece.IsOnlySecondLvel == isSecondLevel
              && piece.IsTransitionGround == isTransitionGround)
            {
              s_finalValidPieces.Add(piece);
            }
          }
        }
      }

      // Falls back to the broader list, ignoring the level flags, when no candidate matches them
      // exactly.
      if (s_finalValidPieces.Count > 0)
      {
        return s_finalValidPieces[UnityEngine.Random.Range(0, s_finalValidPieces.Count)];
      }

      return s_validPieces[UnityEngine.Random.Range(0, s_validPieces.Count)];
    }

    /// <summary>
    /// Level 2 needs second level. Level 1 needs second level for any upward piece, and over-ground
    /// for any other piece except Down and SteepDown. Level 0 needs second level for Up and
    /// SteepUp, and over-ground for the half-up types. Other levels need neither.
    /// </summary>
    private void IsOverGroundNeeded(TrackPiece templatePiece, out bool overGroundNeeded, out bool secondLevelNeeded)
    {
      overGroundNeeded = false;
      secondLevelNeeded = false;

      switch (templatePiece.Level)
      {
          case 2:       { secondLevelNeeded = true; }  break;
          case 1:       
            if (templatePiece.PieceType == TrackPiece.Type.Up ||
                templatePiece.PieceType == TrackPiece.Type.SteepUp ||
                templatePiece.PieceType == TrackPiece.Type.HalfUp ||
                templatePiece.PieceType == TrackPiece.Type.SteepHalfUp)
            {
              secondLevelNeeded = true;
            }
            else if (templatePiece.PieceType != TrackPiece.Type.Down &&
                     templatePiece.PieceType != TrackPiece.Type.SteepDown)
            {
              overGroundNeeded = true;
            }
            break;
          case 0:
            if (templatePiece.PieceType == TrackPiece.Type.Up || 
                templatePiece.PieceType == TrackPiece.Type.SteepUp) 
            {
              secondLevelNeeded = true;
            }
            else if (templatePiece.PieceType == TrackPiece.Type.HalfUp ||
                     templatePiece.PieceType == TrackPiece.Type.SteepHalfUp)
            {
              overGroundNeeded = true;
            }
            break;
          default: break;
      }
    }

    /// <summary>
    /// True only for a Down or SteepDown piece at level 1 and for an Up or SteepUp piece at level
    /// -1.
    /// </summary>
    private bool IsTransitionGroundNeeded(TrackPiece templatePiece)
    {
      switch (templatePiece.Level)
      {
        case 2:           return false;
        case 1: 
          if (templatePiece.PieceType == TrackPiece.Type.Down ||
              templatePiece.PieceType == TrackPiece.Type.SteepDown)
          {
            return true;
          }
          else
          {
            return false;
          }
        case 0:           return false;
        case -1:
          if (templatePiece.PieceType == TrackPiece.Type.Up ||
              templatePiece.PieceType == TrackPiece.Type.SteepUp)
          {
            return true;
          }
          else
          {
            return false;
          }
        default: return false;
      }
    }

    /// <summary>
    /// Obstacle version of the level flags. At level 2, HalfHeightGapBlocker needs over-ground and
    /// any other type needs second level. At level 1, the rail/normal decoration transitions and
    /// HalfHeightGapBlocker need over-ground, and DecorationNormalEndFall needs it unless the piece
    /// is Down or SteepDown. At levels 0 and -1, an upward piece needs over-ground unless the
    /// obstacle is a rail/normal decoration transition; level 0 counts any up type, level -1 only
    /// Up and SteepUp.
    /// </summary>
    private void IsOverGroundNeeded(TrackObstacle.Type templateObstacleType, TrackPiece templatePiece, out bool overGroundNeeded, out bool secondLevelNeeded)
    {
      overGroundNeeded = false;
      secondLevelNeeded = false;

      switch (templatePiece.Level)
      {
        case 2:       
          if (templateObstacleType == TrackObstacle.Type.HalfHeightGapBlocker)
          {
            overGroundNeeded = true;
          }
          else
          {
            secondLevelNeeded = true;
          }
          break;
        case 1:
          if (templateObstacleType == TrackObstacle.Type.DecorationRailToNormal || 
              templateObstacleType == TrackObstacle.Type.DecorationNormalToRail)
          {
            overGroundNeeded = true;
          }
          else if (templateObstacleType == TrackObstacle.Type.HalfHeightGapBlocker)
          {
            overGroundNeeded = true;
          }
          else if (templateObstacleType == TrackObstacle.Type.DecorationNormalEndFall ||
                   templateObstacleType == TrackObstacle.Type.DecorationNormalToRail ||
                   templateObstacleType == TrackObstacle.Type.DecorationRailToNormal)
          {
            if (templatePiece.PieceType != TrackPiece.Type.Down && templatePiece.PieceType != TrackPiece.Type.SteepDown)
            {
              overGroundNeeded = true;
            }
          }
          break;
        case 0:
          if (templatePiece.PieceType == TrackPiece.Type.Up ||
              templatePiece.PieceType == TrackPiece.Type.SteepUp ||
              templatePiece.PieceType == TrackPiece.Type.HalfUp ||
              templatePiece.PieceType == TrackPiece.Type.SteepHalfUp)
          {
            if (templateObstacleType != TrackObstacle.Type.DecorationRailToNormal && 
                templateObstacleType != TrackObstacle.Type.DecorationNormalToRail)
            {
              overGroundNeeded = true;
            }
          }
          break;
        case -1:
          if (templatePiece.PieceType == TrackPiece.Type.Up ||
              templatePiece.PieceType == TrackPiece.Type.SteepUp)
          {
            if (templateObstacleType != TrackObstacle.Type.DecorationRailToNormal && 
                templateObstacleType != TrackObstacle.Type.DecorationNormalToRail)
            {
              overGroundNeeded = true;
            }
          }
          break;
        default: break;
      }
    }

    /// <summary>
    /// True only for a HeightGapBlocker on a level 1 piece; every other level and type returns
    /// false.
    /// </summary>
    private bool IsTransitionGroundNeeded(TrackObstacle.Type templateObstacleType, TrackPiece templatePiece)
    {
      switch (templatePiece.Level)
      {
        case 2: return false;
        case 1: 
          if (templateObstacleType == TrackObstacle.Type.HeightGapBlocker)
          {
            return true;
          }
          else
          {
            return false;
          }
        case 0:         return false;
        case -1:        return false;
        default:        return false;
      }
    }

    /// <summary>
    /// Generate a list of obstacles from the given template
    /// </summary>
    /// <param name="template">The template obstacle.</param>
    private void GenerateListOfValidObstacles(TrackObstacle template)
    {
      // The final list is cleared here too, because SelectObstacleFromValid appends to it without
      // clearing.
      s_validObstacles.Clear();
      s_finalValidObstacles.Clear();

      for (int i = 0; i < TrackResourcesManager.Instance.Obstacles.Count; i++)
      {
        // Type and placement must match exactly, and the lane must equal the template obstacle's
        // lane or be Any.
        if (TrackResourcesManager.Instance.Obstacles[i].m_type == template.m_type &&
            TrackResourcesManager.Instance.Obstacles[i].m_placement == template.m_placement)
        {
          if (TrackResourcesManager.Instance.Obstacles[i].m_lane == template.m_lane ||
              TrackResourcesManager.Instance.Obstacles[i].m_lane == TrackPiece.Lane.Any)
          {
            s_validObstacles.Add(TrackResourcesManager.Instance.Obstacles[i]);
          }
        }
      }
    }

    /// <summary>
    /// Same filter as the template overload, but takes type, placement and lane directly for
    /// obstacles added at runtime.
    /// </summary>
    private void GenerateListOfValidObstacles(TrackObstacle.Type type, TrackObstacle.Placement placement, TrackPiece.Lane lane)
    {
      s_validObstacles.Clear();
      s_finalValidObstacles.Clear();
      
      for (int i = 0; i < TrackResourcesManager.Instance.Obstacles.Count; i++)
      {
        if(TrackResourcesManager.Instance.Obstacles[i].m_type == type && 
            TrackResourcesManager.Instance.Obstacles[i].m_placement == placement)
        {
          if (TrackResourcesManager.Instance.Obstacles[i].m_lane == lane ||
              TrackResourcesManager.Instance.Obstacles[i].m_lane == TrackPiece.Lane.Any)
          {
            s_validObstacles.Add(TrackResourcesManager.Instance.Obstacles[i]);
          }
        }
      }
    }

    /// <summary>
    /// Selects a random obstacle from the list of valid obstacles.
    /// </summary>
    /// <returns>The random valid obstacle.</returns>
    private TrackObstacle SelectObstacleFromValid(TrackObstacle.Type templateObstacleType, TrackPiece templatePiece)
    {
      // Reads s_validObstacles, so a GenerateListOfValidObstacles call must come first. The level
      // flags come from the piece the obstacle sits on.
      bool isOverGround;
      bool isSecondLevel;
      // Example: a HeightGapBlocker on a level 1 Straight piece needs neither over-ground nor
      // second level but does need transition ground. Only candidates with m_isTransitionGround
      // true and the other two flags false are preferred.
      IsOverGroundNeeded(templateObstacleType, templatePiece, out isOverGround, out isSecondLevel);
      bool isTransitionGround = IsTransitionGroundNeeded(templateObstacleType, templatePiece);

      for (int i = 0; i < s_validObstacles.Count; i++)
      {
        if (s_validObstacles[i].m_isOnlyOverGround == isOverGround && 
            s_validObstacles[i].m_isOnlySecondLevel == isSecondLevel && 
            s_validObstacles[i].m_isTransitionGround == isTransitionGround)
        {
          s_finalValidObstacles.Add(s_validObstacles[i]);
        }
      }

      // Prefers exact flag matches, then any type and lane match. If both lists are empty,
      // indexing throws.
      if (s_finalValidObstacles.Count > 0)
      {
        return s_finalValidObstacles[UnityEngine.Random.Range(0, s_finalValidObstacles.Count)];
      }

      return s_validObstacles[UnityEngine.Random.Range(0, s_validObstacles.Count)];
    }
   
  }
}
