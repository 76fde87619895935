/*
 * Fills a UI text with a localised template whose first placeholder receives the named feature's
 * unlock level plus one, recomputed on each enable.
 */
using Lorsalio.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class FormatFeatureUnlockString : MonoBehaviour
{
    [SerializeField]
    private Text m_targetString;

    [SerializeField]
    private LanguageStringIdentifier m_sourceStringID;

    [SerializeField]
    private string m_featureName;

    private void OnEnable()
    {
        string inputString = HLLanguage.Strings.GetString(m_sourceStringID);
        int featureLevel = FeatureUnlockManager.Instance.GetFeatureUnlockLevelByName(m_featureName);
        // The level is shifted by one for display, so an unlock level of 4 shows as 5.
        m_targetString.text = string.Format(inputString, featureLevel + 1);
    }
}
