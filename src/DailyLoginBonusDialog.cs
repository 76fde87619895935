/*
 * Shows a daily login bonus slot for the day in m_claimDay. DailyLoginBonusEvents asks
 * DailyLoginBonusManager for that day's claim status when enabled and fires the matching inspector
 * event. DailyLoginBonusPrizeEvent fills an image and a text from the day's first reward product
 * id, using PrizeManager.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SonicDash.Player;
using SonicDash.Inventory;

public class DailyLoginBonusEvents : MonoBehaviour
{
    public int m_claimDay = 0;

    [SerializeField]
    private UnityEvent m_OnEnableClaimed = new UnityEvent();

    [SerializeField]
    private UnityEvent m_OnEnableUnlockedClaim = new UnityEvent();

    [SerializeField]
    private UnityEvent m_OnEnableLockedClaim = new UnityEvent();

    public void OnEnable()
    {
        // The status is one value, so at most one of the three events fires. A status other than
        // these three fires none.
        DailyLoginBonusManager.ClaimStatus claimStatus = MonoSingleton<DailyLoginBonusManager>.Instance.GetClaimStatus(this.gameObject, m_claimDay);

        if (claimStatus == DailyLoginBonusManager.ClaimStatus.claimed)
        {
            m_OnEnableClaimed.Invoke();
        }

        if (claimStatus == DailyLoginBonusManager.ClaimStatus.unlocked_claim)
        {
            m_OnEnableUnlockedClaim.Invoke();
        }
        if (claimStatus == DailyLoginBonusManager.ClaimStatus.locked_claim)
        {
            m_OnEnableLockedClaim.Invoke();        
        }
    }
}



public class DailyLoginBonusPrizeEvent : MonoBehaviour
{
    public int m_claimDay = 0;
    [SerializeField]
    private Image m_prizeImage = null;

    [SerializeField]
    private Text m_prizeDescription = null;

    public void OnEnable()
    {
        string[] prize_ids = MonoSingleton<DailyLoginBonusManager>.Instance.GetRewardProductIdsForDay(m_claimDay);
        
        // With no reward ids the image and text keep what they had. With several ids only the
        // first is shown.
        if(prize_ids.Length > 0)
        {
            string prize = prize_ids[0];
            m_prizeImage.sprite = MonoSingleton<PrizeManager>.Instance.ProductIdToPrizeImage(prize);
			m_prizeDescription.text = MonoSingleton<PrizeManager>.Instance.ProductIdToPrizeText(prize);
        }
    }
}
