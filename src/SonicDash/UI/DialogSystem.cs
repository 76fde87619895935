/*
 * A singleton page stack for dialogs that casts DialogPageIdentifier values to the integer IDs
 * PageStackSystem works with. ShowPage adds the page on top. EnqueuePage adds it at the base of
 * the stack, and EnqueuePageAfterCurrent adds it just below the current page.
 */
namespace SonicDash.UI
{
    public sealed class DialogSystem : PageStackSystem<DialogPage>
    {
        private DialogSystem() { }

        /// <summary>
        /// Created eagerly as a static field; the private constructor stops any other instance from
        /// being made.
        /// </summary>
        public static readonly DialogSystem Instance = new DialogSystem();

        public void ShowPage(DialogPageIdentifier identifier, object data = null, OnPageLoaded onLoadedCallback = null)
        {
            AddPage((int)identifier, data, onLoadedCallback, false);
        }

        public void EnqueuePage(DialogPageIdentifier identifier, object data = null, OnPageLoaded onLoadedCallback = null)
        {
            AddPageAtBase((int)identifier, data, onLoadedCallback);
        }

        public void EnqueuePageAfterCurrent(DialogPageIdentifier identifier, object data = null, OnPageLoaded onLoadedCallback = null)
        {
            AddPageBeforeCurrent((int)identifier, data, onLoadedCallback);
        }

        public void CloseCurrentPage()
        {
            CloseCurrent(true);
        }

        /// <summary>
        /// Hides the inherited member with new and forwards the call to it.
        /// </summary>
        public new void CloseAllPages()
        {
            base.CloseAllPages();
        }

        public bool IsPageOpen(DialogPageIdentifier identifier)
        {
            return IsPageInStack((int)identifier);
        }
    }
}
