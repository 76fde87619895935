using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// The in-game HUD overlay. Section names the part of the run being played, shown by the debug
    /// status bar; the debug menu can keep it hidden.
    /// </summary>
    public class GameplayHud : MonoBehaviour
    {
        public string Section
        {
            get;
            set;
        } = string.Empty;

        /// <summary>Set by the debug menu's HUD toggle: the HUD shown from then on keeps its canvas off.</summary>
        public static bool Invisible { get; set; }

        void OnEnable()
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                canvas.enabled = !Invisible;
            }
        }
    }
}
