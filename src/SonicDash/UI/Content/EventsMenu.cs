/*
 * Drives the events page: Show builds one banner per visible, non-hidden event and points the
 * shared menu HUD at tickets. Update re-polls the events controller on a fixed period and
 * refreshes existing banners while this page is current. Hide undoes the HUD changes made by Show.
 * EventMenuTitle builds the ticket status text from the player's ticket count and the ticket
 * manager.
 */
using System;
using System.Collections.Generic;
using SonicDash;
using SonicDash.Events;
using Lorsalio.Localisation;
using UnityEngine;
using UnityEngine.UI;
using Event = SonicDash.Events.Event;

namespace SonicDash.UI.Content
{
    public class EventsMenu : MenuPage 
    {
        /// <summary>
        /// Banners created by Refresh; ClearDisplayItems destroys their parent objects and empties
        /// this list before a rebuild.
        /// </summary>
        [SerializeField]
        private List<EventBanner> m_generatedEventBannerList;
        
        [SerializeField]
        public GameObject m_eventBanner;

        [SerializeField]
        public GameObject m_eventsPanel;

        /// <summary>
        /// Seconds until the next periodic refresh; reset from the controller's refresh period in
        /// Show.
        /// </summary>
        private float m_refreshTime = 0f;

        /// <summary>
        /// Set by Show and cleared by ShowTickets once the HUD overlay is found, so the ticket
        /// display is requested once per Show, retried each frame until the overlay is loaded.
        /// </summary>
        private bool m_showTickets = false;
        /// <summary>
        /// Records that ShowTickets pushed the landing page as the back target, so Hide pops it
        /// again.
        /// </summary>
        private bool m_forcingPreviousMenu = false;

        public static EventsMenu Instance
        {
            get;
            private set;
        }

        public string EventMenuTitle
        {
            get
            {
                // Fixed placeholder text is returned when no localisation strings are loaded.
                if (HLLanguage.Strings == null)
                {
                    return "5 tickets available. Next ticket in 3:45";
                }

                int currentTickets = PlayerState.Instance != null ? PlayerState.Instance.Tickets : 0;
                // A missing player state or ticket manager counts as 0.
                int maxTickets = MonoSingleton<TicketManager>.Instance != null ? MonoSingleton<TicketManager>.Instance.MaxPlayerTickets : 0;

                // Both counts being 0 also lands here, so the ticket manager is only queried for
                // the next ticket time when the player is below the maximum.
                if (currentTickets >= maxTickets)
                {
                    string displayString = HLLanguage.Strings.GetString(LanguageStringIdentifier.EVENT_TITLE_TICKETS_FULL);
                    return string.Format(displayString, currentTickets);
                }

                TimeSpan timeToNextTicket = MonoSingleton<TicketManager>.Instance.GetTimeUntilNextTicket();

                if (currentTickets <= 0)
                {
                    string displayString = HLLanguage.Strings.GetString(LanguageStringIdentifier.EVENT_TITLE_TICKETS_NONE);
                    // Minutes print with no padding and seconds with two digits, so 3 minutes 5
                    // seconds gives "3" and "05".
                    return string.Format(displayString, timeToNextTicket.Minutes.ToString("0"), timeToNextTicket.Seconds.ToString("00"));
                }

                {
                    string displayString = HLLanguage.Strings.GetString(LanguageStringIdentifier.EVENT_TITLE_TICKETS_AVAILABLE);
                    // Example: 2 tickets with 1:07 to go fills the template with 2, "1" and "07".
                    return string.Format(displayString, currentTickets, timeToNextTicket.Minutes.ToString("0"), timeToNextTicket.Seconds.ToString("00"));
                }
            }
            
            set
            {
            }
        }

        #region MenuPage methods

        protected override void Awake()
        {
            base.Awake();

            // The static instance is the most recently awoken EventsMenu.
            Instance = this;
        }

        /// <summary>
        /// Display the menu
        /// </summary>
        public override void Show(object parameters)
        {
            m_forcingPreviousMenu = false;
            m_showTickets = true;

            // Tickets are requested before the base page is shown.
            ShowTickets();
            base.Show(parameters);

            m_refreshTime = MonoSingleton<EventsController>.Instance.EventRefreshTime;
            // The refresh timer restarts from the full period, then the banner list is rebuilt
            // from scratch.
            Refresh();

            // The event-ending notification is enabled once, only when the connection check
            // passes, and the ask flag is then cleared.
            if (ServerDispatch.EnsureConnectionNotifyUser(null) && MonoSingleton<EventsController>.Instance.AskToEnableEventFinishNotification)
            {
                MonoSingleton<NotificationScheduler>.Instance.EnableNotificationScheduling(NotificationManager.NotificationType.EventIsEnding);
                MonoSingleton<EventsController>.Instance.AskToEnableEventFinishNotification = false;
            }
            MonoSingleton<EventsController>.Instance.ClearNumNewEvents();
        }

        /// <summary>
        /// Hide the menu
        /// </summary>
        public override void Hide()
        {
            OverlayPage overlayPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.hud_overlay_menu);
            if (overlayPage != null)
            {
                MenuHud menuHud = overlayPage.gameObject.GetComponent<MenuHud>();
                if (menuHud != null)
                {
                    int newPageId = MenuSystem.Instance.NextPageID;
                    // The inbox is shown again unless the next page is the character loadout.
                    if (newPageId != (int)MenuPageIdentifier.character_loadout)
                    {
                        menuHud.ShowInbox();
                    }

                    // Pops the landing page pushed by ShowTickets so the HUD's back history
                    // matches what it was before Show.
                    if (m_forcingPreviousMenu)
                    {
                        menuHud.PopPreviousMenuPage();
                    }
                }
            }

            base.Hide();
        }
        #endregion

        private void Update()
        {
            if (MenuSystem.Instance.CurrentPage == this)
            {
                m_refreshTime -= Time.deltaTime;
                if(m_refreshTime <= 0f)
                {
                    // Adding the period rather than resetting keeps the cadence steady when a
                    // frame overshoots zero.
                    m_refreshTime += MonoSingleton<EventsController>.Instance.EventRefreshTime;
                    MonoSingleton<EventsController>.Instance.RefreshEvents();

                    RectTransform eventParent = (RectTransform)m_eventsPanel.transform;
                    // Only children tagged "Event Banner" are refreshed; banners are not rebuilt
                    // here, so newly visible events appear only after the next Refresh.
                    for (int i = 0; i < eventParent.childCount; i++)
                    {
                        Transform childTransform = eventParent.GetChild(i);
                        if (childTransform.gameObject.tag == "Event Banner")
                        {
                            EventBanner eventBanner = childTransform.gameObject.GetComponentInChildren<EventBanner>();
                            eventBanner.Refresh();
                        }
                    }
                }

                // Called every frame while current, but it does work only until m_showTickets has
                // been cleared.
                ShowTickets();
            }
        }

        public void Refresh()
        {
            if (m_eventsPanel == null)
            {
                // Without a panel, nothing is cleared or built.
                return;
            }

            ClearDisplayItems();

            RectTransform eventParent = (RectTransform)m_eventsPanel.transform;

            List<Event> visibleEvents = new List<Event>();
            MonoSingleton<EventsController>.Instance.GetVisibleEvents(visibleEvents);
            int visibleEventCount = visibleEvents.Count;
            for (int i = 0; i < visibleEventCount; ++i)
            {
                Event visibleEvent = visibleEvents[i];
                // Hidden events are skipped, so the banner count can be lower than
                // visibleEventCount.
                if (!visibleEvent.Def.IsHiddenEvent)
                {
                    GameObject eventPanel = GameObject.Instantiate(m_eventBanner) as GameObject;

                    RectTransform eventTransform = (RectTransform)eventPanel.transform;
                    // Passing false keeps the prefab's local layout values instead of preserving
                    // its world position under the new parent.
                    eventTransform.SetParent(eventParent, false);

                    EventBanner eventBanner = eventTransform.gameObject.GetComponentInChildren<EventBanner>();
                    m_generatedEventBannerList.Add(eventBanner);
                    eventBanner.Setup(visibleEvent);
                }
            }

            // The scroll view is the panel's parent; its optimiser, if present, is marked dirty
            // because the content changed.
            GameObject scrollView = eventParent.parent.gameObject;
            ScrollRectOptimiser scrollRectOptimiser = scrollView.GetComponent<ScrollRectOptimiser>();
            if (scrollRectOptimiser)
            {
                scrollRectOptimiser.SetDirty();
            }
        }

        public void ClearDisplayItems()
        {
            if (m_generatedEventBannerList != null)
            {
                for (int i = 0; i < m_generatedEventBannerList.Count; i++)
                {
                    // The banner is looked up with GetComponentInChildren at creation, so its
                    // parent object is destroyed rather than the banner alone.
                    GameObject gameObject = m_generatedEventBannerList[i].transform.parent.gameObject;
                    GameObject.Destroy(gameObject);
                }
                m_generatedEventBannerList.Clear();
            }
            else
            {
                // A null list is replaced with an empty one so Refresh can add to it.
                m_generatedEventBannerList = new List<EventBanner>();
            }
        }

        public void PullDownRefresh()
        {
            // Only asks the controller to refresh; the displayed banners are left unchanged until
            // the next Refresh.
            EventsController.Instance.RefreshEvents();
        }

        private void ShowTickets()
        {
            if (m_showTickets)
            {
                OverlayPage overlayPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.hud_overlay_menu);
                if (overlayPage != null)
                {
                    MenuHud menuHud = overlayPage.gameObject.GetComponent<MenuHud>();
                    if (menuHud != null)
                    {
                        menuHud.ShowTickets();

                        // When the menu system has nowhere to go back to, the landing page is
                        // pushed as the HUD's previous page so the back control still works.
                        if (!MenuSystem.Instance.CanMoveBack)
                        {
                            menuHud.PushPreviousMenuPage(MenuPageIdentifier.landing);
                            m_forcingPreviousMenu = true;
                        }
                    }

                    m_showTickets = false;
                }
            }
        }
    }
}
