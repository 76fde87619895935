/*
 * Every frame, rebuilds a text report of AssetBundleManager.Contents and writes it into the Text
 * component on the same GameObject. Start must find that component first, and while it is missing
 * Update does no work.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class AssetBundleDebugHelper : MonoBehaviour
{
    private Text m_text = null;

	// Use this for initialization
	void Start ()
    {
        // If the GameObject has no Text component this stays null, and every Update skips the
        // report.
        m_text = gameObject.GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        if ( m_text != null )
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat( "{0}\n", "1601221403" );
            stringBuilder.AppendFormat( "{0}\n", "com.example.gameapp" );
            stringBuilder.AppendLine( string.Empty );

            foreach ( var kvPair in AssetBundleManager.Contents )
            {
                stringBuilder.AppendFormat( "{0}\n", kvPair.Key );
                // isReady is true once the entry holds a loaded bundle, and the CRC prints as
                // uppercase hex, so 255 shows as FF.
                stringBuilder.AppendFormat( "\t- CRC : {0} .. isReady : {1}\n", kvPair.Value.m_crc.ToString( "X" ), ( kvPair.Value.m_assetBundle != null ).ToString() );
                stringBuilder.AppendFormat( "\t- isLatest : {0} .. loadInProgress : {1}\n", kvPair.Value.m_isLatest.ToString(), kvPair.Value.m_loadInProgress.ToString() );
                stringBuilder.AppendLine( string.Empty );
            }

            // The whole text is replaced each frame, so entries removed from Contents vanish on
            // the next update.
            m_text.text = stringBuilder.ToString();
        }
    }
}
