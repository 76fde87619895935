using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// The in-game HUD overlay. Section names the part of the run being played, shown by the debug
    /// status bar.
    /// </summary>
    public class GameplayHud : MonoBehaviour
    {
        public string Section
        {
            get;
            set;
        } = string.Empty;
    }
}
