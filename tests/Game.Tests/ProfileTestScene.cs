using System;
using System.IO;
using System.Linq;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Progress;
using SonicDash.UI;
using SonicDash.Vip;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The profile's managers over a save folder of their own, and the host started on a new
    /// device for the store's jobs; products come from the host's content (Host.Scenes).
    /// </summary>
    public static class ProfileTestScene
    {
        /// <summary>Points the save file at a fresh folder.</summary>
        public static void NewSaveFolder()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "profile-tests-" + Guid.NewGuid().ToString("N"));
            HLPropertyStore.Key = "PROPERTY_STORE_KEY";
        }

        public static string SaveFile
        {
            get { return Path.Combine(Application.persistentDataPath, HLPropertyStore.Key); }
        }

        /// <summary>
        /// Builds the managers, lets them start, and loads the save file as EntryPoint does at boot.
        /// </summary>
        public static GameObject Boot(Action<GameObject> addProducts = null)
        {
            GameObject vendor = null;
            EngineHost.Build(() =>
            {
                GameObject managers = new GameObject("Managers");
                managers.AddComponent<PlayerStateManager>();
                managers.AddComponent<SonicDash.Player.CharacterInformationController>();
                managers.AddComponent<AndroidBackButtonManager>();
                managers.AddComponent<PlayerStats>();
                managers.AddComponent<FTUEManager>();
                managers.AddComponent<GlobalSettings>();
                managers.AddComponent<CharacterUnLocks>();
                managers.AddComponent<TicketManager>();
                managers.AddComponent<VipManager>();
                managers.AddComponent<InboxManager>();
                managers.AddComponent<PrizeManager>();
                ProgressLadderManager ladder = new GameObject("Ladder").AddComponent<ProgressLadderManager>();
                UITestScene.Set(ladder, "m_progressLadderItemList", new System.Collections.Generic.List<ProgressLadderItem>
                {
                    new ProgressLadderItem { m_xpThreshold = 0, m_levelMultiplier = 1 },
                    new ProgressLadderItem { m_xpThreshold = 1000, m_levelMultiplier = 1 },
                    new ProgressLadderItem { m_xpThreshold = 4000, m_levelMultiplier = 1 },
                });
                new GameObject("PrizeBoxes").AddComponent<PrizeBoxManager>();
                vendor = new GameObject("Vendor");
                vendor.AddComponent<Vendor>();
                Product(vendor, "GoldRing", VendorProduct.ProductCategory.GoldRing, "GoldRings", 1, VendorProduct.ProductCost.Type.GoldRings, 0);
                Product(vendor, "RedStarRing", VendorProduct.ProductCategory.RedRing, "RedStarRings", 1, VendorProduct.ProductCost.Type.RedStarRings, 0);
                if (addProducts != null)
                {
                    addProducts(vendor);
                }
            });
            EngineHost.Step();
            HLPropertyStore.Load();
            return vendor;
        }

        /// <summary>An in-game product giving one inventory item for one price (none when negative), built as the host builds its products.</summary>
        public static VendorProduct Product(GameObject vendor, string id, VendorProduct.ProductCategory category, string item, int quantity,
            VendorProduct.ProductCost.Type costType, int cost, bool considerWhenShort = false, string appStoreId = null)
        {
            return Host.Scenes.StoreProduct(vendor, id, category, item, quantity, costType, cost < 0 ? new int[0] : new[] { cost }, appStoreId, considerWhenShort);
        }

        /// <summary>A new device: the host started over a fresh save folder, logged in, on the landing page.</summary>
        public static void BootHost()
        {
            HostTests.StartNewPlayer(HostTests.NewSaveFolder());
            Xunit.Assert.True(ServerTestScene.WaitFor(() => ServerDispatch.IsOnline));
            HostTests.GoToLanding();
        }

        /// <summary>Waits for that menu page, or dialog, to be the one showing.</summary>
        public static bool WaitForPage(string identifier)
        {
            return HostTests.WaitFor(() => (MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPage.Identifier == identifier && DialogSystem.Instance.Empty)
                || (DialogSystem.Instance.IsOpen && DialogSystem.Instance.CurrentPage.Identifier == identifier));
        }

        /// <summary>Presses the button under the object whose onClick calls the method, once it takes presses.</summary>
        public static void Press(string objectName, string method)
        {
            bool pressed = false;
            Xunit.Assert.True(HostTests.WaitFor(() => pressed = pressed || Host.Program.Press(objectName, method)), "nothing to press: " + objectName + " " + method);
            Host.Program.Step(1);
        }

        /// <summary>A player past the tutorial, with these rings and (free) red star rings.</summary>
        public static void Player(int rings, int redStarRings)
        {
            Write(p =>
            {
                p.SetCompletedFTUEPhases(-1);
                p.AddRings(rings - PlayerState.Instance.Rings);
                p.SpendRedStarRings(PlayerState.Instance.RedStarRings);
                p.AddFreeRedStarRings(redStarRings);
            });
        }

        public static object Get(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                System.Reflection.FieldInfo info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (info != null)
                {
                    return info.GetValue(target);
                }
            }
            return null;
        }

        /// <summary>Changes the profile in one transaction, as the game's writers do.</summary>
        public static void Write(Action<PlayerState.EditablePlayerState> change)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                change(writer.PlayerState);
            }
        }
    }
}
