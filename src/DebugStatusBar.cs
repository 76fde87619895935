/*
 * Fills a debug overlay of UI Text fields. Start writes the version, device and bundle details
 * once and looks up the gameplay HUD, then Update refreshes the server, gameplay-section and ad
 * status labels every frame. Each label is optional, and a null reference skips its line.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.UI.Content;
using Lorsalio;

public class DebugStatusBar : MonoBehaviour
{
    [SerializeField]
    private Text m_versionText;
    [SerializeField]
    private Text m_bundleText;
    [SerializeField]
    private Text m_serverText;
    [SerializeField]
    private Text m_gameplaySectionText;
    [SerializeField]
    private Text m_adRewardedText;
    [SerializeField]
    private Text m_adInterstitialText;

    GameplayHud m_gameplayHUD;

    void Start()
    {
        if (m_versionText != null)
        {
            m_versionText.text = string.Format(
                "Version: {0} - {1} {2}",
				"1.4.0",
                SonicDash.SupportedDevices.getCurrentDeviceType(),
                SonicDash.SupportedFeatures.IsBatchingAndCombiningSupported() ? "Batched" : UnityEngine.SystemInfo.systemMemorySize.ToString()
            );
        }

        if (m_bundleText != null)
        {
            m_bundleText.text = string.Format(
				"{0} - {1} [{2}]",
				"com.example.runnergame",
				"1601221403",
				ServerURLs.MainServer
			);
        }

        // Looked up only once; if no GameplayHud exists at Start, the section label never updates.
        m_gameplayHUD = Object.FindObjectOfType<GameplayHud>();
    }

    void Update()
    {
        if (m_serverText != null && m_serverText.isActiveAndEnabled)
        {
            var dispatchString = ServerDispatch.GetDebugStatusString();
            // Comparing first means the Text is reassigned only when the dispatch status actually
            // changes.
            if (m_serverText.text != dispatchString)
            {
                m_serverText.text = dispatchString;
            }
        }

        if (m_gameplaySectionText != null &&
            m_gameplayHUD != null &&
            m_gameplaySectionText.isActiveAndEnabled)
        {
            // Unlike the server label, this is assigned every frame with no comparison.
            m_gameplaySectionText.text = m_gameplayHUD.Section;

        }

        // The ad labels check only for null, so they update even when their Text is inactive.
        if (m_adRewardedText != null)
        {
            m_adRewardedText.text = Lorsalio.Ads.RewardedStatus;
        }

        if (m_adInterstitialText != null)
        {
            m_adInterstitialText.text = Lorsalio.Ads.InterstitialStatus;
        }
    }
}
