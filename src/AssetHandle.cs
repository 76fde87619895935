/*
 * Wraps an AssetManager.AssetRef and reports its load and version state, passing the work to
 * AssetManager. Load and reload run as coroutines on the AssetManager singleton, so callers yield
 * on them.
 */
using System.Collections;
using UnityEngine;

public class AssetHandle
{
	private AssetManager.AssetRef	m_ref;

	public AssetHandle( AssetManager.AssetRef assetBundleRef )
	{
		m_ref		= assetBundleRef;
	}

	public bool						IsReady				{	get { return m_ref.m_asset != null; }	}
	public Object					Asset				{	get { return m_ref.m_asset; }	}
	/// <summary>
	/// True only when the bundle reports itself latest and the CRC stored at load equals the
	/// bundle's current CRC.
	/// </summary>
	public bool						IsLatest			{	get { return m_ref.m_assetBundle.IsLatest && m_ref.m_assetBundle.CRC == m_ref.m_loadedCRC; }	}
	public bool						IsLatestPending		{	get { return m_ref.m_assetBundle.IsLatestPending;	}	}

	public IEnumerator		Load()
	{
		yield return MonoSingleton<AssetManager>.Instance.StartCoroutine( AssetManager.Load( m_ref ) );
	}
	
	public void UnloadBundle()
	{
		AssetManager.UnloadBundle( m_ref );
	}
	
	public IEnumerator	UpdateToLatest()
	{
		// Reloads only when the loaded asset is outdated and a newer version is pending; otherwise
		// the coroutine ends at once.
		if(!IsLatest && IsLatestPending )
		{
			yield return MonoSingleton<AssetManager>.Instance.StartCoroutine( AssetManager.Reload( m_ref ) );
		}
	}

	public void ClearAsset( bool unloadAsset )
	{
		if( unloadAsset )
		{
			AssetManager.UnloadBundle( m_ref );
		}
		else
		{
			// Clears only this reference, so IsReady turns false without calling UnloadBundle.
			m_ref.m_asset	= null;
		}
	}
}
