using System.Collections;
using UnityEngine;

/// <summary>
/// What callers hold of a bundle: a view of the AssetBundleManager's shared AssetBundleRef.
/// </summary>
public class AssetBundleHandle
{
	private AssetBundleManager.AssetBundleRef	m_ref;

	public AssetBundleHandle( AssetBundleManager.AssetBundleRef assetBundleRef )
	{
		m_ref		= assetBundleRef;
	}

	public AssetBundleManager.AssetBundleRef	Ref		{	get { return m_ref; }	}

	public bool						IsReady				{	get { return m_ref.IsReady; }	}
	public bool						IsLoaded			{	get { return m_ref.IsLoaded; }	}
	public bool						IsLatest			{	get { return m_ref.IsLatest; }	}
	public bool						IsLatestPending		{	get { return m_ref.IsLatestPending; }	}
	public int						CRC					{	get { return m_ref.m_crc; }	}
	public AssetBundle				Bundle				{	get { return m_ref.m_assetBundle; }	}

	public IEnumerator		Load()
	{
		yield return AssetBundleManager.Instance.StartCoroutine( AssetBundleManager.Load( m_ref ) );
	}

	public IEnumerator		UpdateToLatest()
	{
		yield return AssetBundleManager.Instance.StartCoroutine( AssetBundleManager.Instance.UpdateToLatest( m_ref ) );
	}

	/// <summary>Unloads this bundle only; the bundles it requires stay loaded for others.</summary>
	public void				Unload()
	{
		AssetBundleManager.Unload( m_ref, false );
	}
}
