/*
 * Shows one of two child objects depending on whether the player has already had the Facebook
 * login reward. OnEnable makes that choice each time the object is enabled. A
 * "FacebookRewardClaimed" event makes the same choice again while the object is active. Interest
 * in the event is registered in Start and removed in OnDestroy.
 */
using UnityEngine;
using Lorsalio.Localisation;
using SonicDash.FTUE;
using SonicDash.UI.Content;
using SonicDash.Inventory;
using SonicDash.Analytics;

public class SocialBarFacebookContent : MonoBehaviour {

    [SerializeField] private GameObject m_rewardContent;
    [SerializeField] private GameObject m_nonRewardContent;

    private bool ShouldShowReward() {

        return !SonicDash.PlayerState.Instance.FacebookLoginRewarded;

    }

    private void Start() {

        HLEventDispatch.RegisterInterest("FacebookRewardClaimed", this);  
    }

    private void OnDestroy() {

        HLEventDispatch.UnregisterAllInterests(this);  
    }

    private void Event_FacebookRewardClaimed() {
        // OnEnable doubles as a refresh here; an inactive object is skipped because its next
        // enable will make the choice anyway.
        if (gameObject.activeInHierarchy) {
            OnEnable();
        }
    }
    
    private void OnEnable() {

        // If either reference is unassigned, nothing is toggled and both objects keep their
        // current state.
        if (m_rewardContent != null && m_nonRewardContent != null) {
            
                if (ShouldShowReward()) {
                    m_rewardContent.SetActive(true);
                    m_nonRewardContent.SetActive(false);
                } else {
                    m_rewardContent.SetActive(false);
                    m_nonRewardContent.SetActive(true);
                }
        }
    }
}
