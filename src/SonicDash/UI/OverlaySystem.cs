namespace SonicDash.UI
{
    #region Using Statements
    using SonicDash.Events;
    using System;
    using System.Collections.Generic;
    #endregion

    /// <summary>
    /// Singleton tracking which overlays are open. It defers shows and hides that arrive while a
    /// page is still transitioning.
    /// </summary>
    public sealed class OverlaySystem
    {
        #region Fields
        public delegate void OnLoaded(OverlayPage page);

        /// <summary>
        /// Open from ShowPage until HidePage, whatever the fade state. The pending lists hold hides
        /// requested mid-transition and shows requested while the page was still closing.
        /// </summary>
        private List<OverlayPage> m_openPages = new List<OverlayPage>();
        private List<OverlayPage> m_pendingClosures = new List<OverlayPage>();
        private List<OverlayPage> m_pendingShows = new List<OverlayPage>();
        #endregion

        /// <summary>
        /// Singleton instance of this class.
        /// Private, only access this through OverlaySystem.Instance
        /// </summary>
        public static readonly OverlaySystem Instance = new OverlaySystem();

        private OverlaySystem()
        {
        }

        /// <summary>
        /// Show a page, if it's not already open.
        /// </summary>
        /// <param name="page">Page.</param>
        public void ShowPage(OverlayPage page)
        {
            if (IsOpen(page) == false)
            {
                // PageOpenedHandler runs when this page finishes showing and retries any deferred
                // closures.
                page.m_onShowComplete.AddListener(PageOpenedHandler);
                page.Show(null);

                // Added at once, not on show complete, so IsOpen is true during the fade-in and a
                // repeat ShowPage is ignored.
                m_openPages.Add(page);
                m_pendingClosures.Remove(page);
            }
        }

        /// <summary>
        /// Load in a page from IdentifierType and show it, if it's not already open.
        /// </summary>
        /// <param name="identifier">OverlayPage identifier. An index into a page in the Identifiers lookup table.</param>
        public void ShowPage(OverlayPageIdentifier identifier)
        {
            ShowPage(identifier, null);
        }

        /// <summary>
        /// Load in a page from IdentifierType and show it, if it's not already open.
        /// </summary>
        /// <param name="identifier">OverlayPage identifier. An index into a page in the Identifiers lookup table.</param>
        /// <param name="callback">A callback, provided the page that was loaded.</param>
        public void ShowPage(OverlayPageIdentifier identifier, OnLoaded callback)
        {
            // The caller's callback runs before the show attempt, even if the page ends up not
            // shown.
            GuiPageRegistry.Instance.LoadGuiPage<OverlayPage>((int)identifier, (page) =>
            {
                if (callback != null)
                {
                    callback((OverlayPage)page);
                }

                // A hidden page shows now. A closing page waits until PageClosedHandler. A page
                // already visible or opening is left alone.
                if (page.IsHidden)
                {
                    ShowPage((OverlayPage)page);
                }
                else if (page.IsClosing)
                {
                    m_pendingShows.Add((OverlayPage)page);
                }
            });
        }

        /// <summary>
        /// Hide a page, if it's not already closed.
        /// </summary>
        /// <param name="page">Page to hide</param>
        public void HidePage(OverlayPage page)
        {
            if (IsOpen(page))
            {
                // A page mid-transition can't be hidden yet. It waits in m_pendingClosures until
                // some overlay finishes opening.
                if (!page.IsTranstioning)
                {
                    page.OnPageTransitionDelayElapsed += PageClosedHandler;
                    page.Hide();
                }
                else
                {
                    m_pendingClosures.Add(page);
                }
                // Removed at once, so IsOpen is false and a new ShowPage is accepted while the
                // hide is still pending.
                m_openPages.Remove(page);
            }
        }

        private void PageClosedHandler(GuiPage page)
        {
            // Unsubscribed each time so repeated hides don't stack handlers.
            page.OnPageTransitionDelayElapsed -= PageClosedHandler;

            // Check if we have pages that are waiting for this one to close before opening
            for (var i = 0; i < m_pendingShows.Count; )
            {
                // Pages still closing stay queued for a later close. The index advances only on a
                // skip, so removal skips nothing.
                if (m_pendingShows[i] != null
                    && m_pendingShows[i].IsClosing == false)
                {
                    ShowPage(m_pendingShows[i]);
                    m_pendingShows.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            // This runs after the pending shows above, so a page just reopened counts as open and
            // stays loaded.
            if (IsOpen((OverlayPage)page) == false)
            {
                GuiPageLoader.UnloadSceneFromValue(GuiList.IdentifierToCRC(page.Identifier));
            }
        }

        private void PageOpenedHandler()
        {
            // Hide pages whose closure was deferred while they were transitioning
            for (var i = 0; i < m_pendingClosures.Count; )
            {
                // Closures still transitioning wait for the next overlay to finish opening.
                if (m_pendingClosures[i] != null
                    && !m_pendingClosures[i].IsTranstioning)
                {
                    m_pendingClosures[i].OnPageTransitionDelayElapsed += PageClosedHandler;
                    m_pendingClosures[i].Hide();
                    m_pendingClosures.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
        }

        /// <summary>
        /// Hide the page with this IdentifierType, if it is currently loaded in.
        /// </summary>
        /// <param name="identifier">OverlayPage identifier. An index into a page in the Identifiers lookup table.</param>
        public void HidePage(OverlayPageIdentifier identifier)
        {
            // A page that is not loaded gives null, which IsOpen treats as closed, so nothing
            // happens.
            HidePage(GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)identifier));
        }

        /// <summary>
        /// Determines if a page is loaded in and is open.
        /// </summary>
        /// <param name="page">Page to evaluate.</param>
        /// <returns>Returns true if the page is loaded in and showing.</returns>
        public bool IsOpen(OverlayPage page)
        {
            if (page == null)
            {
                return false;
            }

            return m_openPages.Contains(page);
        }

        /// <summary>
        /// Determines if a page is loaded in, and is open.
        /// </summary>
        /// <param name="identifier">OverlayPage identifier. An index into a page in the Identifiers lookup table.</param>
        /// <returns>True if the page is ready; False if it is null return or not open.</returns>
        public bool IsOpen(OverlayPageIdentifier identifier)
        {
            var page = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)identifier);
            return IsOpen(page);
        }
        
        /// <summary>
        /// Determines if any overlay page is open or not.
        /// </summary>
        /// <returns><c>true</c> if any is open; otherwise, <c>false</c>.</returns>
        public bool AnyOpen()
        {
            return m_openPages.Count > 0;
        }

        /// <summary>
        /// Permanently loads every overlay that ShouldLoadInGame approves for this event.
        /// currentEvent may be null.
        /// </summary>
        public void LoadInGameOverlays(Event currentEvent)
        {
            // Covers every declared identifier, so a new one loads only once it has a case below.
            var types = (OverlayPageIdentifier[])Enum.GetValues(typeof(OverlayPageIdentifier));
            foreach (var type in types)
            {
                if (ShouldLoadInGame(type, currentEvent))
                {
                    GuiPageLoader.LoadPermanently((int)type);
                }
            }
        }

        /// <summary>
        /// Identifiers with no case fall to default and are not loaded.
        /// </summary>
        private bool ShouldLoadInGame(OverlayPageIdentifier identifier, Event currentEvent)
        {
            switch (identifier)
            {
                case OverlayPageIdentifier.ingame_mission:
                case OverlayPageIdentifier.sprite_ingame_feedback:
                case OverlayPageIdentifier.combo:
                case OverlayPageIdentifier.ingame_ringsbanked:
                case OverlayPageIdentifier.ingame_combo_protected:
                case OverlayPageIdentifier.ingameHUD:
                case OverlayPageIdentifier.ingame_dashchargedprompt:
                case OverlayPageIdentifier.ingame_floating_score:
                case OverlayPageIdentifier.ingame_freerevive:
                case OverlayPageIdentifier.ingame_switch:
                case OverlayPageIdentifier.ingame_countdown:
                    return true;

                case OverlayPageIdentifier.menu_background:
                case OverlayPageIdentifier.info_results:
                case OverlayPageIdentifier.dialog_background:
                case OverlayPageIdentifier.info:
                case OverlayPageIdentifier.game_swipe:
                case OverlayPageIdentifier.purchase_blocker:
                case OverlayPageIdentifier.debug_display:
                case OverlayPageIdentifier.debug_status:
                    return false;

                case OverlayPageIdentifier.eggman_ftue_01:
                case OverlayPageIdentifier.eggman_ftue_04:
                case OverlayPageIdentifier.eggman_ftue_02:
                case OverlayPageIdentifier.eggman_ftue_03:
                    // Boss tutorial overlays need an event with a non-null, non-empty SpecialBoss,
                    // and then only when the boss tutorial is due.
                    return (currentEvent != null && currentEvent.Def.SpecialBoss != null && currentEvent.Def.SpecialBoss != string.Empty)
                        ? SonicDash.FTUE.FTUEManager.Instance.ShowBossTutorial
                        : false;

                case OverlayPageIdentifier.event_pop_up:
                case OverlayPageIdentifier.ingame_event:
                    // Event overlays load only when there is an event.
                    return (currentEvent != null);

                case OverlayPageIdentifier.gesture_right:
                case OverlayPageIdentifier.ftue_enerbeam:
                case OverlayPageIdentifier.ftue_text_box:
                case OverlayPageIdentifier.gesture_taps:
                case OverlayPageIdentifier.ftue_dash_bar:
                case OverlayPageIdentifier.gesture_left:
                case OverlayPageIdentifier.gesture_success:
                case OverlayPageIdentifier.gesture_down:
                case OverlayPageIdentifier.gesture_up:
                    // Gameplay tutorial overlays load only while that tutorial is running.
                    return SonicDash.FTUE.FTUEManager.Instance.GameplayTutorialInProgress;

                case OverlayPageIdentifier.knuckle_slam:
                    return SonicDash.FTUE.FTUEManager.Instance.ShowKnucklesTutorial;

                case OverlayPageIdentifier.shadow_ftue_01:
                case OverlayPageIdentifier.shadow_ftue_02:
                case OverlayPageIdentifier.shadow_ftue_03:
                    return SonicDash.FTUE.FTUEManager.Instance.ShowShadowTutorial;

                default:
                    return false;
            }
        }
    }
}
