using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object pooling component for game objects.
/// Prevents the instantiation and destruction of frequently used objects.
/// </summary>
public class nwPrefabPool : MonoBehaviour
{
	/// <summary>
	/// Container class containing individual pool properties required.
	/// </summary>
	[Serializable]
	public class PoolProperties
	{
		/// <summary>
		/// Flags defining the behaviour of the pool and instances within it.
		/// </summary>
		[Flags]
		public enum Behaviour
		{
			/// <summary>
			/// When a pool is instructed to spawn and is full, the oldest 'in use' instance is 'respawned' to fulfill the request.
			/// </summary>
			CycleUsed = 1,
			/// <summary>
			/// When enabled, the Pool Manager associated with the pool will not become a parent of a newly instantiated (or expanded) instance.
			/// </summary>
			ExternalOwnership = 2,
			/// <summary>
			/// When a pool is instructed to spawn and is full, a new instance is automatically created to fulfil the request. Once a new instance is created, this behaviour is disabled for the pool.
			/// </summary>
			ExpandIfFull = 4,
			/// <summary>
			/// Sets whether Resources.UnloadUnusedAssets is called after all instances a pool references during Pool expansion or Pool Cull operations. This should be set when creating pools after initialisation or after pool culls intended to recover wasted memory.
			/// </summary>
			UnloadAssets = 8,
			/// <summary>
			/// When enabled, the Pool Manager associated with the pool will automatically remove non required 'spawned' instances. The number of instances to remove when culling is defined by the 'cullSize' property. This is typically used in conjunction with 'ExpandIfFull' to remove instances after a spike in demand for instances.
			/// </summary>
			AutomaticCulling = 16,
			/// <summary>
			/// Indicates whether the pool is expanded (set during expansion phase). This disables a pool's ability to expand the size during initialisation phase of a pool to prevent unlimited expansion and duplication of pools.
			/// </summary>
			Expanded = 32,
			/// <summary>
			/// When enabled the pool will ignore the time scale and always respawn at the specified delay intervals. By default, a pool will be effected by the timescale, and will only become active at the specified intervals when the game is not in a paused state.
			/// </summary>
			IgnoreTimeScale = 64,
			/// <summary>
			/// Sets whether or not the prefab should be set active as soon as it is instantiated for one frame before being set to inactive.
			/// This will induce an OnEnable and OnDisable event to fire correctly and at least a single frame before being used 'in game' because
			/// by enabling a prefab and then disabling it, some awkward components might not initialize.
			/// </summary>
			ActiveForOneFrame = 128
		}

		/// <summary>
		/// Specifies the source type for the prefab.
		/// </summary>
		public enum Source
		{
			/// <summary>
			/// Use the prefab attatched to the pool as a reference.
			/// </summary>
			Prefab,
			/// <summary>
			/// Look the prefab up in the resources folder.
			/// </summary>
			Resource,
			/// <summary>
			/// Load the prefab from an Asset Bundle.
			/// </summary>
			AssetBundle
		}

		/// <summary>
		/// The source of the prefab.
		/// </summary>
		public Source m_poolSource = Source.Prefab;

		/// <summary>
		/// Name of the <see cref="nwPrefabPool"/>'s pool.
		/// </summary>
		public string m_poolName = string.Empty;

		/// <summary>
		/// The prefab for use if no registered prefab exists in the pool.
		/// </summary>
		public GameObject m_prefab;

		/// <summary>
		/// Resource name for resource/asset bundle loading.
		/// </summary>
		public string m_resourceName = string.Empty;

		/// <summary>
		/// The number of instances to preload (create/expand) on initialisation of the pool.
		/// </summary>
		public int m_initialSize;
		/// <summary>
		/// The maximum number of instances to keep in the pool unless expanded (created/destroyed) at call request.
		/// </summary>
		public int m_maximumSize;
		/// <summary>
		/// The current behaviour flags of the pool.
		/// </summary>
		public Behaviour m_behaviour;

		/// <summary>
		/// The size of the pool to remove when culling is enabled. This is the preferred size of the pool and instances in use are not subject to culling.
		/// </summary>
		public int m_cullSize;
		/// <summary>
		/// The delay between the instance being despawned and culling occurs (if Automatic Culling is enabled).
		/// </summary>
		public float m_cullDelay;
	}

	/// <summary>
	/// Identifier class service to provide an identifier for the PrefabPool content lists.
	/// </summary>
	public class PoolIdentifier
	{
		/// <summary>
		/// Create an identifier expression with an index set.
		/// </summary>
		/// <param name="index">The index identifier.</param>
		public PoolIdentifier(int index)
		{
			// Index is the position of the pool in both m_poolProperties and m_poolContent.
			this.Index = index;
		}

		/// <summary>
		/// Gets the index identifier of the pool.
		/// </summary>
		public int Index { get; private set; }
	}

	/// <summary>
	/// Internal container class to store the individual pool runtime data.
	/// </summary>
	private class PoolContent
	{
		/// <summary>
		/// Flags associated with each instance in the pool for tracking the instance state.
		/// </summary>
		[Flags]
		public enum InstanceState
		{
			/// <summary>
			/// The instance is currently active in game and considered spawned.
			/// </summary>
			Spawned = 1,
			/// <summary>
			/// Indicates the manager is waiting to despawn this instance.
			/// </summary>
			DelayedDespawning = 2,
			/// <summary>
			/// Determines whether or not a pool should ignore the current time scale for all time calculations.
			/// By default, a pool will not ignore the time scale and will only respawn if the time scale is non-zero.
			/// </summary>
			IgnoreTimeScale = 4
		}

		/// <summary>
		/// Flags associated with the pool.
		/// </summary>
		[Flags]
		public enum PoolState
		{
			/// <summary>
			/// Set when the pool has been initialised.
			/// </summary>
			Initialised = 1,
			/// <summary>
			/// Used to decide whether or not culling needs to occur.
			/// </summary>
			Culling = 2,
			/// <summary>
			/// Set while an asset bundle load for the pool is running.
			/// </summary>
			Loading = 4
		}

		/// <summary>
		/// The instances assosciated with the pool identifier.
		/// </summary>
		public List<GameObject> m_instances;
		/// <summary>
		/// The ticks of when the prefab instance assosciated with the corresponding entry was spawned.
		/// </summary>
		public List<long> m_birthTime;
		/// <summary>
		/// The state of each prefab instance assosciated with the pool identifier.
		/// </summary>
		public List<InstanceState> m_instanceState;
		/// <summary>
		/// The prefab the pool relates to and identifier for quick lookups.
		/// </summary>
		public PoolIdentifier m_identifier;
		/// <summary>
		/// The state flags of the pool.
		/// </summary>
		public PoolState m_poolState;

		/// <summary>
		/// Create a container with a preset identifier.
		/// </summary>
		/// <param name="index">The index identifier.</param>
		public PoolContent(int index)
		{
			this.m_identifier = new PoolIdentifier(index);
		}
	}

	/// <summary>
	/// Internal flags created to determine the point of pool instantiation.
	/// </summary>
	private enum InitialisationPoint
	{
		/// <summary>
		/// Every pool is initialised in Start.
		/// </summary>
		SceneLoaded,
		/// <summary>
		/// A pool initialises when IsPrefabPoolPrepared first finds it uninitialised.
		/// </summary>
		OnFirstUse,
		/// <summary>
		/// Only InitialisePool and AddPool initialise pools.
		/// </summary>
		OnDemand
	}

	/// <summary>
	/// Unknown means the instance is not tracked by this pool or manager.
	/// </summary>
	public enum SpawnState
	{
		Spawned,
		Despawned,
		Unknown
	}

	/// <summary>
	/// Maximum difference between two consecutive timestamps.
	/// </summary>
	private const float MaximumDelta = 1.0f;

	/// <summary>
	/// Set of each prefab pool index and assosciated properties. The corresponding <see cref="PoolContent"/> item with matching list index will have identical pool information.
	/// </summary>
	[SerializeField]
	private List<PoolProperties> m_poolProperties = new List<PoolProperties>();
	/// <summary>
	/// Assosciated <see cref="PoolContent"/> that stores runtime instance data.
	/// </summary>
	private List<PoolContent> m_poolContent;
	/// <summary>
	/// Lookup relating from the spawned instance to the parent pool.
	/// </summary>
	private Dictionary<GameObject, int> m_objectLookup;

	/// <summary>
	/// Determines when to initialise each prefab pool.
	/// </summary>
	[SerializeField]
	private InitialisationPoint m_initialisationPoint;
	/// <summary>
	/// Timestamp of the last frame. Used to determine the 'independent' delta time.
	/// </summary>
	private float m_timeLastFrame;
	/// <summary>
	/// The independent delta time. Used to determine time differences respawning independent of the time scale.
	/// </summary>
	private float m_independentDelta;

	public void AddPool(PoolProperties props)
    {
		m_poolProperties.Add(props);

		// The content index matches the properties index, keeping the two lists aligned.
		PoolContent content = new PoolContent(m_poolProperties.Count - 1);
		m_poolContent.Add(content);

		// Initialises at once, regardless of m_initialisationPoint.
		this.InitialisePoolContent(new PoolIdentifier(m_poolProperties.Count - 1));
    }

	public void DeletePool(PoolIdentifier id)
    {
		// The holder is looked up as a child named after the prefab, so m_prefab must be set
		// because its name is read.
		Transform poolHolder = this.transform.FindChild(m_poolProperties[id.Index].m_prefab.name);
		if(poolHolder != null)
        {
			GameObject.Destroy(poolHolder.gameObject);
        }

		// Despawning first lets culling find instances, since CullPool only removes despawned
		// instances down to m_cullSize.
		this.DespawnPool(id);
		this.CullPool(id);

		m_poolProperties.RemoveAt(id.Index);
		m_poolContent.RemoveAt(id.Index);
    }

	/// <summary>
	/// Creates content (if none exist) and expands pools to their default size.
	/// </summary>
	/// <remarks>
	/// This is called optionally during scene initialisation time. The resulting operation may cause frame rate hitches if the initial size property is large.
	/// </remarks>
	public void InitialisePool()
    {
        for(int x = 0; x < m_poolContent.Count; x++)
        {
            this.InitialisePool(m_poolContent[x].m_identifier);
        }
    }
	/// <summary>
	/// Creates content (if none exist) and expands pools to their default size.
	/// </summary>
	/// <remarks>
	/// This is called optionally during scene initialisation time. The resulting operation may cause frame rate hitches if the initial size property is large.
	/// </remarks>
	/// <param name="poolIdentifier"></param>
	public void InitialisePool(PoolIdentifier poolIdentifier)
    {
        this.InitialisePoolContent(poolIdentifier);
    }

	/// <summary>
	/// Checks if all prefab pools are prepared.
	/// </summary>
	/// <returns>Result of prefab pool preparation.</returns>
	public bool AreAllPrefabPoolsPrepared()
    {
        // An AssetBundle pool reports false until its load coroutine finishes. Under OnFirstUse
        // the check also initialises each pool it visits.
        for(int x = 0; x < m_poolContent.Count; x++)
        {
            if(this.IsPrefabPoolPrepared(m_poolContent[x].m_identifier)== false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Destroys and recreates the content.
    /// </summary>
    public void ResetPool()
    {
        for(int x = 0; x < m_poolContent.Count; x++)
        {
            this.ResetPool(m_poolContent[x].m_identifier);
        }
    }
	/// <summary>
	/// Destroys and recreates the content with matching prefab.
	/// </summary>
	/// <param name="poolIdentifier"></param>
	public void ResetPool(PoolIdentifier poolIdentifier)
    {
		/*
		* Instances can be destroyed when they are all despawned. That doesn't 
		* mean there can't be gameobjects yet to be released 
		* (they can be in garbage collection or the callstack has still yet to return). 
		*/
		
		PoolContent content = m_poolContent[poolIdentifier.Index];
        PoolProperties properties = m_poolProperties[poolIdentifier.Index];

        // An instance is being used so the pool can't be recreated yet!
        int spawnedInstanceCount = content.m_instanceState.FindIndex(entry => (entry & PoolContent.InstanceState.Spawned) != 0);
        // FindIndex gives the index of the first spawned instance, or -1 when none exists. Any
        // spawned instance aborts the whole reset.
        if(spawnedInstanceCount != -1)
        {
            return;
        }

		// Destroy instances
		for(int x = 0; x < content.m_instances.Count; x++)
        {
			// The lookup entry is removed before Destroy so Despawn and GetState stop finding the
			// object.
			m_objectLookup.Remove(content.m_instances[x]);
			GameObject.Destroy(content.m_instances[x]);

            // Clear the reference
            content.m_instances[x] = null;
        }
        // The lists become null, not empty. InitialisePoolContent recreates them when the pool is
        // next initialised.
        content.m_birthTime = null;
        content.m_instances = null;
        content.m_instanceState = null;

        // Resets for:
        // a) Resources.UnloadUnusedAssets to pick up when prefab is not referenced
        // b) confirm actual reinitialisation
        if (properties.m_poolSource == PoolProperties.Source.Resource)
        {
            // A Prefab source keeps its reference, since initialisation only reloads Resource and
            // AssetBundle prefabs.
            properties.m_prefab = null;
            if((properties.m_behaviour & PoolProperties.Behaviour.UnloadAssets) != 0)
            {
                Resources.UnloadUnusedAssets();
            }
        }
        else if(properties.m_poolSource == PoolProperties.Source.AssetBundle)
        {
            properties.m_prefab = null;
            if ((properties.m_behaviour & PoolProperties.Behaviour.UnloadAssets) != 0)
            {
                Resources.UnloadUnusedAssets();
            }
        }

        // Remove initialised flag
        content.m_poolState &= ~PoolContent.PoolState.Initialised;
    }

    /// <summary>
    /// Removes unused instances in the pool beyond the default cull amount.
    /// </summary>
    public void CullPool()
    {
        for(int x = 0; x < m_poolContent.Count; x++)
        {
            PoolIdentifier identifier = m_poolContent[x].m_identifier;
            if (this.IsInstanceCullingRequired(identifier) == true)
		    {
			    this.CullExcessiveInstances(identifier);
		    }
        }
    }
	/// <summary>
	/// Removes unused instances in the pool beyond the default cull amount.
	/// </summary>
	/// <param name="poolIdentifier"></param>
	public void CullPool(PoolIdentifier poolIdentifier)
    {
        if (this.IsInstanceCullingRequired(poolIdentifier) == true)
		{
			this.CullExcessiveInstances(poolIdentifier);
		}
    }

    /// <summary>
    /// Despawns all instances currently spawned.
    /// </summary>
    public void DespawnPool()
    {
        for(int x = 0; x < m_poolContent.Count; x++)
        {
            this.DespawnPool(m_poolContent[x].m_identifier);
        }
    }
	/// <summary>
	/// Despawns all instances currently spawned.
	/// </summary>
	/// <param name="poolIdentifier"></param>
	public void DespawnPool(PoolIdentifier poolIdentifier)
    {
        // Despawn
        PoolContent content = m_poolContent[poolIdentifier.Index];
        for (int instanceIndex = 0; instanceIndex < content.m_instances.Count; instanceIndex++)
        {
            if ((content.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) != 0)
            {
                this.SetInstanceSpawnState(poolIdentifier, instanceIndex, false);
            }
        }
    }

    public PoolIdentifier GetPool(String poolName)
    {
        for(int x = 0; x < m_poolContent.Count; x++)
        {
            // Case-insensitive ordinal match. The first pool with the name wins, and null means no
            // pool matched.
            if(String.Equals(poolName, m_poolProperties[x].m_poolName, StringComparison.OrdinalIgnoreCase) == false)
            {
                continue;
            }
            return m_poolContent[x].m_identifier;
        }

        return null;
    }

	/// <summary>
	/// Spawns (or expands) an instance assosciated with a prefab in the pool.
	/// </summary>
	/// <param name="poolIdentifier">The pool to spawn from.</param>
	/// <returns>A game object response.</returns>
	public GameObject Spawn(PoolIdentifier poolIdentifier)
	{
        // Ensure the prefab pool is prepared before spawning
        if (this.IsPrefabPoolPrepared(poolIdentifier) == false)
        {
            // Not prepared means not initialised: an asset bundle still loading, a missing prefab,
            // or OnDemand without an InitialisePool call. Callers must handle null.
            return null;
        }

        PoolContent content = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];

		// Find a free instance
		GameObject instance = this.SpawnFreeInstance(poolIdentifier);
		// Fallback order: a free instance, then a new one while below m_maximumSize or with
		// ExpandIfFull set, then recycling the oldest spawned instance with CycleUsed. With none
		// of these the result is null.
		if(instance == null)
		{
			// Determine if the pool can expand
			bool needsExpand = content.m_instances.Count < poolProperties.m_maximumSize;
			bool forceExpand = (poolProperties.m_behaviour & PoolProperties.Behaviour.ExpandIfFull) != 0;
			
			// Expand the pool if required
			if(needsExpand == true || forceExpand == true)
			{
				if(forceExpand == true && needsExpand == false)
				{
				}
				
				instance = this.SpawnNewInstance(poolIdentifier);
			}
			else if((poolProperties.m_behaviour & PoolProperties.Behaviour.CycleUsed) != 0)
			{
				instance = this.SpawnOldestInstance(poolIdentifier);
			}
		}
		
		return instance;
	}

	/// <summary>
	/// Despawns (sets inactive) the instance if it is associated with a prefab in the pool.
	/// </summary>
	/// <param name="instance">The instance to despawn.</param>
	/// <returns>Result of despawn.</returns>
	public bool Despawn(GameObject instance)
	{
		// A zero delay despawns immediately, without starting a coroutine.
		return this.Despawn(instance, 0.0f);
	}
	/// <summary>
	/// Despawns (sets inactive) the instance if it is associated with a prefab in the pool.
	/// </summary>
	/// <param name="poolIdentifier">The pool the instance belongs to.</param>
	/// <param name="instance">The instance to despawn.</param>
	/// <returns>Result of despawn.</returns>
	public bool Despawn(PoolIdentifier poolIdentifier, GameObject instance)
    {
        return this.Despawn(poolIdentifier, instance, 0.0f);
    }
	/// <summary>
	/// Despawns (sets inactive) the instance if it is associated with a prefab in the pool after a delay.
	/// </summary>
	/// <param name="instance">The instance to despawn.</param>
	/// <param name="despawnDelay">The length of time to wait before despawning the instance.</param>
	/// <returns>Result of despawn.</returns>
	public bool Despawn(GameObject instance, float despawnDelay)
	{
		// Reject null references
		if(instance == null)
		{
			return false;
		}

		int lookup;
		if(m_objectLookup.TryGetValue(instance, out lookup) == true)
		{
            int poolIndex = (lookup >> 16) & 0xFFFF;
            int instanceIndex = lookup & 0xFFFF;

            PoolContent poolContent = m_poolContent[poolIndex];

            // If there is no delay, instantly despawn to save state testing
            if (despawnDelay == 0.0f)
            {
                this.SetInstanceSpawnState(poolContent.m_identifier, instanceIndex, false);
            }
            // Otherwise, use a coroutine to rerun the method after a delay
            else
            {
                // StartCoroutine runs the coroutine up to its first yield at once, so a negative
                // delay still despawns within this call.
                this.StartCoroutine(this.DelayInstanceDespawn(poolContent.m_identifier, instanceIndex, despawnDelay));
            }
			
			return true;
		}
        // This instance wasn't spawned from a Pool Manager.
		
		return false;
	}
	/// <summary>
	/// Despawns (sets inactive) the instance if it is associated with a prefab in the pool.
	/// </summary>
	/// <param name="poolIdentifier">The pool the instance belongs to.</param>
	/// <param name="instance">The instance to despawn.</param>
	/// <param name="despawnDelay">The length of time to wait before despawning the instance.</param>
	/// <returns>Result of despawn.</returns>
	public bool Despawn(PoolIdentifier poolIdentifier, GameObject instance, float despawnDelay)
	{
        // Ensure the prefab pool is prepared before spawning
        if (this.IsPrefabPoolPrepared(poolIdentifier) == false)
        {
            // An uninitialised pool holds no instances. Under OnFirstUse the check above has
            // already tried to initialise it.
            return false;
        }

        // Reject null references
        if (instance == null)
		{
			return false;
		}

		int lookup;
        if ((m_objectLookup.TryGetValue(instance, out lookup) == true))
		{
            // Unlike the overload without a pool, an instance belonging to another pool is
            // rejected and left untouched.
            int poolIndex = (lookup >> 16) & 0xFFFF;
            int instanceIndex = lookup & 0xFFFF;

            // Despawn only reacts to instances that have their parent in the allocated pool
            if (poolIndex == poolIdentifier.Index)
			{
                // If there is no delay, instantly despawn to save state testing
                if (despawnDelay == 0.0f)
                {
                    this.SetInstanceSpawnState(poolIdentifier, instanceIndex, false);
                }
                // Otherwise, use a coroutine to rerun the method after a delay
                else
                {
                    this.StartCoroutine(this.DelayInstanceDespawn(poolIdentifier, instanceIndex, despawnDelay));
                }

                return true;
			}
		}
        // This instance wasn't spawned from a Pool Manager.
		
		return false;
	}
    /// <summary>
    /// Queries the current <see cref="SpawnState"/> of an instance spawned from the prefab pool.
    /// </summary>
    /// <param name="instance">The instance to be queried.</param>
    /// <returns>The <see cref="SpawnState"/> of the instance.</returns>
    public SpawnState GetState(GameObject instance)
    {
        int lookup;
        if (m_objectLookup.TryGetValue(instance, out lookup) == true)
        {
            int poolIndex = (lookup >> 16) & 0xFFFF;
            int instanceIndex = lookup & 0xFFFF;

            PoolContent poolContent = m_poolContent[poolIndex];
            
            return (poolContent.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) != 0 ? SpawnState.Spawned : SpawnState.Despawned;

        }
        // This instance wasn't spawned from a Pool Manager.

        return SpawnState.Unknown;
    }
    /// <summary>
    /// Queries the current <see cref="SpawnState"/> of an instance spawned from the prefab pool.
    /// </summary>
    /// <param name="poolIdentifier">The prefab pool to query.</param>
    /// <param name="instance">The instance to be queried.</param>
    /// <returns>The <see cref="SpawnState"/> of the instance.</returns>
    public SpawnState GetState(PoolIdentifier poolIdentifier, GameObject instance)
    {
        PoolContent content = m_poolContent[poolIdentifier.Index];

        // Linear search instead of the packed lookup, so it only finds instances of the given
        // pool.
        for (int instanceIndex = 0; instanceIndex < content.m_instances.Count; instanceIndex++)
        {
            if (content.m_instances[instanceIndex] != instance)
            {
                continue;
            }

            return (content.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) != 0 ? SpawnState.Spawned : SpawnState.Despawned;
        }

        return SpawnState.Unknown;
    }


	private void Start()
	{
		this.ValidatePoolProperties();
		// Content and the lookup are only created here, so AddPool and the other public calls need
		// Start to have run first.
		this.InitialisePoolContentsList();

        if(m_initialisationPoint == InitialisationPoint.SceneLoaded)
        {
            for (int x = 0; x < m_poolProperties.Count; x++)
            {
                this.InitialisePoolContent(m_poolContent[x].m_identifier);
            }
        }

        // Initialise time since manager may be a singleton, time since startup is more useful than the value of Time.time
        m_timeLastFrame = Time.realtimeSinceStartup;
	}

	private void Update()
    {
        // Get the independent time difference from the last frame. This is required to find the time difference
        // between respawns of prefabs that ignore the time scale. Time.realtimeSinceStartup is used because the time 
		// scale may be already scaled.  Using Time.realtimeSinceStartup yields the correct time.
        float time = Time.realtimeSinceStartup;
        // A 5 second stall is clamped below to a delta of 1, so delayed despawns and culls that
        // ignore the time scale advance at most one second per frame.
        m_independentDelta = time - m_timeLastFrame;

        // Clamp the independent delta to prevent destructive edge case behaviour (for example releasing alt + tab)
        m_independentDelta = Mathf.Clamp(m_independentDelta, 0.0f, MaximumDelta);

        // Log this frames time ready for the next frame
        m_timeLastFrame = time;
    }

	private GameObject SpawnFreeInstance(PoolIdentifier poolIdentifier)
	{
        PoolContent content = m_poolContent[poolIdentifier.Index];

		// The first despawned entry wins, so low indices are reused first.
		int instanceIndex = content.m_instanceState.FindIndex(entry => (entry & PoolContent.InstanceState.Spawned) == 0);
		if(instanceIndex == -1)
		{
			return null;
		}

		this.SetInstanceSpawnState(poolIdentifier, instanceIndex, true);
		return content.m_instances[instanceIndex];
	}

	private GameObject SpawnNewInstance(PoolIdentifier poolIdentifier)
	{
		int instanceIndex = this.AddInstanceToPool(poolIdentifier);
		
		this.SetInstanceSpawnState(poolIdentifier, instanceIndex, true);

        PoolContent content = m_poolContent[poolIdentifier.Index];
		return content.m_instances[instanceIndex];
	}

	private GameObject SpawnOldestInstance(PoolIdentifier poolIdentifier)
	{
        int oldestInstance = -1;

        PoolContent content = m_poolContent[poolIdentifier.Index];
		for(int x = 0; x < content.m_instances.Count; x++)
		{
            if ((content.m_instanceState[x] & PoolContent.InstanceState.Spawned) == 0)
			{
				continue;
			}

			if(oldestInstance == -1)
			{
				oldestInstance = x;
			}
			else
			{
				long oldest = content.m_birthTime[oldestInstance];
				long contender = content.m_birthTime[x];

				// Use the smaller tick as the older instance
				if(contender < oldest)
				{
					oldestInstance = x;
				}
			}
		}
		
		if(oldestInstance != -1)
		{
            // Respawning an already active instance only refreshes its birth tick. SetActive(true)
            // on an active object sends no OnEnable, so any per-spawn reset is up to the caller.
            this.SetInstanceSpawnState(poolIdentifier, oldestInstance, true);
		}
		
		// Null only when no instance is spawned, for example a pool with no instances and maximum
		// size 0.
		return (oldestInstance == -1 ? null : content.m_instances[oldestInstance]);
	}
	
	private void SetInstanceSpawnState(PoolIdentifier poolIdentifier, int instanceIndex, bool spawned)
	{
		// Enable/disable the instance and store the birth tick if spawned
        PoolContent content = m_poolContent[poolIdentifier.Index];
		PoolProperties properties = m_poolProperties[content.m_identifier.Index];
		
		// DelayedDespawning is cleared before either branch. A pending DelayInstanceDespawn for this
		// index then stops on its next check, so respawning an instance cancels its delayed
		// despawn and an immediate despawn takes its place.
		// Remove the delayed despawn flag
		content.m_instanceState[instanceIndex] &= ~PoolContent.InstanceState.DelayedDespawning;

		if(spawned == true)
        {
            content.m_instanceState[instanceIndex] |= PoolContent.InstanceState.Spawned;

			// Birth ticks only order instances for SpawnOldestInstance. A recycled instance gets a
			// fresh tick and becomes the newest.
			content.m_birthTime[instanceIndex] = DateTime.Now.Ticks;

			content.m_instances[instanceIndex].SetActive(true);
		}
		else
		{
			content.m_instanceState[instanceIndex] &= ~PoolContent.InstanceState.Spawned;

			content.m_instances[instanceIndex].SetActive(false);
			// ExternalOwnership only skips re-parenting on despawn. AddInstanceToPool parents
			// every new instance to this transform regardless.
			if((properties.m_behaviour & PoolProperties.Behaviour.ExternalOwnership) == 0)
			{
				content.m_instances[instanceIndex].transform.parent = transform;
			}

            // The Culling flag allows one delayed cull per pool at a time. A zero delay culls at
            // once, inside this despawn.
            if ((properties.m_behaviour & PoolProperties.Behaviour.AutomaticCulling) != 0 && (content.m_poolState & PoolContent.PoolState.Culling) == 0 && this.IsInstanceCullingRequired(poolIdentifier) == true)
			{
                if(properties.m_cullDelay == 0.0f)
                    this.CullExcessiveInstances(poolIdentifier);
                else
                    this.StartCoroutine(this.DelayInstanceCulling(poolIdentifier));
			}
        }
	}

	private int AddInstanceToPool(PoolIdentifier poolIdentifier)
	{		
        PoolContent content = m_poolContent[poolIdentifier.Index];
        PoolProperties properties = m_poolProperties[content.m_identifier.Index];

		GameObject prefab = properties.m_prefab;
		GameObject instance = GameObject.Instantiate(prefab) as GameObject;
		instance.transform.parent = transform;
		
		// New instances stay inactive and unspawned until SetInstanceSpawnState marks them.
		instance.gameObject.SetActive(false);
		
		// For pool "Bullet" on a manager object named "Pools" this gives "Bullet (via 'Pools')".
		string instanceName = string.Format("{0} (via '{1}')", properties.m_poolName, name);
		instance.gameObject.name = instanceName;
		
		content.m_instances.Add(instance);
		// The instance, birth-time and state lists stay index-aligned, so every add or remove must
		// touch all three.
		content.m_birthTime.Add(0);
        content.m_instanceState.Add(default(PoolContent.InstanceState));

        // Create a 'lookup' than encodes rapid for the pool. This avoids nested iteration for quick lookups
        // for the pool and instance index to avoid the poll manager having to otherwise iterate over all
        // pools/instances to find the parent.
        int fastLookup = (poolIdentifier.Index << 16) | (content.m_instances.Count - 1);

        m_objectLookup.Add(instance, fastLookup);

        return content.m_instances.Count - 1;
	}
	
	private void CullExcessiveInstances(PoolIdentifier poolIdentifer)
	{
		PoolProperties properties = m_poolProperties[poolIdentifer.Index];
		PoolContent content = m_poolContent[poolIdentifer.Index];

        // Cull timers only run for one instance
        content.m_poolState &= ~PoolContent.PoolState.Culling;
        // Clearing Culling above also ends a pending DelayInstanceCulling wait on its next frame,
        // since that coroutine checks the flag. A cull size at or above the instance count does
        // nothing.
        int cullCount = content.m_instances.Count - properties.m_cullSize;
		if(cullCount <= 0)
        {
			return;
        }
			
		// Walks backwards so that RemoveAt only shifts entries already visited. Spawned instances
		// are skipped, so fewer than cullCount may go. With 10 instances, cull size 6 and indices
		// 8 and 9 spawned, indices 7 down to 4 are destroyed, leaving 6.
		for(int instanceIndex = content.m_instances.Count - 1, culledInstanceCount = 0; instanceIndex >= 0 && culledInstanceCount < cullCount; --instanceIndex)
		{
            if ((content.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) == 0)
			{
				m_objectLookup.Remove(content.m_instances[instanceIndex]);
				
				GameObject.Destroy(content.m_instances[instanceIndex]);
			
				content.m_birthTime.RemoveAt(instanceIndex);
				content.m_instances.RemoveAt(instanceIndex);
				content.m_instanceState.RemoveAt(instanceIndex);
				
				culledInstanceCount++;
			}
		}

		for(int instanceIndex = 0; instanceIndex < content.m_instances.Count; instanceIndex++)
		{
			m_objectLookup[content.m_instances[instanceIndex]] = (poolIdentifer.Index << 16) | instanceIndex;
		}
	}
	
	private void ValidatePoolProperties()
	{
		int noPoolName = 0;
		int invalidPoolSize = 0;
		foreach(PoolProperties poolProperty in m_poolProperties)
		{
			if(poolProperty.m_poolName == null)
			{
				noPoolName++;
			}
			
			if(((poolProperty.m_behaviour & PoolProperties.Behaviour.ExpandIfFull) == 0) && (poolProperty.m_maximumSize == 0))
			{
				invalidPoolSize++;
			}
		}
		
		if(noPoolName > 0)
		{
		}
		
		if(invalidPoolSize > 0)
		{
		}
	}

    private void InitialisePoolContentsList()
    {
        m_poolContent = new List<PoolContent>(m_poolProperties.Count);
        m_objectLookup = new Dictionary<GameObject, int>();
        for (int x = 0; x < m_poolProperties.Count; x++)
        {
            m_poolContent.Add(new PoolContent(x));
        }
    }

	private void InitialisePoolContent(PoolIdentifier poolIdentifier)
	{
        PoolProperties properties = m_poolProperties[poolIdentifier.Index];
        PoolContent content = m_poolContent[poolIdentifier.Index];

        // If already initialised, do not reinitialise
        if ((content.m_poolState & PoolContent.PoolState.Initialised) != 0)
        {
            return;
        }

        // Ensure that the prefab has been set
        if (properties.m_poolSource == PoolProperties.Source.Resource && string.IsNullOrEmpty(properties.m_resourceName) == false)
        {
            // Loads synchronously on every initialisation. After ResetPool this reloads the
            // cleared prefab.
            properties.m_prefab = Resources.Load(properties.m_resourceName) as GameObject;
        }
        else if (properties.m_poolSource == PoolProperties.Source.AssetBundle && string.IsNullOrEmpty(properties.m_resourceName) == false)
        {
            if ((content.m_poolState & PoolContent.PoolState.Loading) == 0)
            {
                content.m_poolState |= PoolContent.PoolState.Loading;
                this.StartCoroutine(this.InitialisePoolContentAssetBundle(poolIdentifier));
            }

            // Initialise is delayed to a later time via the coroutine to defer the IsPrefabPoolPrepared method until the 
            // content is ready. Even if the asset bundle is cached due to coroutines executing on the next game loop at the
            // earliest. Due to this, the method will defer the pool preparation test assuming that the CRC/AB will not be
            // cached. This can be bad for scheduling.
            return;
        }

        // With no prefab the pool stays uninitialised, so Spawn returns null until a prefab is set
        // and initialisation runs again.
        if (properties.m_prefab == null)
        {
            return;
        }

        // Create the set of instances in the pool
        int initalInstanceCount = properties.m_initialSize;
        content.m_instances = new List<GameObject>(initalInstanceCount);
        content.m_birthTime = new List<long>(initalInstanceCount);
        content.m_instanceState = new List<PoolContent.InstanceState>(initalInstanceCount);
        // An m_initialSize of zero still marks the pool initialised with empty lists. Spawn then
        // grows it on demand.
        for (int instanceIndex = 0; instanceIndex < initalInstanceCount; instanceIndex++)
        {
            AddInstanceToPool(poolIdentifier);
        }

        // Activate the instances for one frame if required
        if ((properties.m_behaviour & PoolProperties.Behaviour.ActiveForOneFrame) != 0)
        {
            // Instances were created inactive. Activating them here fires OnEnable now and
            // OnDisable when DisableInstanceNextFrame runs next frame.
            for (int x = 0; x < content.m_instances.Count; x++)
            {
                content.m_instances[x].SetActive(true);
                this.StartCoroutine(this.DisableInstanceNextFrame(content.m_instances[x]));
            }
        }

        // Set that the pool has been initialized
        content.m_poolState |= PoolContent.PoolState.Initialised;
	}

    private IEnumerator DisableInstanceNextFrame(GameObject go)
    {
        // Wait for the first frame to yield, then move on to the next line
        yield return null;
        go.SetActive(false);
    }

    private IEnumerator InitialisePoolContentAssetBundle(PoolIdentifier poolIdentifier)
    {
        PoolProperties thisProperties = m_poolProperties[poolIdentifier.Index];
        PoolContent thisContent = m_poolContent[poolIdentifier.Index];

        // A null handle ends the load and leaves the pool uninitialised.
        AssetHandle assetHandle = AssetManager.LoadAsset(thisProperties.m_resourceName, null, typeof(GameObject));
        if (assetHandle == null)
        {
            thisContent.m_poolState &= ~PoolContent.PoolState.Loading;
            yield break;
        }

        // Polls once per frame until loaded. The pool reports unprepared meanwhile.
        while (assetHandle.IsReady == false)
        {
            yield return null;
        }

        thisContent.m_poolState &= ~PoolContent.PoolState.Loading;
        thisProperties.m_prefab = assetHandle.Asset as GameObject;
        assetHandle.ClearAsset(false);

        // Initialised is set only after instances exist, so Spawn returns null until the load
        // finishes.
        if (thisProperties.m_prefab == null)
        {
            yield break;
        }

        // Create the set of instances in the pool
        int initalInstanceCount = thisProperties.m_initialSize;
        thisContent.m_instances = new List<GameObject>(initalInstanceCount);
        thisContent.m_birthTime = new List<long>(initalInstanceCount);
        thisContent.m_instanceState = new List<PoolContent.InstanceState>(initalInstanceCount);
        for (int instanceIndex = 0; instanceIndex < initalInstanceCount; instanceIndex++)
        {
            AddInstanceToPool(poolIdentifier);
        }

        // Set that the pool has been initialized
        thisContent.m_poolState |= PoolContent.PoolState.Initialised;
    }

    // Returns true if there are excessive instances
    private bool IsInstanceCullingRequired(PoolIdentifier poolIdentifier)
	{
		// Culling is needed only when the pool holds more than m_cullSize instances and no more
		// than m_cullSize of them are spawned. With cull size 4 and 7 instances, 3 spawned gives
		// true and 5 spawned gives false.
		PoolProperties properties = m_poolProperties[poolIdentifier.Index];
        PoolContent content= m_poolContent[poolIdentifier.Index];
		
		if(content.m_instances.Count <= properties.m_cullSize)
		{
			return false;
		}
		
		int spawnedCount = 0;
		
		for(int instanceIndex = 0; instanceIndex < content.m_instanceState.Count; ++instanceIndex)
		{
            if ((content.m_instanceState[instanceIndex] & PoolContent.InstanceState.Spawned) != 0)
			{
				spawnedCount++;
			}
		}
		
		if(spawnedCount > properties.m_cullSize)
		{
			return false;
		}
		
		return true;
	}

	private bool IsPrefabPoolPrepared(PoolIdentifier poolIdentifier)
	{
        PoolContent content = m_poolContent[poolIdentifier.Index];
		
		if((content.m_poolState & PoolContent.PoolState.Initialised) == 0)
		{
			// Initialise the pool if required, this leads to less memory usage
			if(m_initialisationPoint == InitialisationPoint.OnFirstUse)
			{
                this.InitialisePoolContent(poolIdentifier);
			}
		}

        // Under SceneLoaded or OnDemand this only reports the state and never initialises.
        return (content.m_poolState & PoolContent.PoolState.Initialised) != 0;
	}
	
    private IEnumerator DelayInstanceDespawn(PoolIdentifier poolIdentifier, int instanceIndex, float despawnDelay)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];

        poolContent.m_instanceState[instanceIndex] |= PoolContent.InstanceState.DelayedDespawning;

        float timePassed = 0.0f;
        while (timePassed < despawnDelay)
        {
            // SetInstanceSpawnState clears DelayedDespawning. If the instance was despawned or
            // respawned meanwhile, the wait ends without despawning it again.
            bool stillRequiresDespawn = (poolContent.m_instanceState[instanceIndex] & PoolContent.InstanceState.DelayedDespawning) != 0;
            if(stillRequiresDespawn == true)
            {
                yield return null;
            }
            else
            {
                yield break;
            }

            bool ignoreTimeScale = (poolProperties.m_behaviour & PoolProperties.Behaviour.IgnoreTimeScale) != 0 ? true : false;
            // Time is added after the yield, so the first waited frame counts. Scaled
            // Time.deltaTime stands still while the time scale is zero, and the independent delta
            // is capped at MaximumDelta per frame. A 2 second delay at time scale 0.5 takes about
            // 4 real seconds unless IgnoreTimeScale is set.
            timePassed += ignoreTimeScale == true ? m_independentDelta : Time.deltaTime;
        }

        // Despawn the instance
        this.SetInstanceSpawnState(poolIdentifier, instanceIndex, false);
    }

    private IEnumerator DelayInstanceCulling(PoolIdentifier poolIdentifier)
    {
        PoolContent poolContent = m_poolContent[poolIdentifier.Index];
        PoolProperties poolProperties = m_poolProperties[poolIdentifier.Index];

        // Log that culling is taking place to prevent multiple coroutines from starting
        poolContent.m_poolState |= PoolContent.PoolState.Culling;
        float timePassed = 0.0f;
        while (timePassed < poolProperties.m_cullDelay)
        {
            // CullExcessiveInstances clears the Culling flag, so a cull that ran in the meantime
            // ends this wait.
            if ((poolContent.m_poolState & PoolContent.PoolState.Culling) != 0)
            {
                yield return null;
            }
            else
            {
                yield break;
            }

            bool ignoreTimeScale = (poolProperties.m_behaviour & PoolProperties.Behaviour.IgnoreTimeScale) != 0 ? true : false;
            timePassed += ignoreTimeScale == true ? m_independentDelta : Time.deltaTime;
        }

        // Checked again after the delay, since instances may have been spawned during the wait.
        if (this.IsInstanceCullingRequired(poolIdentifier) == true)
        {
            this.CullExcessiveInstances(poolIdentifier);
        }
    }
}
