namespace SonicDash.UI
{
    #region Using Statements
    using UnityEngine;
    #endregion

    /// <summary>
    /// Page drawn over other screens on the canvas picked by Target. Closing goes through
    /// OverlaySystem.
    /// </summary>
    public class OverlayPage : GuiPage
    {
        #region Fields
        /// <summary>
        /// Indicate which canvas this overlay page will apply to.
        /// </summary>
        [SerializeField]
        protected OverlayTarget m_overlayTarget;

        /// <summary>
        /// Array representing layer names for each OverlayTargets
        /// </summary>
        public static readonly string[] LayersForTargets = { "Background UI", "Menu UI", "Dialog UI" };

        /// <summary>
        /// Useful for overlays that don't need to fade in/out. Be careful with this though because having it
        /// enabled means you'll be unable to move through the transition phases (Opening/Closing) until a page
        /// has finished loading. This can cause a single frame delay of not being able to provide input to a page.
        /// </summary>
        [SerializeField]
        private bool m_useFadeTransition = true;
        #endregion

        #region Public Methods & Properties
        public OverlayTarget Target
        {
            get
            {
                return m_overlayTarget;
            }

            set
            {
                // Acts only on a real change, so assigning the same target neither re-layers the
                // hierarchy nor restarts the camera search.
                if (value != m_overlayTarget)
                {
                    // Set backing field
                    m_overlayTarget = value;

                    // Update layer
                    Utilities.SetLayerRecursively(gameObject, LayersForTargets[(int)m_overlayTarget]);

                    // Find the canvas and point it to the correct camera
                    if (Application.isPlaying)
                    {
                        // Coroutines run only in play mode, so in the editor only the layer
                        // changes.
                        StartCoroutine(FindUICameraForCanvas());
                    }
                }
            }
        }

        [HideInInspector]
        public override void Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Routed through OverlaySystem so its open list stays in step, rather than hiding
        /// directly.
        /// </summary>
        public override void Close()
        {
            OverlaySystem.Instance.HidePage(this);
        }

        [HideInInspector]
        protected override void ShowComplete()
        {
            base.ShowComplete();
        }

        /// <summary>
        /// Must cover every OverlayTarget; a value without a case gives null.
        /// </summary>
        protected override string CameraTagForCanvas()
        {
            switch (Target)
            {
                case OverlayTarget.Background:
                    return "Background Camera";
                case OverlayTarget.Menu:
                    return "Menu Camera";
                case OverlayTarget.Dialog:
                    return "Dialog Camera";
                default:
                    return null;
            }
        }

        private void DialogSystemOpenedHandler()
        {
            SetInteractable(false);
        }

        private void DialogSystemClosedHandler()
        {
            SetInteractable(true);
        }

        protected override GuiPageTransition GetTransition()
        {
            // Null opts this page out of fading.
            return m_useFadeTransition ? FadeTransition.Instance : null;
        }
        #endregion

        /// <summary>
        /// Values index LayersForTargets, so adding or reordering members means updating that array
        /// too.
        /// </summary>
        public enum OverlayTarget
        {
            Background,
            Menu,
            Dialog
        }
    }
}
