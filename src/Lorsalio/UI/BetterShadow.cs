using UnityEngine;
using UnityEngine.UI;

namespace Lorsalio.UI
{
    /// <summary>
    /// Shadow effect that removes itself when detailed UI is not supported by the device.
    /// </summary>
    [AddComponentMenu("UI/Effects/Better Shadow", 16)]
    public class BetterShadow : Shadow
    {
        /// <summary>
        /// Called when the script is loaded.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Evaluate();
        }

        public void Evaluate()
        {
            // The check only runs in play mode, so the component stays on the element in the
            // editor.
            if (Application.isPlaying && !SonicDash.SupportedFeatures.IsFeatureSupported(
                SonicDash.SupportedFeatures.FeatureType.DetailedUI))
            {
                // Removing the component stops further shadow passes on devices without detailed
                // UI.
                Destroy(this);
            }
        }
    }
}
