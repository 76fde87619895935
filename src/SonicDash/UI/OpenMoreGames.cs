/*
 * Public method that calls Ads.ShowMoreApps, e.g. from a button event.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class OpenMoreGames : MonoBehaviour
    {
        public void OpenPage()
        {
            Lorsalio.Ads.ShowMoreApps();
        }
    }
}
