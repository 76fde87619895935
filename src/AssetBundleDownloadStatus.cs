/*
 * Holds an XML-serializable record of downloaded asset bundles with their CRCs, a list of keys and
 * a catalog version counter. Bundle entries and keys are kept unique by a linear search before
 * anything is added. SetDownloadedBundleCRC and GetCRCForBundle share the same name matching, so a
 * name written by one is found by the other.
 */
using UnityEngine;

using System.Collections.Generic ;
using System.Xml.Serialization ;
using System.Xml ;

[System.Serializable]
[XmlRoot( "AssetBundleDownloadStatus" )]
public class AssetBundleDownloadStatus
{
  /// <summary>
  /// One bundle entry, written as a Bundle element carrying name and crc attributes.
  /// </summary>
  [System.Serializable]
  public class DownloadStatus
  {
    [XmlAttribute( "name" )]
    public string     m_bundleName ;

    [XmlAttribute( "crc" )]
    public int        m_crc ;

    /// <summary>
    /// XmlSerializer needs this parameterless constructor to create entries while reading.
    /// </summary>
    public DownloadStatus()
    {
      m_bundleName  = null ;
      m_crc         = 0 ;
    }

    public DownloadStatus( string name , int crc )
    {
      m_bundleName  = name ;
      m_crc         = crc ;
    }

    public string BundleName
    {
      get { return m_bundleName ; }
    }

    public int CRC
    {
      get { return m_crc ; }
    }

    public void SetCRC( int crc )
    {
      m_crc = crc ;
    }
  } // DownloadStatus

	[XmlAttribute ("catalogVersion" )]
  public int m_catalogVersion ;

  [XmlArray( "AssetBundles" )]
  [XmlArrayItem( "Bundle" )]
  public List<DownloadStatus> m_downloadsStatus = new List<DownloadStatus>() ;

  [XmlArray( "KeyList" )]
  [XmlArrayItem( "Key" )]
  public List<string> m_keyList = new List<string>() ;

  /// <summary>
  /// Overwrites the CRC of the first entry with this name, or appends a new entry, so repeated
  /// calls never add a second entry for a name.
  /// </summary>
  public void SetDownloadedBundleCRC( string bundleName , int crc )
  {
    for ( int i = 0; i < m_downloadsStatus.Count; i++ )
    {
      if ( m_downloadsStatus[i].BundleName.Equals( bundleName ) )
      {
        m_downloadsStatus[i].SetCRC( crc ) ;
        return ;
      }
    }

    m_downloadsStatus.Add( new DownloadStatus( bundleName , crc ) ) ;
  }

  public int GetCRCForBundle( string bundleName )
  {
    for ( int i = 0; i < m_downloadsStatus.Count; i++ )
    {
      if( m_downloadsStatus[i].BundleName.Equals( bundleName ) )
      {
        return m_downloadsStatus[i].CRC ;
      }
    }

    // A result of 0 means no entry was found, which cannot be told apart from a stored CRC of 0.
    return 0 ;
  }
	public void AddKey( string key )
	{
		// Keys are compared with case-sensitive ordinal string equality, so "A" and "a" are both
		// kept.
		if( !keyExists( key ) )
		{
			
			m_keyList.Add ( key ) ;

		}
	}

	public bool keyExists( string key )
	{
		for ( int i = 0; i < m_keyList.Count; i++ )
		{
			if( m_keyList[i].Equals( key ) )
			{
				return true;
			}
		}	
		return false;
	}

	public void IncrementCatalogVersion ()
	{
		m_catalogVersion++;
	}
}
