
namespace SonicDash.DebugMenu
{
    using UnityEngine;
    using SonicDash.Constants;
    
    public class DebugSmashMode : MonoBehaviour
    {
        /// <summary>
        /// Does nothing.
        /// </summary>
        public void TriggerSmashMode()
        {
        }
    }
}
