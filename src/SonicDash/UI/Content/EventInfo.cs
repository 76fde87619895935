/*
 * Shows one event's details and lets the player start it: title, time left, run cost, league rank,
 * any required character, the reward or leaderboard container for the event's classification, the
 * tabbed leaderboards, the run button and the HUD ticket display. The event comes from the static
 * set by SetEvent, or else the controller's last event run. Show arms a one-shot ticket and
 * back-navigation request. Setup fills the page, and Update then, while this page is current,
 * redraws the time text, leaderboard, run button, character and ticket request each frame, with a
 * timed Global progress refresh. StartEvent spends tickets by entering the event, or falls back to
 * a VIP upsell and the tickets dialog. Hide undoes the back-navigation that ShowTickets forced.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Lorsalio.Localisation;
using SonicDash.Events;
using Event = SonicDash.Events.Event;
using System.Linq;
using SonicDash.Vip;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Menu page for a single event; its layout work is driven from Setup, Update and StartEvent,
    /// and the static event it shows is shared by all instances.
    /// </summary>
    public class EventInfo : MenuPage
    {
        /// <summary>
        /// Assigned in Awake, so it holds the most recently awakened instance and is null before
        /// any Awake has run.
        /// </summary>
        public static EventInfo Instance { get; private set; }

        /// <summary>
        /// If this is not assigned, Setup looks up the updater on the same GameObject before
        /// applying a theme.
        /// </summary>
        [SerializeField]
        public EventInfoThemeUpdater m_themeUpdater;
        [SerializeField]
        private GameObject m_label;
        [SerializeField]
        private GameObject m_timeLeft;
        [SerializeField]
        private GameObject m_progressScrollPanel;
        [SerializeField]
        private GameObject m_rankingScrollPanel;
        [SerializeField]
        private GameObject m_progress;
        [SerializeField]
        private GameObject m_ranking;
        [SerializeField]
        private GameObject m_daily;
        [SerializeField]
        private GameObject m_global;
        [SerializeField]
        private GameObject m_character;
        [SerializeField]
        private GameObject m_top;
        [SerializeField]
        private GameObject m_topText;
        [SerializeField]
        private GameObject m_default;
        [SerializeField]
        private GameObject m_sonic;
        [SerializeField]
        private GameObject m_tails;
        [SerializeField]
        private GameObject m_knuckles;
        [SerializeField]
        private GameObject m_amy;
        [SerializeField]
        private GameObject m_sticks;
        [SerializeField]
        private GameObject m_run;
        /// <summary>
        /// Added to every ranking entry's height and to the divider's height when rows are laid
        /// out; for example, a 100-unit entry with the default 32 steps 132 units per rank.
        /// </summary>
        [SerializeField]
        private float m_awardGap = 32;
        [SerializeField]
        private GameObject m_divider;
        /// <summary>
        /// Activated only when the ranking leaderboard has no entries, and hidden again once it has
        /// any.
        /// </summary>
        [SerializeField]
        private GameObject m_emptyLeaderboard;
        /// <summary>
        /// Property references are driven through Set, with a value or with a flag chosen from the
        /// event's classification.
        /// </summary>
        [SerializeField]
        private PropertyReference m_runCost;
        [SerializeField]
        private PropertyReference m_leagueRank;
        [SerializeField]
        private PropertyReference m_leagueRankText;
        [SerializeField]
        private Image m_leagueRankIcon;
        [SerializeField]
        private PropertyReference m_toggleLeaderboardButton;
        [SerializeField]
        private PropertyReference m_topContentProgress;
        [SerializeField]
        private PropertyReference m_topContentRanking;
        [SerializeField]
        private PropertyReference m_topContentRankingText;
        [SerializeField]
        private PropertyReference m_tabProgressEvent;
        [SerializeField]
        private PropertyReference m_tabProgressInfo;
        [SerializeField]
        private Text m_tabProgressText;
        [SerializeField]
        private PropertyReference m_tabGlobalEvent;
        [SerializeField]
        private PropertyReference m_tabGlobalInfo;

        /// <summary>
        /// Sets the cadence of the VIP upsell on failed runs: it is queued when the daily counter
        /// equals this value or lies a whole number of additional steps past it, for example at 2,
        /// 5, 8 when first is 2 and additional is 3.
        /// </summary>
        [SerializeField]
        private int m_firstVipUpsellCount;
        [SerializeField]
        private int m_additionalVipUpsellCount = 3;

        /// <summary>
        /// Invoked from StartEvent when starting the run would leave the player with zero or fewer
        /// tickets.
        /// </summary>
        [SerializeField]
        private UnityEngine.Events.UnityEvent m_OnOutOfTickets = new UnityEngine.Events.UnityEvent();

        [SerializeField]
        private GameObject m_eventRewardPrefab;

        [SerializeField]
        private Transform m_eventRewardParent;

        /// <summary>
        /// Prizeboxes built for m_lastEventProcessed; they are destroyed and rebuilt only when a
        /// different event is processed, and otherwise reused.
        /// </summary>
        private List<EventPrizebox> m_eventRewardList = null;
        private Event m_lastEventProcessed = null;
        /// <summary>
        /// Countdown in seconds to the next timed refresh; Setup starts it at the controller's
        /// refresh time.
        /// </summary>
        private float m_refreshTime = 0;
        /// <summary>
        /// Number of timed refresh periods elapsed since the last Setup, exposed through
        /// GetRefresh.
        /// </summary>
        private int m_refresh = 0;
        /// <summary>
        /// One-shot request set by Show; it stays set, and is retried every Update, until the HUD's
        /// previous-menu control is found.
        /// </summary>
        private bool m_showTickets = false;
        /// <summary>
        /// True when ShowTickets pushed the events page as the previous menu, so that Hide pops
        /// that page again.
        /// </summary>
        private bool m_forcingPreviousMenu = false;
        /// <summary>
        /// Shared by every instance and kept after the page hides; while it is null, the page falls
        /// back to the controller's last event run.
        /// </summary>
        private static Event s_myEvent = null;
        /// <summary>
        /// Only stores the event; the page takes it up the next time Setup, Update or StartEvent
        /// reads it.
        /// </summary>
        public static void SetEvent(Event myEvent)
        {
            s_myEvent = myEvent;
        }
        public static Event Event
        {
            get { return s_myEvent; }
        }

        public GameObject Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        public GameObject TimeLeft
        {
            get { return m_timeLeft; }
            set { m_timeLeft = value; }
        }

        public GameObject ProgressScrollPanel
        {
            get { return m_progressScrollPanel; }
            set { m_progressScrollPanel = value; }
        }

        public GameObject RankingScrollPanel
        {
            get { return m_rankingScrollPanel; }
            set { m_rankingScrollPanel = value; }
        }

        public GameObject Progress
        {
            get { return m_progress; }
            set { m_progress = value; }
        }

        public GameObject Ranking
        {
            get { return m_ranking; }
            set { m_ranking = value; }
        }

        public GameObject Daily
        {
            get { return m_daily; }
            set { m_daily = value; }
        }

        public GameObject Global
        {
            get { return m_global; }
            set { m_global = value; }
        }

        public GameObject Character
        {
            get { return m_character; }
            set { m_character = value; }
        }

        public GameObject Top
        {
            get { return m_top; }
            set { m_top = value; }
        }

        public GameObject TopText
        {
            get { return m_topText; }
            set { m_topText = value; }
        }

        public GameObject Default
        {
            get { return m_default; }
            set { m_default = value; }
        }

        public GameObject Sonic
        {
            get { return m_sonic; }
            set { m_sonic = value; }
        }

        public GameObject Tails
        {
            get { return m_tails; }
            set { m_tails = value; }
        }

        public GameObject Knuckles
        {
            get { return m_knuckles; }
            set { m_knuckles = value; }
        }

        public GameObject Amy
        {
            get { return m_amy; }
            set { m_amy = value; }
        }

        public GameObject Sticks
        {
            get { return m_sticks; }
            set { m_sticks = value; }
        }

        public GameObject RunButton
        {
            get { return m_run; }
            set { m_run = value; }
        }

        public float AwardGap
        {
            get { return m_awardGap; }
            set { m_awardGap = value; }
        }

        /// <summary>
        /// Lets other code see how many refresh periods have passed since Setup, for example to run
        /// its own periodic work.
        /// </summary>
        public int GetRefresh()
        {
            return m_refresh;
        }

        public GameObject EventRewardPrefab
        {
            get { return m_eventRewardPrefab; }
            set { m_eventRewardPrefab = value; }
        }

        public Transform EventRewardParent
        {
            get { return m_eventRewardParent; }
            set { m_eventRewardParent = value; }
        }

        /// <summary>
        /// Registers this page as Instance once the base page has initialised.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        /// <summary>
        /// Sets the flags before calling ShowTickets so that the HUD is tried at once; Setup is not
        /// called here.
        /// </summary>
        public override void Show(object parameters)
        {
            base.Show(parameters);

            m_showTickets = true;
            m_forcingPreviousMenu = false;

            ShowTickets();
        }

        /// <summary>
        /// Adjusts the HUD before the base page hides.
        /// </summary>
        public override void Hide()
        {
            OverlayPage hudPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.hud);
            if (hudPage != null)
            {
                MenuHud hudContent = hudPage.gameObject.GetComponent<MenuHud>();
                if (hudContent != null)
                {
                    int nextPageId = MenuSystem.Instance.NextPageID;
                    if (nextPageId != (int)MenuPageIdentifier.events) // Whilst we have to return to the events menu to show the run popup...
                    {
                        hudContent.ShowInbox(); // ...don't want to show inbox at this point
                    }
                    // Pops the page that ShowTickets pushed, so that the HUD's previous-menu stack
                    // is balanced again.
                    if (m_forcingPreviousMenu)
                    {
                        hudContent.PopPreviousMenuPage();
                    }
                }
            }

            base.Hide();
        }

        /// <summary>
        /// Reads the event the same way Update does; with no event it still resets the refresh
        /// counter and timer.
        /// </summary>
        public void Setup()
        {
            Event theEvent = s_myEvent;
            if (theEvent == null)
            {
                theEvent = EventsController.Instance.GetLastEventRun(); // Event info can be opened from sonic info entry if an event is running
            }

            // DoEventContainer has to run before DoTabElements, because the container pass hides
            // every earning container and the tab pass then lays out its own leaderboard panel.
            if (theEvent != null)
            {
                if (m_label != null)
                {
                    SetText(m_label, theEvent.Title);
                }

                if (m_timeLeft != null)
                {
                    SetText(m_timeLeft, theEvent.TimeStatus());
                }

                if (m_runCost != null)
                {
                    m_runCost.Set(theEvent.Cost);
                }

                if (m_leagueRank != null)
                {
                    // Only Ranking events show the league rank; the rank text comes from the
                    // server dispatcher rather than from the event.
                    if (theEvent.EventClassification == EventDefinition.Classification.Ranking)
                    {
                        m_leagueRank.Set(true);
                        m_leagueRankText.Set(ServerDispatchEvents.Instance.PlayerRank);

                        if (m_leagueRankIcon != null)
                        {
                            // The sprite is replaced only when the event supplies one; otherwise
                            // the image keeps its previous sprite.
                            Sprite rankIcon = theEvent.RankIcon;
                            if (rankIcon != null)
                            {
                                m_leagueRankIcon.sprite = rankIcon;
                            }
                        }
                    }
                    else
                    {
                        m_leagueRank.Set(false);
                    }
                }

                DoCharacter(theEvent);
                DoEventContainer(theEvent);
                ShowRunButton(theEvent);
                DoTabElements(theEvent);

                // Exactly one of the two top sections is enabled, chosen by whether the event is a
                // Ranking event.
                if (m_topContentProgress != null)
                {
                    m_topContentProgress.Set(theEvent.EventClassification != EventDefinition.Classification.Ranking);
                }
                if (m_topContentRanking != null)
                {
                    m_topContentRanking.Set(theEvent.EventClassification == EventDefinition.Classification.Ranking);
                }

                if (m_topContentRankingText != null)
                {
                    m_topContentRankingText.Set(theEvent.Info);
                }
                

                // The hurry-up popup is raised on each Setup of an unfinished event whose
                // remaining time is under the warning threshold; with a 3600 s threshold, 1800 s
                // left shows it and 4000 s left does not.
                if (!theEvent.HasFinished())
                {
                    if (theEvent.TimeRemaining.TotalSeconds < EventsController.Instance.EventHurryUpWarningTime)
                    {
                        EventPopUp.ShowNext(EventPopUp.PopUpType.HurryUp);
                        OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.event_pop_up);
                    }
                }

                //Event Theme Setup
                if (m_themeUpdater == null)
                {
                    // The cached field is filled here, so later Setups skip this lookup.
                    m_themeUpdater = GetComponent<EventInfoThemeUpdater>();
                }

                // A theme is applied only when the updater and the controller both exist and the
                // controller returns settings for the event-info state and this event's special
                // theme.
                if( m_themeUpdater != null && EventThemeController.Instance != null )
                {
                    EventStateThemeSetting settings = EventThemeController.Instance.GetThemeSettings(EventThemeController.m_eventInfoMenuStateId, theEvent.Def.SpecialTheme);
                    if( settings != null)
                    {
                        m_themeUpdater.ApplyTheme(settings);
                    }
                }
            }

            // The period count and countdown restart on every Setup, whether or not an event was
            // found.
            m_refresh = 0;
            m_refreshTime = EventsController.Instance.EventRefreshTime;
        }

        /// <summary>
        /// Does nothing unless this page is the menu system's current page, so a hidden or
        /// background page does no per-frame work.
        /// </summary>
        void Update()
        {
            if (MenuSystem.Instance.CurrentPage == this)
            {
                Event theEvent = s_myEvent;
                if (theEvent == null)
                {
                    theEvent = EventsController.Instance.GetLastEventRun(); // Event info can be opened from sonic info entry if an event is running
                }

                if (theEvent != null)
                {
                    if (m_timeLeft != null)
                    {
                        SetText(m_timeLeft, theEvent.TimeStatus());
                    }

                    // The leaderboard runs in refresh mode every frame, not only when the timer
                    // runs out, so its rows can scroll and be recycled.
                    RefreshLeaderboard(theEvent);
                                        
                    // refresh leaderboard every N seconds
                    m_refreshTime -= Time.deltaTime;
                    // The timer adds a full period instead of resetting, so any overshoot carries
                    // over: with a 10 s period, a frame that leaves -0.3 gives 9.7. A frame that
                    // spans several periods counts only one.
                    if (m_refreshTime <= 0)
                    {
                        // Of the classifications, only Global events reload their progress display
                        // on the timer.
                        if (theEvent.EventClassification == EventDefinition.Classification.Global)
                        {
                            if (m_global != null)
                            {
                                EventProgress eventProgress = m_global.transform.GetComponentInChildren<EventProgress>();
                                if (eventProgress != null)
                                {
                                    eventProgress.Refresh();
                                }
                            }
                        }

                        // Each expired period adds one to the count read through GetRefresh.
                        m_refresh += 1;
                        m_refreshTime += EventsController.Instance.EventRefreshTime;
                    }

                    // Visibility of the run button and character is checked again every frame, and
                    // ShowTickets retries until the HUD is ready.
                    ShowRunButton(theEvent);
                    DoCharacter(theEvent);
                    ShowTickets();
                }
            }
        }
        /// <summary>
        /// Passed to the connection check in StartEvent as the callback the user confirms, and
        /// returns to the landing page.
        /// </summary>
        public void WarnAboutNoInternetConfirm()
        {
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.landing);
        }
        public void StartEvent()
        {
            // Like Setup and Update, falls back to the last event run when the page was opened
            // without SetEvent, so the start button acts on the event the page shows.
            if (s_myEvent == null)
            {
                // The event is assigned to the static field, so later Setup and Update calls keep
                // showing it even if the last event run changes.
                s_myEvent = EventsController.Instance.GetLastEventRun();
            }
            if (s_myEvent != null)
            {
                // Check we have the tickets
                if (TicketManager.Instance.CanRunEvent(s_myEvent))
                {
                    // The steps below run only when a connection is available; otherwise the user
                    // is notified, and WarnAboutNoInternetConfirm is the confirm action.
                    if (ServerDispatch.EnsureConnectionNotifyUser(WarnAboutNoInternetConfirm))
                    {
                        // Fires when the run spends the last tickets: 3 tickets with a cost of 3
                        // gives 0, so the event fires before the event is entered.
                        if ((PlayerState.Instance.Tickets - s_myEvent.Cost) <= 0)
                        {
                            m_OnOutOfTickets.Invoke();
                        }

                        // The enter dialog is told the event before either branch, because both
                        // the direct start and the dialog page act on it.
                        EventEnterDialog.SetEvent(s_myEvent);

                        // An event already entered starts at once, while a first entry shows the
                        // enter dialog and sends the server enter request.
                        if (PlayerState.Instance.EnteredEvents.Contains(s_myEvent.EventId))
                        {
                            EventEnterDialog.EventCommence(s_myEvent);
                        }
                        else
                        {
                            DialogSystem.Instance.ShowPage(DialogPageIdentifier.event_enter);
                            ServerDispatchEvents.Instance.EnterEvent(s_myEvent.EventId);
                        }
                    }
                }
                else
                {
                    // Reached when the player lacks the tickets to run this event.
                    bool vipUpsellShown = false;

                    // Only non-VIP players advance the daily upsell counter or can be shown the
                    // upsell.
                    if (!VipManager.Instance.IsVip)
                    {
                        using (NonCriticalPlayerStateWriter writer = new NonCriticalPlayerStateWriter())
                        {
                            // On the first failed run of a new day the date is reset; on later
                            // failed runs the same day the counter is incremented.
                            if (PlayerState.Instance.CurrentVipUpsellEventDate != DateTime.Today)
                            {
                                writer.PlayerState.ResetVipUpsellEventDate(DateTime.Today);
                            }
                            else
                            {
                                writer.PlayerState.IncrementVipUpsellEventCounter();
                            }
                        }

                        // The counter is read once the writer block has ended, so the value
                        // written just above is the one compared.
                        if (PlayerState.Instance.CurrentVipUpsellEventCounter == m_firstVipUpsellCount || 
                            (PlayerState.Instance.CurrentVipUpsellEventCounter - m_firstVipUpsellCount) % m_additionalVipUpsellCount == 0)
                        {
                            DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.vip_main);
                            vipUpsellShown = true;
                        }
                    }

                    // The tickets-refilled notification is enabled only when no upsell was queued
                    // for this attempt.
                    if (!vipUpsellShown)
                    {
                        NotificationScheduler.Instance.EnableNotificationScheduling(NotificationManager.NotificationType.TicketsRefilled);
                    }

                    // The tickets dialog is always queued for this event, after the VIP dialog
                    // when that was queued as well.
                    TicketsDialog.SetCurrentEvent(s_myEvent);
                    DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.tickets);
                }
            }
        }

        /// <summary>
        /// Hides all four earning containers, then activates the one that matches the
        /// classification through ShowProgress or ShowLeaderboard.
        /// </summary>
        private void DoEventContainer(Event theEvent)
        {
            // ensure only one earning container is active
            if (m_progress != null)
            {
                m_progress.SetActive(false);
            }
            if (m_ranking != null)
            {
                m_ranking.SetActive(false);
            }
            if (m_daily != null)
            {
                m_daily.SetActive(false);
            }
            if (m_global != null)
            {
                m_global.SetActive(false);
            }

            // The first flag enables the leaderboard toggle for Progress and Global events with at
            // least one leaderboard entry; the second swaps the scroll panels for Ranking events.
            bool showLeaderboard = false;
            bool showRankingsLeaderboard = false;
            // An unrecognised classification leaves both flags false, so the progress scroll area
            // is shown and the toggle is hidden.
            switch (theEvent.EventClassification)
            {
                case EventDefinition.Classification.Progress:
                    if (m_progress != null)
                    {
                        showLeaderboard = theEvent.GetNumEntriesInLeaderboard() > 0;
                        ShowProgress(m_progress, theEvent);
                    }
                    break;
                case EventDefinition.Classification.Ranking:
                    if (m_ranking != null)
                    {
                        ShowLeaderboard(m_ranking, theEvent);
                        showRankingsLeaderboard = true;
                    }
                    break;
                case EventDefinition.Classification.Daily:
                    if (m_daily != null)
                    {
                        m_daily.SetActive(true);
                        ShowProgress(m_daily, theEvent);
                    }
                    break;
                case EventDefinition.Classification.Global:
                    if (m_global != null)
                    {
                        m_global.SetActive(true);
                        showLeaderboard = theEvent.GetNumEntriesInLeaderboard() > 0;
                        ShowProgress(m_global, theEvent);
                    }
                    break;
            }

            // The button follows the first flag, so it stays hidden for Daily and Ranking events.
            if(m_toggleLeaderboardButton != null)
            {
                m_toggleLeaderboardButton.Set(showLeaderboard);
            }

            // The parents of the two scroll panels are swapped, so only one of the two scroll
            // areas is ever visible.
            if (m_progressScrollPanel != null)
            {
                m_progressScrollPanel.transform.parent.gameObject.SetActive(!showRankingsLeaderboard);
            }
            if (m_rankingScrollPanel != null)
            {
                m_rankingScrollPanel.transform.parent.gameObject.SetActive(showRankingsLeaderboard);
            }
        }

        /// <summary>
        /// Activates a leaderboard panel and lays it out once in non-refresh mode, which also
        /// scrolls it to the player.
        /// </summary>
        private void ShowLeaderboard(GameObject panel, Event theEvent)
        {
            panel.SetActive(true);

            //Restore for scroll rect
            ScrollRect scrollRect = panel.transform.parent.gameObject.GetComponent<ScrollRect>();
            // If the panel's parent has a ScrollRect, the panel becomes its scrolling content.
            if (scrollRect != null)
            {
                RectTransform rect = (RectTransform)panel.transform;
                scrollRect.content = rect;
            }

            // Passing false builds and positions the rows from scratch instead of recycling them.
            DoRankingEventContainer(panel, theEvent, false);
        }

        /// <summary>
        /// Turns on the tab elements for Global or Progress events and builds the leaderboard
        /// inside the matching tab.
        /// </summary>
        private void DoTabElements(Event theEvent)
        {
            bool isGlobal = theEvent.EventClassification == EventDefinition.Classification.Global;
            bool isProgress = theEvent.EventClassification == EventDefinition.Classification.Progress;

            if (m_tabGlobalEvent != null)
            {
                m_tabGlobalEvent.Set(isGlobal);
            }
            if (m_tabGlobalInfo != null)
            {
                m_tabGlobalInfo.Set(isGlobal);
            }

            if (m_tabProgressEvent != null)
            {
                m_tabProgressEvent.Set(isProgress);
            }
            if (m_tabProgressInfo != null)
            {
                m_tabProgressInfo.Set(isProgress);
            }

            // For Progress events, the tab's text is also set to the event info.
            if (isProgress)
            {
                ShowLeaderboard(m_tabProgressEvent.target.gameObject, theEvent);

                if (m_tabProgressText != null)
                {
                    m_tabProgressText.text = theEvent.Info;
                }
            }
            else if (isGlobal)
            {
                ShowLeaderboard(m_tabGlobalEvent.target.gameObject, theEvent);
            }
        }

        /// <summary>
        /// Keeps one prizebox per progress reward, matched to the event by reference, so that
        /// repeated Setups for the same event reuse the same objects.
        /// </summary>
        private void CreateEventRewardList(Event theEvent)
        {
            // A different event, including the first event on a fresh list, tears down all
            // existing prizeboxes and builds new ones.
            if (m_lastEventProcessed != theEvent)
            {
                // reset the list of event reward prizeboxes if setting up for a different event
                if (m_eventRewardList == null)
                {
                    m_eventRewardList = new List<EventPrizebox>();
                }
                else
                {
                    // Destroys each old prizebox's GameObject before the list is cleared, so that
                    // no orphaned boxes remain under the parent.
                    for (int i = 0; i < m_eventRewardList.Count; ++i)
                    {
                        Destroy(m_eventRewardList[i].gameObject);
                    }
                    m_eventRewardList.Clear();
                }

                // One prefab instance is built per progress reward, and each gets its reward index
                // i as its prize.
                for (int i = 0; i < theEvent.GetNumProgressRewards(); ++i)
                {
                    GameObject eventReward = (GameObject)Instantiate(m_eventRewardPrefab, Vector3.zero, Quaternion.identity);
                    // With worldPositionStays false, the new box keeps the prefab's local layout
                    // under the reward parent.
                    eventReward.transform.SetParent(m_eventRewardParent, false);
                    EventPrizebox prizebox = eventReward.GetComponent<EventPrizebox>();
                    if (prizebox != null)
                    {
                        prizebox.SetPrize(i);
                    }
                    m_eventRewardList.Add(prizebox);
                }

                // Remembering the event makes the next call for it take the reactivation branch
                // instead of rebuilding.
                m_lastEventProcessed = theEvent;

            }
            else if( m_lastEventProcessed != null)
            {
                //Same event, ensure elements are active
                for (int i = 0; i < m_eventRewardList.Count; ++i)
                {
                    // Reactivates every box, so that boxes deactivated elsewhere show again for
                    // the same event.
                    m_eventRewardList[i].gameObject.SetActive(true);
                }
                
            }
        }
        /// <summary>
        /// Sizes a progress panel to span all of its prizeboxes and scrolls it so that the first
        /// reward not yet won sits at the top.
        /// </summary>
        private void ShowProgress(GameObject panel, Event theEvent)
        {
            panel.SetActive(true);
            // These start at opposite infinities so that the first box sets the real bounds; the
            // third one stays at +infinity until an unachieved reward is found.
            float minY = float.PositiveInfinity;
            float maxY = float.NegativeInfinity;
            float firstUnachievedY = float.PositiveInfinity;

            // The prizeboxes must exist before their rects are measured below.
            CreateEventRewardList(theEvent);

            if (m_eventRewardList != null)
            {
                for(int i = 0; i < m_eventRewardList.Count; ++i)
                {
                    RectTransform rect = (RectTransform)m_eventRewardList[i].transform;
                    minY = Mathf.Min(minY, rect.offsetMin.y);
                    maxY = Mathf.Max(maxY, rect.offsetMax.y);

                    // Only the first box that qualifies sets the scroll target.
                    if (firstUnachievedY == float.PositiveInfinity)
                    {
                        // Prize 0 always counts as unachieved; any other prize counts as
                        // unachieved until the event reports it awarded.
                        if (m_eventRewardList[i].Prize == 0 || !theEvent.IsProgressRewardAwarded(m_eventRewardList[i].Prize))
                        {
                            firstUnachievedY = rect.offsetMax.y;
                        }
                    }
                }
            }

            // The panel is sized and scrolled only when a progress scroll panel is set.
            if (m_progressScrollPanel != null)
            {
                RectTransform panelRect = (RectTransform)panel.transform;
                // The panel height becomes the vertical span of the boxes; boxes spanning -600 to
                // 0 give a height of 600.
                panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, maxY - minY);

                // If every prize is awarded, the scroll position is left as it was.
                if (firstUnachievedY != float.PositiveInfinity)
                {
                    // Moving the panel up by the gap between the top edge and the first unachieved
                    // box brings that box to the top; a box top at -200 gives y = 200.
                    panelRect.localPosition = new Vector3(0f, maxY - firstUnachievedY, 0f);
                }

                ScrollRect scrollRect = m_progressScrollPanel.GetComponent<ScrollRect>();
                scrollRect.content = panelRect;

                RectTransform scrollRectRect = (RectTransform)m_progressScrollPanel.transform;
                // Pins the scroll area's bottom edge onto its anchor.
                scrollRectRect.offsetMin = new Vector2(scrollRectRect.offsetMin.x, 0);
            }
        }

        /// <summary>
        /// Lays out ranking rows as a small pool of recycled entries. With refresh false it
        /// positions the rows for the player; with refresh true, called every frame, it moves rows
        /// that have scrolled off one end to the other end.
        /// </summary>
        private void DoRankingEventContainer(GameObject rankingObject, Event theEvent, bool refresh)
        {
            RectTransform rankingContainerRect = (RectTransform)rankingObject.transform;

            List<RectTransform> entries = new List<RectTransform>();
            RectTransform entryPrefab = null;
            // Every child tagged as a leaderboard entry joins the pool, and the first such child
            // becomes the template for new rows.
            for(int i = 0; i < rankingContainerRect.childCount; ++i)
            {
                Transform firstChild = rankingContainerRect.GetChild(i);
                if (firstChild.gameObject.tag == "Ranking Leaderboard Entry")
                {
                    RectTransform rect = (RectTransform)firstChild;
                    entries.Add(rect);
                    if (entryPrefab == null)
                    {
                        entryPrefab = rect;
                    }
                }
            }

            RectTransform scrollRect = (RectTransform)rankingContainerRect.parent;
            // The pool covers the viewport plus two extra rows; with a 600-unit viewport and a
            // 100-unit template, the content height is 800.
            float contentHeight = scrollRect.rect.height + (entryPrefab.rect.height * 2);

            int playerRank = 0;
            int playerRankingsCount = 0;
            theEvent.LocalPlayerRanking(out playerRank, out playerRankingsCount);

            // The step between ranks is the template height plus the award gap: 100 + 32 = 132.
            float entryHeight = entryPrefab.rect.height + m_awardGap;

            // The divider takes up its own height plus the gap, and takes no space when there is
            // no divider.
            float dividerHeight = 0f;
            if (m_divider != null)
            {
                RectTransform dividerRect = (RectTransform)m_divider.transform;
                dividerHeight = dividerRect.rect.height + m_awardGap;
            }


            // If divider is shown it divides the first section (objectives) from the second (rankings) at a level described by the specific event
            int promotionRank = theEvent.GetPromotionRank(); // the rank after which the "ranking" rewards kick in

            // Show the divider between objectives and rankings if the event def defines it (and hide if not)
            if (m_divider != null)
            {
                // The divider appears only when some entry lies at or past the promotion rank;
                // promotion rank 10 with a 132-unit step places it at y = -1320.
                if (promotionRank < playerRankingsCount)
                {
                    float dividerPosition = promotionRank * entryHeight;
                    m_divider.SetActive(true);
                    RectTransform dividerRect = (RectTransform)m_divider.transform;
                    dividerRect.anchoredPosition = new Vector2(0, -dividerPosition);
                }
                else
                {
                    m_divider.SetActive(false);
                }
            }

            int leaderboardRankOffset = 0;
            // The number of pooled rows: (800 + 132) / 132 truncates to 7, plus 1 gives 8.
            int entriesToShow = (int)((contentHeight + entryHeight) / entryHeight) + 1;
            int numEntriesToShow = Math.Min(entriesToShow, playerRankingsCount);
            bool needToScroll = playerRankingsCount > entriesToShow;
            // Only the first layout offsets the starting rank so that rows near the player are
            // built; refresh mode keeps offset 0 and relies on recycling.
            if (!refresh && needToScroll && playerRank > 3)
            {
                // leaderboard is longer than the # of entries we can display so show some competitors ahead & behind
                if (playerRank < playerRankingsCount - 3)
                {
                    // The player sits mid-list here, so the window starts three ranks above them;
                    // with 50 entries and player rank 20 it starts at 17, unless too few ranks
                    // remain below the start.
                    leaderboardRankOffset = playerRank - 3;
                    int rankingsBonusCount = playerRankingsCount - leaderboardRankOffset;
                    if (rankingsBonusCount < numEntriesToShow)
                    {
                        leaderboardRankOffset = playerRankingsCount - numEntriesToShow;
                    }
                }
                else
                {
                    // The player is near the bottom, so the window is aligned to the last rows:
                    // with 50 entries and 8 rows it starts at 42.
                    leaderboardRankOffset = playerRankingsCount - numEntriesToShow;
                }
            }

            if (entries.Count > 0) // do the entries all all at once at the end with one rect resize at the end
            {
                // An empty leaderboard shows the empty message, formatted with the promotion rank,
                // and hides the scroll area.
                if (playerRankingsCount == 0)
                {
                    if (m_emptyLeaderboard != null)
                    {
                        m_emptyLeaderboard.SetActive(true);
                        HLLocalisedString localString = m_emptyLeaderboard.GetComponent<HLLocalisedString>();
                        if (localString != null)
                        {
                            localString.FormatStringOnStart(theEvent.GetPromotionRank());
                        }
                    }
                    scrollRect.gameObject.SetActive(false);
                }
                else
                {
                    if (m_emptyLeaderboard != null)
                    {
                        m_emptyLeaderboard.SetActive(false);
                    }
                    scrollRect.gameObject.SetActive(true);
                }

                // Sums the row and divider heights laid out in the loops below.
                float scrollableHeight = 0f;
                int index = 0;
                // Pooled rows inside the window are positioned and set up; surplus rows are
                // destroyed, except the template at index 0, which is kept but deactivated.
                for (int i = 0; i < entries.Count; ++i)
                {
                    int rank = i + leaderboardRankOffset;
                    // A row is used only when its slot is within the window and its rank is a
                    // valid index into the leaderboard.
                    if ((i < numEntriesToShow) && (rank < playerRankingsCount) && (rank >= 0))
                    {
                        // The divider's height is counted once, at the row for the promotion rank.
                        if (rank == promotionRank)
                        {
                            if (promotionRank > 0 && m_divider != null)
                            {
                                scrollableHeight += dividerHeight;
                            }
                        }
                        RankingEventEntryPicker newPicker = entries[i].gameObject.GetComponent<RankingEventEntryPicker>();
                        // In refresh mode the row's current leaderboard index is kept, and it
                        // later offsets the ranks of any newly created rows.
                        if (refresh)
                        {
                            index = newPicker.LeaderboardIndex;
                        }

                        bool needToSetup = !refresh;

                        // When scrolling is needed, refresh mode recycles rows instead of
                        // repositioning every one.
                        if (refresh && needToScroll)
                        {
                            // if scrolling then shift out of view entries
                            float topOffset = entries[i].offsetMin.y + rankingContainerRect.offsetMax.y;

                            // A row more than two steps above the top is moved down by one full
                            // window of ranks and set up for its new rank, if that rank exists.
                            if (topOffset > (entryHeight * 2))
                            {
                                if (newPicker != null)
                                {
                                    rank = newPicker.LeaderboardIndex + numEntriesToShow;
                                }
                                if (rank < playerRankingsCount)
                                {
                                    float y = -entryHeight * rank;
                                    if (rank >= promotionRank)
                                    {
                                        y -= dividerHeight;
                                    }
                                    entries[i].anchoredPosition = new Vector2(0, y);
                                    needToSetup = true;
                                }
                            }
                            else
                            {
                                // A row more than two steps below the bottom of the viewport is
                                // moved up by one full window of ranks, if that rank is not
                                // negative.
                                float scrollTopOffset = topOffset + entryHeight;
                                if (scrollTopOffset < (-scrollRect.rect.height - (entryHeight * 2)))
                                {
                                    if (newPicker != null)
                                    {
                                        rank = newPicker.LeaderboardIndex - numEntriesToShow;
                                    }
                                    if (rank >= 0)
                                    {
                                        float y = -entryHeight * rank;
                                        if (rank >= promotionRank)
                                        {
                                            y -= dividerHeight;
                                        }
                                        entries[i].anchoredPosition = new Vector2(0, y);
                                        needToSetup = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Rows are placed at their rank times the step, and ranks from the
                            // promotion rank down are pushed past the divider: rank 12 with
                            // promotion 10 and a 52-unit divider gives -1584 - 52 = -1636.
                            float y = -(rank * entryHeight);
                            if (rank >= promotionRank)
                            {
                                y -= dividerHeight;
                            }
                            entries[i].anchoredPosition = new Vector2(0, y);
                            entries[i].localScale = new Vector3(1f, 1f, 1f);
                        }

                        // Only rows placed for the first time or just recycled have their data set
                        // up again, while stationary refreshed rows keep their content.
                        if (newPicker != null)
                        {
                            if (needToSetup)
                            {
                                newPicker.setup(theEvent, rank);
                            }
                        }
                        scrollableHeight += entryHeight;

                        entries[i].gameObject.SetActive(true);
                    }
                    else if (i > 0)
                    {
                        // The surplus row is nulled in the list before it is destroyed, so the
                        // list no longer holds it.
                        RectTransform entry = entries[i];
                        entries[i] = null;
                        entry.gameObject.SetActive(false);
                        Destroy(entry.gameObject);
                    }
                    else
                    {
                        // The template slot is kept for later cloning even when no rank needs it.
                        scrollableHeight += entryHeight;
                        entries[i].gameObject.SetActive(false);
                    }
                }
                // When the pool has fewer rows than the window needs, clones of the template fill
                // the rest; with 1 tagged row and 8 to show, 7 are created.
                for (int i = entries.Count; i < numEntriesToShow; ++i)
                {
                    // The rank continues from the pool size, the window offset and, in refresh
                    // mode, the last index read from a pooled row.
                    int rank = i + leaderboardRankOffset + index;

                    float newY = -entryHeight * rank;
                    if (rank >= promotionRank)
                    {
                        newY -= dividerHeight;
                    }
                    if (rank == promotionRank && promotionRank > 0)
                    {
                        scrollableHeight += dividerHeight;
                    }
                    // Each clone is parented with worldPositionStays false, then positioned and
                    // scaled to 1 like the pooled rows.
                    GameObject newGO = UnityEngine.Object.Instantiate(entryPrefab.gameObject);
                    RectTransform newEntry = (RectTransform)newGO.transform;
                    newEntry.SetParent(rankingContainerRect, false);
                    newEntry.anchoredPosition = new Vector2(0, newY);
                    newEntry.localScale = new Vector3(1f, 1f, 1f);
                    RankingEventEntryPicker picker = newEntry.gameObject.GetComponent<RankingEventEntryPicker>();
                    newGO.SetActive(true);

                    if (picker != null)
                    {
                        picker.setup(theEvent, rank);
                    }

                    scrollableHeight += entryHeight;
                }
                // The content height covers the whole leaderboard, not only the pooled rows: 50
                // entries at 132 with a 52-unit divider give 128 + 6600 + 52 = 6780.
                float awardsHeight = 128f;
                float totalHeight = awardsHeight + (entryHeight * playerRankingsCount);
                // The divider's height is added whenever the entry count reaches the promotion
                // rank.
                if (playerRankingsCount >= promotionRank)
                {
                    totalHeight += dividerHeight;
                }
                rankingContainerRect.sizeDelta = new Vector2(rankingContainerRect.sizeDelta.x, totalHeight);

                // Only the first layout scrolls to the player; refresh mode leaves the user's
                // scroll position alone.
                if (!refresh)
                {
                    // The content is scrolled so that two rows show above the player: rank 20
                    // gives 132 * 18 = 2376, plus the divider when past the promotion rank.
                    if (playerRank > 2)
                    {
                        float playerDisplayPosition = (entryHeight * (playerRank - 2));
                        if (playerRank >= promotionRank)
                        {
                            playerDisplayPosition += dividerHeight;
                        }
                        rankingContainerRect.localPosition = new Vector3(rankingContainerRect.localPosition.x, playerDisplayPosition, rankingContainerRect.localPosition.z);
                    }
                    else
                    {
                        rankingContainerRect.localPosition = new Vector3(rankingContainerRect.localPosition.x, 0f, rankingContainerRect.localPosition.z);
                    }
                }
            }
        }

        /// <summary>
        /// Runs every frame from Update and refreshes the leaderboard container of the current
        /// classification; Daily events have no leaderboard to refresh.
        /// </summary>
        private void RefreshLeaderboard(Event theEvent)
        {
            // only need to refresh ranking progress
            if (theEvent.EventClassification == EventDefinition.Classification.Ranking)
            {
                DoRankingEventContainer(m_ranking, theEvent, true);
            }
            else if (theEvent.EventClassification == EventDefinition.Classification.Progress)
            {
                DoRankingEventContainer(m_tabProgressEvent.target.gameObject, theEvent, true);
            }
            else if (theEvent.EventClassification == EventDefinition.Classification.Global)
            {
                DoRankingEventContainer(m_tabGlobalEvent.target.gameObject, theEvent, true);
            }
        }

        /// <summary>
        /// Returns the vertical offset of the player's row in a list where each reward still ahead
        /// adds a gap: rank 5 with reward index 2 of 4 rewards, a gap of 32 and a height of 100
        /// gives 2 * 32 + 500 = 564.
        /// </summary>
        public static float CalcPlayersRankPosition(Event theEvent, float entryHeight, float award_gap)
        {
            int playerRank = 0;
            int playerRankingsCount = 0;
            theEvent.LocalPlayerRanking(out playerRank, out playerRankingsCount);

            // A negative rank means the player is not ranked, and the offset is 0.
            if (playerRank >= 0)
            {
                int rewardIndex = theEvent.CalcRewardIndexFromRank(playerRank);
                int numRewards = theEvent.GetNumRankingRewards();
                int numRankedRewards = numRewards - rewardIndex;
                float heightToRankEntry = numRankedRewards * award_gap;
                heightToRankEntry += playerRank * entryHeight;
                return heightToRankEntry;
            }
            return 0f;
        }

        /// <summary>
        /// Shows the required-character banner and portrait, or hides the whole section when the
        /// event has no required character.
        /// </summary>
        private void DoCharacter(Event theEvent)
        {
            if (theEvent.Def.RequiredCharacter != SonicDash.Constants.CharacterDefines.Type.None)
            {
                m_character.SetActive(true);
                if (m_top != null)
                {
                    Image firstChild = m_top.GetComponent<Image>();
                    if (firstChild != null)
                    {
                        TeamColouriser.Colourise(firstChild, theEvent.Def.RequiredCharacter);
                    }
                }
                if (m_topText != null)
                {
                    HLLocalisedString text = m_topText.GetComponent<HLLocalisedString>();
                    // The banner text is formatted with the enum name of the required character.
                    text.FormatString(theEvent.Def.RequiredCharacter.ToString());
                }
                if (m_default != null)
                {
                    m_default.SetActive(false);
                }

                // Each portrait is enabled only when it matches the required character, so at most
                // one of them shows.
                if (m_sonic != null)
                {
                    m_sonic.SetActive(SonicDash.Constants.CharacterDefines.Type.Sonic == theEvent.Def.RequiredCharacter);
                }

                if (m_tails != null)
                {
                    m_tails.SetActive(SonicDash.Constants.CharacterDefines.Type.Tails == theEvent.Def.RequiredCharacter);
                }

                if (m_knuckles != null)
                {
                    m_knuckles.SetActive(SonicDash.Constants.CharacterDefines.Type.Knuckles == theEvent.Def.RequiredCharacter);
                }

                if (m_amy != null)
                {
                    m_amy.SetActive(SonicDash.Constants.CharacterDefines.Type.Amy == theEvent.Def.RequiredCharacter);
                }

                if (m_sticks != null)
                {
                    m_sticks.SetActive(SonicDash.Constants.CharacterDefines.Type.Sticks == theEvent.Def.RequiredCharacter);
                }
            }
            else
            {
                m_character.SetActive(false);
            }
        }

        /// <summary>
        /// Writes the string to the object's Text component, and does nothing if the object has
        /// none.
        /// </summary>
        public static void SetText(GameObject obj, String theString)
        {
            Text textComponent = obj.GetComponent<Text>();

            if (textComponent != null)
            {
                textComponent.text = theString;
            }
        }

        /// <summary>
        /// The button hides and shows under different rules: while visible it is hidden once the
        /// event is expired, not started, finished or ineligible; while hidden it is shown only if
        /// the tickets allow a run and the event is eligible, started and unfinished.
        /// </summary>
        private void ShowRunButton(Event theEvent)
        {
            if (m_run != null)
            {
                if (theEvent == null)
                {
                    m_run.SetActive(false);
                }
                else if (m_run.activeSelf)
                {
                    // No ticket check is made here, so a visible button stays visible after the
                    // tickets run out, and StartEvent then routes to the tickets dialog.
                    if (theEvent.HasExpired() || !theEvent.HasStarted() || theEvent.HasFinished() || !theEvent.IsEligible())
                    {
                        m_run.SetActive(false);
                    }
                }
                else if (TicketManager.Instance.CanRunEvent(theEvent))
                {
                    bool show = theEvent.IsEligible() && !theEvent.HasFinished() && theEvent.HasStarted();
                    if (show)
                    {
                        m_run.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the ticket counter on the HUD overlay once it is loaded, and makes sure a back
        /// target exists.
        /// </summary>
        private void ShowTickets()
        {
            // While the HUD or its previous-menu control is missing, the flag stays set and Update
            // calls this again next frame.
            if (m_showTickets)
            {
                OverlayPage overlay = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.hud);
                if (overlay != null)
                {
                    // The HUD's previous-menu control must exist before the tickets are shown or
                    // the back target is pushed.
                    OpenPreviousMenuPage openPreviousMenuPage = overlay.GetComponentInChildren<OpenPreviousMenuPage>();
                    if (openPreviousMenuPage != null)
                    {
                        MenuHud hud = overlay.gameObject.GetComponent<MenuHud>();
                        if (hud != null)
                        {
                            hud.ShowTickets();
                            // With no back history, the events page is pushed as the previous page
                            // so the back control has a target, and the flag tells Hide to pop it
                            // again.
                            if (!MenuSystem.Instance.CanMoveBack)
                            {
                                hud.PushPreviousMenuPage(MenuPageIdentifier.events);
                                m_forcingPreviousMenu = true;
                            }
                        }

                        // The request is cleared once the control is found, even if the HUD
                        // component itself was not there.
                        m_showTickets = false;
                    }
                }
            }
        }
    }
}
