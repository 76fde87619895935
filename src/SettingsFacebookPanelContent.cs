/*
 * Shows the settings Facebook panel in one of two layouts: the reward offer until the player has
 * been rewarded for a Facebook login, and the plain layout after that. It also fills in the reward
 * icon and text from the first reward of the "FacebookBox" prize box. The layout is set each time
 * the object is enabled, and again 1.5 seconds after a "FacebookRewardClaimed" event arrives while
 * the panel is showing.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;
using SonicDash.Inventory;

public class SettingsFacebookPanelContent : MonoBehaviour
{
    [SerializeField]
    private GameObject m_rewardContent;
    [SerializeField]
    private GameObject m_simpleContent;
    [SerializeField]
    private Text m_prizeText;
    [SerializeField]
    private LanguageStringIdentifier m_localisationId;

    [SerializeField]
    private PrizeIconController m_prizeIcon;

    private void Start()
    {
        HLEventDispatch.RegisterInterest( "FacebookRewardClaimed", this );
    }
    
    private void OnDestroy()
    {
        HLEventDispatch.UnregisterAllInterests( this );
    }
    
    /// <summary>
    /// Unity cannot start a coroutine on an inactive object, so this check is needed; an inactive
    /// panel refreshes through OnEnable the next time it is shown.
    /// </summary>
    private void Event_FacebookRewardClaimed()
    {
        if( gameObject.activeInHierarchy )
        {
            StartCoroutine( DelayedUpdate() );
        }
    }
    
	IEnumerator DelayedUpdate()
    {
        yield return new WaitForSeconds( 1.5f );
        OnEnable(); // Just refresh
    }

    private void OnEnable()
    {
        // If either layout object is unassigned, neither the layouts nor the reward text and icon
        // are updated.
        if( m_rewardContent != null && m_simpleContent != null )
        {
            if( HasPlayerBeenRewardedForFacebookLogin() )
            {
                m_rewardContent.SetActive( false );
                m_simpleContent.SetActive( true );
            }
            else
            {
                m_rewardContent.SetActive( true );
                m_simpleContent.SetActive( false );
            }

            PopulateFacebookReward();
        }
    }

    private void PopulateFacebookReward()
    {
        PrizeBox prizeBox = MonoSingleton<SonicDash.Inventory.PrizeBoxManager>.Instance.GetPrizeBoxByName("FacebookBox");

        // Icon
        VendorProduct vendorProduct = MonoSingleton<Vendor>.Instance.GetProduct( prizeBox.GetRewardByIndex(0).ProductID );
        m_prizeIcon.RefreshImageWithType(vendorProduct.Category);

        // Reward text
        m_prizeText.text = string.Format( HLLanguage.Strings.GetString( m_localisationId ), prizeBox.GetRewardByIndex(0).RewardInteger );
    }

    private bool HasPlayerBeenRewardedForFacebookLogin()
    {
        return SonicDash.PlayerState.Instance.FacebookLoginRewarded;
    }
}
