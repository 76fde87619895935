/*
 * Checks that the profile is saved and reloaded, and that the store, character purchases, ability
 * upgrades, the daily bonus, inbox prize boxes, VIP and tickets each change it as expected. The
 * constructor points every test at a fresh save folder. Some tests use Boot, which builds only the
 * profile managers and loads the save file, to check persistence and managers directly. Others use
 * BootHost, which starts the full host logged in on the landing page; these drive it with typed
 * lines and Press, and check with WaitForPage. Player sets up a player past the tutorial with
 * exact ring counts. Write makes each profile change in one transaction, and Get reads private
 * fields by reflection to see which product a shortfall dialog holds.
 */
using System.IO;
using System.Linq;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.UI;
using UnityEngine;
using Xunit;
using static Game.Tests.HostTests;
using static Game.Tests.ProfileTestScene;

namespace Game.Tests
{
    public class ProfileTests : EngineTest
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so this runs before every test and gives each
        /// its own save folder and store key.
        /// </summary>
        public ProfileTests()
        {
            ProfileTestScene.NewSaveFolder();
        }

        [Fact]
        public void ProfileSurvivesSaveAndAFreshLoad()
        {
            Boot();
            PlayerState start = PlayerState.Instance;
            // The starting values are captured because a new profile does not begin at zero.
            int startRings = start.Rings, startFree = start.RedStarRingsFree, startPurchased = start.RedStarRingsPurchased;
            Write(p =>
            {
                p.AddRings(250);
                p.AddFreeRedStarRings(3);
                p.AddPurchasedRedStarRings(4);
                p.AddXP(1200);
                p.SetMusicVolume(0.25f);
            });
            CharacterUnLocks.Instance.UnLock(CharacterDefines.Type.Tails);
            Assert.False(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Amy));

            // Reset drops the built managers. The second Boot rebuilds them and loads the profile
            // from the save file in the same folder, so every value checked below comes back
            // through that load.
            EngineHost.Reset();
            Boot();

            PlayerState state = PlayerState.Instance;
            Assert.Equal(startRings + 250, state.Rings);
            Assert.Equal(startFree + 3, state.RedStarRingsFree);
            Assert.Equal(startPurchased + 4, state.RedStarRingsPurchased);
            Assert.Equal(1200, state.XP);
            Assert.Equal(0.25f, state.MusicVolume);
            Assert.True(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails));
            // Amy staying locked shows that only the unlocked character was stored as unlocked.
            Assert.False(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Amy));
        }

        [Fact]
        public void UnreadableSavedStateStartsANewProfile()
        {
            Boot();
            int startRings = PlayerState.Instance.Rings;
            Write(p => p.AddRings(250));
            // The save is written before the reset so that there is a stored player state line to
            // break.
            HLPropertyStore.Save();
            EngineHost.Reset();
            // Each save line starts with its key and a tab. Only the PSM_BasePlayerState line has
            // its value replaced with unparseable text; every other line is written back
            // unchanged.
            string[] lines = File.ReadAllLines(SaveFile)
                .Select(line => line.StartsWith("PSM_BasePlayerState\t") ? "PSM_BasePlayerState\t{broken" : line).ToArray();
            File.WriteAllLines(SaveFile, lines);

            Boot();

            // The 250 added rings are gone, Sonic is unlocked as for a new player, and no
            // exception escaped, so the unreadable state was replaced by a new profile.
            Assert.Equal(startRings, PlayerState.Instance.Rings);
            Assert.True(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Sonic));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheStoreSellsAGoldPackForRedStarRingsAndOffersARedStarRingPackWhenShort()
        {
            BootHost();
            // The player holds 5 free plus 3 purchased red star rings, 8 in all.
            Player(0, 5);
            Write(p => p.AddPurchasedRedStarRings(3));
            Type("press Store OpenPage");
            Assert.True(WaitForPage("ringstore"));

            Press("ringstore", "Buy");
            // The gold pack gives 1000 rings for 5 red star rings: all 5 free ones go, and the 3
            // purchased ones stay.
            Assert.True(WaitFor(() => PlayerState.Instance.Rings == 1000));
            // The free red star rings are spent first.
            Assert.Equal(0, PlayerState.Instance.RedStarRingsFree);
            Assert.Equal(3, PlayerState.Instance.RedStarRingsPurchased);

            // Two short: the smallest red star ring pack that covers it is offered, for real
            // money, which the billing stand-in answers unpaid.
            Press("ringstore", "Buy");
            Assert.True(WaitForPage("currency_shortfall"));
            // The dialog's private m_product, read by reflection, is the pack it offers.
            Assert.Equal("RSRBundle1", ((VendorProduct)Get(DialogSystem.Instance.CurrentPage, "m_product")).ProductID);
            // Confirming asks for a real-money payment. Left unpaid, it ends in the payment error
            // dialog, and neither rings nor red star rings change from 1000 and 3.
            Press("currency_shortfall", "ConfirmPurchase");
            Assert.True(WaitForPage("general_information"));
            DialogGeneralInformation.DisplayProperties shown = (DialogGeneralInformation.DisplayProperties)DialogSystem.Instance.CurrentPagePair.m_data;
            Assert.Equal(Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_PAYMENT_TITLE, shown.m_titleID);
            Assert.Equal(1000, PlayerState.Instance.Rings);
            Assert.Equal(3, PlayerState.Instance.RedStarRings);
        }

        [Fact]
        public void APaidRealMoneyPackGrantsItsRingsWithTheTransaction()
        {
            BootHost();
            int purchased = PlayerState.Instance.RedStarRingsPurchased;
            Type("press Store OpenPage");
            Assert.True(WaitForPage("ringstore"));
            Press("RedStarRings", "ShowRedRingTab");

            // PayNextRequest makes the billing service pay the next request, so this purchase
            // succeeds.
            Billing.BillingService.PayNextRequest();
            Press("ringstore", "Buy");

            Assert.True(WaitForPage("purchase_confirmed"));
            Assert.Equal(purchased + 10, PlayerState.Instance.RedStarRingsPurchased);
            // The latest profile transaction records the store's id for the pack, a non-empty
            // transaction id, and the same 10 purchased red star rings that were added to the
            // profile.
            CTNetTypes.PlayerStateDataTransaction transaction = PlayerStateManager.Instance.PlayerStateDataTransactions.Last();
            Assert.Equal("rsr.bundle1", transaction.IapInfo.ProductId);
            Assert.False(string.IsNullOrEmpty(transaction.IapInfo.TransactionId));
            Assert.Equal(10, transaction.RedStarRingsPurchasedDelta);
        }

        /// <summary>Taps a character slot of the landing page, which opens the select page for that slot.</summary>
        static void OpenSlot(int slot)
        {
            // Slot 0, 1 and 2 map to the left, centre and right handlers; any other index throws
            // an IndexOutOfRangeException.
            Type("press landing " + new[] { "OnCharacterLeftClicked", "OnCharacterCentreClicked", "OnCharacterRightClicked" }[slot]);
            Assert.True(WaitForPage("characterselect"));
        }

        [Fact]
        public void ACharacterPickedOnItsSlotIsBoughtAndJoinsTheTeamAndTheNextIsTooDear()
        {
            BootHost();
            // 20 red star rings: enough for Tails at 10 but not for a second character after him.
            Player(0, 20);
            // An empty slot left without a pick keeps the team as it was; past the tutorial, the
            // landing page offers its daily offer first.
            OpenSlot(2);
            // Leaving the select page brings the day's offer, which is declined.
            Press("characterselect", "OpenPage");
            Press("targetted_offer", "OnCancelButtonPressed");
            Assert.True(WaitForPage("landing"));
            // A new team has Sonic alone in the centre slot; both side slots are None.
            Assert.Equal(new[] { CharacterDefines.Type.None, CharacterDefines.Type.Sonic, CharacterDefines.Type.None }, new[] { 0, 1, 2 }.Select(PlayerState.Instance.GetCharacterSlot));
            OpenSlot(0);

            Press("Tails", "OnClick");
            Assert.True(WaitForPage("character_unpurchased"));
            Assert.Equal(CharacterDefines.Type.Tails, CharacterUnLocks.Instance.CurrentPurchaseCharacter);
            // Worked numbers: 20 - 10 leaves the 10 checked below.
            Assert.Equal(10, CharacterUnLocks.Instance.CurrentCharacterCost);
            Press("character_unpurchased", "PurchaseCharacter");
            Assert.True(WaitFor(() => CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails)));
            Assert.Equal(10, PlayerState.Instance.RedStarRings);
            Press("characterselect", "OpenPage");
            Assert.True(WaitForPage("landing"));
            // The bought character fills slot 0, the slot the select page was opened from.
            Assert.Equal(CharacterDefines.Type.Tails, PlayerState.Instance.GetCharacterSlot(0));

            // The first unlock completes one achievement and a third of another; the menu lists them.
            Assert.True(WaitFor(() => AchievementsManager.Instance.CalcNumAchievementsUnlocked() == 1));
            // One of three characters puts the progress between 33 and 34 percent.
            Assert.InRange(PlayerState.Instance.AchievementProgress["UnlockThreeCharacters"], 33f, 34f);
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.achievements);
            Assert.True(WaitForPage("achievements"));
            // The page holds one entry per achievement, and exactly one of them shows unlocked.
            SonicDash.UI.Content.AchievementEntry[] entries = Object.FindObjectsOfType<SonicDash.UI.Content.AchievementEntry>();
            Assert.Equal(AchievementsManager.Instance.GetNumAchievements(), entries.Length);
            Assert.Single(entries, e => e.Unlocked);
            Press("achievements", "OpenPage");
            Assert.True(WaitForPage("landing"));

            // Knuckles, offered from his ladder level on, costs 25: short by 15, the 50 pack is the
            // smallest that covers it.
            Write(p => p.AddXP(600));
            // 600 XP reaches Knuckles' ladder level, so he can be picked on the right slot.
            OpenSlot(2);
            Press("Knuckles", "OnClick");
            Press("character_unpurchased", "PurchaseCharacter");
            Assert.True(WaitForPage("currency_shortfall"));
            Assert.Equal("RSRBundle2", ((VendorProduct)Get(DialogSystem.Instance.CurrentPage, "m_product")).ProductID);
            // The failed purchase leaves him locked and the 10 red star rings untouched.
            Assert.False(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Knuckles));
            Assert.Equal(10, PlayerState.Instance.RedStarRings);
        }

        [Fact]
        public void AbilityUpgradesCostTheirLevelsPriceAndOneBoughtShortBuysRingsFirst()
        {
            BootHost();
            // 1000 rings and 5 red star rings, which is exactly the gold pack's price.
            Player(1000, 5);
            OpenSlot(1);

            Press("characterselect", "UpgradeAbility");
            Assert.True(WaitForPage("upgrade_confirm"));
            Assert.Equal(1, PlayerState.Instance.GetCharacterState(CharacterDefines.Type.Sonic).UpgradableLevel);
            // The first upgrade costs 250: 1000 - 250 = 750, and Sonic is at level 1.
            Assert.Equal(750, PlayerState.Instance.Rings);
            Press("upgrade_confirm", "ClosePage");
            Assert.True(WaitForPage("characterselect"));
            Press("characterselect", "UpgradeAbility");
            // The second costs 500: 750 - 500 = 250.
            Assert.True(WaitFor(() => PlayerState.Instance.Rings == 250));

            // The third costs 1000: the gold pack is bought with red star rings, then the upgrade.
            Press("characterselect", "UpgradeAbility");
            Assert.True(WaitForPage("currency_shortfall"));
            Press("currency_shortfall", "ConfirmPurchase");
            Assert.True(WaitFor(() => PlayerState.Instance.GetCharacterState(CharacterDefines.Type.Sonic).UpgradableLevel == 3));
            // Worked numbers: 250 + 1000 from the pack - 1000 for the upgrade = 250 rings, and 5 -
            // 5 = 0 red star rings. At level 3 the enemies-destroyed multiplier reads 1.3.
            Assert.Equal(250, PlayerState.Instance.Rings);
            Assert.Equal(0, PlayerState.Instance.RedStarRings);
            Assert.Equal(1.3f, CharacterAbilityLevels.Instance.GetUpgradableMultiplier(CharacterDefines.Type.Sonic, SonicDash.Gameplay.Scoring.ScoreCriteria.EnemiesDestroyed));
        }

        [Fact]
        public void TheLandingShowsTheDailyBonusThenRateUsThenTheOfferEachOnceADay()
        {
            BootHost();
            Player(0, 0);
            // Three runs and the after-highscore trigger make the rate-us dialog due.
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumberOfRuns, 3);
            RateUs.Instance.TryShowRateUsDialog(RateUs.WhenToAsk.AfterHighscore);
            Type("press Inbox OpenPage");
            Assert.True(WaitForPage("inbox"));
            // Returning to the landing page lets its queued dialogs show in order: the daily
            // bonus, then rate-us, then the day's offer.
            Press("inbox", "OpenPage");

            Assert.True(WaitForPage("daily_login_bonus"));
            Press("daily_login_bonus", "ClaimBonuses");
            Assert.True(WaitForPage("rate_us"));
            Press("rate_us", "UserRequest_RateLater");
            Assert.True(WaitForPage("targetted_offer"));
            // The day's offer is for the GoldBundle2 product.
            Assert.Equal("GoldBundle2", SonicDash.UI.TargettedOfferManager.Instance.CurrentOffer.ProductId);
            Press("targetted_offer", "OnCancelButtonPressed");

            // The bonus waits in the inbox.
            Assert.True(WaitForPage("landing"));
            Type("press Inbox OpenPage");
            Assert.True(WaitForPage("inbox"));
            Press("inbox", "ClaimPrize");
            // The claimed bonus pays 250 rings from 0 and empties the inbox.
            Assert.Equal(250, PlayerState.Instance.Rings);
            Assert.Equal(0, InboxManager.Instance.NumItems);
            Press("inbox", "OpenPage");
            Assert.True(WaitForPage("landing"));
            // The wait must time out: within 60 no dialog opens again, so each showed only once.
            Assert.False(WaitFor(() => !DialogSystem.Instance.Empty, 60));
        }

        [Fact]
        public void DailyBonusClaimsMoveOnADayAtATime()
        {
            // Boot is given the store products, a daily login bonus manager on the vendor object
            // and the bonus table, without starting the host.
            Boot(vendor =>
            {
                Host.Scenes.StoreProducts(vendor);
                vendor.AddComponent<DailyLoginBonusManager>();
                Host.Scenes.StoreDailyLoginBonuses();
            });
            // Two steps let the bonus manager start before its status is read.
            EngineHost.Step(2);
            DailyLoginBonusManager bonus = DailyLoginBonusManager.Instance;
            // Day 1 starts claimable. Each claim puts that day's prize in the inbox, marks the day
            // claimed and unlocks only the next day, leaving later days locked.
            Assert.Equal(DailyLoginBonusManager.ClaimStatus.unlocked_claim, bonus.GetClaimStatus(null, 1));
            bonus.ClaimBonuses();
            Assert.Equal("GoldRing", InboxManager.Instance.GetItem(0).ProductId);
            Assert.Equal(DailyLoginBonusManager.ClaimStatus.claimed, bonus.GetClaimStatus(null, 1));
            Assert.Equal(DailyLoginBonusManager.ClaimStatus.unlocked_claim, bonus.GetClaimStatus(null, 2));
            Assert.Equal(DailyLoginBonusManager.ClaimStatus.locked_claim, bonus.GetClaimStatus(null, 3));
            bonus.ClaimBonuses();
            Assert.Equal("RedStarRing", InboxManager.Instance.GetItem(1).ProductId);

            // After the week it starts again from the first day.
            Write(p => p.SetLastClaimDetails(6, HLTime.GetCurrentTime()));
            bonus.ClaimBonuses();
            Assert.Equal("GoldBox", InboxManager.Instance.GetItem(2).ProductId);
            Assert.Equal(0, PlayerState.Instance.LastClaimedDay);
        }

        [Fact]
        public void APrizeBoxFromTheInboxOpensIntoItsPrizesAndItsVipTimeIsShown()
        {
            BootHost();
            Player(0, 0);
            // One GoldBox, with no title or message strings.
            InboxManager.Instance.AddItem(Lorsalio.Localisation.LanguageStringIdentifier.None, Lorsalio.Localisation.LanguageStringIdentifier.None, "GoldBox", 1);
            Type("press Inbox OpenPage");
            Assert.True(WaitForPage("inbox"));

            Press("inbox", "ClaimPrize");

            // The prize log lists the box first, then its three prizes in order: 5 free red star
            // rings, 1000 rings and a VIP day.
            Assert.Equal(new[] { "GoldBox", "RedStarRing", "GoldRing", "VIPModeDay" }, PrizeManager.Instance.PrizeLog.Select(e => e.ProductId));
            Assert.Equal(5, PlayerState.Instance.RedStarRingsFree);
            Assert.Equal(1000, PlayerState.Instance.Rings);
            Assert.True(SonicDash.Vip.VipManager.Instance.IsVip);
            Assert.True(WaitForPage("won_VIP"));
            // The player had no VIP before, so the won-VIP dialog does not present it as an
            // extension.
            Assert.False(((SonicDash.UI.Content.WonVipDialog)DialogSystem.Instance.CurrentPage).VipExtension);

            // Two boxes go in as two items of one box each.
            InboxManager.Instance.AddItem(Lorsalio.Localisation.LanguageStringIdentifier.None, Lorsalio.Localisation.LanguageStringIdentifier.None, "GoldBox", 2);
            Assert.Equal(new[] { 1, 1 }, new[] { InboxManager.Instance.GetItem(0).RewardInteger, InboxManager.Instance.GetItem(1).RewardInteger });
            // Each of the two items gets its own message id.
            Assert.NotEqual(InboxManager.Instance.GetItem(0).MessageID, InboxManager.Instance.GetItem(1).MessageID);
        }

        [Fact]
        public void VipIsOfferedInTheStoreAndBoughtForRedStarRingsFirstThenForMoneyWhichFailsUnpaid()
        {
            BootHost();
            Player(0, 5);
            // The ticket cap is read before VIP so the raise can be checked.
            int cap = TicketManager.Instance.MaxPlayerTickets;
            Type("press Store OpenPage");
            Assert.True(WaitForPage("vip_main"));

            Press("vip_main", "Buy");
            // The player's 5 red star rings pay for VIP, which raises the ticket cap and leaves
            // just under one day, 86400 seconds, to run.
            Assert.True(WaitFor(() => SonicDash.Vip.VipManager.Instance.IsVip && DialogSystem.Instance.Empty));
            Assert.Equal(0, PlayerState.Instance.RedStarRings);
            Assert.True(TicketManager.Instance.MaxPlayerTickets > cap);
            Assert.InRange(SonicDash.Vip.VipManager.Instance.GetRemainingVIPTimeInSeconds(), 86400 - 60, 86400);

            // Once bought, the offer is the real-money pack.
            DialogSystem.Instance.ShowPage(DialogPageIdentifier.vip_main);
            Assert.True(WaitForPage("vip_main"));
            // Once VIP is bought, Buy goes to the real-money pack. Left unpaid, it ends in the
            // information dialog, the purchase blocker is closed, the purchase count stays 1, and
            // no time is added.
            Press("vip_main", "Buy");
            Assert.True(WaitForPage("general_information"));
            Assert.False(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.purchase_blocker));
            Assert.Equal(1, PlayerState.Instance.VipPurchases);
            Assert.InRange(SonicDash.Vip.VipManager.Instance.GetRemainingVIPTimeInSeconds(), 86400 - 60, 86400);
        }

        [Fact]
        public void VipDaysRunOutWithTheirTicketCapAndRevives()
        {
            Boot(Host.Scenes.StoreProducts);
            int cap = TicketManager.Instance.MaxPlayerTickets;
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                // Granting VIPModeDay with quantity 2 inside a writer gives two days, 172800
                // seconds, and some free revives.
                Vendor.Instance.RewardContent(new Vendor.RewardContext("VIPModeDay") { Quantity = 2 }, writer, null, "Test");
            }
            Assert.True(SonicDash.Vip.VipManager.Instance.CurrentVipFreeRevives > 0);
            Assert.InRange(SonicDash.Vip.VipManager.Instance.GetRemainingVIPTimeInSeconds(), 2 * 86400 - 60, 2 * 86400);

            // Moving the server clock past the two days ends VIP, brings the ticket cap back and
            // clears the revives; finally sets the clock back to the current time even if an
            // assertion fails.
            HLTime.SetServerTime(System.DateTime.UtcNow.AddDays(2).AddMinutes(1));
            try
            {
                Assert.False(SonicDash.Vip.VipManager.Instance.IsVip);
                Assert.Equal(cap, TicketManager.Instance.MaxPlayerTickets);
                Assert.Equal(0, SonicDash.Vip.VipManager.Instance.CurrentVipFreeRevives);
            }
            finally
            {
                HLTime.SetServerTime(System.DateTime.UtcNow);
            }
        }

        [Fact]
        public void TicketsRefillOverTimeUpToTheCapAndForRedStarRings()
        {
            BootHost();
            Player(0, 10);
            TicketManager tickets = TicketManager.Instance;
            Write(p =>
            {
                p.SetTickets(1);
                // One ticket, last refreshed 2.5 refresh periods ago: the next step adds one
                // ticket for each of the 2 whole periods, giving 3, and the half period is not
                // counted.
                p.SetLastTicketRefresh(System.DateTime.Now.AddSeconds(-2.5 * tickets.TicketRefreshTime));
            });
            Host.Program.Step(1);
            Assert.Equal(3, PlayerState.Instance.Tickets);
            // A refill costs one red star ring per missing ticket, the cap minus 3.
            Assert.Equal(tickets.MaxPlayerTickets - 3, tickets.CalcRefillCost());

            DialogSystem.Instance.ShowPage(DialogPageIdentifier.tickets);
            Assert.True(WaitForPage("tickets"));
            Press("tickets", "OpenPage");
            Assert.True(WaitForPage("ticketsconfirm"));
            // The refill pays that cost, fills the tickets to the cap and leaves 10 minus the cost
            // in red star rings.
            Press("ticketsconfirm", "RefillTickets");
            Assert.True(WaitForPage("tickets"));
            Assert.Equal(tickets.MaxPlayerTickets, PlayerState.Instance.Tickets);
            Assert.Equal(10 - (tickets.MaxPlayerTickets - 3), PlayerState.Instance.RedStarRings);
        }
    }
}
