/*
 * Holds serialized bundling settings and a list of named asset paths. Only the asset list can be
 * read and replaced from outside; the scene flag and split size are read-only, and the other
 * settings have no public accessors here.
 */
using System;
using UnityEngine;

public class AssetBundleManifest: ScriptableObject
{
	[SerializeField]	private bool				m_recurseIntoFolders;
	[SerializeField]	private string[]			m_dataToBundle;
	[SerializeField]	private AssetInfo[]			m_assets;

	[SerializeField]	private bool				m_isSceneBundle;
	[SerializeField]	private bool				m_excludeTextures;
	[SerializeField]	private int					m_splitSize = -1;

	public AssetInfo[]	assets
	{ 
		get { return m_assets; }
		set { m_assets = value; }
	}

	public bool			IsSceneBundle				{	get { return m_isSceneBundle; }	}
	public int			SplitSize					{	get { return m_splitSize; }	}

	[Serializable]
	public struct				AssetInfo
	{
		public string			name;
		public string			path;

		public				AssetInfo( string name, string path )
		{
			this.name	= name;
			this.path	= path;
		}

		/// <summary>
		/// Computed by HLCRC32.GenerateInt from name on every read, so it follows changes to name,
		/// and path never affects it.
		/// </summary>
		public int				crc			{	get { return HLCRC32.GenerateInt( name ); }}
	}
}
