/*
 * A dialog page whose Dismiss reports to AlleLorController that the incentivised video is complete
 * and that third-party ads are inactive, tagging both calls "Unknown".
 */
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Dialog to dismiss an ad
    /// </summary>
    public class AdDismissDialog : DialogPage
    {
        public AdDismissDialog()
        {
        }

        public void Dismiss()
        {
            AlleLorController.Instance.AdsIncentivisedVideoComplete("Unknown");
            AlleLorController.Instance.Ads3rdPartyInactive("Unknown");
        }
    }
}
