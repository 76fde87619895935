/*
 * A GuiPage for dialogs. Its canvas uses the camera registered under the "Dialog Camera" tag, it
 * uses the shared fade transition, and closing goes through DialogSystem's page stack.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class DialogPage : GuiPage
    {
        protected override string CameraTagForCanvas()
        {
            return "Dialog Camera";
        }

        public override void Close()
        {
            DialogSystem.Instance.CloseCurrentPage();
        }

        protected override GuiPageTransition GetTransition()
        {
            return FadeTransition.Instance;
        }
    }
}
