/*
 * Loads a zone's track pieces, obstacles, scenic segments, skybox, lighting and music from
 * Resources, and builds a named prefab pool for each of them. Start publishes the instance and its
 * two pools through static properties and then loads the first normal zone. LoadZone loads the
 * common data only once, reloads the zone data on every call, fills the piece and obstacle lists,
 * creates the pools, and sets IsLoaded once every ObjectPools pool reports that it is prepared.
 * UnLoadZone clears IsLoaded and removes only the zone's scenic, obstacle and piece pools, so the
 * common pools persist between zones.
 */
using SonicDash.Skybox;
using SonicDash.Audio;
using SonicDash.Utils;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SonicDash.Track{

/// <summary>
/// Holds and manages all available track resources. These resources are currently
/// just prefab TrackPiece.
/// </summary>
public class TrackResourcesManager : MonoBehaviour
{	
	public const string PooledPiecePoolName 			= "PooledPiece";
	public const string PooledObstaclePoolName 			= "PooledObstacle";
	public const string PooledSegmentPoolName 			= "PooledSegment";
	public const string PooledSectionPoolName 			= "PooledSection";
	
	/// <summary>
	/// LoadZone reads the zone name at the requested index, and GetNextZone wraps that index around
	/// to the start of the array.
	/// </summary>
	public static readonly String[] s_normalZones       = {"Zone1", "Zone3", "Zone2", "Zone1_winter", "Zone3_winter", "Zone2_winter"};
	
	public static String[] s_specialZones 				= null;
	
	/// <summary>
	/// Instance, TrackPools and ObjectPools are set in Start and are null until then; the
	/// pool-creation methods parent their proxies under TrackPools.transform, so they depend on it
	/// being set.
	/// </summary>
	public static TrackResourcesManager Instance{ get; private set; }
	
	public static nwPrefabPool TrackPools{ get; private set; }	
	
	public static nwPrefabPool ObjectPools{ get; private set; }	
	
	public static bool IsLoaded{get; private set;}
	
	public const string CommonResourcesPath 			 = "Assets/Dash Assets/Zones/Common/Prefabs/";
	public const string DebugResourcesPath 				 = "Assets/Dash Assets/Zones/Debug/Prefabs/";
	public const string EnemiesResourcePath 			 = "Assets/Dash Assets/Zones/Common/Prefabs/Objects/Enemies/";
	
	public const string SectionTemplatesPath 			 = @"Assets/Dash Assets/Prefabs/Track/SectionTemplates/";
	public const string SectionTemplatesResourcePath 	 = @"Track/";
	public const string SectionTemplatesExportPath 		 = @"Assets/Resources/Track/";

	public const string TrackTemplatesMainAssetBundleName 			= "TrackTemplatesMain";
	public const string TrackTemplatesEnerbeamAssetBundleName 		= "TrackTemplatesEnerbeam";
	public const string TrackTemplatesRailsAssetBundleName 			= "TrackTemplatesRails";
	public const string TrackTemplatesJunctionsAssetBundleName 		= "TrackTemplatesJunctions";
	
	/// <summary>
	/// Each name template is filled with the zone name through String.Format, so "{0}_data_low"
	/// with "Zone1" gives "Zone1_data_low".
	/// </summary>
	public const string ZoneDataNameTemplate					 = "{0}_data";
	
	public const string ZoneDataNameTemplateUltraLo				 = "{0}_data_ultralow";
	
	public const string ZoneDataNameTemplateLo					 = "{0}_data_low";
	
	public const string ZoneScenicDataNameTemplate				 = "{0}_scenic_data";
	
	public const string ZoneScenicDataNameTemplateUltraLo		 = "{0}_scenic_data_ultralow";
	
	public const string ZoneScenicDataNameTemplateLo			 = "{0}_scenic_data_low";
	
	public const string ZoneTracksDataNameTemplate				 = "{0}_tracks_data";
	
	public const string ZoneTracksDataNameTemplateLo			 = "{0}_tracks_data_low";
	
	public const string ZoneCommonAssetBundleName				 = "ZoneCommon";
	
	private TrackResourcesZoneData m_commonData					 = null;
	
	private TrackResourcesZoneData m_zoneData					 = null;
	
	private TrackResourcesTrackData m_commonTrackData			 = null;
	
	private TrackResourcesTrackData m_zoneTrackData				 = null;
	
	private TrackResourcesScenicData m_scenicData			 	 = null;

	private int m_zoneIndex 									 = 0;
	
	private string[] m_currentZones 							 = null;

	private List<TrackPiece> m_allPieces 						 = null;
		
	private List<TrackObstacle> m_allObstacles 					 = null;
	
	private SkyboxController m_skybox							 = null;
	
	[SerializeField]
	private TrackObstacle m_pooledObstacle;
	
	public TrackObstacle PooledObstacle
	{
		get {return m_pooledObstacle;}
	}
	
	[SerializeField]
	private nwPrefabPool m_trackPools;
	
	[SerializeField]
	private nwPrefabPool m_objectPools;
	
	public List<TrackPiece> Pieces
	{ 
		get{ return m_allPieces;} 
	} 
	
	public List<TrackObstacle> Obstacles
	{ 
		get{ return m_allObstacles;} 
	} 
	
	public ScenicSegment[] ZoneScenicPieces
	{
		get{ return m_scenicData.Scenics;}
	}
	
	public int CurrentZoneIndex
	{
		get{ return m_zoneIndex;}
	}
	
	public string[] CurrentZones
	{
		get{ return m_currentZones;}
	}
	
	public string CurrentZoneID
	{
		get{ return m_currentZones[m_zoneIndex];}
	}
	
	[SerializeField]
	private SpeedDescriptor m_speedDescriptor;
	
	/// <summary>
	/// While this field is set, GetSpeedDescriptor returns it in place of the serialized
	/// descriptor; ClearOverrideSpeedDescriptor restores the serialized one.
	/// </summary>
	private SpeedDescriptor m_overridingSpeedDescriptor;
	
	public void OverrideSpeedDescriptor(SpeedDescriptor speedDescriptor)
	{
		m_overridingSpeedDescriptor = speedDescriptor;
	}
		
	public void ClearOverrideSpeedDescriptor()
	{
		m_overridingSpeedDescriptor = null;
	}
	
	public SpeedDescriptor GetSpeedDescriptor()
	{
		if(m_overridingSpeedDescriptor != null)
		{
			return m_overridingSpeedDescriptor;
		}
		else
		{
			return m_speedDescriptor;
		}
	}
	
	/// <summary>
	/// The work is split by yields so that deleting pools and unloading assets is spread over
	/// several frames. ZoneScenicPieces reads m_scenicData, so the scenic pools must be deleted
	/// before that asset is released.
	/// </summary>
	public IEnumerator UnLoadZone()
	{
		IsLoaded = false;

		for (int i = ZoneScenicPieces.Length-1; i >= 0; --i)
		{
			TrackPools.DeletePool(TrackPools.GetPool(ZoneScenicPieces[i].name));
		}
		Resources.UnloadAsset(m_scenicData);
		m_scenicData = null;
		
		yield return null;
		for (int i = m_zoneData.Obstacles.Length-1; i >= 0; --i)
		{
			TrackPools.DeletePool(TrackPools.GetPool(m_zoneData.Obstacles[i].name));
		}
		yield return null;
		for (int i = m_zoneTrackData.TrackPieces.Length-1; i >= 0; --i)
		{
			TrackPools.DeletePool(TrackPools.GetPool(m_zoneTrackData.TrackPieces[i].name));
		}
		Resources.UnloadAsset(m_zoneTrackData);
		m_zoneTrackData = null;
		
		yield return null;

		m_allPieces.Clear();
		m_allObstacles.Clear();
		
		TrackSegment.RemoveReferenceToTrackPrefabs();
		
		if(m_skybox != null)
		{
			Destroy(m_skybox.gameObject);
		}
		Resources.UnloadAsset(m_zoneData);
		m_zoneData = null;
		
		yield return null;		
		
		// UnloadUnusedAssets is skipped on iPhone4 devices; everywhere else the coroutine waits
		// for it to finish before collecting garbage.
		if(SupportedDevices.getCurrentDeviceType() != SupportedDevices.Type.iPhone4)
		{
			yield return Resources.UnloadUnusedAssets();
		}

		yield return null;
		
		GC.Collect();
	}
	
	/// <summary>
	/// iPhone4 and AndroidUltraLo devices always get the ultra-low data. Other devices get the low
	/// data when QualitySettings.maximumLODLevel is 2 or more, so zone "Zone1" becomes
	/// "Zone1_data_low", and otherwise "Zone1_data".
	/// </summary>
	private string GetRequiredZoneDataName(string zone)
	{
		string zoneFilename = null;
		
		if(SupportedDevices.getCurrentDeviceType() == SupportedDevices.Type.iPhone4 || 
		   SupportedDevices.getCurrentDeviceType() == SupportedDevices.Type.AndroidUltraLo)
		{
			zoneFilename = String.Format(ZoneDataNameTemplateUltraLo, zone);
		}
		else 
		{
			String zoneTemplate = QualitySettings.maximumLODLevel >= 2 ? ZoneDataNameTemplateLo : ZoneDataNameTemplate;
			zoneFilename = String.Format(zoneTemplate, zone);
		}
		
		return zoneFilename;
	}
	
	/// <summary>
	/// High-end scenics take precedence over low-end scenics; a device supporting neither gets the
	/// ultra-low scenic data.
	/// </summary>
	private string GetRequiredScenicDataName(string zone)
	{
		string scenicTemplate = string.Empty;
		if(SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.HighEndScenics))
		{
			scenicTemplate = ZoneScenicDataNameTemplate;
		}
		else if(SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.LowEndScenics))
		{
			scenicTemplate = ZoneScenicDataNameTemplateLo;
		}
		else
		{
			scenicTemplate = ZoneScenicDataNameTemplateUltraLo;
		}
		
		string scenicFilename = String.Format(scenicTemplate, zone);
		
		return scenicFilename;
	}
	
	private string GetRequiredTracksDataName(string zone)
	{
		string tracksTemplate = string.Empty;
		if(SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.HighEndTrackPieces))
		{
			tracksTemplate = ZoneTracksDataNameTemplate;
		}
		else
		{
			tracksTemplate = ZoneTracksDataNameTemplateLo;
		}
		
		string tracksFileName = String.Format(tracksTemplate, zone);
		
		return tracksFileName;
	}
				
	/// <summary>
	/// The array is searched for the zone currently being played. If it is found, the array is
	/// adopted and the index points at its new position; if it is not found, nothing changes. The
	/// zoneIndex argument is not read.
	/// </summary>
	public void RebaseZone(int zoneIndex, string[] zones)
	{		
		for(int i = 0; i < zones.Length; ++i)
		{
			if(zones[i].Equals(CurrentZoneID))
			{
				m_currentZones = zones;
				m_zoneIndex = i;
				return;
			}
		}
	}
	
	public IEnumerator LoadZone(int zoneIndex, String[] zones)
	{				
		// Common data and its pools are created only on the first load, because UnLoadZone never
		// releases them.
		if(m_commonData == null)
		{
			m_commonData = Resources.Load("zones/Common_data") as TrackResourcesZoneData;
			CreateCommonObstaclesPools();
		}
		if(m_commonTrackData == null)
		{
			string commonTracksFileName = GetRequiredTracksDataName("Common");
			
			m_commonTrackData = Resources.Load("zones/" + commonTracksFileName, typeof(TrackResourcesTrackData)) as TrackResourcesTrackData;
			CreateCommonTrackPiecesPools();
		}
		
		m_zoneIndex = zoneIndex;
		m_currentZones = zones;
		
		String zone = m_currentZones[m_zoneIndex];
		String zoneFilename = GetRequiredZoneDataName(zone);
		m_zoneData = Resources.Load("zones/" + zoneFilename, typeof(TrackResourcesZoneData)) as TrackResourcesZoneData;
		
		string scenicFilename = GetRequiredScenicDataName(zone);		
		m_scenicData = Resources.Load("zones/" + scenicFilename, typeof(TrackResourcesScenicData)) as TrackResourcesScenicData;

		string tracksFileName = GetRequiredTracksDataName(zone);			
		m_zoneTrackData = Resources.Load("zones/" + tracksFileName, typeof(TrackResourcesTrackData)) as TrackResourcesTrackData;
		
		// LoadZonePieces and LoadZoneObstacles both need the common and zone data loaded above, so
		// these calls must come after the Resources.Load calls.
		LoadZonePieces();						
		
		LoadZoneObstacles(m_zoneData);

		LoadSkybox(m_zoneData);

		// Lighting and music are started as separate coroutines that wait for their managers to
		// exist, so they may complete after this coroutine has set IsLoaded.
		StartCoroutine(LoadLighting(m_zoneData));

		StartCoroutine(LoadMusic(m_zoneData));
		
		CreateZoneTrackPiecesPools();
		CreateZoneObstaclesPools();		
		CreateScenicsPool();
		
		ScenicGenerator.Instance.GenerateCurrentSegments(true, true, null);
		
		GlobalBendShader.Instance.StopAndRegenerate(m_zoneData.BendAnimation);
		
		// Loading counts as finished only when ObjectPools reports all of its pools prepared;
		// until then IsLoaded stays false.
		while(!ObjectPools.AreAllPrefabPoolsPrepared())
		{
			yield return null;
		}
		
		GC.Collect();
		IsLoaded = true;
	}

	/// <summary>
	/// Load all the piece prefabs of the given zone into the resource manage. After
	/// this call the resource manager can be asked for the zone's track prefabs.
	/// </summary>
	private void LoadZonePieces()
	{
		// Common pieces come first in the list and zone pieces after them, and the capacity is
		// sized to hold both.
		m_allPieces = new List<TrackPiece>(m_zoneTrackData.TrackPieces.Length + m_commonTrackData.TrackPieces.Length);
		m_allPieces.AddRange(m_commonTrackData.TrackPieces);
		m_allPieces.AddRange(m_zoneTrackData.TrackPieces);
	}
	
	/// <summary>
	/// Load all the obstacle prefabs of the given zone into the resource manage. After
	/// this call the resource manager can be asked for the zone's track obstacles.
	/// </summary>
	/// <param name="zonedata">
	/// A <see cref="TrackResourcesZoneData"/>
	/// </param>
	private void LoadZoneObstacles(TrackResourcesZoneData zonedata)
	{
		m_allObstacles = new List<TrackObstacle>(zonedata.Obstacles.Length + m_commonData.Obstacles.Length);
		m_allObstacles.AddRange(m_commonData.Obstacles);
		m_allObstacles.AddRange(zonedata.Obstacles);
	}
	
	private void LoadSkybox(TrackResourcesZoneData zonedata)
	{		
		if(SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.SkyboxEnabled))
		{
			m_skybox = Instantiate(zonedata.SkyBox) as SkyboxController;
			m_skybox.name = "Skybox";
		}
		else
		{
			RenderSettings.skybox = zonedata.SkyBox.m_lowSkyboxMaterial;
		}
	}
	
	private IEnumerator LoadLighting(TrackResourcesZoneData zonedata)
	{
		while(LightingManager.Instance == null)
		{
			yield return null;
		}
		
		LightingManager.Instance.LoadZoneLighting(zonedata.Lighting);		
	}

	private IEnumerator LoadMusic(TrackResourcesZoneData zonedata)
	{
		while(MusicManager.Instance == null)
		{
			yield return null;
		}

		MusicManager.Instance.SetZoneClip(zonedata.NormalMusic);
	}
	
	/// <summary>
	/// The index wraps around to the start, so with six zones and a current index of 5, the next
	/// index is 0.
	/// </summary>
	public int GetNextZone()
	{
		int nextIndex = m_zoneIndex + 1;
		
		if(nextIndex >= m_currentZones.Length)
		{
			nextIndex = 0;
		}
		
		return nextIndex;
	}
	
	void Start()
	{
		Instance = this;
		TrackPools = m_trackPools;
		ObjectPools = m_objectPools;
		
		// The static pools are assigned before the first load begins, because the pool-creation
		// methods inside LoadZone use TrackPools.
		StartCoroutine(LoadZone(0, s_normalZones));
	}

	void CreateCommonTrackPiecesPools()
	{
		// Create pool for each track piece in the list
		for(int i = 0; i < m_commonTrackData.TrackPieces.Length; ++i)
		{
			// A proxy copy, not the asset itself, becomes the pool's source. It is named after the
			// asset, stored under TrackPools, and deactivated once its pool has been added.
			GameObject proxyPiece = Instantiate(m_commonTrackData.TrackPieces[i].gameObject) as GameObject;
			proxyPiece.name = m_commonTrackData.TrackPieces[i].name;
			proxyPiece.transform.parent = TrackPools.transform;
			
		    nwPrefabPool.PoolProperties trackPiecesPools = new nwPrefabPool.PoolProperties();
		    trackPiecesPools.m_behaviour = trackPiecesPools.m_behaviour | nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
		    trackPiecesPools.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
		    trackPiecesPools.m_prefab = proxyPiece;
		    // When EmptyTrackPoolsAtStart is supported, pools start empty and rely on ExpandIfFull
		    // to grow as instances are requested.
		    trackPiecesPools.m_initialSize = SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.EmptyTrackPoolsAtStart) ? 
				0 : GuesstimateTrackPiecesPoolSize(m_commonTrackData.TrackPieces[i]);
		    
			string poolName = string.Format("{0}", proxyPiece.name);
			// Pool names are the proxy name, trimmed and lower-cased.
			trackPiecesPools.m_poolName = poolName.Trim().ToLowerInvariant();
		    
		    TrackPools.AddPool(trackPiecesPools);
			proxyPiece.SetActive(false);
		}
	}
	
	void CreateZoneTrackPiecesPools()
	{
		// Create pool for each track piece in the list
		for(int i = 0; i < m_zoneTrackData.TrackPieces.Length; ++i)
		{
			GameObject proxyPiece = Instantiate(m_zoneTrackData.TrackPieces[i].gameObject) as GameObject;
			// Zone piece proxies have their rotation reset to identity before pooling; the common
			// piece proxies keep the rotation from instantiation.
			proxyPiece.transform.rotation = Quaternion.identity;
			proxyPiece.name = m_zoneTrackData.TrackPieces[i].name;
			proxyPiece.transform.parent = TrackPools.transform;
			
		    nwPrefabPool.PoolProperties trackPiecesPools = new nwPrefabPool.PoolProperties();
		    trackPiecesPools.m_behaviour = trackPiecesPools.m_behaviour | nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
		    trackPiecesPools.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
		    trackPiecesPools.m_prefab = proxyPiece;
		    trackPiecesPools.m_initialSize = SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.EmptyTrackPoolsAtStart) ? 
				0 : GuesstimateTrackPiecesPoolSize(m_zoneTrackData.TrackPieces[i]);

			string poolName = string.Format("{0}", proxyPiece.name);
			trackPiecesPools.m_poolName = poolName.Trim().ToLowerInvariant();
		    
		    TrackPools.AddPool(trackPiecesPools);
			proxyPiece.SetActive(false);
		}
	}
	
	int GuesstimateTrackPiecesPoolSize(TrackPiece piece)
	{
		// Guesstimate how many of those we'll roughly need to get the PrefabPool
		// to some approximate pre-size. 
		// If more are needed the pool will self-expand to accommodate us.
		int poolSize = TrackPiece.IsSlope(piece.PieceType, false) ? 4 : TrackPiece.IsTurn(piece.PieceType) ? 1 : piece.PieceType == TrackPiece.Type.Tunnel ? 9 : 8;
		
		if(piece.PieceLane == TrackPiece.Lane.Any)
		{
			poolSize *= 3;
		}
		if(piece.IsOnlySecondLvel)
		{
			poolSize = Mathf.CeilToInt(poolSize / 2f);
		}
		
		
		// Pool size should be a minimum of 1 item.
		return Mathf.Max(1, poolSize);
	}
	
	void CreateCommonObstaclesPools()
	{
		GameObject proxyObstacle = null;
		for (int i = 0; i < m_commonData.Obstacles.Length; ++i)
		{
			proxyObstacle = Instantiate(m_commonData.Obstacles[i].gameObject) as GameObject;
			proxyObstacle.name = m_commonData.Obstacles[i].name;
			proxyObstacle.transform.parent = TrackPools.transform;
					
		    nwPrefabPool.PoolProperties obstaclePoolProperties = new nwPrefabPool.PoolProperties();
		    obstaclePoolProperties.m_behaviour = obstaclePoolProperties.m_behaviour | nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
		    obstaclePoolProperties.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
		    obstaclePoolProperties.m_prefab = proxyObstacle;			    
			// The proxy GameObject, not the prefab, is passed to the estimate; it looks up the
			// TrackObstacle component on that proxy.
			obstaclePoolProperties.m_initialSize = SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.EmptyTrackPoolsAtStart) ? 
				0 : GuesstimateObstaclesPoolSize(proxyObstacle);
			
			string poolName = string.Format("{0}", proxyObstacle.name);
			obstaclePoolProperties.m_poolName = poolName.Trim().ToLowerInvariant();

		    TrackPools.AddPool(obstaclePoolProperties);
			// Disable the prefab object self
			proxyObstacle.SetActive(false);
		}
	}
	
	void CreateZoneObstaclesPools()
	{
		GameObject proxyObstacle = null;
		for (int i = 0; i < m_zoneData.Obstacles.Length; ++i)
		{
			proxyObstacle = Instantiate(m_zoneData.Obstacles[i].gameObject) as GameObject;
			proxyObstacle.name = m_zoneData.Obstacles[i].name;
			proxyObstacle.transform.parent = TrackPools.transform;
					
		    nwPrefabPool.PoolProperties obstaclePoolProperties = new nwPrefabPool.PoolProperties();
		    obstaclePoolProperties.m_behaviour = obstaclePoolProperties.m_behaviour | nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
		    obstaclePoolProperties.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
		    obstaclePoolProperties.m_prefab = proxyObstacle;			    
			obstaclePoolProperties.m_initialSize = SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.EmptyTrackPoolsAtStart) ? 
				0 : GuesstimateObstaclesPoolSize(proxyObstacle);
					
			string poolName = string.Format("{0}", proxyObstacle.name);
			obstaclePoolProperties.m_poolName = poolName.Trim().ToLowerInvariant();

		    TrackPools.AddPool(obstaclePoolProperties);
			// Disable the prefab object self
			proxyObstacle.SetActive(false);
		}
	}
	
	int GuesstimateObstaclesPoolSize(GameObject obstacleObject)
	{
		// Guesstimate how many of those we'll roughly need to get the PrefabPool
		// to some approximate pre-size. 
		// If more are needed the pool will self-expand to accommodate us.
		int poolSize = 1;
				
		TrackObstacle obstacle = obstacleObject.GetComponent<TrackObstacle>();
		// An object without a TrackObstacle component gets a pool of one.
		if(obstacle == null)
		{
			return poolSize;
		}
		
		switch(obstacle.m_type)
		{
			case TrackObstacle.Type.Block:
			case TrackObstacle.Type.Low: 
				poolSize = 12;
				break;
			case TrackObstacle.Type.High: 
				poolSize = 8;
				break;
			case TrackObstacle.Type.Medium: 
				poolSize = 11;
				break;
			case TrackObstacle.Type.Trap: 
			case TrackObstacle.Type.Mine: 
				poolSize = 25;
				break;
			default: 
				poolSize = 6;
				break;
		}
		
		// A lane-specific obstacle gets roughly a third of the base size: a Trap becomes
		// CeilToInt(25 / 3) = 9 and a High becomes 3. The result is never below 1.
		if(obstacle.m_lane != TrackPiece.Lane.Any)
		{
			poolSize = Mathf.CeilToInt(poolSize / 3f);
		}
		
		// Pool size should be a minimum of 1 item.
		return Mathf.Max(1, poolSize);		
	}
	
	/// <summary>
	/// Descendants are visited depth-first and from the last child down, so a node whose children
	/// were all removed can be removed in turn. The root itself is never removed, nor is any node
	/// whose layer value shares bits with layerMask.
	/// </summary>
	void DestroyChildren(Transform parent, int layerMask, bool root)
	{
		for (int i = parent.transform.childCount-1; i >= 0; --i)
		{
			Transform child = parent.transform.GetChild(i);
			DestroyChildren(child, layerMask, false);
		}
		
		if(!root && parent.childCount == 0 && (parent.gameObject.layer & layerMask) == 0)
		{
			// Destroy is deferred to the end of the frame, so the child is detached first. This
			// drops the parent's childCount right away, letting the parent's own check in the same
			// pass see it as empty.
			parent.parent = null;
			Destroy(parent.gameObject);
		}
	}

	void CreateScenicsPool()
	{
		GameObject proxyObject = null;
		List<Mesh> allMeshes = new List<Mesh>();
		for (int i = 0; i < ZoneScenicPieces.Length; ++i)
		{
			if(SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.TrackBendShader))
			{
				// Bounds are extended on the scenic assets themselves, before they are copied, and
				// one mesh list is shared by all pieces in this loop.
				BoundsExtender[] extenders = ZoneScenicPieces[i].GetComponentsInChildren<BoundsExtender>(true);
				foreach(BoundsExtender extender in extenders)
				{
					extender.ExtendBounds(allMeshes);
				}
			}
			
			proxyObject = Instantiate(ZoneScenicPieces[i].gameObject) as GameObject;
			
			// Without DenseScenics, the proxy is pruned before it becomes the pool's source, so
			// every pooled instance is pruned too.
			if(!SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.DenseScenics))
			{
				int layerMask = LayerMask.NameToLayer("ScenicFloor") | LayerMask.NameToLayer("Track") | LayerMask.NameToLayer("JunctionTrack");
				DestroyChildren(proxyObject.transform, layerMask, true);
			}
			
			proxyObject.name = ZoneScenicPieces[i].name;
			proxyObject.transform.parent = TrackPools.transform;
			
		    nwPrefabPool.PoolProperties proxyScenicPoolProperties = new nwPrefabPool.PoolProperties();
		    proxyScenicPoolProperties.m_behaviour = proxyScenicPoolProperties.m_behaviour | nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
		    // Scenic pools also use ActiveForOneFrame, unlike the piece and obstacle pools. Straight
		    // segments start with 4 instances, all other types with 1.
		    proxyScenicPoolProperties.m_behaviour = proxyScenicPoolProperties.m_behaviour | nwPrefabPool.PoolProperties.Behaviour.ActiveForOneFrame;
		    proxyScenicPoolProperties.m_poolSource = nwPrefabPool.PoolProperties.Source.Prefab;
		    proxyScenicPoolProperties.m_prefab = proxyObject;
			proxyScenicPoolProperties.m_initialSize = ZoneScenicPieces[i].m_type == ScenicSegment.Type.Straight ? 4 : 1;			
			
			string poolName = string.Format("{0}", proxyObject.name);
			proxyScenicPoolProperties.m_poolName = poolName.Trim().ToLowerInvariant();

		    TrackPools.AddPool(proxyScenicPoolProperties);

			proxyObject.SetActive(false);						
		}
	}
	
	/// <summary>
	/// Recursively destroys childless descendants whose only component is their Transform. The
	/// index advances only when a child is kept, because DestroyImmediate removes the child at once
	/// and shifts the next sibling into the same index.
	/// </summary>
	void KillExcessiveGameObjects(Transform transform)
	{
		for(int i=0; i< transform.childCount;)
        {
        	Transform child = transform.GetChild(i);
        	
        	KillExcessiveGameObjects(child);
        	
            if(child.childCount == 0 &&
        		child.GetComponents<Component>().Length <= 1)
            {
                DestroyImmediate(child.gameObject);
            }
            else
            {
            	i++;
            }
        }
	}
}
}
