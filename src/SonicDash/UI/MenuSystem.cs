using SonicDash.Utils;
using SonicDash.Analytics;

namespace SonicDash.UI
{
    /// <summary>
    /// Maintains a 'stack' of menu pages that belong to the "Menu" camera, meaning they are considered full-screen Menus.
    /// These are pushed onto the stack via MoveToPage, and popped off via MoveToPreviousPage. The CurrentPage is always the
    /// top of the stack - or null, if the menu system is closed. The Menu will only open when the first Menu is pushed onto
    /// the stack, and will close when all pages are removed.
    /// </summary>
    public sealed class MenuSystem : PageStackSystem<MenuPage>
    {
        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
        public static readonly MenuSystem Instance = new MenuSystem();

        /// <summary>
        /// Private, only access this through MenuSystem.Instance
        /// </summary>
        private MenuSystem()
        {
        }

        /// <summary>
        /// With replaceCurrent true, the current page leaves the stack when it closes instead of
        /// staying below the new page for back navigation.
        /// </summary>
        public void MoveToPage(MenuPageIdentifier identifier, bool replaceCurrent, OnPageLoaded onLoadedCallback = null)
        {
            // Menu pages get no show data from this path.
            AddPage((int)identifier, null, onLoadedCallback, replaceCurrent);
        }

        public void MoveToPage(MenuPageIdentifier identifier, OnPageLoaded onLoadedCallback = null)
        {
            MoveToPage(identifier, false, onLoadedCallback);
        }

        /// <summary>
        /// `new` exposes the protected base method publicly.
        /// </summary>
        public new void MoveToPreviousPage()
        {
            base.MoveToPreviousPage();
        }

        public new void CloseAllPages()
        {
            base.CloseAllPages();
        }

        public new bool CanLeaveCurrentPage()
        {
            return base.CanLeaveCurrentPage();
        }

        /// <summary>
        /// CurrentPage is still the closing page here; it is cleared only after this event.
        /// </summary>
        protected override void OnPageClosing()
        {
            HLEventDispatch.GenerateEvent("MenuSystemPageClosing", CurrentPage);
        }

        protected override void OnPageOpening()
        {
            HLEventDispatch.GenerateEvent("MenuSystemPageOpening", CurrentPage);
        }

        protected override void OnPageOpened()
        {
            HLEventDispatch.GenerateEvent("MenuSystemPageOpened", CurrentPage);
        }

        protected override void OnPageClosed()
        {
            HLEventDispatch.GenerateEvent("MenuSystemPageClosed", CurrentPage);
        }

        /// <summary>
        /// Raised only when a page is pushed onto an empty stack.
        /// </summary>
        protected override void OnNoLongerEmpty()
        {
            HLEventDispatch.GenerateEvent("MenuSystemOpened");
        }

        /// <summary>
        /// Raised only when the last menu page leaves the stack; other stacks emptying (dialogs)
        /// leave the menu open.
        /// </summary>
        protected override void OnNowEmpty()
        {
            HLEventDispatch.GenerateEvent("MenuSystemClosed");
        }
    }
}
