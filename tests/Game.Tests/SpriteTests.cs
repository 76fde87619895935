using System;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.SpriteBehaviour;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SpriteInventoryTests : EngineTest
    {
        [Fact]
        public void EquippedSpriteSurvivesSaveAndLoadAndCanBeRemoved()
        {
            SpriteTestScene.Build();
            DurableSpriteInstance sprite = (DurableSpriteInstance)SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                sprite.Upgrade();
                SpriteInventory.Instance.Save(writer);
            }

            HLPropertyStore.Save();
            HLPropertyStore.Load();

            SpriteInstance loaded = SpriteInventory.Instance.GetSpriteInSlot(1);
            Assert.NotSame(sprite, loaded);
            Assert.Equal(SpriteTestScene.Durable, loaded.Parent.Name);
            Assert.Equal(DurableSprite.Level.Level2, ((DurableSpriteInstance)loaded).GetLevel());

            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                SpriteInventory.Instance.Remove(0, writer);
            }
            Assert.Equal(0, SpriteInventory.Instance.GetNumSprites());
            Assert.Null(SpriteInventory.Instance.GetSpriteInSlot(1));
        }

        [Fact]
        public void NewProfileStartsWithEmptySlotsAndOnlySlotOneUnlocked()
        {
            SpriteTestScene.Build();

            Assert.Equal(new[] { -1, -1, -1 }, PlayerState.Instance.SpriteSlots);
            Assert.False(PlayerState.Instance.GetSpriteSlotUnlocked(0));
            Assert.True(PlayerState.Instance.GetSpriteSlotUnlocked(1));
            Assert.Null(SpriteInventory.Instance.GetSpriteInSlot(1));
        }

        [Fact]
        public void SecondDurableOfAKindIsRefusedButConsumablesStack()
        {
            SpriteTestScene.Build();
            SpriteInventory inventory = SpriteInventory.Instance;
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                Assert.True(inventory.Add(inventory.CreateSpriteInstance(SpriteTestScene.Definition(SpriteTestScene.Durable)), writer));
                Assert.False(inventory.Add(inventory.CreateSpriteInstance(SpriteTestScene.Definition(SpriteTestScene.Durable)), writer));
                Assert.True(inventory.Add(inventory.CreateSpriteInstance(SpriteTestScene.Definition(SpriteTestScene.Consumable)), writer));
                Assert.True(inventory.Add(inventory.CreateSpriteInstance(SpriteTestScene.Definition(SpriteTestScene.Consumable)), writer));
            }
            Assert.Equal(3, inventory.GetNumSprites());
            Assert.Equal(3, PlayerState.Instance.SpriteInventoryState.Count);
        }

        [Fact]
        public void RemovingASpriteEmptiesItsSlotAndMovesLaterSlotsDown()
        {
            SpriteTestScene.Build();
            SpriteTestScene.Equip(SpriteTestScene.Consumable, 0);
            SpriteInstance durable = SpriteTestScene.Equip(SpriteTestScene.Durable, 2);

            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                SpriteInventory.Instance.Remove(0, writer);
            }

            Assert.Equal(new[] { -1, -1, 0 }, PlayerState.Instance.SpriteSlots);
            Assert.Same(durable, SpriteInventory.Instance.GetSpriteInSlot(2));
        }
    }

    public class SpriteEffectTests : EngineTest
    {
        [Fact]
        public void EquippedSpriteMultipliesTheDashChargeByItsLevel()
        {
            Dashing dashing = null;
            SpriteTestScene.Build(() => dashing = new GameObject("Dashing").AddComponent<Dashing>());
            float plain = dashing.IncreaseCharge(10f);
            dashing.ResetState();

            DurableSpriteInstance sprite = (DurableSpriteInstance)SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            Assert.Equal(plain * 1.5f, dashing.IncreaseCharge(10f), 3);

            dashing.ResetState();
            sprite.Upgrade();
            Assert.Equal(plain * 2f, dashing.IncreaseCharge(10f), 3);
        }

        [Fact]
        public void EffectValuesPastTheAuthoredLevelsKeepTheLast()
        {
            SpriteTestScene.Build();
            DurableSpriteInstance sprite = (DurableSpriteInstance)SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            DashBarFillBehaviour fill = SpriteInventory.Instance.GetEquippedBehaviour<DashBarFillBehaviour>(out SpriteInstance found);
            Assert.Same(sprite, found);

            sprite.SetLevel(DurableSprite.Level.Level2);
            Assert.Equal(3f, fill.GetFillMultiplier(sprite, true));
            sprite.SetLevel(DurableSprite.Level.Level9);
            Assert.Equal(3f, fill.GetFillMultiplier(sprite));
            Assert.Null(SpriteInventory.Instance.GetEquippedBehaviour<ComboWindowBehaviour>(out found));
            Assert.Null(found);
        }
    }

    public class SpriteLoadingTests : EngineTest
    {
        [Fact]
        public void BootWaitsForTheDatabaseSoTheSavedSpritesComeBack()
        {
            SpriteTestScene.Build();
            SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            // Saved where a development build's boot reads its store.
            HLPropertyStore.Key = "PROPERTY_STORE_KEY";
            HLPropertyStore.ClientVersion = 1;
            HLPropertyStore.Save();
            string save = Application.persistentDataPath;
            PlayerState before = PlayerState.Instance;

            EngineHost.Reset();
            Application.persistentDataPath = save;
            GameObject database = null;
            EngineHost.RegisterScene("s_sprites", () =>
            {
                database = SpriteTestScene.BuildDatabase();
                database.SetActive(false);
            });
            EngineHost.Build(() =>
            {
                UITestScene.BuildLanguage();
                GameObject managers = new GameObject("Managers");
                managers.AddComponent<PlayerStateManager>();
                managers.AddComponent<PlayerStats>();
                managers.AddComponent<FTUEManager>();
                managers.AddComponent<SpriteInventory>();
                new GameObject("EntryPoint").AddComponent<SonicDash.Loaders.EntryPoint>().m_entryMode = SonicDash.Loaders.EntryPoint.Mode.Boot;
            });

            EngineHost.Run(2f);
            Assert.NotNull(database);
            Assert.Same(before, PlayerState.Instance);

            database.SetActive(true);
            Assert.True(EngineHost.RunUntil(() => SpriteInventory.Instance.GetNumSprites() > 0, 10f));
            Assert.NotSame(before, PlayerState.Instance);
            Assert.Equal(SpriteTestScene.Durable, SpriteInventory.Instance.GetSpriteInSlot(1).Parent.Name);
        }

        [Fact]
        public void RunTakesTheEquippedSpritesAndUsesUpConsumables()
        {
            SpriteLoader loader = null;
            SpriteTestScene.Build(() => loader = new GameObject("SpriteLoader").AddComponent<SpriteLoader>());
            SpriteInstance durable = SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            SpriteInstance consumable = SpriteTestScene.Equip(SpriteTestScene.Consumable, 0);

            loader.StartCoroutine(loader.PerformSpriteLoading());
            EngineHost.Step();

            Assert.Empty(EngineHost.Exceptions);
            Assert.Equal(1, SpriteInventory.Instance.GetNumSprites());
            Assert.Null(SpriteInventory.Instance.GetSpriteInSlot(0));
            Assert.Same(durable, SpriteInventory.Instance.GetSpriteInSlot(1));
            Assert.Same(consumable, SpriteInventory.Instance.GetRunningSpriteInSlot(0));
            FreeReviveBehaviour revive = SpriteInventory.Instance.GetEquippedBehaviour<FreeReviveBehaviour>(out SpriteInstance found);
            Assert.Same(consumable, found);
            Assert.Equal(2, revive.RevivesRemaining);
            revive.UseFreeRevive();
            revive.UseFreeRevive();
            Assert.False(revive.HasFreeRevive());

            consumable.SetEffectActive(true);
            loader.StartCoroutine(loader.PerformSpriteUnloading());
            EngineHost.Step();

            Assert.False(consumable.EffectActive);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}

namespace Game.Tests
{
    public class SpritePageTests : EngineTest
    {
        public override void Dispose()
        {
            SpriteTestScene.CloseDialogs();
            base.Dispose();
        }

        static SonicDash.UI.Content.SpriteSelectPage BuildUpgrade(out UnityEngine.UI.Text level)
        {
            SonicDash.UI.Content.SpriteSelectPage page = null;
            UnityEngine.UI.Text levelText = null;
            SpriteTestScene.Build(() =>
            {
                SpriteTestScene.AddProduct("SpriteUpgrade", VendorProduct.ProductCategory.InGameProduct);
                page = SpriteTestScene.Page<SonicDash.UI.Content.SpriteSelectPage>("sprite_select");
                SonicDash.UI.DialogPage dialog = SpriteTestScene.Page<SonicDash.UI.DialogPage>("sprite_evolve_results");
                SonicDash.UI.SpriteEvolveDialog evolve = dialog.gameObject.AddComponent<SonicDash.UI.SpriteEvolveDialog>();
                evolve.m_title = SpriteTestScene.Text(dialog.gameObject, out _);
                evolve.m_ability = SpriteTestScene.Text(dialog.gameObject, out _);
                evolve.m_level = SpriteTestScene.Text(dialog.gameObject, out levelText);
                evolve.m_xpReward = SpriteTestScene.Text(dialog.gameObject, out _);
                evolve.m_image = new SonicDash.UI.PropertyReference(dialog.gameObject.AddComponent<UnityEngine.UI.Image>(), "sprite");
            });
            level = levelText;
            return page;
        }

        [Fact]
        public void UpgradeBoughtOnTheSpritePageShowsTheNewLevel()
        {
            SonicDash.UI.Content.SpriteSelectPage page = BuildUpgrade(out UnityEngine.UI.Text level);
            SpriteTestScene.Equip(SpriteTestScene.Durable, 1);

            page.SelectSlot(1);
            page.UpgradeSelectedSprite();

            Assert.True(EngineHost.RunUntil(() => level.text == "2", 5f));
            Assert.Equal(1, PlayerState.Instance.SpriteInventoryState[0].PackedData);
            Assert.Null(page.CurrentUpgradingSprite);
            Assert.Equal(0, PlayerStats.Instance.GetStat(PlayerStats.Stat.SpritesEvolved_TotalProfile));
        }

        [Fact]
        public void UpgradePastTheTeenLevelEvolvesTheSprite()
        {
            SonicDash.UI.Content.SpriteSelectPage page = BuildUpgrade(out UnityEngine.UI.Text level);
            DurableSpriteInstance sprite = (DurableSpriteInstance)SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            sprite.SetLevel(sprite.Parent.EvolveToTeenLevel);
            Assert.False(sprite.EvolvedLastLevel());

            page.SelectSlot(1);
            page.UpgradeSelectedSprite();

            EngineHost.RunUntil(() => level.text == ((int)sprite.Parent.EvolveToTeenLevel + 2).ToString(), 5f);
            Assert.Empty(EngineHost.Exceptions);
            Assert.True(sprite.EvolvedLastLevel());
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.SpritesEvolved_TotalProfile));
        }

        [Fact]
        public void LockedSlotTappedOpensThePurchaseThatUnlocksIt()
        {
            SonicDash.UI.SpriteSlotImageSelector selector = null;
            GameObject locked = null;
            SpriteTestScene.Build(() =>
            {
                SpriteTestScene.AddProduct("SpriteRosterSlot", VendorProduct.ProductCategory.InGameProduct);
                SpriteTestScene.Page<SonicDash.UI.SpriteSlot>("sprite_slot");
                selector = new GameObject("Slot0").AddComponent<SonicDash.UI.SpriteSlotImageSelector>();
                locked = new GameObject("Locked");
                UITestScene.Set(selector, "m_lockedContent", locked);
            });
            selector.Refresh();
            Assert.True(locked.activeSelf);

            selector.OnSlotClicked();
            Assert.True(EngineHost.RunUntil(() => SonicDash.UI.DialogSystem.Instance.IsOpen, 5f));
            SonicDash.UI.SpriteSlot dialog = (SonicDash.UI.SpriteSlot)SonicDash.UI.DialogSystem.Instance.CurrentPage;
            Assert.Equal(0, dialog.CostIndex);
            dialog.PurchaseButtonClicked();

            Assert.True(EngineHost.RunUntil(() => PlayerState.Instance.GetSpriteSlotUnlocked(0), 5f));
            Assert.False(PlayerState.Instance.GetSpriteSlotUnlocked(2));
            Assert.False(locked.activeSelf);
        }

        [Fact]
        public void FreeDropComesDueInTheInboxAndItsSpriteIsShown()
        {
            UnityEngine.UI.Text title = null;
            UnityEngine.UI.Text level = null;
            SpriteTestScene.Build(() =>
            {
                SpriteTestScene.Managers.AddComponent<SpriteDropManager>();
                SpriteTestScene.AddProduct("SpriteDrop", VendorProduct.ProductCategory.Sprite, "Sprite", 1);
                SonicDash.UI.SpriteDropDialog dialog = SpriteTestScene.Page<SonicDash.UI.SpriteDropDialog>("sprite_drop_dialog");
                UITestScene.Set(dialog, "m_title", SpriteTestScene.Text(dialog.gameObject, out title));
                UITestScene.Set(dialog, "m_level", SpriteTestScene.Text(dialog.gameObject, out level));
                UITestScene.Set(dialog, "m_ability", SpriteTestScene.Text(dialog.gameObject, out _));
                UITestScene.Set(dialog, "m_image", new SonicDash.UI.PropertyReference(dialog.gameObject.AddComponent<UnityEngine.UI.Image>(), "sprite"));
            });
            EngineHost.Step();
            TimeSpan wait = SpriteDropManager.Instance.GetTimeUntilNextSpriteDrop();
            Assert.True(wait > TimeSpan.FromHours(1));
            Assert.Equal(0, InboxManager.Instance.NumItems);

            SpriteDropManager.Instance.DecreaseSpriteDropTime(wait);
            EngineHost.Step();

            Assert.Equal(1, InboxManager.Instance.NumItems);
            Assert.True(SpriteDropManager.Instance.GetTimeUntilNextSpriteDrop() > TimeSpan.FromHours(1));
            InboxManager.Instance.ClaimPrize(InboxManager.Instance.GetItem(0));
            Assert.Equal(0, InboxManager.Instance.NumItems);
            Assert.Equal(1, SpriteInventory.Instance.GetNumSprites());

            SonicDash.UI.SpriteDropDialog.SpriteWon = (SpriteInstance)PrizeManager.Instance.PrizeLog[0].Context.Metadata;
            SonicDash.UI.DialogSystem.Instance.EnqueuePage(SonicDash.UI.DialogPageIdentifier.sprite_drop_dialog);
            Assert.True(EngineHost.RunUntil(() => SonicDash.UI.DialogSystem.Instance.IsOpen, 5f));
            Assert.Same(SpriteInventory.Instance.GetSprite(0), SonicDash.UI.SpriteDropDialog.SpriteWon);
            Assert.NotEqual(string.Empty, title.text);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
