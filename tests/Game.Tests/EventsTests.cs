/*
 * Tests the events feature: the events list and its banners, an event's details page, entering an
 * event with tickets, a refused entry, an event run's score and rewards, revive and results in
 * event runs, the events tutorial, standings, saving and loading, the pop-ups as an event ends,
 * and the landing page's events button. Most tests boot a fixture with EventsTestScene.Boot,
 * advance frames with EngineHost.Step, Run or RunUntil, and wait on server round trips with
 * ServerTestScene.WaitFor. Several move the server clock with HLTime.SetServerTime to put an event
 * near or past its end. Some tests instead drive the full host program through the HostTests
 * helpers. Every test ends by asserting that EngineHost.Exceptions is empty, so an exception
 * thrown during any frame fails it.
 */
using System.Collections.Generic;
using SonicDash;
using SonicDash.Events;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class EventsTests : EngineTest
    {
        [Fact]
        public void EventsListShowsABannerPerVisibleEventInItsState()
        {
            // Boot without arguments; other tests pass key=format pairs whose formatted text they
            // then assert.
            EventsTestScene.Boot();
            // The theme controller gets one theme with two state settings, white for "active" and
            // red for "finishing"; the title colour checks further down read these two colours.
            EngineHost.Build(() =>
            {
                EventThemeController themes = new GameObject("Themes").AddComponent<EventThemeController>();
                themes.Themes.Add(new EventThemeController.EventTheme());
                themes.Themes[0].m_stateSettings.Add(new EventStateThemeSetting { m_stateId = "active", m_banner_textColour = Color.white });
                themes.Themes[0].m_stateSettings.Add(new EventStateThemeSetting { m_stateId = "finishing", m_banner_textColour = Color.red });
            });
            EventsMenu menu = EventsTestScene.OpenPage<EventsMenu>(MenuPageIdentifier.events);

            // The hidden event gets no banner.
            Dictionary<string, EventBanner> banners = EventsTestScene.Banners(menu);
            // Comparing against a SortedSet makes the check independent of banner order, since
            // both sides are alphabetical; seven titles are expected.
            Assert.Equal(new[] { "Boss Chase", "Coming Soon", "Daily Dash", "Everyone Together", "Last Week's League", "League Race", "Ring Collector" }, new SortedSet<string>(banners.Keys));
            Assert.True(EventsTestScene.Shows(banners["Ring Collector"], "m_runButton"));
            Assert.True(EventsTestScene.Shows(banners["Last Week's League"], "m_finishedRibbon"));
            // Both level-gated events start locked; the same ribbon is shown whatever their state
            // would be once unlocked.
            Assert.True(EventsTestScene.Shows(banners["League Race"], "m_lockedUntilLevelRibbon"));
            Assert.True(EventsTestScene.Shows(banners["Coming Soon"], "m_lockedUntilLevelRibbon"));

            // At level 5 both become eligible: one runs, the other has not started.
            EventsTestScene.SetLevel(5);
            EngineHost.Step();
            Assert.True(EventsTestScene.Shows(banners["League Race"], "m_runButton"));
            Assert.True(EventsTestScene.Shows(banners["Coming Soon"], "m_comingSoonRibbon"));
            Assert.False(EventsTestScene.Shows(banners["Coming Soon"], "m_runButton"));

            // Under an hour before its end the daily event takes the finishing theme.
            Text dailyTitle = banners["Daily Dash"].transform.Find("m_titleText").GetComponent<Text>();
            Assert.Equal(Color.white, dailyTitle.color);
            // The server clock is moved 22.5 hours ahead, which must fall inside the daily event's
            // last hour for the red finishing colour to apply.
            HLTime.SetServerTime(System.DateTime.UtcNow.AddHours(22.5));
            EngineHost.Step();
            Assert.Equal(Color.red, dailyTitle.color);
            // The finishing theme changes only the look: the run button is still offered.
            Assert.True(EventsTestScene.Shows(banners["Daily Dash"], "m_runButton"));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EventInfoShowsTimeCostPrizeBoxesAndStandings()
        {
            // The argument supplies the one-day label format; with {0} as 23 it gives the "1 day
            // 23h left" expected below.
            EventsTestScene.Boot("LABEL_1DAY_LEFT=1 day {0}h left");
            EventsMenu menu = EventsTestScene.OpenPage<EventsMenu>(MenuPageIdentifier.events);

            // A progress event: its time left, cost and one locked prize box per reward.
            EventInfo info = EventsTestScene.ShowInfo(menu, "Ring Collector");
            Assert.Equal("Ring Collector", info.Label.GetComponent<Text>().text);
            Assert.Equal("1 day 23h left", info.TimeLeft.GetComponent<Text>().text);
            // The cost shown is 1, which matches the single ticket the entry test spends on this
            // event.
            Assert.Equal("1", EventsTestScene.Text(info, "Cost"));
            EventPrizebox[] boxes = info.EventRewardParent.GetComponentsInChildren<EventPrizebox>();
            // Each box's Prize is its reward index, so two boxes numbered 0 and 1 means one box
            // per progress reward, in order.
            Assert.Equal(new[] { 0, 1 }, System.Array.ConvertAll(boxes, b => b.Prize));
            Assert.All(boxes, b => Assert.True(EventsTestScene.Shows(b, "Locked")));

            // A ranking event: its standings, best first, with the prize of each rewarded place.
            MenuSystem.Instance.MoveToPreviousPage();
            menu = EventsTestScene.WaitForPage<EventsMenu>();
            info = EventsTestScene.ShowInfo(menu, "League Race");
            List<RankingEventEntry> rows = EventsTestScene.Rows(info.Ranking);
            Assert.Equal(new[] { "Runner A", "Runner B", "Runner C", "Runner D" }, rows.ConvertAll(r => EventsTestScene.Text(r, "Name")));
            Assert.Equal("90000", EventsTestScene.Text(rows[0], "Score"));
            // Only the first three places show a prize; the fourth row has none.
            Assert.Equal(new[] { true, true, true, false }, rows.ConvertAll(r => EventsTestScene.Shows(r, "Prize")));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EnteringAnEventSpendsTicketsOrOffersMore()
        {
            EventsTestScene.Boot();
            EventsTestScene.LoadPermanently(DialogPageIdentifier.event_enter);
            // A GameFlow object is built for the run that a successful entry starts.
            EngineHost.Build(() => new GameObject("Flow").AddComponent<GameFlow>());
            // The notification change goes through a PlayerStateWriter scope, and the using block
            // closes it before the events page opens.
            using (PlayerStateWriter writer = new PlayerStateWriter("Test notifications asked"))
            {
                writer.PlayerState.SetNotificationEnabled(NotificationManager.NotificationType.TicketsRefilled, false);
            }
            EventInfo info = EventsTestScene.ShowInfo(EventsTestScene.OpenPage<EventsMenu>(MenuPageIdentifier.events), "Ring Collector");
            // Id 101 is the Ring Collector event; the TicketsDialog check below compares against
            // this same instance.
            Event ringCollector = EventsTestScene.Find(101);

            // One ticket pays the cost: the server lets the player in and the event run starts.
            Assert.Equal(1, PlayerState.Instance.Tickets);
            info.StartEvent();
            // Enrolment needs a server round trip, so the ticket count is checked only after it.
            Assert.True(ServerTestScene.WaitFor(() => ringCollector.Enrolled));
            Assert.Equal(0, PlayerState.Instance.Tickets);
            // Waiting for every dialog to close makes sure the second StartEvent begins with no
            // page left from the first entry.
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.Empty, 5f));

            // With none left the tickets dialog is offered for this event.
            info.StartEvent();
            // With 0 tickets the entry opens the tickets dialog for this event and the count stays
            // at 0.
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.CurrentPage is TicketsDialog, 5f));
            Assert.Same(ringCollector, TicketsDialog.CurrentEvent);
            Assert.Equal(0, PlayerState.Instance.Tickets);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AnEntryTheServerRefusesChargesNothingAndSaysSo()
        {
            EventsTestScene.Boot();
            EventsTestScene.LoadPermanently(DialogPageIdentifier.event_enter);
            // This event is shown as finished in the list test, and the server refuses the entry.
            EventInfo info = EventsTestScene.ShowInfo(EventsTestScene.OpenPage<EventsMenu>(MenuPageIdentifier.events), "Last Week's League");

            info.StartEvent();
            // The wait ends only once the current dialog page carries a DialogGeneralInformation
            // component.
            Assert.True(ServerTestScene.WaitFor(() => DialogSystem.Instance.CurrentPage != null && DialogSystem.Instance.CurrentPage.GetComponent<DialogGeneralInformation>() != null));
            Assert.Equal("EVENT_ENTER_NOT_OPEN_TITLE", DialogSystem.Instance.CurrentPage.GetComponent<DialogGeneralInformation>().Title);
            // The refusal leaves the event not enrolled and the single ticket unspent.
            Assert.False(EventsTestScene.Find(105).Enrolled);
            Assert.Equal(1, PlayerState.Instance.Tickets);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Records which of the dispatched events reached it, in order. Each private handler is
        /// named Event_ followed by the name it is registered under and only appends that name, so
        /// the assertions compare plain lists of names.
        /// </summary>
        class Heard
        {
            public List<string> Events = new List<string>();

            void Event_ShowEventCompleted(string title, string info)
            {
                Events.Add("ShowEventCompleted");
            }

            void Event_OnEventCompleted()
            {
                Events.Add("OnEventCompleted");
            }

            void Event_EventDataUpdated(CTNetTypes.EventDataResponse response)
            {
                Events.Add("EventDataUpdated");
            }
        }

        [Fact]
        public void AnEventRunReportsItsScoreAndMovesProgressAndRewards()
        {
            EventsTestScene.Boot();
            // BuildRun sets up what an event run needs, so StartEventRun and the run's start and
            // end events can be used without the host program.
            EventsTestScene.BuildRun();
            Event rings = EventsTestScene.Find(101);
            Heard heard = new Heard();
            HLEventDispatch.RegisterInterest("ShowEventCompleted", heard);
            HLEventDispatch.RegisterInterest("OnEventCompleted", heard);

            // The run is entered for the event; during it the first reward's threshold is passed.
            EventsTestScene.Controller.StartEventRun(rings);
            // LastActiveEvent is only checked after the StartRunning event, so the run's start is
            // what makes the entered event the active one.
            HLEventDispatch.GenerateEvent("StartRunning");
            Assert.Same(rings, EventsTestScene.Controller.LastActiveEvent);
            // 600 rings passes the first reward's threshold but not the second's, so exactly one
            // ShowEventCompleted is heard and GoalsReached is 1.
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsCollected, 600);
            EngineHost.Step();
            Assert.Equal(new[] { "ShowEventCompleted" }, heard.Events);
            Assert.Equal(1, ServerDispatchEvents.Instance.GoalsReached);

            // The run ends: the score goes with the run's transaction and the event moves on.
            CTNetTypes.EventScoreReport report;
            // EndRunning is given the writer, and the score report is read from
            // writer.EventScoreData before the using block ends.
            using (PlayerStateWriter writer = new PlayerStateWriter("End of Run"))
            {
                HLEventDispatch.GenerateEvent("EndRunning", writer, "Completed");
                report = writer.EventScoreData;
            }
            Assert.Equal(101, report.EventId);
            Assert.Equal(600, report.Score);
            Assert.Equal(600, rings.Progress);
            Assert.True(rings.IsProgressRewardAwarded(0));
            Assert.False(rings.IsProgressRewardAwarded(1));
            Assert.Contains(101, PlayerState.Instance.EnteredEvents);
            Assert.Same(rings, EventsTestScene.Controller.EventRunEnded);
            // Ending the run clears the enrolment, so every run must enter again, while
            // EnteredEvents keeps id 101.
            Assert.False(rings.Enrolled);
            Assert.Equal(new[] { "ShowEventCompleted", "OnEventCompleted" }, heard.Events);

            // The score goes up with the run's transaction: the server's progress is the run's.
            Assert.True(ServerTestScene.WaitFor(() => !PlayerStateManager.Instance.HasTransactionsPending));
            HLEventDispatch.RegisterInterest("EventDataUpdated", heard);
            // The refresh for event 101 is done once EventDataUpdated is heard; progress still 600
            // shows the server agrees with the run.
            EventsTestScene.Controller.DelayedRefreshEventData(101);
            Assert.True(ServerTestScene.WaitFor(() => heard.Events.Contains("EventDataUpdated")));
            Assert.Equal(600, rings.Progress);
            Assert.Equal("GoldRing", rings.LatestReward);

            // The reward reached comes as the server's gift, found at the next keep-alive; claimed, it pays.
            EngineHost.Run(ServerDispatch.KeepAliveInterval);
            Assert.True(ServerTestScene.WaitFor(() => InboxManager.Instance.NumItems == 1));
            Assert.Equal(101, ServerDispatchMessages.Messages[0].EventId);
            int before = PlayerState.Instance.Rings;
            InboxManager.Instance.ClaimPrize(InboxManager.Instance.GetItem(0));
            // Claiming the gift adds 250 rings to the balance taken just before.
            Assert.Equal(before + 250, PlayerState.Instance.Rings);
            // Unregistering stops the dispatcher from calling this Heard after the test ends.
            HLEventDispatch.UnregisterAllInterests(heard);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AFallInAProgressEventRunOffersTheReviveWithTheEventsProgress()
        {
            // The whole host runs from a new save through the events page into this event's run.
            HostTests.StartEventRun("Ring Collector");

            // Nothing steers the runner, so the wait of up to 5400 frames ends when a fall brings
            // up the revive dialog.
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.revive), 5400));
            ReviveDialog revive = (ReviveDialog)DialogSystem.Instance.CurrentPage;
            Assert.Equal("Ring Collector", revive.Title);
            // A progress event's revive dialog carries the event's progress, so its factor is
            // above zero.
            Assert.True(revive.ProgressFactor > 0f);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ADeathInADailyEventRunDeclinedEndsOnTheResults()
        {
            HostTests.StartEventRun("Daily Dash");

            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.revive), 5400));
            Assert.Equal("Daily Dash", ((ReviveDialog)DialogSystem.Instance.CurrentPage).Title);
            // Declining the revive ends the run, and the results menu follows.
            HostTests.Type("press revive DontRevive");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.results)));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void OpeningAnEventEndsTheEventsTutorialAfterWhichTheDaysOfferAndTheStoresVipOfferOpen()
        {
            // A new player is moved past the gameplay tutorial and given 300 XP, which brings
            // level-up dialogs when the ladder page opens.
            HostTests.StartNewPlayer(HostTests.NewSaveFolder());
            HostTests.GoToLanding();
            FTUEManager.Instance.CompletePhase(FTUEManager.Phase.Tutorial_Gameplay);
            ProfileTestScene.Write(state => state.AddXP(300));
            HostTests.WaitForEvents();
            HostTests.Type("press Ladder OpenPage");
            // The player takes each level's dialogs; the sprites' show-me leads to their page, and
            // back to the ladder, the events' to the events page.
            Assert.True(HostTests.WaitFor(() =>
            {
                // Each frame tries to close a level-up dialog; only when none was closed and the
                // sprite page shows is back typed, which returns to the ladder.
                if (!Host.Program.Press("level_up_interstitial", "ClosePage") && HostTests.MenuShows(MenuPageIdentifier.sprite_select))
                {
                    HostTests.Type("back");
                }
                return HostTests.MenuShows(MenuPageIdentifier.events);
            }, 3000));
            // Reaching the events page this way makes the events tutorial phase active, and
            // opening one event's details completes it.
            Assert.True(MissionsTestScene.PhaseActive(FTUEManager.Phase.FTUE_Events));
            HostTests.OpenEventInfo("Ring Collector");
            Assert.True(FTUEManager.Instance.IsEventFTUEComplete());

            // Back to the landing page, where the day's offer now opens.
            Assert.True(HostTests.WaitFor(() =>
            {
                // Back is typed only while a menu other than the landing page is open and no
                // dialog shows, so it never dismisses a dialog.
                if (MenuSystem.Instance.IsOpen && !HostTests.MenuShows(MenuPageIdentifier.landing) && DialogSystem.Instance.Empty)
                {
                    HostTests.Type("back");
                }
                return HostTests.DialogShows(DialogPageIdentifier.targetted_offer);
            }));
            // Cancelling the day's offer empties the dialogs, after which opening the store brings
            // up the VIP dialog.
            HostTests.Type("press targetted_offer OnCancelButtonPressed");
            Assert.True(HostTests.WaitFor(() => DialogSystem.Instance.Empty));
            HostTests.Type("press Store OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.vip_main)));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ARunMovesThePlayerUpTheStandingsAndAnOlderServerBoardKeepsIt()
        {
            EventsTestScene.Boot();
            EventsTestScene.BuildRun();
            // Id 104 is the daily event; before any run the player has position 0 on a board of 3
            // entries.
            Event daily = EventsTestScene.Find(104);
            int position, total;
            daily.LocalPlayerRanking(out position, out total);
            Assert.Equal(0, position);
            Assert.Equal(3, total);

            // 30 dashes places the player second, behind 40 and ahead of 25 and 12.
            EventsTestScene.PlayRun(daily, PlayerStats.GenericStat.UsedDash, 30);
            daily.LocalPlayerRanking(out position, out total);
            Assert.Equal(2, position);
            Assert.Equal(4, total);
            Assert.Equal(30, daily.GetLocalPlayerScore());
            Assert.Equal(1, daily.RankingChange());

            // A board from the server that does not have the run yet keeps the player's own score.
            CTNetTypes.EventLeaderboardEntry[] older = new CTNetTypes.EventLeaderboardEntry[3];
            string[] names = { "Runner E", "Runner F", "Runner G" };
            long[] scores = { 40, 25, 12 };
            for (int i = 0; i < 3; i++)
            {
                older[i] = new CTNetTypes.EventLeaderboardEntry { PlayerId = -(i + 1), Name = names[i], Score = scores[i] };
            }
            // After the older board is set, the player's 30 is still second of four: 40, 30, 25,
            // 12.
            daily.SetLeaderboard(older, 0, false);
            daily.LocalPlayerRanking(out position, out total);
            Assert.Equal(2, position);
            Assert.Equal(4, total);
            Assert.Equal(30, daily.GetLocalPlayerScore());
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// What the events show, one line each; a global event's total is left out, as it is not
        /// kept but asked of the server again.
        /// </summary>
        static List<string> Describe()
        {
            // Each line joins, with "|", the id, title, classification, cost, expiry ticks, hidden
            // flag, progress (0 for Global), finished flag and board size, then adds
            // threshold:product:quantity per progress reward and name:score per board entry; the
            // daily event's line starts "104|Daily Dash|Daily|1|".
            List<Event> events = new List<Event>();
            EventsTestScene.Controller.GetVisibleEvents(events);
            return events.ConvertAll(e =>
            {
                string line = string.Join("|", e.EventId, e.Title, e.EventClassification, e.Cost, e.Def.Expiry.Ticks, e.Def.IsHiddenEvent, e.EventClassification == EventDefinition.Classification.Global ? 0 : e.Progress, e.HasFinished(), e.GetNumEntriesInLeaderboard());
                for (int i = 0; i < e.GetNumProgressRewards(); i++)
                {
                    line += "|" + e.GetProgressReward(i).Threshold + ":" + e.GetProgressReward(i).ProductId + ":" + e.GetProgressReward(i).Quantity;
                }
                for (int i = 0; i < e.GetNumEntriesInLeaderboard(); i++)
                {
                    line += "|" + e.GetUserName(i) + ":" + e.GetUserScore(i);
                }
                return line;
            });
        }

        [Fact]
        public void EventsAreKeptAcrossStarts()
        {
            EventsTestScene.Boot();
            EventsTestScene.BuildRun();
            // A played run gives the daily event a score and a board entry, so the saved state has
            // more than the boot data.
            EventsTestScene.PlayRun(EventsTestScene.Find(104), PlayerStats.GenericStat.UsedDash, 30);
            List<string> before = Describe();
            HLPropertyList saved = new HLPropertyList();
            // Saving into a new HLPropertyList and loading from that same list stands in for a
            // restart; the descriptions must match line for line.
            HLEventDispatch.GenerateEvent("OnPropertyStoreSave", saved);

            HLEventDispatch.GenerateEvent("OnPropertyStoreLoad", saved);
            Assert.Equal(before, Describe());
            // The fourth visible event is the daily one, with cost 1.
            Assert.Contains("104|Daily Dash|Daily|1|", before[3]);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>The pop-up overlay as loaded now: it is unloaded each time it hides.</summary>
        static EventPopUp PopUp()
        {
            // GetGuiPageIfLoaded gives null when the overlay is not loaded, so callers test for
            // null before reading IsHidden.
            return (EventPopUp)GuiPageRegistry.Instance.GetGuiPageIfLoaded((int)OverlayPageIdentifier.event_pop_up);
        }

        [Fact]
        public void HurryUpAndTimesUpPopUpsAsAnEventEnds()
        {
            EventsTestScene.Boot();
            EventsMenu menu = EventsTestScene.OpenPage<EventsMenu>(MenuPageIdentifier.events);
            System.DateTime end = EventsTestScene.Find(104).Def.Expiry;

            // Just inside the warning time, on the events page, the hurry-up pop-up shows.
            // The clock is set again each frame: the window is a quarter second of real time.
            Assert.True(EngineHost.RunUntil(() =>
            {
                // The clock is set 0.1 seconds inside the warning time, end minus
                // EventHurryUpWarningTime plus 0.1, on every frame for up to one second.
                HLTime.SetServerTime(end.AddSeconds(0.1 - EventsTestScene.Controller.EventHurryUpWarningTime));
                return OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.event_pop_up);
            }, 1f));
            EventPopUp popUp = PopUp();
            Assert.True(EventsTestScene.Shows(popUp, "HurryUp"));
            Assert.False(EventsTestScene.Shows(popUp, "TimesUp"));
            // Past the window the pop-up is not shown again, and closes itself.
            HLTime.SetServerTime(end.AddSeconds(1 - EventsTestScene.Controller.EventHurryUpWarningTime));
            Assert.True(EngineHost.RunUntil(() => PopUp() == null || PopUp().IsHidden, 10f));

            // Once it has passed its end while its page is open, the times-up pop-up shows.
            // (Opening the page inside the warning time shows the hurry-up again: it is let close.)
            EventsTestScene.ShowInfo(menu, "Daily Dash");
            // Opening the page inside the warning time shows the hurry-up again, so this waits for
            // it to go before the clock passes the end.
            Assert.True(EngineHost.RunUntil(() => PopUp() == null || PopUp().IsHidden, 10f));
            // One second past the expiry the event has finished once a frame has run, and the
            // times-up pop-up opens within five seconds.
            HLTime.SetServerTime(end.AddSeconds(1));
            EngineHost.Step();
            Assert.True(EventsTestScene.Find(104).HasFinished());
            Assert.True(EngineHost.RunUntil(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.event_pop_up), 5f));
            Assert.True(EventsTestScene.Shows(PopUp(), "TimesUp"));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void LandingEventButtonCyclesItsContentAndOpensTheEvents()
        {
            EventsTestScene.Boot("LABEL_TIME_LEFT={0}h left");
            GameObject landing = null;
            // The landing object is built inactive and filled by OnlineLanding, so its button
            // cycle starts only when it is activated below.
            EngineHost.Build(() =>
            {
                landing = new GameObject("Landing");
                landing.SetActive(false);
                Host.Scenes.OnlineLanding(landing);
            });
            Button button = landing.transform.Find("Events").GetComponent<Button>();
            Event daily = EventsTestScene.Find(104);
            // An event is chosen beforehand so that the null check after the button press shows
            // that opening the events page clears the choice.
            EventInfo.SetEvent(EventsTestScene.Find(101));

            // Win red star rings, then the name of the event ending soonest, then its time left.
            landing.SetActive(true);
            EngineHost.Step();
            Assert.True(EventsTestScene.Shows(button, "m_winRSR"));
            // 3.5 seconds takes the button from the rings content to the name of the event ending
            // soonest.
            EngineHost.Run(3.5f);
            Assert.True(EventsTestScene.Shows(button, "m_eventNameDetails"));
            Assert.Equal("Daily Dash", EventsTestScene.Text(button, "m_eventNameDetails"));
            Assert.True(EngineHost.RunUntil(() => EventsTestScene.Shows(button, "m_eventTimerDetails"), 15f));
            // One more frame lets the timer text refresh before it is compared to the event's
            // TimeStatus.
            EngineHost.Step();
            Assert.Equal(daily.TimeStatus(), EventsTestScene.Text(button, "m_eventTimerDetails"));
            // A further 3.5 seconds brings the cycle back to the rings content.
            EngineHost.Run(3.5f);
            Assert.True(EventsTestScene.Shows(button, "m_winRSR"));

            // Pressing it opens the events page with no event chosen.
            button.onClick.Invoke();
            EventsTestScene.WaitForPage<EventsMenu>();
            Assert.Null(EventInfo.Event);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
