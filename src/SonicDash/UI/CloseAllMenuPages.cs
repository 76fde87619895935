/*
 * Exposes closing every menu page through MenuSystem as a public method for UI event wiring.
 */
using UnityEngine;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Navigation/Close All Menu Pages")]
    public class CloseAllMenuPages : MonoBehaviour 
    {
        public void CloseAllPages()
        {
            MenuSystem.Instance.CloseAllPages();
        }
    }
}
