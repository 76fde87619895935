using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists every downloadable bundle with its CRC and the assets it holds. The main asset of the
/// "catalog" bundle.
/// </summary>
public class AssetBundleCatalog : ScriptableObject
{
	[Serializable]
	public class AssetBundleData
	{
		[SerializeField]	private string			m_bundleName;
		[SerializeField]	private int				m_crc;
		[SerializeField]	private string			m_requiredBundle;
		[SerializeField]	private bool			m_criticalDownload;
		[SerializeField]	private bool			m_isCommon;
		[SerializeField]	private List<string>	m_assets = new List<string>();

		public string			BundleName			{	get { return m_bundleName; }	set { m_bundleName = value; }	}
		public int				CRC					{	get { return m_crc; }	set { m_crc = value; }	}
		/// <summary>Null when the bundle needs no other bundle.</summary>
		public string			RequiredBundle		{	get { return m_requiredBundle; }	set { m_requiredBundle = value; }	}
		public bool				CriticalDownload	{	get { return m_criticalDownload; }	set { m_criticalDownload = value; }	}
		public bool				IsCommon			{	get { return m_isCommon; }	set { m_isCommon = value; }	}
		public IList<string>	Assets				{	get { return m_assets; }	}
	}

	[SerializeField]	private List<AssetBundleData>	m_bundles = new List<AssetBundleData>();

	public List<AssetBundleData>	Bundles		{	get { return m_bundles; }	}

	/// <summary>The first bundle that lists the asset, else null.</summary>
	public AssetBundleData GetAssetBundleDataForAssetName( string assetName )
	{
		for( int i = 0; i < m_bundles.Count; ++i )
		{
			if( m_bundles[i].Assets.Contains( assetName ) )
			{
				return m_bundles[i];
			}
		}
		return null;
	}

	public AssetBundleData GetAssetBundleDataForBundleName( string bundleName )
	{
		for( int i = 0; i < m_bundles.Count; ++i )
		{
			if( m_bundles[i].BundleName == bundleName )
			{
				return m_bundles[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The bundles whose names start with the base name (a split bundle's parts), in catalog
	/// order; returns how many.
	/// </summary>
	public int GetAssetBundlesForBaseName( string baseName, out List<AssetBundleData> bundles )
	{
		bundles = new List<AssetBundleData>();
		for( int i = 0; i < m_bundles.Count; ++i )
		{
			if( m_bundles[i].BundleName.StartsWith( baseName, StringComparison.Ordinal ) )
			{
				bundles.Add( m_bundles[i] );
			}
		}
		return bundles.Count;
	}
}
