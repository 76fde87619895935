/*
 * Exposes the three language behaviours through static properties that FindLanguageBehaviours
 * fills. Each lookup first asks the GameObject cached from an earlier lookup for the component.
 * Only when that fails does it fall back to a scene-wide search, caching the object that search
 * finds. The properties stay unset until FindLanguageBehaviours runs, and a behaviour that cannot
 * be found sets its property to null.
 */
using UnityEngine;

namespace Lorsalio.Localisation
{
public class HLLanguage
{
    static GameObject s_languageObject = null;

    public static HLLanguageState State
    {
        get;
        set;
    }

    public static HLLanguageStrings Strings
    {
        get;
        set;
    }

    public static HLLanguageUtilities Utilities
    {
        get;
        set;
    }

    /// <summary>
    /// Points State, Strings and Utilities at the language behaviours loaded at boot.
    /// </summary>
    public static void FindLanguageBehaviours()
    {
        State = FindLanguageBehaviour<HLLanguageState>();
        Strings = FindLanguageBehaviour<HLLanguageStrings>();
        Utilities = FindLanguageBehaviour<HLLanguageUtilities>();
    }

    static BehaviourType FindLanguageBehaviour<BehaviourType>() where BehaviourType : MonoBehaviour
    {
        BehaviourType behaviour = null;
        if (s_languageObject != null)
        {
            behaviour = s_languageObject.GetComponent<BehaviourType>();
        }
        if (behaviour == null)
        {
            behaviour = UnityEngine.Object.FindObjectOfType(typeof(BehaviourType)) as BehaviourType;
            // A failed search keeps the previously cached object rather than clearing it.
            s_languageObject = behaviour != null ? behaviour.gameObject : s_languageObject;
        }
        return behaviour;
    }
}

} // namespace Lorsalio.Localisation
