/*
 * Keeps a stack of page records in m_pageQueue, whose last node is the one page shown. The first
 * request opens directly. Later requests go into m_pending, and the current page is closed. When
 * its hide delay elapses, PageClosedHandler merges the pending records into the stack and OpenNext
 * loads and shows the new top through GuiPageRegistry. m_state moves from Empty to OpeningPage to
 * Open to ClosingPage. Requests made during a transition are held in m_pending or in the
 * pending-close flags and applied later. Subclasses react through the virtual hooks.
 */
namespace SonicDash.UI
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Stack of pages where only the top page is shown. Pages are closed before the next one is opened.
    /// </summary>
    public class PageStackSystem<T> where T : GuiPage
    {
        public delegate void OnPageLoaded(T success);

        public enum State
        {
            Empty,
            Open,
            OpeningPage,
            ClosingPage
        }

        /// <summary>
        /// The data is passed to both Show and the OnShow message. The callback receives the loaded
        /// page before it is shown.
        /// </summary>
        public class GuiPageRecord
        {
            public int m_identifier;
            public object m_data;
            public OnPageLoaded m_onLoadedCallback;

            public GuiPageRecord(int identifier, object data, OnPageLoaded callback)
            {
                m_identifier = identifier;
                m_data = data;
                m_onLoadedCallback = callback;
            }
        }

        private State m_state;
        /// <summary>
        /// Set by CloseCurrent and read when the hide finishes. True pops the closing record (back
        /// or replace); false keeps it beneath the next page.
        /// </summary>
        private bool m_removeFromStack;
        private T m_currentPage;
        /// <summary>
        /// Holds a close requested while a page was still opening; PageOpenedHandler replays it.
        /// </summary>
        private bool m_pendingCloseCurrentPage;
        private bool m_pendingCloseCurrentPageRemoveFromStack;
        /// <summary>
        /// Requested pages not yet merged into the stack. They are applied in order when the
        /// current page finishes closing.
        /// </summary>
        private List<GuiPageRecord> m_pending = new List<GuiPageRecord>();
        private LinkedList<GuiPageRecord> m_pageQueue = new LinkedList<GuiPageRecord>();

        public event Action OnSystemClosed = () => { };
        public event Action OnSystemOpened = () => { };

        public T CurrentPage
        {
            get { return m_currentPage; }
        }

        public GuiPageRecord CurrentPagePair
        {
            get { return m_pageQueue.Count > 0 ? m_pageQueue.Last.Value : null; }
        }

        public int CurrentPageID
        {
            get { return m_pageQueue.Count > 0 ? m_pageQueue.Last.Value.m_identifier : 0; }
        }

        /// <summary>
        /// The newest pending request wins; otherwise the page beneath the top. CloseCurrent primes
        /// this page while the current one hides.
        /// </summary>
        public int NextPageID
        {
            get
            {
                if (m_pending.Count > 0)
                {
                    return m_pending[m_pending.Count - 1].m_identifier;
                }

                if (m_pageQueue.Count > 1)
                {
                    return m_pageQueue.Last.Previous.Value.m_identifier;
                }

                return 0;
            }
        }

        public bool CanMoveBack
        {
            get { return m_pageQueue.Count > 1; }
        }

        public bool IsTransitioning
        {
            get { return CurrentState == State.ClosingPage || CurrentState == State.OpeningPage; }
        }

        public bool IsOpen
        {
            get { return CurrentState == State.Open; }
        }

        public bool Empty
        {
            get { return PageCount == 0; }
        }

        public int PageCount
        {
            get { return m_pageQueue.Count; }
        }

        public State CurrentState
        {
            get { return m_state; }
        }

        /// <summary>
        /// A replacing request is dropped if a transition is running and another request is already
        /// pending. A request for the page already on top is always dropped.
        /// </summary>
        protected void AddPage(int identifier, object data, OnPageLoaded callback, bool replaceCurrent)
        {
            if (IsTransitioning && m_pending.Count > 0 && replaceCurrent)
            {
                return;
            }

            if (CurrentPageID == identifier)
            {
                return;
            }

            if (m_pageQueue.Count > 0)
            {
                m_pending.Add(new GuiPageRecord(identifier, data, callback));
                // During a transition the record only waits in m_pending and is merged at the next
                // close. replaceCurrent true pops the current record, so back skips it; false
                // keeps it as the back target.
                if (!IsTransitioning)
                {
                    CloseCurrent(replaceCurrent);
                }
            }
            else
            {
                // The open events fire before the first record is pushed, while the stack is still
                // empty.
                OnSystemOpened();
                OnNoLongerEmpty();
                m_pageQueue.AddLast(new GuiPageRecord(identifier, data, callback));
                OpenNext();
            }
        }

        /// <summary>
        /// Inserts under the top page with no transition, making it the page MoveToPreviousPage
        /// returns to.
        /// </summary>
        protected void AddPageBeforeCurrent(int identifier, object data, OnPageLoaded callback)
        {
            if (m_pageQueue.Count > 0)
            {
                m_pageQueue.AddBefore(m_pageQueue.Last, new GuiPageRecord(identifier, data, callback));
            }
            else
            {
                AddPage(identifier, data, callback, false);
            }
        }

        protected void AddPageAtBase(int identifier, object data, OnPageLoaded callback)
        {
            if (m_pageQueue.Count > 0)
            {
                m_pageQueue.AddFirst(new GuiPageRecord(identifier, data, callback));
            }
            else
            {
                AddPage(identifier, data, callback, false);
            }
        }

        protected void MoveToPreviousPage()
        {
            // Back requests are ignored while opening, closing or empty.
            if (m_state != State.Open)
            {
                return;
            }

            CloseCurrent(true);
        }

        protected void CloseAllPages()
        {
            if (Empty)
            {
                return;
            }

            // Trims the stack to its top record, so the removing close empties it. For example,
            // [A,B,C] becomes [C], then empty, and OnNowEmpty fires, unless requests are pending.
            m_pageQueue = new LinkedList<GuiPageRecord>(new[] { CurrentPagePair });
            CloseCurrent(true);
        }

        protected bool CanLeaveCurrentPage()
        {
            // Requires a current page; CurrentPage is null while empty or before a load completes.
            return CurrentPage.CanLeavePage();
        }

        protected bool IsPageInStack(int identifier)
        {
            for (var node = m_pageQueue.First; node != null; node = node.Next)
            {
                if (node.Value.m_identifier == identifier)
                {
                    return true;
                }
            }

            return false;
        }

        protected void CloseCurrent(bool removeFromStack)
        {
            if (m_state == State.ClosingPage)
            {
                return;
            }

            // A close during opening is deferred rather than interrupting the show.
            if (m_state == State.OpeningPage)
            {
                m_pendingCloseCurrentPage = true;
                m_pendingCloseCurrentPageRemoveFromStack = removeFromStack;
                return;
            }

            if (m_currentPage != null)
            {
                m_removeFromStack = removeFromStack;
                m_state = State.ClosingPage;
                m_currentPage.OnPageTransitionDelayElapsed += PageClosedHandler;
                m_currentPage.Hide();
                GuiPageRegistry.Instance.PrimePage(NextPageID);
                OnPageClosing();
            }
        }

        private void PageClosedHandler(GuiPage page)
        {
            // Runs before m_currentPage is cleared, so OnPageClosed subclasses still see the
            // closing page.
            CurrentPage.OnPageTransitionDelayElapsed -= PageClosedHandler;
            OnPageClosed();
            GuiPageRegistry.Instance.UnloadGuiPage(GuiList.IdentifierToCRC(m_currentPage.Identifier));

            if (m_removeFromStack)
            {
                m_pageQueue.RemoveLast();
            }

            m_currentPage = null;

            while (m_pending.Count != 0)
            {
                // A request for a page already in the stack pops back down to it; the loop ends
                // because that identifier is present. For example, [A,B] with pending A becomes
                // [A]; with pending C it becomes [A,B,C] or [A,C], depending on m_removeFromStack.
                if (IsPageInStack(m_pending[0].m_identifier))
                {
                    while (CurrentPageID != m_pending[0].m_identifier)
                    {
                        m_pageQueue.RemoveLast();
                    }
                }
                else
                {
                    m_pageQueue.AddLast(m_pending[0]);
                }

                m_pending.RemoveAt(0);
            }

            if (m_pageQueue.Count > 0)
            {
                OpenNext();
            }
            else
            {
                m_state = State.Empty;
                OnNowEmpty();
                OnSystemClosed();
                SonicDash.Analytics.Telemetry.UpdateTouchMetricsCurrentScreen();
            }
        }

        private void OpenNext()
        {
            // Stays OpeningPage until the page reports show complete. If the page is already
            // registered, the load callback runs immediately.
            m_state = State.OpeningPage;
            var guiPageData = m_pageQueue.Last.Value;
            GuiPageRegistry.Instance.LoadGuiPage<T>(guiPageData.m_identifier, (page) =>
            {
                if (guiPageData.m_onLoadedCallback != null)
                {
                    guiPageData.m_onLoadedCallback((T)page);
                }

                m_currentPage = (T)page;
                m_currentPage.m_onShowComplete.AddListener(PageOpenedHandler);
                m_currentPage.Show(guiPageData.m_data);
                // DontRequireReceiver lets pages without an OnShow method be shown without an
                // error.
                m_currentPage.SendMessage("OnShow", guiPageData.m_data, SendMessageOptions.DontRequireReceiver);
                OnPageOpening();
            });
        }

        private void PageOpenedHandler()
        {
            // Removing the listener stops a later Show of the same page from re-entering this
            // handler.
            CurrentPage.m_onShowComplete.RemoveListener(PageOpenedHandler);
            m_state = State.Open;
            SonicDash.Analytics.Telemetry.UpdateTouchMetricsCurrentScreen();
            OnPageOpened();

            if (m_pendingCloseCurrentPage)
            {
                CloseCurrent(m_pendingCloseCurrentPageRemoveFromStack);
                m_pendingCloseCurrentPage = false;
            }
        }

        /// <summary>
        /// Hooks for subclasses. CurrentPage is already the new page in OnPageOpening and still the
        /// old one in OnPageClosing and OnPageClosed.
        /// </summary>
        protected virtual void OnPageOpening()
        {
        }

        protected virtual void OnPageOpened()
        {
        }

        protected virtual void OnPageClosing()
        {
        }

        protected virtual void OnPageClosed()
        {
        }

        protected virtual void OnNoLongerEmpty()
        {
        }

        protected virtual void OnNowEmpty()
        {
        }
    }
}
