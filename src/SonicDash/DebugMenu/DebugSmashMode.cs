
namespace SonicDash.DebugMenu
{
    using UnityEngine;
    using SonicDash.Constants;
    using SonicDash.Player;
    
    public class DebugSmashMode : MonoBehaviour
    {
        /// <summary>
        /// Puts the running character into smash mode for its smash time.
        /// </summary>
        public void TriggerSmashMode()
        {
            if (Team.Instance != null && Team.Instance.CurrentCharacter != null)
            {
                Team.Instance.CurrentCharacter.SetSmashMode(true);
            }
        }
    }
}
