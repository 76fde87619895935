/*
 * For non-VIP players who have completed the events tutorial phase and have enough total runs,
 * each call updates a per-day counter in player state. It then queues the VIP dialog page when
 * that counter equals a configured value.
 */
using UnityEngine;
using System;


using SonicDash.UI;
using SonicDash.FTUE;

namespace SonicDash.Vip
{
    public class DailyVipUpsellManager : MonoSingleton<DailyVipUpsellManager>
    {
        /// <summary>
        /// The dialog is queued only when the daily counter equals this value exactly, not when it
        /// exceeds it.
        /// </summary>
        [SerializeField]
        private int m_firstVipUpsellCount;

        [SerializeField]
        private int m_numberRunsBeforeVIPUpsell = 7;

        /// <summary>
        /// Shows the vip upsell.
        /// </summary>
        public void ShowVipUpsell()
        {
            if (MonoSingleton<VipManager>.Instance.IsVip == false &&
                MonoSingleton<FTUEManager>.Instance.IsPhaseComplete(FTUEManager.Phase.FTUE_Events) &&
                MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile) >= m_numberRunsBeforeVIPUpsell)
            {
                using (var writer = new NonCriticalPlayerStateWriter())
                {
                    // On a new day the stored date is reset instead of the counter being
                    // incremented.
                    if (PlayerState.Instance.CurrentVipUpsellDailyDate != System.DateTime.Today)
                    {
                        writer.PlayerState.ResetVipUpsellDailyDate(System.DateTime.Today);
                    }
                    else
                    {
                        writer.PlayerState.IncrementVipUpsellDailyCounter();
                    }
                }

                if (PlayerState.Instance.CurrentVipUpsellDailyCounter == m_firstVipUpsellCount)
                {
                    DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.vip_main, null, null);
                }
            }
        }
    }
}
