/*
 * Builds and sends the game's analytics events. Each public static method reads values from player
 * state, stats, team, inventory, vendor and UI singletons, turns them into strings, adds them as
 * named parameters to a TelemetryEvent and passes it to AlleLor.Analytics.SendTelemetryEvent.
 * Per-run values live as fields on the singleton instance and are filled by the Event_ handlers at
 * run start and tunnel entry and by the Set... methods, so the end-of-run, stage-end and revive
 * events expect a run to have started first. Purchase, grant and mystery-box events share one
 * mapping from a vendor product to a BenefitData record. Unity's pause, resume and quit messages
 * drive the session bookkeeping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlleLor;
using UnityEngine;
using SonicDash.Constants;
using SonicDash.Events;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Gameplay;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.Track;
using SonicDash.Vip;
using SonicDash.Missions;
using SonicDash.Progress;
using SonicDash.Flow;
using SonicDash.UI;
using SonicDash.UI.Content;
using CTNetTypes;

namespace SonicDash.Analytics
{
	/// <summary>
	/// The per-run snapshot fields below are instance fields, not static ones. The static event
	/// methods reach them through MonoSingleton&lt;Telemetry&gt;.Instance, so every run value an
	/// event reports belongs to whichever instance that singleton returns at the moment of the
	/// call.
	/// </summary>
	public class Telemetry : MonoSingleton< Telemetry >
	{
		/// <summary>
		/// Threshold for priority-gated events. An event passes when its priority is at or below
		/// this value, so raising it lets more events through. It defaults to 0 unless set in the
		/// inspector, and at 0 only priority-0 FTUE steps are sent.
		/// </summary>
		[SerializeField]
		private int m_ClientEventPriorityLevel;
		/// <summary>
		/// Priority given to mission-completed telemetry. With the default of 3,
		/// AllowMissionCompletedTelemetry returns true only when the client level is 3 or higher.
		/// </summary>
		[SerializeField]
		private int m_MissionCompletedPriorityLevel = 3;

		/// <summary>
		/// Compares the mission-completed priority against the client threshold.
		/// A8_LogMissionComplete does not call this check itself, so it has effect only where a
		/// caller asks for it.
		/// </summary>
		public bool AllowMissionCompletedTelemetry()
		{
			return (m_MissionCompletedPriorityLevel <= m_ClientEventPriorityLevel);
		}

		/// <summary>
		/// Gate used by every A1_ FTUE method. For example, with a client level of 2, priorities 0,
		/// 1 and 2 pass and priority 3 is dropped.
		/// </summary>
		public bool AllowFTUETelemetry(int priority)
		{
			return (priority <= m_ClientEventPriorityLevel);
		}
		
		/// <summary>
		/// Read only by ProductToBenefitData for the "SkipMission1" product, where its m_ID becomes
		/// the BenefitID. It must be set before benefit telemetry for that product is built,
		/// because that code reads the property without a null check.
		/// </summary>
		public Mission SkippingMission { get; set; }

		/// <summary>
		/// Appends the shared profile parameters used by many events: XP, total plays, missions
		/// completed, distance, duration and league. Each source singleton is tested separately, so
		/// a missing PlayerStats drops only the stat fields while XP and league are still added.
		/// </summary>
		private static void AddCommonTelemetryData(TelemetryEvent telemetryEvent)
		{
			string paramValue;
			if (PlayerState.Instance != null)
			{
				paramValue = PlayerState.Instance.XP.ToString();
				telemetryEvent.AddParameter("XP", paramValue);
			}
			
			if (MonoSingleton<PlayerStats>.Instance != null)
			{
				paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
				telemetryEvent.AddParameter("PlaysTotal", paramValue);
				paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
				telemetryEvent.AddParameter("MissionsCompletedTotal", paramValue);
				paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
				telemetryEvent.AddParameter("RunDistanceTotal", paramValue);
				// The total run time stat is divided by 1000.0f before formatting, so a stored
				// 90500 is sent as "90.5".
				paramValue = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000.0f).ToString();
				telemetryEvent.AddParameter("RunDurationTotal", paramValue);
			}
			
			// CurrentLeague is always added. It falls back to an empty string when
			// ServerDispatchEvents has no instance, so the key is present even when the value is
			// unknown.
			paramValue = (MonoSingleton<ServerDispatchEvents>.Instance != null) ? MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString() : string.Empty;
			telemetryEvent.AddParameter("CurrentLeague", paramValue);
		}

		/// <summary>
		/// Sends the loading-screen FTUE step once per step id. It is called from
		/// Event_InitialGameLoadComplete and, as a fallback, from OnApplicationPause when the pause
		/// comes before that handler has run.
		/// </summary>
		public static void A1_LogBootFTUEEvent()
		{
			// The Telemetry instance is tested through Unity's implicit bool on objects before its
			// priority gate is read. This lets the method be called before the singleton exists
			// and simply do nothing.
			if (!MonoSingleton<Telemetry>.Instance || !MonoSingleton<Telemetry>.Instance.AllowFTUETelemetry(0))
			{
				return;
			}

			string step_id = "1.005.000";
			string step_name = "Loading Screen Displayed";
			string priority = "0";
			
			// Nothing is sent unless PlayerState and FTUEManager exist and FTUEManager does not
			// report this step id as already sent. The id is recorded after sending, so a later
			// call with the same id is skipped for as long as FTUEManager keeps that record.
			if (PlayerState.Instance != null && MonoSingleton<FTUEManager>.Instance != null && !MonoSingleton<FTUEManager>.Instance.HasTelemetryEventBeenSent(step_id))
			{
				TelemetryEvent telemetryEvent = new TelemetryEvent("FTUEAction");
				
				telemetryEvent.AddParameter("StepID", step_id);
				telemetryEvent.AddParameter("StepName", step_name);
				telemetryEvent.AddParameter("EventPriority", priority);
				
				AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
				
				// The step is recorded only after the event has been handed to SendTelemetryEvent,
				// and only on this path. A call that returns early leaves the step unrecorded, so
				// a later call can still send it.
				MonoSingleton<FTUEManager>.Instance.LogFTUITelemetryEvent(step_id);
			}
		}

		/// <summary>
		/// Follows the same send-once pattern as the boot step with its own step id. Unlike the
		/// boot step, it reads the Telemetry and FTUEManager instances without testing them, so
		/// both must already exist when it is called.
		/// </summary>
		public static void A1_LogDurableSpriteEquippedFTUEEvent()
		{
			if (!MonoSingleton<Telemetry>.Instance.AllowFTUETelemetry(0))
			{
				return;
			}

			string step_id = "4.150.000";
			string step_name = "Durable Sprite Equipped";
			string priority = "0";
			
			if (PlayerState.Instance != null && !MonoSingleton<FTUEManager>.Instance.HasTelemetryEventBeenSent(step_id))
			{
				TelemetryEvent telemetryEvent = new TelemetryEvent("FTUEAction");
				
				telemetryEvent.AddParameter("StepID", step_id);
				telemetryEvent.AddParameter("StepName", step_name);
				telemetryEvent.AddParameter("EventPriority", priority);
				
				AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
				
				MonoSingleton<FTUEManager>.Instance.LogFTUITelemetryEvent(step_id);
			}
		}
		
		/// <summary>
		/// Sent from Event_StartRunning when any of the three sprites captured for the run is
		/// durable. Through the send-once check it reaches the server at most once per recorded
		/// step id.
		/// </summary>
		public static void A1_LogDurableSpriteFirstRunFTUEEvent()
		{
			if (!MonoSingleton<Telemetry>.Instance.AllowFTUETelemetry(0))
			{
				return;
			}

			string step_id = "4.160.000";
			string step_name = "First Run With Durable Sprite";
			string priority = "0";
			
			if (PlayerState.Instance != null && !MonoSingleton<FTUEManager>.Instance.HasTelemetryEventBeenSent(step_id))
			{
				TelemetryEvent telemetryEvent = new TelemetryEvent("FTUEAction");
				
				telemetryEvent.AddParameter("StepID", step_id);
				telemetryEvent.AddParameter("StepName", step_name);
				telemetryEvent.AddParameter("EventPriority", priority);
				
				AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
				
				MonoSingleton<FTUEManager>.Instance.LogFTUITelemetryEvent(step_id);
			}
		}

		/// <summary>
		/// Send-once FTUE step for the VIP buy button. It uses the same checks and recording as the
		/// other fixed-step methods, and it also expects the Telemetry and FTUEManager instances to
		/// exist.
		/// </summary>
		public static void A1_LogVIPBuyButtonClicked()
		{
			if (!MonoSingleton<Telemetry>.Instance.AllowFTUETelemetry(0))
			{
				return;
			}

			string step_id = "5.070.000";
			string step_name = "VIP Buy Button Clicked";
			string priority = "0";
			
			if (PlayerState.Instance != null && !MonoSingleton<FTUEManager>.Instance.HasTelemetryEventBeenSent(step_id))
			{
				TelemetryEvent telemetryEvent = new TelemetryEvent("FTUEAction");
				
				telemetryEvent.AddParameter("StepID", step_id);
				telemetryEvent.AddParameter("StepName", step_name);
				telemetryEvent.AddParameter("EventPriority", priority);
				
				AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
				
				MonoSingleton<FTUEManager>.Instance.LogFTUITelemetryEvent(step_id);
			}
		}
		
		/// <summary>
		/// Send-once FTUE step for a completed VIP purchase. Its structure is the same as the
		/// buy-button step; only the step id and name differ.
		/// </summary>
		public static void A1_VipModePurchased()
		{
			if (!MonoSingleton<Telemetry>.Instance.AllowFTUETelemetry(0))
			{
				return;
			}

			string step_id = "5.075.000";
			string step_name = "VIP Mode Purchased";
			string priority = "0";
			
			if (PlayerState.Instance != null && !MonoSingleton<FTUEManager>.Instance.HasTelemetryEventBeenSent(step_id))
			{
				TelemetryEvent telemetryEvent = new TelemetryEvent("FTUEAction");
				
				telemetryEvent.AddParameter("StepID", step_id);
				telemetryEvent.AddParameter("StepName", step_name);
				telemetryEvent.AddParameter("EventPriority", priority);
				
				AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
				
				MonoSingleton<FTUEManager>.Instance.LogFTUITelemetryEvent(step_id);
			}
		}
		
		/// <summary>
		/// General FTUE sender for a caller-supplied step and priority. It has no send-once check,
		/// so every call that passes the priority gate sends an event. It reads PlayerState,
		/// PlayerStats and ServerDispatchEvents without null checks, so all three must exist.
		/// </summary>
		public static void A1_LogFTUEEvent(string step_id, string step_name, int priority)
		{
			if (!MonoSingleton<Telemetry>.Instance.AllowFTUETelemetry(priority))
			{
				return;
			}
			
			string StepID = step_id;
			string StepName = step_name;
			string XP = PlayerState.Instance.XP.ToString();
			string PlaysTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			string MissionsCompletedTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			string RunDistanceTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			string RunDurationTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
			string CurrentLeague = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString();
			string Location = "TODO";
			// The priority is sent back as text, so the recorded EventPriority always matches the
			// value that passed the gate above.
			string EventPriority = priority.ToString();
			
			TelemetryEvent telemetryEvent = new TelemetryEvent("FTUEAction");
		
			telemetryEvent.AddParameter("StepID", StepID);
			telemetryEvent.AddParameter("StepName", StepName);
			telemetryEvent.AddParameter("XP", XP);
			telemetryEvent.AddParameter("PlaysTotal", PlaysTotal);
			telemetryEvent.AddParameter("MissionsCompletedTotal", MissionsCompletedTotal);
			telemetryEvent.AddParameter("RunDistanceTotal", RunDistanceTotal);
			telemetryEvent.AddParameter("RunDurationTotal", RunDurationTotal);
			telemetryEvent.AddParameter("CurrentLeague", CurrentLeague);
			telemetryEvent.AddParameter("Location", Location);
			telemetryEvent.AddParameter("EventPriority", EventPriority);
			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a one-parameter "BugFinding" event carrying the given step number as text. It has
		/// no gating and needs no other singleton.
		/// </summary>
		public static void SendBugTrackingTelemetry(int step_id)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("BugFinding");
			telemetryEvent.AddParameter("Step", step_id.ToString());
			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Returns at least 1, so a product with no inventory items still gets one pass through
		/// ProductToBenefitData. On that pass, index 0 lets the category and product-id cases match
		/// before the inventory-index check would reject it. For example, a product with 0 items
		/// gets 1 pass and one with 3 items gets 3 passes.
		/// </summary>
		private static int NumBenefitsInProduct(VendorProduct product)
		{
			return Math.Max(1, product.InventoryItems.Length);
		}
		
		/// <summary>
		/// All values are kept as preformatted strings so the event methods can copy them straight
		/// into parameters. It is returned as a nullable struct, and null means "nothing to
		/// report".
		/// </summary>
		private struct BenefitData
		{
			public string BenefitType;
			public string BenefitID;
			public string BenefitGrantedLevel;
			public string QuantityGranted;
			public string QuantityTotal;
			public string Source;
			public string Currency;
			public string CurrencyISO;
			public string Price;
			public string CurrencyLeft;
			public string Location;
		}
		
		/// <summary>
		/// Maps one vendor product, and one of its inventory items, to the fields of a benefit
		/// event. Price and currency are resolved first from the product and context. The benefit
		/// type is then resolved in this order: product category, then product id, then the
		/// inventory item at benefitIndex. The first match returns, and an unmatched item returns
		/// null.
		/// </summary>
		private static BenefitData? ProductToBenefitData(VendorProduct product,
														 int quantity,
														 Vendor.VendorContext context,
														 int benefitIndex,
														 bool isReward)
		{
			// A zero quantity yields no record. Both benefit loops and the mystery-box code then
			// skip that entry without sending anything.
			if (quantity == 0)
			{
				return null;
			}
			
			BenefitData eventData = new BenefitData();

			string productID = product.ProductID;

			eventData.Location = GetSceneLocationForMetrics();
			
			int cost = 0;
			
			// Defaults that later branches may overwrite: level "0", and granted and total both
			// equal to the requested quantity.
			eventData.BenefitGrantedLevel = "0";
			eventData.QuantityGranted = quantity.ToString();
			eventData.QuantityTotal = quantity.ToString();
			eventData.Source = "TODO";
			
			VendorProduct.ProductCost.Type costType;
			
			// Store products always report real money, whatever the context or the reward flag.
			// The price is the cleaned cost at index 0 and the ISO code comes from the product.
			if (product.IsAppStoreProduct())
			{
				eventData.Currency = "Real Money";
				eventData.Price = product.GetCleanCost(0);
				eventData.CurrencyLeft = "0";
				eventData.CurrencyISO = product.GetCurrencyCode();
			}
			else
			{
				eventData.CurrencyISO = string.Empty;
				
				// Non-store products are reported as free when the product has no cost entries,
				// when the context is not exactly Vendor.PurchaseContext, or when the grant is a
				// reward. GetType() is compared by equality, so a subclass of PurchaseContext also
				// counts as free here.
				if (product.GetCostIndexCount() == 0 ||
					context.GetType() != typeof(Vendor.PurchaseContext) ||
					isReward)
				{
					eventData.Currency = "Free";
					eventData.Price = "0";
					eventData.CurrencyLeft = "0";
				}
				else
				{
					// The cast is valid only because the branch above has already ruled out every
					// other context type. CurrencyLeft is the player's balance at the time of this
					// call.
					product.CalculateCost((Vendor.PurchaseContext) context, out cost, out costType);

					if (costType == VendorProduct.ProductCost.Type.GoldRings)
					{
						eventData.Currency = "Gold Rings";
						eventData.CurrencyLeft = PlayerState.Instance.Rings.ToString();
					}
					else
					{
						eventData.Currency = "Red Star Rings";
						eventData.CurrencyLeft = PlayerState.Instance.RedStarRings.ToString();
					}

					// For the "Ticket" product the per-unit cost is multiplied out, so a cost of 5
					// with a quantity of 3 gives "15". Every other product reports the single cost
					// unchanged, whatever the quantity.
					if (productID == "Ticket")
					{
						eventData.Price = (cost * quantity).ToString();
					}
					else
					{
						eventData.Price = cost.ToString();
					}
				}
			}
			
			// Category is checked before product id and inventory items. Character and prize-box
			// products therefore never reach the item switch below. A prize box reports
			// QuantityTotal "0" instead of any balance.
			switch (product.Category)
			{
			case VendorProduct.ProductCategory.Character:
				eventData.BenefitType = "Character";
				eventData.BenefitID = productID;
				return eventData;
			case VendorProduct.ProductCategory.PrizeBox:
				eventData.BenefitType = "Mystery Box";
				eventData.BenefitID = productID;
				eventData.QuantityTotal = 0.ToString();
				return eventData;
			}
			
			// Product-id cases match the literal product id and return early. They ignore
			// benefitIndex, so in a multi-item product each pass through the loop produces the
			// same record again.
			switch (productID)
			{
			case "SpriteUpgrade":
				eventData.BenefitType = "Durable Sprite Upgrade";
				if (SpriteSelectPage.Instance.CurrentUpgradingSprite != null)
				{
					eventData.BenefitID = SpriteSelectPage.Instance.CurrentUpgradingSprite.Parent.Name;
					// The reported level is two more than the sprite's cast level; for example,
					// level 3 becomes "5". The other sprite level fields in this class add one.
					// When no sprite is being upgraded, BenefitID stays null and the level stays
					// "0".
					eventData.BenefitGrantedLevel = (((int) SpriteSelectPage.Instance.CurrentUpgradingSprite.GetLevel()) + 2).ToString();
				}
				return eventData;
			case "SpriteRosterSlot":
				eventData.BenefitType = "Slot";
				eventData.BenefitID = "Run Sprite Slot";
				return eventData;
			case "SpriteInventoryRow":
				eventData.BenefitType = "Slot";
				eventData.BenefitID = "Inventory Sprite Slot";
				return eventData;
			case "CharacterUpgrade":
				eventData.BenefitType = "Character Upgrade";
				// Character name and level come from the character select page as it is at call
				// time, so this record reflects whichever character that page currently shows.
				eventData.BenefitID = CharacterSelectPage.Instance.m_characterName;
				eventData.BenefitGrantedLevel = CharacterSelectPage.Instance.SelectedCharacterLevel.ToString();
				return eventData;
			case "SkipMission1":
				eventData.BenefitType = "Mission Skip";
				// SkippingMission must already hold the mission being skipped, because its m_ID is
				// read here without a null check.
				eventData.BenefitID = MonoSingleton<Telemetry>.Instance.SkippingMission.m_ID.ToString();
				return eventData;
			case "Revive":
				eventData.BenefitType = "Revive";
				eventData.BenefitID = "Revive";
				return eventData;
			}
			
			// Reached only by products that matched no category or id case. An index past the item
			// list yields null, which for a zero-item product means nothing is reported.
			if (benefitIndex >= product.InventoryItems.Length)
			{
				return null;
			}
			
			// Scales the item's own quantity by the purchase quantity; for example, an item of 100
			// bought twice gives "200".
			eventData.QuantityGranted = (product.InventoryItems[benefitIndex].Quantity * quantity).ToString();
			
			switch (product.InventoryItems[benefitIndex].InventoryId)
			{
			case "GoldRings":
				eventData.BenefitType = "Currency";
				eventData.BenefitID = "Gold Rings";
				// For currencies, QuantityTotal is the player's current balance read at call time,
				// not the quantity of this grant.
				eventData.QuantityTotal = PlayerState.Instance.Rings.ToString();
				return eventData;
			case "RedStarRings":
				eventData.BenefitType = "Currency";
				eventData.BenefitID = "Red Star Rings";
				eventData.QuantityTotal = PlayerState.Instance.RedStarRings.ToString();
				return eventData;
			case "Sprite":
				// The sprite branch requires context.Metadata to hold a SpriteInstance; the cast
				// has no check.
				SpriteInstance sprite = (SpriteInstance) context.Metadata;
				if (sprite.Parent.Definition.Type == SpriteDefines.SpriteType.Consumable)
				{
					eventData.BenefitType = "Consumable Sprite";
				}
				else
				{
					eventData.BenefitType = "Durable Sprite";
				}
				eventData.BenefitID = sprite.Parent.Definition.Name;
				eventData.QuantityTotal = MonoSingleton<SpriteInventory>.Instance.GetNumSprites().ToString();
				return eventData;
			case "VIPMode":
				eventData.BenefitType = "VIP Mode";
				eventData.BenefitID = "VIP Mode";
				eventData.QuantityTotal = 0.ToString();
				return eventData;
			case "Tickets":
				eventData.BenefitType = "Tickets";
				eventData.BenefitID = "Event Tickets";
				eventData.QuantityTotal = PlayerState.Instance.Tickets.ToString();
				return eventData;
			// Inventory ids not listed above produce no record, so those items never appear in
			// benefit or mystery-box events.
			default:
				return null;
			}
		}

		/// <summary>
		/// Sends one BenefitGranted event per record the product yields. The Source parameter comes
		/// from benefitSource, not from the record. Only the Reward content source turns on the
		/// free-currency path in ProductToBenefitData.
		/// </summary>
		public static void A2_BenefitGranted(VendorProduct product, int quantity, Vendor.VendorContext context, Lorsalio.ProvideContentSource source, string benefitSource)
		{
			for (int i = 0; i < NumBenefitsInProduct(product); ++i)
			{
				// A reward grant forces non-store products to report Currency "Free", Price "0"
				// and CurrencyLeft "0", whatever the context.
				bool isReward = (source == Lorsalio.ProvideContentSource.Reward);

				BenefitData? data = ProductToBenefitData(product, quantity, context, i, isReward);
				
				if (data != null)
				{
					TelemetryEvent telemetryEvent = new TelemetryEvent("BenefitGranted");

					telemetryEvent.AddParameter("BenefitType", data.Value.BenefitType);
					telemetryEvent.AddParameter("BenefitID", data.Value.BenefitID);
					telemetryEvent.AddParameter("BenefitGrantedLevel", data.Value.BenefitGrantedLevel);
					telemetryEvent.AddParameter("QuantityGranted", data.Value.QuantityGranted);
					telemetryEvent.AddParameter("QuantityTotal", data.Value.QuantityTotal);
					telemetryEvent.AddParameter("Source", benefitSource);
					telemetryEvent.AddParameter("Currency", data.Value.Currency);
					telemetryEvent.AddParameter("CurrencyISO", data.Value.CurrencyISO);
					telemetryEvent.AddParameter("Price", data.Value.Price);
					telemetryEvent.AddParameter("CurrencyLeft", data.Value.CurrencyLeft);
					telemetryEvent.AddParameter("Location", data.Value.Location);
					
					// The shared profile fields are appended after the benefit fields, so they
					// come last in the event.
					AddCommonTelemetryData(telemetryEvent);

					AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
				}
			}
		}

		/// <summary>
		/// Same per-record loop as A2, but never treated as a reward. The purchased benefit goes
		/// under BenefitGiven* keys, and for an exact PurchaseContext the currency spent goes under
		/// BenefitUsed* keys.
		/// </summary>
		public static void A3_BenefitUsed(VendorProduct product, int quantity, Vendor.VendorContext context, string source)
		{
			for (int i = 0; i < NumBenefitsInProduct(product); ++i)
			{
				BenefitData? data = ProductToBenefitData(product, quantity, context, i, false);
				
				if (data != null)
				{
					TelemetryEvent telemetryEvent = new TelemetryEvent("BenefitUsed");

					telemetryEvent.AddParameter("BenefitGivenType", data.Value.BenefitType);
					telemetryEvent.AddParameter("BenefitGivenID", data.Value.BenefitID);
					telemetryEvent.AddParameter("BenefitGivenLevel", data.Value.BenefitGrantedLevel);
					telemetryEvent.AddParameter("QuantityGiven", data.Value.QuantityGranted);
					telemetryEvent.AddParameter("QuantityTotal", data.Value.QuantityTotal);
					telemetryEvent.AddParameter("Source", source);
					
					// Only an exact PurchaseContext adds the spent-currency fields. Other contexts
					// send the given benefit alone.
					if (context.GetType() == typeof(Vendor.PurchaseContext))
					{
						telemetryEvent.AddParameter("BenefitUsedType", "Currency");
						telemetryEvent.AddParameter("BenefitUsedID", data.Value.Currency);
						telemetryEvent.AddParameter("BenefitUsedLevel", 0.ToString());
						// QuantityUsed repeats the record's Price string, which for tickets is the
						// multiplied total and for other products the single cost.
						telemetryEvent.AddParameter("QuantityUsed", data.Value.Price);
						telemetryEvent.AddParameter("QuantityLeft", data.Value.CurrencyLeft);
					}

					AddCommonTelemetryData(telemetryEvent);

					AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
				}
			}
		}
		
		/// <summary>
		/// Builds the end-of-run summary from the run snapshot taken in Event_StartRunning, the
		/// per-run PlayerStats counters and the live state of the team, track and scoring
		/// singletons. Event_StartRunning must have run for this run, or the slot arrays, GUID and
		/// start balances still hold their defaults or a previous run's values.
		/// </summary>
		public static void A4_EndRun(string reason)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("EndRun");
			
			string paramValue;
			
			// Every event from one run shares this GUID, which is regenerated in
			// Event_StartRunning. It is the key that joins EndRun with RunStageEnd and RunRevive.
			telemetryEvent.AddParameter("RunID", MonoSingleton<Telemetry>.Instance.m_currentRunGuid.ToString());
			// Slots use the 1, 0, 2 metric order, joined with '|'. A None slot becomes an empty
			// string, so a one-character run sends "X||". The first slot is formatted even when it
			// is None.
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_chars[0].ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : MonoSingleton<Telemetry>.Instance.m_chars[1].ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : MonoSingleton<Telemetry>.Instance.m_chars[2].ToString());
			telemetryEvent.AddParameter("Characters", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				PlayerState.Instance.GetCharacterState(MonoSingleton<Telemetry>.Instance.m_chars[0]).UpgradableLevel.ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : PlayerState.Instance.GetCharacterState(MonoSingleton<Telemetry>.Instance.m_chars[1]).UpgradableLevel.ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : PlayerState.Instance.GetCharacterState(MonoSingleton<Telemetry>.Instance.m_chars[2]).UpgradableLevel.ToString());
			telemetryEvent.AddParameter("CharacterLevels", paramValue);
			// Sprite names use the same three-slot, pipe-joined layout. The levels and types are
			// the strings cached at run start, not values read now.
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_sprites[0] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[0].Parent.Name,
				MonoSingleton<Telemetry>.Instance.m_sprites[1] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[1].Parent.Name,
				MonoSingleton<Telemetry>.Instance.m_sprites[2] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[2].Parent.Name);
			telemetryEvent.AddParameter("Sprites", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[0],
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[1],
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[2]);
			telemetryEvent.AddParameter("SpriteLevels", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[0],
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[1],
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[2]);
			telemetryEvent.AddParameter("SpriteTypes", paramValue);
			telemetryEvent.AddParameter("RunStatus", reason);
			
			telemetryEvent.AddParameter("RunType", MonoSingleton<Telemetry>.Instance.m_currentRunType.ToString());
			// Event runs add the event title and id. Only non-event runs report missions, so an
			// event run's EndRun has no mission fields.
			if (MonoSingleton<Telemetry>.Instance.m_currentRunType == RunType.Event)
			{
				telemetryEvent.AddParameter("EventTitle", MonoSingleton<Telemetry>.Instance.m_currentRunEvent.Title);
				telemetryEvent.AddParameter("EventID", MonoSingleton<Telemetry>.Instance.m_currentRunEvent.EventId.ToString());
			}
			
			if (MonoSingleton<Telemetry>.Instance.m_currentRunType != RunType.Event) {
				Mission mission = MonoSingleton<MissionManager>.Instance.GetCurrentMission(true);
				if (mission != null)
				{
					telemetryEvent.AddParameter("PersistentMissionID", mission.name);
					// A complete mission reports "Skipped" when it was skipped and "Completed"
					// otherwise. Any other mission reports "No Action". A slot without a current
					// mission adds no fields at all.
					paramValue = mission.IsComplete() ? (mission.IsSkipped() ? "Skipped" : "Completed") : "No Action";
					telemetryEvent.AddParameter("PersistentMissionAction", paramValue);
				}
	
				mission = MonoSingleton<MissionManager>.Instance.GetCurrentMission(false);
				if (mission != null)
				{
					telemetryEvent.AddParameter("TemporaryMissionID", mission.name);
					paramValue = mission.IsComplete() ? (mission.IsSkipped() ? "Skipped" : "Completed") : "No Action";
					telemetryEvent.AddParameter("TemporaryMissionAction", paramValue);
				}
			}
			
			paramValue = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString();
			telemetryEvent.AddParameter("CurrentLeague", paramValue);

			paramValue = MonoSingleton< Scoring >.Instance.GetTotalScore().ToString();
			telemetryEvent.AddParameter("RunScore", paramValue);
			// Per-character scores use the cached metric order, and a None slot becomes empty, the
			// same way as the character list.
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Scoring>.Instance.GetCharacterScore(MonoSingleton<Telemetry>.Instance.m_chars[0]).ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : MonoSingleton<Scoring>.Instance.GetCharacterScore(MonoSingleton<Telemetry>.Instance.m_chars[1]).ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : MonoSingleton<Scoring>.Instance.GetCharacterScore(MonoSingleton<Telemetry>.Instance.m_chars[2]).ToString());
			telemetryEvent.AddParameter("RunScorePerCharacter", paramValue);
			int runJunctions = (int) MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.Junctions_Run);
			paramValue = runJunctions.ToString();
			telemetryEvent.AddParameter("RunJunctions", paramValue);
			int runStages = (int) MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.Stages_Run);
			// Estimates tunnels missed as junctions plus one minus stages. For example, 4
			// junctions and 3 stages give "2".
			paramValue = (runJunctions + 1 - runStages).ToString();
			telemetryEvent.AddParameter("TunnelsMissed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run).ToString();
			telemetryEvent.AddParameter("RunDistance", paramValue);
			// Each per-character stat array is also in metric order. None slots come back as 0
			// from the helper and are blanked here.
			long[] charStats = MonoSingleton<Telemetry>.Instance.GetCharacterStatsInMetricsOrder(PlayerStats.Stat.DistanceRun_Run);
			paramValue = string.Format("{0}|{1}|{2}",
				charStats[0].ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : charStats[1].ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : charStats[2].ToString());
			telemetryEvent.AddParameter("RunDistancePerCharacter", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.HeadStartUsed_Run).ToString();
			telemetryEvent.AddParameter("HeadstartUsed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.UsedDash_Run).ToString();
			telemetryEvent.AddParameter("DashUsedTimes", paramValue);
			charStats = MonoSingleton<Telemetry>.Instance.GetCharacterStatsInMetricsOrder(PlayerStats.Stat.UsedDash_Run);
			paramValue = string.Format("{0}|{1}|{2}",
				charStats[0].ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : charStats[1].ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : charStats[2].ToString());
			telemetryEvent.AddParameter("DashUsedTimesPerCharacter", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FinalDashUsed_Run).ToString();
			telemetryEvent.AddParameter("FinalDashUsed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.Deaths_Run).ToString();
			telemetryEvent.AddParameter("RunDeaths", paramValue);
			charStats = MonoSingleton<Telemetry>.Instance.GetCharacterStatsInMetricsOrder(PlayerStats.Stat.Deaths_Run);
			paramValue = string.Format("{0}|{1}|{2}",
				charStats[0].ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[1] == CharacterDefines.Type.None ? string.Empty : charStats[1].ToString(),
				MonoSingleton<Telemetry>.Instance.m_chars[2] == CharacterDefines.Type.None ? string.Empty : charStats[2].ToString());
			telemetryEvent.AddParameter("RunDeathsPerCharacter", paramValue);
			paramValue = MonoSingleton<Team>.Instance.CurrentCharacterType.ToString();
			telemetryEvent.AddParameter("LastCharacter", paramValue);
			paramValue = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentBaseSpeed.ToString();
			telemetryEvent.AddParameter("LastCharacterSpeed", paramValue);
			// The "Unknown" fallback applies only to null. The field starts as an empty string, so
			// a run with no recorded hazard sends "" unless SetLastCollidedHazard stored null.
			paramValue = (MonoSingleton<Telemetry>.Instance.m_lastCollidedHazard == null) ? "Unknown" : MonoSingleton<Telemetry>.Instance.m_lastCollidedHazard;
			telemetryEvent.AddParameter("LastObstacle", paramValue);
			paramValue = TracksManager.Instance.GetDifficultyAtCharacterPoint().ToString();
			telemetryEvent.AddParameter("LastDifficulty", paramValue);
			// Falls back to the last known segment when the character is between segments. Section
			// and segment names are both "Unknown" only when neither segment exists.
			TrackSegment segment = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentSegment;
			if (segment == null)
			{
				segment = MonoSingleton<Team>.Instance.CurrentCharacter.LastKnownSegment;
			}
			if (segment != null)
			{
				paramValue = segment.Section.name;
			}
			else
			{
				paramValue = "Unknown";
			}
			telemetryEvent.AddParameter("LastSectionID", paramValue);
			if (segment != null)
			{
				paramValue = segment.name;
			}
			else
			{
				paramValue = "Unknown";
			}
			telemetryEvent.AddParameter("LastSegmentID", paramValue);
			// The lane is sent only when CurrentLane is not null; otherwise the value is
			// "Unknown".
			if (MonoSingleton<Team>.Instance.CurrentCharacter.CurrentLane != null)
			{
				paramValue = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentLane.ToString();
			}
			else
			{
				paramValue = "Unknown";
			}
			telemetryEvent.AddParameter("LastLane", paramValue);
			paramValue = PlayerState.Instance.GlobalMultiplier.ToString();
			telemetryEvent.AddParameter("GlobalMultiplier", paramValue);
			// XP at run start, captured in Event_StartRunning, which lets the receiver derive the
			// XP gained in this run.
			telemetryEvent.AddParameter("XPBeforeRun", MonoSingleton<Telemetry>.Instance.m_startOfRunXP.ToString());
			// Free revive counts are joined in a fixed order: character ability, sprite, VIP,
			// video. Any change to this order changes the meaning of each position for the
			// receiver.
			paramValue = string.Format("{0}|{1}|{2}|{3}",
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeCharacterAbilityRevive_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeSpriteRevive_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeVIPRevive_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeVideoRevive_Run).ToString());
			telemetryEvent.AddParameter("FreeRevivesUsed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run).ToString();
			telemetryEvent.AddParameter("PaidRevivesUsed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RSRSpentReviving_Run).ToString();
			telemetryEvent.AddParameter("PaidRevivesRSRSpent", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run).ToString();
			telemetryEvent.AddParameter("GoldRingsCollected", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run).ToString();
			telemetryEvent.AddParameter("GoldRingsBanked", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RSRCollected_Run).ToString();
			telemetryEvent.AddParameter("RedStarRingsCollected", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.OrbsCollected_Run).ToString();
			telemetryEvent.AddParameter("OrbsCollected", paramValue);
			// Six power-up counters in a fixed order: magnet, shield, enerbeam, score doubler,
			// small ring bundle, big ring bundle.
			paramValue = string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedMagnet_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedShield_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.UsedEnerbeam_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedScoreDoubler_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBundleSmallCollected_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBundleBigCollected_Run).ToString());
			telemetryEvent.AddParameter("PowerupsTriggeredTimes", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			telemetryEvent.AddParameter("RunDistanceTotal", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			telemetryEvent.AddParameter("PlaysTotal", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			telemetryEvent.AddParameter("MissionsCompletedTotal", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionSkipped_TotalProfile).ToString();
			telemetryEvent.AddParameter("MissionsSkippedTotal", paramValue);
			paramValue = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_Run) / 1000.0f).ToString();
			telemetryEvent.AddParameter("RunDuration", paramValue);
			paramValue = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000.0f).ToString();
			telemetryEvent.AddParameter("RunDurationTotal", paramValue);
			paramValue = string.Format("{0}|{1}",
				MonoSingleton<SpriteInventory>.Instance.GetNumSprites().ToString(),
				MonoSingleton<SpriteInventory>.Instance.NumUnlockedSlots.ToString());
			telemetryEvent.AddParameter("SpriteInventoryState", paramValue);
			
			// Balances captured at run start in Event_StartRunning, sent next to the missed-ring
			// estimates.
			paramValue = MonoSingleton<Telemetry>.Instance.m_startOfRunGoldRings.ToString();
			telemetryEvent.AddParameter("GoldRingsBalanceStart", paramValue);
			paramValue = MonoSingleton<Telemetry>.Instance.m_startOfRunRSR.ToString();
			telemetryEvent.AddParameter("RedStarRingsBalanceStart", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsMissedAprox_Run).ToString();
			telemetryEvent.AddParameter("GoldRingsMissed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RSRMissedAprox_Run).ToString();
			telemetryEvent.AddParameter("RedStarRingsMissed", paramValue);
			paramValue = string.Format("{0}|{1}|{2}|{3}",
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.EnemiesDestroyed_Run).ToString(),
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CrabDestroyed_Run).ToString(),
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.BeeDestroyed_Run).ToString(),
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MotoBugDestroyed_Run).ToString());
			telemetryEvent.AddParameter("EnemiesDestroyed", paramValue);
			paramValue = string.Format("{0}|{1}",
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RailGrindDistanceGround_Run).ToString(),
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RailGrindDistanceRails_Run).ToString());
			telemetryEvent.AddParameter("RailsDistance", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.JumpedEnemy_Run).ToString(),
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.JumpedObstacle_Run).ToString(),
					MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NearMiss_Run).ToString());
			telemetryEvent.AddParameter("Avoidances", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.EnteredHoop_Run).ToString();
			telemetryEvent.AddParameter("HoopsEntered", paramValue);
			// Frames divided by run time in seconds; for example, 1800 frames over a stored 60000
			// gives 1800 / 60 = "30".
			paramValue = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FramesDrawnRunning_Run) / (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_Run) / 1000.0f)).ToString();
			telemetryEvent.AddParameter("FPS", paramValue);
			paramValue = MonoSingleton<Combo>.Instance.MaxComboAmountThisRun.ToString();
			telemetryEvent.AddParameter("MaxCombos", paramValue);
			// Current tickets and the ticket cap, joined with '|'.
			paramValue = string.Format("{0}|{1}",
				PlayerState.Instance.Tickets.ToString(),
				MonoSingleton<TicketManager>.Instance.MaxPlayerTickets.ToString());
			telemetryEvent.AddParameter("Tickets", paramValue);
			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a completed store purchase with the transaction fields copied from iapData.
		/// AutoIAP is "1" when the purchase was auto-suggested, and the lifetime real-money
		/// purchase count is added along with the shared profile fields.
		/// </summary>
		public static void A5_InAppPurchaseCompleted(IAPTransactionInfo iapData, bool isAutoSuggestedPurchase)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("IAPCompletedClient");
			
			telemetryEvent.AddParameter("ProductID", iapData.ProductId);
			telemetryEvent.AddParameter("TransactionID", iapData.TransactionId);
			telemetryEvent.AddParameter("CurrencyISO", iapData.IapCurrency);
			telemetryEvent.AddParameter("Price", iapData.IapPrice);

			string paramValue = isAutoSuggestedPurchase ? "1" : "0";
			telemetryEvent.AddParameter("AutoIAP", paramValue);
			
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RealMoneyPurchases_TotalProfile).ToString();
			telemetryEvent.AddParameter("IAPTotal", paramValue);
			
			AddCommonTelemetryData(telemetryEvent);

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
	
		/// <summary>
		/// Sends the session summary. It is called from Event_InitialGameLoadComplete and from
		/// ReturnedFromPause after the session counter has been raised, so SessionIndex already
		/// includes the session being reported.
		/// </summary>
		private void A6_SessionInfo()
		{
			string paramValue;
		
			TelemetryEvent telemetryEvent = new TelemetryEvent("SessionInfo");
			if (telemetryEvent == null)
			{
				return;
			}
			
			// PlayerID is always sent, and -1 is sent as "-1". Social ids are added only when the
			// id is not -1, and a null social id becomes an empty string.
			long localPlayerID = ServerDispatch.SafeLocalPlayerID;
			
			paramValue = localPlayerID.ToString();
			telemetryEvent.AddParameter("PlayerID", paramValue);
			
			if (localPlayerID != -1)
			{
				paramValue = SLPluginSocial.LocalUser(SLSocialNetworkType.Facebook).id;
				paramValue = (paramValue == null) ? string.Empty : paramValue;
				telemetryEvent.AddParameter("FacebookID", paramValue);
			
				paramValue = SLPluginSocial.LocalUser(SLSocialNetworkType.GameCenter).id;
				paramValue = (paramValue == null) ? string.Empty : paramValue;
				telemetryEvent.AddParameter("GamecenterID", paramValue);
			}
			
			// Shared profile fields are added before the session-specific balances and counters,
			// so they sit in the middle of this event.
			AddCommonTelemetryData(telemetryEvent);
			
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumSessions_TotalProfile).ToString();
			telemetryEvent.AddParameter("SessionIndex", paramValue);
			paramValue = PlayerState.Instance.Rings.ToString();
			telemetryEvent.AddParameter("GRBalance", paramValue);
			paramValue = PlayerState.Instance.RedStarRings.ToString();
			telemetryEvent.AddParameter("RSRBalance", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RealMoneyPurchases_TotalProfile).ToString();
			telemetryEvent.AddParameter("IAPTotal", paramValue);
			// Inventory state is added only when SpriteInventory exists, as "sprites|unlocked
			// slots", for example "4|6".
			if (MonoSingleton<SpriteInventory>.Instance != null)
			{
				paramValue = string.Format("{0}|{1}",
					MonoSingleton<SpriteInventory>.Instance.GetNumSprites().ToString(),
					MonoSingleton<SpriteInventory>.Instance.NumUnlockedSlots.ToString());
				telemetryEvent.AddParameter("SpriteInventoryState", paramValue);
			}
			
			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Sends a per-stage summary when a stage ends. The death flag marks the run as ended and
		/// suppresses the next-stage character. It relies on the run snapshot and on
		/// m_characterWhenEnteringTunnel, which Event_EnterTunnel sets.
		/// </summary>
		public static void A7_RunStageEnd(bool death)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("RunStageEnd");
			
			string paramValue;
			
			telemetryEvent.AddParameter("RunID", MonoSingleton<Telemetry>.Instance.m_currentRunGuid.ToString());
			paramValue = MonoSingleton<Telemetry>.Instance.m_characterWhenEnteringTunnel.ToString();
			telemetryEvent.AddParameter("Character", paramValue);
			paramValue = PlayerState.Instance.GetCharacterState(MonoSingleton<Telemetry>.Instance.m_characterWhenEnteringTunnel).UpgradableLevel.ToString();
			telemetryEvent.AddParameter("CharacterLevel", paramValue);
			paramValue = "0";
			// CharacterSlotIndex is the 1-based position of the tunnel character in the metric
			// order, or "0" when it is not found. The loop does not stop early, so a character in
			// two slots reports the later one.
			for (int i = 0; i < MonoSingleton<Telemetry>.Instance.m_chars.Length; i++)
			{
				if (MonoSingleton<Telemetry>.Instance.m_chars[i] == MonoSingleton<Telemetry>.Instance.m_characterWhenEnteringTunnel)
				{
					paramValue = (i + 1).ToString();
				}
			}
			telemetryEvent.AddParameter("CharacterSlotIndex", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_sprites[0] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[0].Parent.Name,
				MonoSingleton<Telemetry>.Instance.m_sprites[1] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[1].Parent.Name,
				MonoSingleton<Telemetry>.Instance.m_sprites[2] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[2].Parent.Name);
			telemetryEvent.AddParameter("Sprites", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[0],
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[1],
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[2]);
			telemetryEvent.AddParameter("SpriteLevels", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[0],
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[1],
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[2]);
			telemetryEvent.AddParameter("SpriteTypes", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.Stages_Run).ToString();
			telemetryEvent.AddParameter("StageIndex", paramValue);
			paramValue = MonoSingleton<StageScoreMultiplier>.Instance.GetCurrentCriteria.ToString();
			telemetryEvent.AddParameter("StageBonus", paramValue);
			paramValue = death ? "Ended" : "Running";
			telemetryEvent.AddParameter("RunState", paramValue);
			
			telemetryEvent.AddParameter("RunType", MonoSingleton<Telemetry>.Instance.m_currentRunType.ToString());
			if (MonoSingleton<Telemetry>.Instance.m_currentRunType == RunType.Event)
			{
				telemetryEvent.AddParameter("EventTitle", MonoSingleton<Telemetry>.Instance.m_currentRunEvent.Title);
				telemetryEvent.AddParameter("EventID", MonoSingleton<Telemetry>.Instance.m_currentRunEvent.EventId.ToString());
			}
			
			if (MonoSingleton<Telemetry>.Instance.m_currentRunType != RunType.Event) {
				Mission mission = MonoSingleton<MissionManager>.Instance.GetCurrentMission(true);
				if (mission != null)
				{
					telemetryEvent.AddParameter("PersistentMissionID", mission.name);
					paramValue = mission.IsComplete() ? (mission.IsSkipped() ? "Skipped" : "Completed") : "No Action";
					telemetryEvent.AddParameter("PersistentMissionAction", paramValue);
				}
	
				mission = MonoSingleton<MissionManager>.Instance.GetCurrentMission(false);
				if (mission != null)
				{
					telemetryEvent.AddParameter("TemporaryMissionID", mission.name);
					paramValue = mission.IsComplete() ? (mission.IsSkipped() ? "Skipped" : "Completed") : "No Action";
					telemetryEvent.AddParameter("TemporaryMissionAction", paramValue);
				}
			}
			
			paramValue = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString();
			telemetryEvent.AddParameter("CurrentLeague", paramValue);

			// Stage score is the running total minus the total saved at the previous stage end,
			// and the saved total is then replaced. For example, totals of 1000 then 2500 give
			// stage scores 1000 and 1500. Event_StartRunning resets the saved total to 0.
			paramValue = (MonoSingleton<Scoring>.Instance.GetTotalScore() - MonoSingleton<Telemetry>.Instance.m_scorePreviousStage).ToString();
			MonoSingleton<Telemetry>.Instance.m_scorePreviousStage = MonoSingleton<Scoring>.Instance.GetTotalScore();
			telemetryEvent.AddParameter("StageScore", paramValue);
			paramValue = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_Stage) / 1000.0f).ToString();
			telemetryEvent.AddParameter("StageDuration", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_Stage).ToString();
			telemetryEvent.AddParameter("StageDistance", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			telemetryEvent.AddParameter("PlaysTotal", paramValue);
			
			// A surviving stage also reports who runs next, read from the team after the tunnel
			// switch.
			if (!death)
			{
				paramValue = MonoSingleton<Team>.Instance.CurrentCharacterType.ToString();
				telemetryEvent.AddParameter("NextStageCharacter", paramValue);
			}
			
			telemetryEvent.AddParameter("XPBeforeRun", MonoSingleton<Telemetry>.Instance.m_startOfRunXP.ToString());
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsCollected_Stage).ToString();
			telemetryEvent.AddParameter("StageGoldRingsCollected", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBanked_Stage).ToString();
			telemetryEvent.AddParameter("StageGoldRingsBanked", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RSRCollected_Stage).ToString();
			telemetryEvent.AddParameter("StageRedStarRingsCollected", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.OrbsCollected_Stage).ToString();
			telemetryEvent.AddParameter("StageOrbsCollected", paramValue);
			paramValue = string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedMagnet_Stage).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedShield_Stage).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.UsedEnerbeam_Stage).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedScoreDoubler_Stage).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBundleSmallCollected_Stage).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBundleBigCollected_Stage).ToString());
			telemetryEvent.AddParameter("StagePowerupsTriggeredTimes", paramValue);

			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.Deaths_Stage).ToString();
			telemetryEvent.AddParameter("StageDeaths", paramValue);
			paramValue = string.Format("{0}|{1}|{2}|{3}",
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeCharacterAbilityRevive_Stage).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeSpriteRevive_Stage).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeVIPRevive_Stage).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeVideoRevive_Stage).ToString());
			telemetryEvent.AddParameter("StageFreeRevivesUsed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.PaidRevive_Stage).ToString();
			telemetryEvent.AddParameter("StagePaidRevivesUsed", paramValue);
			
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.HeadStartUsed_Stage).ToString();
			telemetryEvent.AddParameter("StageHeadstartUsed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.UsedDash_Stage).ToString();
			telemetryEvent.AddParameter("StageDashUsedTimes", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FinalDashUsed_Stage).ToString();
			telemetryEvent.AddParameter("StageFinalDashUsed", paramValue);
			
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsMissedAprox_Stage).ToString();
			telemetryEvent.AddParameter("GoldRingsMissed", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RSRMissedAprox_Stage).ToString();
			telemetryEvent.AddParameter("RedStarRingsMissed", paramValue);

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Sends a mission completion or skip. Character fields default to "None" and "-1" when no
		/// character, or a None type, is active. MissionIndex is the mission's m_ID plus one, so id
		/// 0 is sent as "1".
		/// </summary>
		public static void A8_LogMissionComplete(Mission mission)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("MissionCompleted");
			
			string missionType = (mission.m_InOneRun ? "Temporary" : "Persistent");
			string missionID = mission.name;
			string completionState = (mission.IsSkipped() ? "Skipped" : "Complete");
			// Run count comes from whichever chain the mission belongs to: chain A when m_IsChainA
			// is set, chain B otherwise.
			string missionRuns = mission.m_IsChainA ? PlayerState.Instance.ChainAMissionRuns.ToString() : PlayerState.Instance.ChainBMissionRuns.ToString();
			string pageIndex = mission.GetRunStageIdx().ToString();
			string characterType = "None";
			string characterLevel = "-1";
			if (MonoSingleton<Team>.Instance.CurrentCharacter != null)
			{
				CharacterDefines.Type type = MonoSingleton<Team>.Instance.CurrentCharacter.GetCharacterType();
				if (type != CharacterDefines.Type.None)
				{
					characterType = CharacterDefines.GetBundleName(type);
					characterLevel = PlayerState.Instance.GetCharacterState(type).UpgradableLevel.ToString();
				}
			}
			string missionIndex = (mission.m_ID + 1).ToString();
			string XP = PlayerState.Instance.XP.ToString();
			string MissionsCompletedTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			string PlaysTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			string RunDistanceTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			string RunDurationTotal = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000.0f).ToString();
			string CurrentLeague = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString();
			
			telemetryEvent.AddParameter("MissionType", missionType);
			telemetryEvent.AddParameter("MissionID", missionID);
			telemetryEvent.AddParameter("CompletionState", completionState);
			telemetryEvent.AddParameter("MissionRuns", missionRuns);
			telemetryEvent.AddParameter("CurrentRunStageIndex", pageIndex);
			telemetryEvent.AddParameter("CurrentCharacter", characterType);
			telemetryEvent.AddParameter("CurrentCharacterLevel", characterLevel);
			telemetryEvent.AddParameter("MissionIndex", missionIndex);
			telemetryEvent.AddParameter("XP", XP);
			telemetryEvent.AddParameter("MissionsCompletedTotal", MissionsCompletedTotal);
			telemetryEvent.AddParameter("PlaysTotal", PlaysTotal);
			telemetryEvent.AddParameter("RunDistanceTotal", RunDistanceTotal);
			telemetryEvent.AddParameter("RunDurationTotal", RunDurationTotal);
			telemetryEvent.AddParameter("CurrentLeague", CurrentLeague);
			
			// Reward fields are added only for a complete mission whose game object has a Reward
			// component. A skipped mission that also reports complete gets both reward and
			// skip-cost fields.
			if (mission.IsComplete())
			{
				Reward reward = mission.gameObject.GetComponent<Reward>();
				if (reward != null)
				{
					string rewardItem = reward.ProductID;
					string rewardQuantity = reward.RewardInteger.ToString();
					telemetryEvent.AddParameter("RewardItem", rewardItem);
					telemetryEvent.AddParameter("RewardQuantity", rewardQuantity);
				}
			}
			
			// The skip cost is recomputed from the mission's skip product and its stored cost
			// index. GetProduct must return a product for SkipProductID, because the result is
			// used without a check.
			if (mission.IsSkipped()) {
				VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(mission.SkipProductID);
				int cost;
				VendorProduct.ProductCost.Type type;
				product.CalculateCost(mission.SkipCostIndex, out cost, out type);
				string skipCurrency = type.ToString();
				string skipCost = cost.ToString();
				telemetryEvent.AddParameter("SkipCurrency", skipCurrency);
				telemetryEvent.AddParameter("SkipCost", skipCost);
			}

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a durable sprite upgrade or evolve. The step counts as an evolve when the sprite
		/// reports EvolvedLastLevel. When spritesUsed is given, the payment is those sprites, sent
		/// as "Sprites" with their count; otherwise it is the product's cost at index 0.
		/// </summary>
		public static void A9_SpriteUpgrade(DurableSpriteInstance sprite, Vendor.VendorContext vendorContext, SpriteInstance[] spritesUsed = null)
		{
			string actionType = sprite.EvolvedLastLevel() ? "Evolve" : "Upgrade";
			string itemType = "Durable Sprite";
			string itemID = sprite.Parent.Name;
			int upgradeLevel = (int) sprite.GetLevel();
			int totalSpriteUpgrades = 0;
			int totalSpriteEvolves = 0;
			
			// Builds inventory-wide totals: the sum of all durable sprite levels, plus an evolve
			// count per sprite. Slots that hold no durable sprite are skipped.
			for (int i = 0; i < MonoSingleton<SpriteInventory>.Instance.GetNumSprites(); ++i)
			{
				DurableSpriteInstance dSprite = MonoSingleton<SpriteInventory>.Instance.GetSpriteAsDurable(i);
				
				if (dSprite != null)
				{
					DurableSprite.Level level = dSprite.GetLevel();
					
					totalSpriteUpgrades += (int) level;
					
					// A sprite counts 2 above its adult level, 1 above its teen level and 0
					// otherwise. For example, with teen 2 and adult 5, level 4 adds 1 and level 6
					// adds 2.
					totalSpriteEvolves += (((int) level) > (int) dSprite.Parent.EvolveToAdultLevel) ? 2 :
						(((int) level) > (int) dSprite.Parent.EvolveToTeenLevel) ? 1 : 0;
				}
			}
			
			VendorProduct upgradeProduct = MonoSingleton<Vendor>.Instance.GetProduct(vendorContext.ProductID);
			int minimumCost = 0;
			VendorProduct.ProductCost.Type minimumCostCurrencyType;
			// Always uses cost index 0, so the reported price and currency are those of the first
			// cost entry, not necessarily the one paid.
			upgradeProduct.CalculateCost(0, out minimumCost, out minimumCostCurrencyType);
			string currencyUsed = (spritesUsed != null) ? "Sprites" : minimumCostCurrencyType.ToString();
			int quantityUsed = (spritesUsed != null) ? spritesUsed.Length : minimumCost;
			string spritesCSV = string.Empty;
			string spriteLevelsCSV = string.Empty;
			// Builds pipe-joined name and level lists from the consumed sprites. Null entries are
			// skipped and the separator is added only after the first entry, so three sprites with
			// one null give two entries.
			if (spritesUsed != null)
			{
				for (int i = 0; i < spritesUsed.Length; ++i)
				{
					SpriteInstance si = spritesUsed[i];
					
					if (si != null)
					{
						if (spritesCSV.Length > 0)
						{
							spritesCSV += "|";
						}
						
						spritesCSV += si.Parent.Name;
						
						int level = 0;
						
						if (si.Parent.Type == SpriteDefines.SpriteType.Durable)
						{
							DurableSpriteInstance dsi = (DurableSpriteInstance) si;
							// Durable levels and consumable ranks are sent 1-based. Sprites of any
							// other type are still listed, with level "0".
							level = ((int) dsi.GetLevel()) + 1;
						}
						else if (si.Parent.Type == SpriteDefines.SpriteType.Consumable)
						{
							ConsumableSpriteInstance csi = (ConsumableSpriteInstance) si;
							level = csi.Parent.Rank + 1;
						}
						
						if (spriteLevelsCSV.Length > 0)
						{
							spriteLevelsCSV += "|";
						}
						
						spriteLevelsCSV += level.ToString();
					}
				}
			}
			string XP = PlayerState.Instance.XP.ToString();
			string PlaysTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			string MissionsCompletedTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			string RunDistanceTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			string RunDurationTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
			string CurrentLeague = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString();
			
			TelemetryEvent telemetryEvent = new TelemetryEvent("ItemUpgrade");
		
			telemetryEvent.AddParameter("ActionType", actionType);
			telemetryEvent.AddParameter("ItemType", itemType);
			telemetryEvent.AddParameter("ItemID", itemID);
			// UpgradeLevel is sent 1-based, so a level read as 2 is sent as "3".
			telemetryEvent.AddParameter("UpgradeLevel", (upgradeLevel + 1).ToString());
			telemetryEvent.AddParameter("SpriteUpgradesTotal", totalSpriteUpgrades.ToString());
			telemetryEvent.AddParameter("SpriteEvolvesTotal", totalSpriteEvolves.ToString());
			telemetryEvent.AddParameter("CurrencyUsed", currencyUsed);
			telemetryEvent.AddParameter("QuantityUsed", quantityUsed.ToString());
			if (spritesUsed != null)
			{
				telemetryEvent.AddParameter("SpritesUsed", spritesCSV);
				telemetryEvent.AddParameter("SpritesLevelUsed", spriteLevelsCSV);
			}
			telemetryEvent.AddParameter("XP", XP);
			telemetryEvent.AddParameter("PlaysTotal", PlaysTotal);
			telemetryEvent.AddParameter("MissionsCompletedTotal", MissionsCompletedTotal);
			telemetryEvent.AddParameter("RunDistanceTotal", RunDistanceTotal);
			telemetryEvent.AddParameter("RunDurationTotal", RunDurationTotal);
			telemetryEvent.AddParameter("CurrentLeague", CurrentLeague);
			telemetryEvent.AddParameter("Location", GetSceneLocationForMetrics());

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a character upgrade or evolve. The vendor context's Metadata must hold a
		/// CharacterDefines.Type, because it is cast without a check. The upgrade product's cost at
		/// index 0 is reported as the price.
		/// </summary>
		public static void A9_CharacterUpgrade(Vendor.VendorContext vendorContext)
		{
			CharacterDefines.Type character = (CharacterDefines.Type) vendorContext.Metadata;
			
			CharacterState state = PlayerState.Instance.GetCharacterState(character);
			
			int upgradeLevel = state.UpgradableLevel;
			// Locked ability levels are shifted up by one to compare with UpgradableLevel.
			// Reaching either shifted level exactly marks the step as an evolve.
			int firstUpgradeLockedLevel = MonoSingleton<CharacterAbilityLevels>.Instance.firstAbilityLockedLevel + 1;
			int secondUpgradeLockedLevel = MonoSingleton<CharacterAbilityLevels>.Instance.secondAbilityLockedLevel + 1;
			
			bool isEvolving = ((upgradeLevel == firstUpgradeLockedLevel) || (upgradeLevel == secondUpgradeLockedLevel));
			string actionType = isEvolving ? "Evolve" : "Upgrade";
			string itemType = "Character";
			string itemID = character.ToString();
			int totalCharUpgrades = 0;
			int totalCharEvolves = 0;
			
			// Totals run over every value of CharacterDefines.Type, summing each one's
			// UpgradableLevel and evolve count.
			foreach (CharacterDefines.Type type in Enum.GetValues(typeof(CharacterDefines.Type)))
			{
				int typeLevel = PlayerState.Instance.GetCharacterState(type).UpgradableLevel;
				totalCharUpgrades += typeLevel;
				
				// For example, with locked levels 10 and 20 (shifted to 11 and 21), level 15 adds
				// 1 evolve, level 21 adds 2 and level 5 adds 0.
				totalCharEvolves += ((typeLevel >= secondUpgradeLockedLevel) ? 2 :
					((typeLevel >= firstUpgradeLockedLevel) ? 1 : 0));
			}
			
			VendorProduct upgradeProduct = MonoSingleton<Vendor>.Instance.GetProduct(vendorContext.ProductID);
			int minimumCost = 0;
			VendorProduct.ProductCost.Type minimumCostCurrencyType;
			upgradeProduct.CalculateCost(0, out minimumCost, out minimumCostCurrencyType);
			string currencyUsed = minimumCostCurrencyType.ToString();
			int quantityUsed = minimumCost;
			
			string XP = PlayerState.Instance.XP.ToString();
			string PlaysTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			string MissionsCompletedTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			string RunDistanceTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			string RunDurationTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
			string CurrentLeague = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString();
			string location = GetSceneLocationForMetrics();
			
			TelemetryEvent telemetryEvent = new TelemetryEvent("ItemUpgrade");
		
			telemetryEvent.AddParameter("ActionType", actionType);
			telemetryEvent.AddParameter("ItemType", itemType);
			telemetryEvent.AddParameter("ItemID", itemID);
			telemetryEvent.AddParameter("UpgradeLevel", upgradeLevel.ToString());
			telemetryEvent.AddParameter("CharacterUpgradesTotal", totalCharUpgrades.ToString());
			// Parameter keys are sent exactly as written, including this one's spelling. Changing
			// any key changes the event schema on the receiving side.
			telemetryEvent.AddParameter("CharacturEvolvesTotal", totalCharEvolves.ToString());
			telemetryEvent.AddParameter("CurrencyUsed", currencyUsed);
			telemetryEvent.AddParameter("QuantityUsed", quantityUsed.ToString());
			telemetryEvent.AddParameter("XP", XP);
			telemetryEvent.AddParameter("PlaysTotal", PlaysTotal);
			telemetryEvent.AddParameter("MissionsCompletedTotal", MissionsCompletedTotal);
			telemetryEvent.AddParameter("RunDistanceTotal", RunDistanceTotal);
			telemetryEvent.AddParameter("RunDurationTotal", RunDurationTotal);
			telemetryEvent.AddParameter("CurrentLeague", CurrentLeague);
			telemetryEvent.AddParameter("Location", location);

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		public enum A10_SpriteUsedType
		{
			Run,
			Evolve,
			Currency,
		}
		
		/// <summary>
		/// Sends a sprite being spent on a run, an evolve or a currency purchase. Consumables are
		/// marked consumed with their rank as level. Durables are not consumed, and their level is
		/// also mapped to an evolve tier. context is needed only for the Currency case.
		/// </summary>
		public static void A10_SpriteUsed(SpriteInstance sprite, A10_SpriteUsedType type, Vendor.VendorContext context = null)
		{
			string spriteName = sprite.Parent.Name;
			string spriteType = string.Empty;
			int spriteLevel = 0;
			int spriteQuantity = 1;
			int spriteConsumed = 0;
			int spriteEvolveTier = 0;
			
			if (sprite.Parent.Type == SpriteDefines.SpriteType.Consumable)
			{
				ConsumableSpriteInstance consumable = (ConsumableSpriteInstance) sprite;
				spriteType = "Consumable";
				spriteLevel = consumable.Parent.Rank;
				spriteConsumed = 1;
			}
			else if (sprite.Parent.Type == SpriteDefines.SpriteType.Durable)
			{
				DurableSpriteInstance durable = (DurableSpriteInstance) sprite;
				spriteType = "Durable";
				spriteLevel = (int) durable.GetLevel();
				spriteConsumed = 0;
		
				int thresh1 = MonoSingleton<CharacterAbilityLevels>.Instance.firstAbilityLockedLevel;
				int thresh2 = MonoSingleton<CharacterAbilityLevels>.Instance.secondAbilityLockedLevel;
				
				// The tier is 2 above the second locked ability level, 1 above the first and 0
				// otherwise; for example, with thresholds 10 and 20, level 15 gives tier 1.
				spriteEvolveTier = spriteLevel > thresh2 ? 2 : spriteLevel > thresh1 ? 1 : 0;
			}
			
			string eventObject = string.Empty;
			string eventContext = string.Empty;
			int numSprites = MonoSingleton<SpriteInventory>.Instance.GetNumSprites();
			int numSpritesSlotsUnlocked = MonoSingleton<SpriteInventory>.Instance.NumUnlockedSlots;
			string spriteInventoryState = numSprites.ToString() + "|" + numSpritesSlotsUnlocked;
			int targetLevel = -1;
			
			// The target depends on the use. A run target is the run type, or the event title for
			// event runs. An evolve target is the sprite's own name plus its tier. A currency
			// target is the vendor product id.
			switch (type)
			{
			case A10_SpriteUsedType.Run:
				eventObject = "Run";
				eventContext = MonoSingleton<Telemetry>.Instance.m_currentRunType.ToString();
				if (MonoSingleton<Telemetry>.Instance.m_currentRunType == RunType.Event)
				{
					eventContext = MonoSingleton<Telemetry>.Instance.m_currentRunEvent.Title;
				}
				break;
			case A10_SpriteUsedType.Evolve:
				eventObject = "Sprite Evolve";
				eventContext = spriteName;
				targetLevel = spriteEvolveTier;
				break;
			case A10_SpriteUsedType.Currency:
				eventObject = "Currency";
				// Requires a non-null context; the parameter default of null is valid only for the
				// other two cases.
				eventContext = context.ProductID.ToString();
				break;
			}
			
			string XP = PlayerState.Instance.XP.ToString();
			string PlaysTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			string MissionsCompletedTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			string RunDistanceTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			string RunDurationTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
			string CurrentLeague = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString();
			string Location = GetSceneLocationForMetrics();
			
			TelemetryEvent telemetryEvent = new TelemetryEvent("SpriteUsed");
			
			telemetryEvent.AddParameter("SpriteType", spriteType);
			telemetryEvent.AddParameter("SpriteName", spriteName);
			telemetryEvent.AddParameter("SpriteLevel", (spriteLevel + 1).ToString());
			telemetryEvent.AddParameter("QuantityUsed", spriteQuantity.ToString());
		
			telemetryEvent.AddParameter("SpriteConsumed", spriteConsumed.ToString());
			telemetryEvent.AddParameter("TargetType", eventObject);
			telemetryEvent.AddParameter("TargetItem", eventContext);
			// targetLevel stays -1 except in the Evolve case, so only evolves carry a TargetLevel
			// parameter.
			if (targetLevel >= 0)
			{
				telemetryEvent.AddParameter("TargetLevel", targetLevel.ToString());
			}
			
			telemetryEvent.AddParameter("XP", XP);
			telemetryEvent.AddParameter("PlaysTotal", PlaysTotal);
			telemetryEvent.AddParameter("MissionsCompletedTotal", MissionsCompletedTotal);
			telemetryEvent.AddParameter("RunDistanceTotal", RunDistanceTotal);
			telemetryEvent.AddParameter("RunDurationTotal", RunDurationTotal);
			telemetryEvent.AddParameter("CurrentLeague", CurrentLeague);
			telemetryEvent.AddParameter("Location", Location);
			telemetryEvent.AddParameter("SpriteInventoryState", spriteInventoryState);

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a mystery box opening from PrizeManager's log. Entry 0 is taken as the box, and
		/// entries 1 onward are its contents. The log must hold at least one entry. Nothing is sent
		/// when the box entry maps to no benefit record.
		/// </summary>
		public static void A11_MysteryBoxOpened()
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("MysteryBoxOpened");
			
			// The box is mapped as a reward, so a non-store box reports Currency "Free" and Price
			// "0". Those two values become CurrencyUsed and QuantityUsed below.
			BenefitData? data = ProductToBenefitData(MonoSingleton<Vendor>.Instance.GetProduct(MonoSingleton<PrizeManager>.Instance.PrizeLog[0].ProductId),
													 MonoSingleton<PrizeManager>.Instance.PrizeLog[0].Quantity,
													 MonoSingleton<PrizeManager>.Instance.PrizeLog[0].Context, 0, true);
			
			if (!data.HasValue)
			{
				return;
			}
			
			telemetryEvent.AddParameter("BoxName", data.Value.BenefitID);

			string boxItemTypeCSV = string.Empty;
			string boxItemIDCSV = string.Empty;
			string boxItemLevelCSV = string.Empty;
			string boxItemQuantitiesCSV = string.Empty;
			
			// Each content entry is mapped at benefit index 0 as a reward, and entries that map to
			// null are left out of the lists.
			for (int i = 1; i < MonoSingleton<PrizeManager>.Instance.PrizeLog.Count; ++i)
			{
				BenefitData? itemData = ProductToBenefitData(MonoSingleton<Vendor>.Instance.GetProduct(MonoSingleton<PrizeManager>.Instance.PrizeLog[i].ProductId),
										    MonoSingleton<PrizeManager>.Instance.PrizeLog[i].Quantity,
										    MonoSingleton<PrizeManager>.Instance.PrizeLog[i].Context, 0, true);
				
				
				if (itemData != null)
				{
					// A separator is added before every mapped entry except log index 1. Four
					// parallel lists are built this way, so position n in each refers to the same
					// prize.
					if (i != 1)
					{
						boxItemTypeCSV += "|";
						boxItemIDCSV += "|";
						boxItemLevelCSV += "|";
						boxItemQuantitiesCSV += "|";
					}
					
					boxItemTypeCSV += itemData.Value.BenefitType;
					boxItemIDCSV += itemData.Value.BenefitID;
					boxItemLevelCSV += itemData.Value.BenefitGrantedLevel;
					boxItemQuantitiesCSV += itemData.Value.QuantityGranted;
				}
			}
			
			telemetryEvent.AddParameter("ItemTypes", boxItemTypeCSV);
			telemetryEvent.AddParameter("ItemIds", boxItemIDCSV);
			telemetryEvent.AddParameter("ItemLevels", boxItemLevelCSV);
			telemetryEvent.AddParameter("ItemQuantities", boxItemQuantitiesCSV);
			telemetryEvent.AddParameter("Source", "MysteryBoxOpened");
			telemetryEvent.AddParameter("CurrencyUsed", data.Value.Currency);
			telemetryEvent.AddParameter("QuantityUsed", data.Value.Price);
			
			string paramValue = PlayerState.Instance.XP.ToString();
			telemetryEvent.AddParameter("XP", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			telemetryEvent.AddParameter("PlaysTotal", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			telemetryEvent.AddParameter("MissionsCompletedTotal", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			telemetryEvent.AddParameter("RunDistanceTotal", paramValue);
			paramValue = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000.0f).ToString();
			telemetryEvent.AddParameter("RunDurationTotal", paramValue);

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends an incentivised ad reward: the provider, the rewarded product id as
		/// RewardCurrency, and the quantity as text.
		/// </summary>
		public static void A12_IncentivisedAdRewarded(VendorProduct product, int quantity, string provider)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("IncentivisedAdRewarded");
			
			string paramValue = provider;
			telemetryEvent.AddParameter("AdProvider", paramValue);
			
			paramValue = product.ProductID;
			telemetryEvent.AddParameter("RewardCurrency", paramValue);
			
			paramValue = quantity.ToString();
			telemetryEvent.AddParameter("RewardValue", paramValue);

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a progress event action with elapsed and remaining seconds. Reward fields are
		/// added only when eventState is exactly "Event Reward", and RewardQuantity is fixed at 1.
		/// </summary>
		public static void A13_ProgressEventAction(SonicDash.Events.Event theEvent, string eventState)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("ProgressEventAction");
			
			telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
			telemetryEvent.AddParameter("EventAction", eventState);
			
			// Elapsed time is the negated time until start, truncated to an int; for example, an
			// event that started 90.7 seconds ago has TimeUntilStart of -90.7 and sends "90".
			int timeSinceStart = (int) -theEvent.TimeUntilStart.TotalSeconds;
			telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceStart.ToString());
			
			int timeRemaining = (int) theEvent.TimeRemaining.TotalSeconds;
			telemetryEvent.AddParameter("TimeToEventEnd", timeRemaining.ToString());
			
			if (eventState.Equals("Event Reward"))
			{
				telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
				telemetryEvent.AddParameter("RewardQuantity", 1.ToString());
			}
			
			AddCommonTelemetryData(telemetryEvent);
			// Completion percentage is truncated toward zero, so 99.9 is sent as "99".
			telemetryEvent.AddParameter("CompletionPercent", ((int) theEvent.PercentageComplete()).ToString());

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a leaderboard event action. Its reward fields are keyed on the state "Event
		/// Complete", not "Event Reward", and it adds the local player's position and board size
		/// from LocalPlayerRanking.
		/// </summary>
		public static void A14_LeaderboardEventAction(SonicDash.Events.Event theEvent, string eventState)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("LeaderboardEventAction");
			
			telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
			telemetryEvent.AddParameter("EventAction", eventState);
			
			int timeSinceStart = (int) -theEvent.TimeUntilStart.TotalSeconds;
			telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceStart.ToString());
			
			int timeRemaining = (int) theEvent.TimeRemaining.TotalSeconds;
			telemetryEvent.AddParameter("TimeToEventEnd", timeRemaining.ToString());
			
			if (eventState.Equals("Event Complete"))
			{
				telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
				telemetryEvent.AddParameter("RewardQuantity", 1.ToString());
			}
			
			AddCommonTelemetryData(telemetryEvent);
			int rank;
			int leaderboardSize;
			theEvent.LocalPlayerRanking(out rank, out leaderboardSize);
			
			telemetryEvent.AddParameter("LeaderboardPosition", rank.ToString());
			telemetryEvent.AddParameter("LeaderboardSize", leaderboardSize.ToString());
			
			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a ranking event action. Only the state "Event End" adds the resulting league and
		/// the reward.
		/// </summary>
		public static void A15_RankingEventAction(SonicDash.Events.Event theEvent, string eventState)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("RankingEventAction");
			
			telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
			telemetryEvent.AddParameter("EventAction", eventState);
			
			int timeSinceStart = (int) -theEvent.TimeUntilStart.TotalSeconds;
			telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceStart.ToString());
			
			int timeRemaining = (int) theEvent.TimeRemaining.TotalSeconds;
			telemetryEvent.AddParameter("TimeToEventEnd", timeRemaining.ToString());
			
			if (eventState.Equals("Event End"))
			{
				// NewLeague is the current rank, plus one when the event reports a confirmed
				// promotion; for example, rank 3 with promotion sends "4".
				int lastLeague = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank;
				if (theEvent.PromotionConfirmed)
				{
					++lastLeague;
				}
				telemetryEvent.AddParameter("NewLeague", lastLeague.ToString());
				telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
				telemetryEvent.AddParameter("RewardQuantity", 1.ToString());
			}
			
			AddCommonTelemetryData(telemetryEvent);
			int rank;
			int leaderboardSize;
			theEvent.LocalPlayerRanking(out rank, out leaderboardSize);
			
			telemetryEvent.AddParameter("LeaderboardPosition", rank.ToString());
			telemetryEvent.AddParameter("LeaderboardSize", leaderboardSize.ToString());
			
			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a global event action. Its reward gate is "Event Reward", and in place of
		/// leaderboard fields it reports the bracket percentage for the player's rank and the
		/// completion percentage.
		/// </summary>
		public static void A16_GlobalEventAction(SonicDash.Events.Event theEvent, string eventState)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("GlobalEventAction");
			
			telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
			telemetryEvent.AddParameter("EventAction", eventState);
			
			int timeSinceStart = (int) -theEvent.TimeUntilStart.TotalSeconds;
			telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceStart.ToString());
			
			int timeRemaining = (int) theEvent.TimeRemaining.TotalSeconds;
			telemetryEvent.AddParameter("TimeToEventEnd", timeRemaining.ToString());
			
			if (eventState.Equals("Event Reward"))
			{
				telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
				telemetryEvent.AddParameter("RewardQuantity", 1.ToString());
			}
			
			AddCommonTelemetryData(telemetryEvent);
			int rank;
			int leaderboardSize;
			theEvent.LocalPlayerRanking(out rank, out leaderboardSize);
			
			// The player's rank from LocalPlayerRanking is turned into a bracket percentage and
			// truncated to an int.
			telemetryEvent.AddParameter("CurrentBracket", ((int) theEvent.GetSegmentPercentage(rank)).ToString());
			telemetryEvent.AddParameter("CompletionPercent", ((int) theEvent.PercentageComplete()).ToString());

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a daily event action with the same timing, reward and completion fields as the
		/// progress variant, under its own event name.
		/// </summary>
		public static void A17_DailyEventAction(SonicDash.Events.Event theEvent, string eventState)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("DailyEventAction");
			
			telemetryEvent.AddParameter("EventId", theEvent.EventId.ToString());
			telemetryEvent.AddParameter("EventAction", eventState);
			
			int timeSinceStart = (int) -theEvent.TimeUntilStart.TotalSeconds;
			telemetryEvent.AddParameter("TimeSinceEventStart", timeSinceStart.ToString());
			
			int timeRemaining = (int) theEvent.TimeRemaining.TotalSeconds;
			telemetryEvent.AddParameter("TimeToEventEnd", timeRemaining.ToString());
			
			if (eventState.Equals("Event Reward"))
			{
				telemetryEvent.AddParameter("RewardItem", theEvent.LatestReward);
				telemetryEvent.AddParameter("RewardQuantity", 1.ToString());
			}
			
			AddCommonTelemetryData(telemetryEvent);
			telemetryEvent.AddParameter("CompletionPercent", ((int) theEvent.PercentageComplete()).ToString());

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends an identity change of the given type. Null ids become empty strings. Profile
		/// fields are added only for the singletons that exist, and the league field is left out.
		/// </summary>
		public static void A18_PlayerIDChange(string typeID, string oldID, string newID)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("PlayerIDChange");
			
			telemetryEvent.AddParameter("IDType", typeID);
			
			string paramValue = (oldID == null) ? string.Empty : oldID;
			telemetryEvent.AddParameter("OldID", paramValue);
			
			paramValue = (newID == null) ? string.Empty : newID;
			telemetryEvent.AddParameter("NewID", paramValue);
			
			if (PlayerState.Instance != null)
			{
				paramValue = PlayerState.Instance.XP.ToString();
				telemetryEvent.AddParameter("XP", paramValue);
			}
			
			if (MonoSingleton<PlayerStats>.Instance != null)
			{
				paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
				telemetryEvent.AddParameter("PlaysTotal", paramValue);
				paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
				telemetryEvent.AddParameter("MissionsCompletedTotal", paramValue);
				paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
				telemetryEvent.AddParameter("RunDistanceTotal", paramValue);
				paramValue = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile) / 1000.0f).ToString();
				telemetryEvent.AddParameter("RunDurationTotal", paramValue);
			}

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Sends a sprite grant with a 1-based level; a sprite of neither type keeps level 0, sent
		/// as "1". Profile fields fall back to empty strings when their singletons are missing, but
		/// SpriteInventory is read without a check.
		/// </summary>
		public static void A19_SpriteGranted(SpriteInstance sprite, string benefitSource)
		{
			string spriteName = sprite.Parent.Name;
			string spriteType = string.Empty;
			int spriteLevel = 0;
			
			if (sprite.Parent.Type == SpriteDefines.SpriteType.Consumable)
			{
				ConsumableSpriteInstance consumable = (ConsumableSpriteInstance) sprite;
				spriteType = "Consumable";
				spriteLevel = consumable.Parent.Rank;
			}
			else if (sprite.Parent.Type == SpriteDefines.SpriteType.Durable)
			{
				DurableSpriteInstance durable = (DurableSpriteInstance) sprite;
				spriteType = "Durable";
				spriteLevel = (int) durable.GetLevel();
			}
			
			int numSprites = MonoSingleton<SpriteInventory>.Instance.GetNumSprites();
			int numSpritesSlotsUnlocked = MonoSingleton<SpriteInventory>.Instance.NumUnlockedSlots;
			string spriteInventoryState = numSprites.ToString() + "|" + numSpritesSlotsUnlocked;
			
			string XP = (PlayerState.Instance != null) ? PlayerState.Instance.XP.ToString() : string.Empty;
			string PlaysTotal = string.Empty;
			string MissionsCompletedTotal = string.Empty;
			string RunDistanceTotal = string.Empty;
			string RunDurationTotal = string.Empty;
			if (MonoSingleton<PlayerStats>.Instance)
			{
				PlaysTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
				MissionsCompletedTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
				RunDistanceTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
				RunDurationTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
			}
			string CurrentLeague = (MonoSingleton<ServerDispatchEvents>.Instance == null) ? string.Empty : MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank.ToString();
			string Location = GetSceneLocationForMetrics();
			
			TelemetryEvent telemetryEvent = new TelemetryEvent("SpriteGranted");
			
			telemetryEvent.AddParameter("SpriteType", spriteType);
			telemetryEvent.AddParameter("SpriteName", spriteName);
			telemetryEvent.AddParameter("SpriteLevel", (spriteLevel + 1).ToString());
			telemetryEvent.AddParameter("XP", XP);
			telemetryEvent.AddParameter("PlaysTotal", PlaysTotal);
			telemetryEvent.AddParameter("MissionsCompletedTotal", MissionsCompletedTotal);
			telemetryEvent.AddParameter("RunDistanceTotal", RunDistanceTotal);
			telemetryEvent.AddParameter("RunDurationTotal", RunDurationTotal);
			telemetryEvent.AddParameter("CurrentLeague", CurrentLeague);
			telemetryEvent.AddParameter("Location", Location);
			telemetryEvent.AddParameter("SpriteInventoryState", spriteInventoryState);
			telemetryEvent.AddParameter("Source", benefitSource);

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Sends an ad impression. The reward type is fixed text depending on the rewarded flag,
		/// and skipped is sent as "1" or "0". Location prefers the open dialog page, then the menu
		/// page, and falls back to "Unknown" instead of the empty string GetSceneLocationForMetrics
		/// returns.
		/// </summary>
		public static void A21_AdShown(string adProvider, bool rewarded, bool skipped)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("AdShown");
			
			string paramValue = adProvider;
			telemetryEvent.AddParameter("AdProvider", paramValue);
			
			paramValue = rewarded ? "Incenticised" : "None";
			telemetryEvent.AddParameter("RewardType", paramValue);
			
			paramValue = skipped ? "1" : "0";
			telemetryEvent.AddParameter("Skipped", paramValue);
			
			paramValue = "Unknown";
			
			if (DialogSystem.Instance.CurrentPage != null)
			{
				paramValue = DialogSystem.Instance.CurrentPage.name;
			}
			else if (MenuSystem.Instance.CurrentPage != null)
			{
				paramValue = MenuSystem.Instance.CurrentPage.name;
			}
			
			telemetryEvent.AddParameter("Location", paramValue);
			
			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Sends load timing once the initial load completes; it is called only from
		/// Event_InitialGameLoadComplete. The first value is BootFlow's recorded load time and the
		/// second is the time elapsed since that moment.
		/// </summary>
		private void A23_BootTime()
		{
				string value;
				TelemetryEvent telemetrEvent = new TelemetryEvent("BootTime");
				float initialLoadingTime = Time.realtimeSinceStartup - MonoSingleton<BootFlow>.Instance.TimeWhenLoaded;
				// Both times use the "0.##" format, which keeps up to two decimals and drops
				// trailing zeros; for example, 3.14159 becomes "3.14" and 2.0 becomes "2".
				value = string.Format("{0}|{1}", MonoSingleton<BootFlow>.Instance.TimeWhenLoaded.ToString("0.##"), initialLoadingTime.ToString("0.##"));
				telemetrEvent.AddParameter("LoadingTime", value);
				value = PlayerState.Instance.XP.ToString();
				telemetrEvent.AddParameter("XP", value);
				value = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
				telemetrEvent.AddParameter("PlaysTotal", value);
				value = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
				telemetrEvent.AddParameter("MissionsCompletedTotal", value);
				value = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
				telemetrEvent.AddParameter("RunDistanceTotal", value);
				value = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile)/1000.0f).ToString();
				telemetrEvent.AddParameter("RunDurationTotal", value);
				AlleLor.Analytics.SendTelemetryEvent(telemetrEvent);
		}
		
		/// <summary>
		/// Sends a revive during a run, with the run snapshot, the revive's type, source and cost,
		/// and the per-run counters read at the moment of the revive.
		/// </summary>
		public static void A24_RunRevive(string reviveType, string reviveSource, int cost)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("RunRevive");
			
			string paramValue;
			
			telemetryEvent.AddParameter("RunID", MonoSingleton<Telemetry>.Instance.m_currentRunGuid.ToString());
			paramValue = MonoSingleton<Team>.Instance.CurrentCharacterType.ToString();
			telemetryEvent.AddParameter("ActiveCharacter", paramValue);
			paramValue = PlayerState.Instance.GetCharacterState(MonoSingleton<Team>.Instance.CurrentCharacterType).UpgradableLevel.ToString();
			telemetryEvent.AddParameter("ActiveCharacterLevel", paramValue);
			paramValue = "0";
			// Slot index is the 1-based metric-order position of the currently active character,
			// or "0" if not found. The last matching slot wins.
			for (int i = 0; i < MonoSingleton<Telemetry>.Instance.m_chars.Length; i++)
			{
				if (MonoSingleton<Telemetry>.Instance.m_chars[i] == MonoSingleton<Team>.Instance.CurrentCharacterType)
				{
					paramValue = (i + 1).ToString();
				}
			}
			telemetryEvent.AddParameter("CharacterSlotIndex", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_sprites[0] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[0].Parent.Name,
				MonoSingleton<Telemetry>.Instance.m_sprites[1] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[1].Parent.Name,
				MonoSingleton<Telemetry>.Instance.m_sprites[2] == null ? string.Empty : MonoSingleton<Telemetry>.Instance.m_sprites[2].Parent.Name);
			telemetryEvent.AddParameter("Sprites", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[0],
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[1],
				MonoSingleton<Telemetry>.Instance.m_spritesLevels[2]);
			telemetryEvent.AddParameter("SpriteLevels", paramValue);
			paramValue = string.Format("{0}|{1}|{2}",
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[0],
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[1],
				MonoSingleton<Telemetry>.Instance.m_spritesTypes[2]);
			telemetryEvent.AddParameter("SpriteTypes", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.Stages_Run).ToString();
			telemetryEvent.AddParameter("StageIndex", paramValue);
			paramValue = MonoSingleton<StageScoreMultiplier>.Instance.GetCurrentCriteria.ToString();
			telemetryEvent.AddParameter("StageBonus", paramValue);
			telemetryEvent.AddParameter("ReviveType", reviveType);
			telemetryEvent.AddParameter("ReviveSource", reviveSource);
			paramValue = cost.ToString();
			telemetryEvent.AddParameter("ReviveCost", paramValue);
			// ReviveIndex is the run's revive counter as read now, so whether it includes this
			// revive depends on when the caller updates the stat.
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.UsedRevive_Run).ToString();
			telemetryEvent.AddParameter("ReviveIndex", paramValue);
			paramValue = MonoSingleton<Scoring>.Instance.GetTotalScore().ToString();
			telemetryEvent.AddParameter("RunScore", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run).ToString();
			telemetryEvent.AddParameter("GoldRingsCollected", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run).ToString();
			telemetryEvent.AddParameter("GoldRingsBanked", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RSRCollected_Run).ToString();
			telemetryEvent.AddParameter("RedStarRingsCollected", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.OrbsCollected_Run).ToString();
			telemetryEvent.AddParameter("OrbsCollected", paramValue);
			paramValue = string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedMagnet_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedShield_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.UsedEnerbeam_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CollectedScoreDoubler_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBundleSmallCollected_Run).ToString(),
				MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBundleBigCollected_Run).ToString());
			telemetryEvent.AddParameter("PowerupsTriggeredTimes", paramValue);
			paramValue = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run).ToString();
			telemetryEvent.AddParameter("RunDistance", paramValue);
			paramValue = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_Run) / 1000.0f).ToString();
			telemetryEvent.AddParameter("RunDuration", paramValue);
			paramValue = PlayerState.Instance.GlobalMultiplier.ToString();
			telemetryEvent.AddParameter("GlobalMultiplier", paramValue);
			paramValue = (MonoSingleton<Telemetry>.Instance.m_lastCollidedHazard == null) ? "Unknown" : MonoSingleton<Telemetry>.Instance.m_lastCollidedHazard;
			telemetryEvent.AddParameter("LastObstacle", paramValue);
			paramValue = TracksManager.Instance.GetDifficultyAtCharacterPoint().ToString();
			telemetryEvent.AddParameter("LastDifficulty", paramValue);
			TrackSegment segment = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentSegment;
			if (segment == null)
			{
				segment = MonoSingleton<Team>.Instance.CurrentCharacter.LastKnownSegment;
			}
			if (segment != null)
			{
				paramValue = segment.Section.name;
			}
			else
			{
				paramValue = "Unknown";
			}
			telemetryEvent.AddParameter("LastSectionID", paramValue);
			if (segment != null)
			{
				paramValue = segment.name;
			}
			else
			{
				paramValue = "Unknown";
			}
			telemetryEvent.AddParameter("LastSegmentID", paramValue);
			if (MonoSingleton<Team>.Instance.CurrentCharacter.CurrentLane != null)
			{
				paramValue = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentLane.ToString();
			}
			else
			{
				paramValue = "Unknown";
			}
			telemetryEvent.AddParameter("LastLane", paramValue);
			paramValue = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentBaseSpeed.ToString();
			telemetryEvent.AddParameter("LastCharacterSpeed", paramValue);
			
			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Sends which button closed a notification dialog, along with profile fields and the
		/// current screen location. Run duration here is the raw stat value, not divided by 1000.
		/// </summary>
		public static void A25_NotificationDialogShown(string id, string button)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("NotificationDialogShown");
			
			telemetryEvent.AddParameter("DialogID", id);
			telemetryEvent.AddParameter("ButtonClicked", button);
			
			string XP = PlayerState.Instance.XP.ToString();
			string PlaysTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			string MissionsCompletedTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			string RunDistanceTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			string RunDurationTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
			
			telemetryEvent.AddParameter("XP", XP);
			telemetryEvent.AddParameter("PlaysTotal", PlaysTotal);
			telemetryEvent.AddParameter("MissionsCompletedTotal", MissionsCompletedTotal);
			telemetryEvent.AddParameter("RunDistanceTotal", RunDistanceTotal);
			telemetryEvent.AddParameter("RunDurationTotal", RunDurationTotal);
			telemetryEvent.AddParameter("Location", GetSceneLocationForMetrics());

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends the rate-me dialog response together with the lifetime count of times the dialog
		/// was shown.
		/// </summary>
		public static void A26_RateMeDialogShown(string button)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("RateMeDialogShown");
			
			telemetryEvent.AddParameter("ButtonClicked", button);
			telemetryEvent.AddParameter("DialogShownTimes", MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RateUsDialogShown_TotalProfile).ToString());
			
			string XP = PlayerState.Instance.XP.ToString();
			string PlaysTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile).ToString();
			string MissionsCompletedTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile).ToString();
			string RunDistanceTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile).ToString();
			string RunDurationTotal = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_TotalProfile).ToString();
			
			telemetryEvent.AddParameter("XP", XP);
			telemetryEvent.AddParameter("PlaysTotal", PlaysTotal);
			telemetryEvent.AddParameter("MissionsCompletedTotal", MissionsCompletedTotal);
			telemetryEvent.AddParameter("RunDistanceTotal", RunDistanceTotal);
			telemetryEvent.AddParameter("RunDurationTotal", RunDurationTotal);
			telemetryEvent.AddParameter("Location", GetSceneLocationForMetrics());

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Sends a level-up. currentLevel is sent 1-based. The multiplier delta compares the
		/// player's current multiplier with the ladder's value for previousLevel. Reward lists
		/// include only the entries flagged for notification, and rewardedQuant and shouldNotify
		/// must be at least as long as rewardedIds.
		/// </summary>
		public static void A27_PlayerLevelUp(int previousLevel, int currentLevel, string[] rewardedIds, float[] rewardedQuant, bool[] shouldNotify)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("PlayerLevelUp");
			
			telemetryEvent.AddParameter("NewLevel", (currentLevel + 1).ToString());
			telemetryEvent.AddParameter("BestScore", PlayerState.Instance.BestScore.ToString());
			telemetryEvent.AddParameter("CharactersUnlocked",
										MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.
																					CharactersUnlocked_TotalProfile).
										ToString());
			telemetryEvent.AddParameter("GRBankedTotal",
			                            MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.
			                                                                        RingsBanked_TotalProfile).
			                            ToString());
			telemetryEvent.AddParameter("RSRCollectedTotal",
			                            MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.
			                                                                        RSRCollected_TotalProfile).
			                            ToString());
			telemetryEvent.AddParameter("NewGlobalMultiplier", PlayerState.Instance.GlobalMultiplier.ToString());
			// For example, a current multiplier of 5 and a previous-level multiplier of 4 send a
			// delta of "1".
			telemetryEvent.AddParameter("GlobalMultiplierDelta",
				(PlayerState.Instance.GlobalMultiplier - MonoSingleton<ProgressLadderManager>.Instance.GetGlobalMultiplierForLevel(previousLevel)).ToString());
			telemetryEvent.AddParameter("GRBalance", PlayerState.Instance.Rings.ToString());
			telemetryEvent.AddParameter("RSRBalance", PlayerState.Instance.RedStarRings.ToString());

			string idCSV = string.Empty;
			string quantCSV = string.Empty;

			// Each flagged reward appends its id and quantity with a trailing '|'. For example,
			// ids [a, b, c], flags [true, false, true] and quantities [5, 1, 2] give "a|c|" and
			// "5|2|" before trimming.
			for (int i = 0; i < rewardedIds.Length; i++)
			{
				if (shouldNotify[i])
				{
					idCSV = idCSV + rewardedIds[i] + "|";
					quantCSV = quantCSV + rewardedQuant[i] + "|";
				}
			}

			// Removes the single trailing separator from both lists. No reward flagged leaves both
			// as empty strings.
			if (idCSV.Length > 0)
			{
				idCSV = idCSV.Substring(0, idCSV.Length - 1);
				quantCSV = quantCSV.Substring(0, quantCSV.Length - 1);
			}

			telemetryEvent.AddParameter("LevelUpRewardItem", idCSV);
			telemetryEvent.AddParameter("LevelUpRewardQuantity", quantCSV);
			
			AddCommonTelemetryData(telemetryEvent);

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}
		
		/// <summary>
		/// Sends a targeted-offer action with the server cohort, the offer id and a "1"/"0" blank
		/// flag, followed by the shared profile fields and the balances.
		/// </summary>
		public static void A28_TargettedOfferAction(string actionType, string productId, bool isBlank)
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("TargettedOfferAction");
			
			telemetryEvent.AddParameter("CohortID", ServerDispatch.CohortID);
			telemetryEvent.AddParameter("OfferID", productId);
			telemetryEvent.AddParameter("IsBlankOffer", isBlank ? "1" : "0");
			telemetryEvent.AddParameter("ActionType", actionType);
			AddCommonTelemetryData(telemetryEvent);
			telemetryEvent.AddParameter("GRBalance", PlayerState.Instance.Rings.ToString());
			telemetryEvent.AddParameter("RSRBalance", PlayerState.Instance.RedStarRings.ToString());
			telemetryEvent.AddParameter("BestScore", PlayerState.Instance.BestScore.ToString());

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Sends only the screen location at the moment the merchandise button was pressed.
		/// </summary>
		public static void MerchandiseButtonPressed()
		{
			TelemetryEvent telemetryEvent = new TelemetryEvent("MerchandiseButtonPressed");
			
			telemetryEvent.AddParameter("Location", GetSceneLocationForMetrics());

			AlleLor.Analytics.SendTelemetryEvent(telemetryEvent);
		}

		/// <summary>
		/// Stores the run type that EndRun, RunStageEnd and SpriteUsed read. It should be set
		/// before those events fire for a run.
		/// </summary>
		public static void SetRunType(RunType type)
		{
			MonoSingleton<Telemetry>.Instance.m_currentRunType = type;
		}

		/// <summary>
		/// Stores the event read by run events when the run type is RunType.Event; its Title and
		/// EventId are read without a null check.
		/// </summary>
		public static void SetRunEvent(SonicDash.Events.Event runEvent)
		{
			MonoSingleton<Telemetry>.Instance.m_currentRunEvent = runEvent;
		}
		
		/// <summary>
		/// Replaces the hazard name reported as LastObstacle in EndRun and RunRevive. Only a null
		/// value turns into "Unknown" there.
		/// </summary>
		public static void SetLastCollidedHazard(string hazardName)
		{
			MonoSingleton<Telemetry>.Instance.m_lastCollidedHazard = hazardName;
		}

		/// <summary>
		/// Regenerated in Event_StartRunning and used as RunID by every run-level event until the
		/// next run starts.
		/// </summary>
		private Guid m_currentRunGuid;
		private RunType m_currentRunType;
		private SonicDash.Events.Event m_currentRunEvent;
		/// <summary>
		/// Starts as an empty string. Event_StartRunning does not reset it, so it keeps the last
		/// hazard set until SetLastCollidedHazard changes it.
		/// </summary>
		private string m_lastCollidedHazard = string.Empty;
		/// <summary>
		/// Set in Event_EnterTunnel and read by RunStageEnd as the character for the stage that
		/// just ended.
		/// </summary>
		private CharacterDefines.Type m_characterWhenEnteringTunnel;
		/// <summary>
		/// Run-start XP and balances, captured in Event_StartRunning.
		/// </summary>
		private int m_startOfRunXP;
		private int m_startOfRunGoldRings;
		private int m_startOfRunRSR;

		/// <summary>
		/// The run's characters in metric order (team slots 1, 0, 2, with slot 0 closed up when
		/// empty). None marks an empty position, and the run events blank those positions.
		/// </summary>
		private CharacterDefines.Type[] m_chars = new CharacterDefines.Type[3]
		{
			CharacterDefines.Type.None,
			CharacterDefines.Type.None,
			CharacterDefines.Type.None
		};
		
		/// <summary>
		/// The run's sprites in the same metric order, refilled at each run start. Null marks an
		/// empty position.
		/// </summary>
		private SpriteInstance[] m_sprites = new SpriteInstance[3]
		{
			null,
			null,
			null
		};
		
		/// <summary>
		/// 1-based level strings, cached at run start so run events report the levels the run began
		/// with.
		/// </summary>
		private string[] m_spritesLevels = new string[3]
		{
			string.Empty,
			string.Empty,
			string.Empty
		};
		
		/// <summary>
		/// "Durable", "Consumable", "Unknown" or empty for each cached sprite position.
		/// </summary>
		private string[] m_spritesTypes = new string[3]
		{
			string.Empty,
			string.Empty,
			string.Empty
		};
		
		/// <summary>
		/// Passed to the analytics library with the initial session parameters. It is empty until
		/// SetDeepLinkId is called.
		/// </summary>
		private string m_deepLinkId = string.Empty;
		
		/// <summary>
		/// Screen names, set in the inspector, for which touch metrics are turned on.
		/// UpdateTouchMetricsCurrentScreen matches them exactly against the current location.
		/// </summary>
		[SerializeField]
		private string[] m_acceptedUIScreensForTouchMetrics = new string[0];
		
		/// <summary>
		/// One-shot request: the next pause turns it into IsSameSession and clears it, so only that
		/// one pause-resume cycle is kept in the same session.
		/// </summary>
		public static bool RequestNotChangeSessionOnPause { get; set; }
		
		private float m_scorePreviousStage = 0;
		
		/// <summary>
		/// True between a pause that consumed the request and the end of the following resume.
		/// While set, the resume neither raises the session count nor sends session info.
		/// </summary>
		public static bool IsSameSession { get; private set; }
		
		/// <summary>
		/// Set once the boot FTUE step has been attempted, either at initial load or by a pause
		/// that happens first, so the other path does not attempt it again.
		/// </summary>
		private bool m_ftueBootMetricLoaded = false;

		/// <summary>
		/// Tells the analytics library which screen is current and whether touch metrics are on for
		/// it. The location is passed even when it is not accepted, and an empty location matches
		/// only an empty entry in the list.
		/// </summary>
		public static void UpdateTouchMetricsCurrentScreen()
		{
			string location = GetSceneLocationForMetrics();
			bool accepted = false;
			
			for (int i = 0; i < MonoSingleton<Telemetry>.Instance.m_acceptedUIScreensForTouchMetrics.Length; i++)
			{
				if (MonoSingleton<Telemetry>.Instance.m_acceptedUIScreensForTouchMetrics[i] == location)
				{
					accepted = true;
					break;
				}
			}
			
			AlleLor.Analytics.SetTouchMetricsScreenAndActivity(accepted, location);
		}

		/// <summary>
		/// Each registered name here has a matching Event_ method below; this class never calls
		/// those methods itself. They fill the run snapshot and session data that the events above
		/// read.
		/// </summary>
		private void Start()
		{
			HLEventDispatch.RegisterInterest("StartRunning", this);
			HLEventDispatch.RegisterInterest("EnterTunnel", this);
			HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this, HLEventDispatch.Priority.Lowest);
			HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this, HLEventDispatch.Priority.Lowest);
		}

		/// <summary>
		/// Resets the per-run snapshot: new GUID, start XP and balances, and zero previous-stage
		/// score for stage-score deltas. Characters are captured before sprites, and the sprite
		/// step also fills the level and type caches.
		/// </summary>
		private void Event_StartRunning()
		{
			m_currentRunGuid = System.Guid.NewGuid();
			m_startOfRunXP = PlayerState.Instance.XP;
			m_startOfRunGoldRings = PlayerState.Instance.Rings;
			m_startOfRunRSR = PlayerState.Instance.RedStarRings;
			m_scorePreviousStage = 0;
			
			SetStartingCharactersInMetricsOrder();
			SetStartingSpritesInMetricsOrder();
			
			// Sends the first-durable-run FTUE step when any captured sprite is durable; that
			// method's send-once check stops repeats.
			if ((m_sprites[0] != null && m_sprites[0].Type == SpriteDefines.SpriteType.Durable) ||
				(m_sprites[1] != null && m_sprites[1].Type == SpriteDefines.SpriteType.Durable) ||
				(m_sprites[2] != null && m_sprites[2].Type == SpriteDefines.SpriteType.Durable))
			{
				A1_LogDurableSpriteFirstRunFTUEEvent();
			}
		}
		
		/// <summary>
		/// Records the active character on tunnel entry, before any switch, so the stage-end event
		/// can credit the right character.
		/// </summary>
		private void Event_EnterTunnel()
		{
			m_characterWhenEnteringTunnel = MonoSingleton<Team>.Instance.CurrentCharacterType;
		}

		/// <summary>
		/// The session counter is raised before SessionInfo is sent, so the first session already
		/// reports an index that includes itself. Setting the flag last stops a later pause from
		/// sending the boot FTUE step again.
		/// </summary>
		private void Event_InitialGameLoadComplete()
		{
			A1_LogBootFTUEEvent();
			MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumSessions, 1);
			A23_BootTime();
			A6_SessionInfo();
			m_ftueBootMetricLoaded = true;
		}
		
		/// <summary>
		/// Sends the initial session parameters once player state has loaded. The loaded state
		/// passed in is not read; the method uses the singletons instead.
		/// </summary>
		private void Event_PlayerStateLoadComplete(PlayerState state)
		{
			AddInitialSessionCustomParams();
		}
		
		/// <summary>
		/// Captures team slots in the order 1, 0, 2. Slot 1 is taken as is, even when it is None.
		/// For example, slots (0: None, 1: X, 2: Y) give [X, Y, None].
		/// </summary>
		private void SetStartingCharactersInMetricsOrder()
		{
			m_chars[0] = MonoSingleton<Team>.Instance.GetCharacterType(1);
			// Slot 0 goes into the second position. If it is empty, slot 2 moves up into that
			// position, and the third entry is left None.
			m_chars[1] = MonoSingleton<Team>.Instance.GetCharacterType(0);
			if (m_chars[1] == CharacterDefines.Type.None)
			{
				m_chars[1] = MonoSingleton<Team>.Instance.GetCharacterType(2);
				m_chars[2] = CharacterDefines.Type.None;
			}
			else
			{
				m_chars[2] = MonoSingleton<Team>.Instance.GetCharacterType(2);
			}
		}
		
		/// <summary>
		/// Same 1, 0, 2 order as the characters, with empty sprite slots closed up. Positions past
		/// the sprites found are left null.
		/// </summary>
		private void SetStartingSpritesInMetricsOrder()
		{
			// Positions 1 and 2 are cleared first because each branch below assigns only some of
			// them. Without this, sprites from an earlier run could stay in unassigned positions.
			m_sprites[1] = null;
			m_sprites[2] = null;
			m_sprites[0] = MonoSingleton<SpriteInventory>.Instance.GetSpriteInSlot(1);
			if (m_sprites[0] == null)
			{
				m_sprites[0] = MonoSingleton<SpriteInventory>.Instance.GetSpriteInSlot(0);
				if (m_sprites[0] == null)
				{
					m_sprites[0] = MonoSingleton<SpriteInventory>.Instance.GetSpriteInSlot(2);
				}
				else
				{
					m_sprites[1] = MonoSingleton<SpriteInventory>.Instance.GetSpriteInSlot(2);
				}
			}
			else
			{
				m_sprites[1] = MonoSingleton<SpriteInventory>.Instance.GetSpriteInSlot(0);
				if (m_sprites[1] == null)
				{
					m_sprites[1] = MonoSingleton<SpriteInventory>.Instance.GetSpriteInSlot(2);
				}
				else
				{
					m_sprites[2] = MonoSingleton<SpriteInventory>.Instance.GetSpriteInSlot(2);
				}
			}
			
			// Refreshes the cached level and type strings from the positions just filled. It must
			// run after the sprite array is set.
			SetStartingSpritesLevelsAndTypesInMetricsOrder();
		}
		
		/// <summary>
		/// Rebuilds level and type strings for each position; null sprites leave both empty. Levels
		/// are 1-based, so an abstract level of 0 is cached as "1".
		/// </summary>
		private void SetStartingSpritesLevelsAndTypesInMetricsOrder()
		{
			for (int i = 0; i < m_sprites.Length; ++i)
			{
				m_spritesLevels[i] = string.Empty;
				m_spritesTypes[i] = string.Empty;
				
				if (m_sprites[i] != null)
				{
					m_spritesLevels[i] = (m_sprites[i].GetAbstractLevel() + 1).ToString();

					if (m_sprites[i].Type == SpriteDefines.SpriteType.Durable)
					{
						m_spritesTypes[i] = "Durable";
					}
					else if (m_sprites[i].Type == SpriteDefines.SpriteType.Consumable)
					{
						m_spritesTypes[i] = "Consumable";
					}
					else
					{
						// A sprite of any other type gets no level and the type "Unknown".
						m_spritesLevels[i] = string.Empty;
						m_spritesTypes[i] = "Unknown";
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the open dialog page's name, else the open menu page's name, else an empty
		/// string. Dialogs take precedence because they are checked first.
		/// </summary>
		private static string GetSceneLocationForMetrics()
		{
			if (DialogSystem.Instance.CurrentPage != null)
			{
				return DialogSystem.Instance.CurrentPage.name;
			}
		
			if (MenuSystem.Instance.CurrentPage != null)
			{
				return MenuSystem.Instance.CurrentPage.name;
			}
			
			return string.Empty;
		}
		
		/// <summary>
		/// Returns one value of the given stat per metric-order slot. None slots stay 0, so the
		/// array always has three entries.
		/// </summary>
		private long[] GetCharacterStatsInMetricsOrder(PlayerStats.Stat stat)
		{
			long[] stats = new long[3] { 0, 0, 0 };
			
			for (int i = 0; i < stats.Length; ++i)
			{
				if (m_chars[i] != CharacterDefines.Type.None)
				{
					stats[i] = MonoSingleton<PlayerStats>.Instance.GetStatForCharacter(stat, m_chars[i]);
				}
			}
			
			return stats;
		}
		
		/// <summary>
		/// On pause it attempts the boot FTUE step if that has not happened yet, turns a pending
		/// same-session request into IsSameSession, and sends the final session parameters. On
		/// resume it starts ReturnedFromPause.
		/// </summary>
		private void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				if (!m_ftueBootMetricLoaded)
				{
					m_ftueBootMetricLoaded = true;
					A1_LogBootFTUEEvent();
				}
				
				if (RequestNotChangeSessionOnPause)
				{
					IsSameSession = true;
					RequestNotChangeSessionOnPause = false;
				}
				
				// Final session parameters are sent on every pause, including one marked as the
				// same session.
				AddFinalSessionCustomParams();
			}
			else
			{
				StartCoroutine(ReturnedFromPause());
			}
		}
		
		/// <summary>
		/// Runs when the app resumes. A new session raises the counter immediately, waits one
		/// frame, then sends the initial parameters and SessionInfo. A same-session resume does
		/// none of this and clears the flag at the end.
		/// </summary>
		private IEnumerator ReturnedFromPause()
		{
			if (!IsSameSession)
			{
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumSessions, 1);
			}
			
			// Yielding null resumes the coroutine on the next frame. The counter raised before the
			// yield is already included in the SessionIndex sent after it.
			yield return null;
			
			if (!IsSameSession)
			{
				AddInitialSessionCustomParams();
				A6_SessionInfo();
			}
			
			// Cleared unconditionally, so a later pause without a new request counts as a new
			// session.
			IsSameSession = false;
		}
		
		/// <summary>
		/// Also sends the final session parameters on quit, matching what a pause sends.
		/// </summary>
		private void OnApplicationQuit()
		{
			AddFinalSessionCustomParams();
		}
		
		public void SetDeepLinkId(string id)
		{
			m_deepLinkId = id;
		}
		
		/// <summary>
		/// Sends the opening session parameters to the analytics library: player id, social ids
		/// (empty when null), remaining VIP seconds, session index and deep-link id.
		/// </summary>
		private void AddInitialSessionCustomParams()
		{
			string localPlayerId = ServerDispatch.SafeLocalPlayerID.ToString();
		
			string facebookId = SLPluginSocial.LocalUser(SLSocialNetworkType.Facebook).id;
			facebookId = (facebookId == null) ? string.Empty : facebookId;
			
			string gamecenterId = SLPluginSocial.LocalUser(SLSocialNetworkType.GameCenter).id;
			gamecenterId = (gamecenterId == null) ? string.Empty : gamecenterId;
			
			string vipRemainingSeconds;
			int vipSeconds = MonoSingleton<VipManager>.Instance.GetRemainingVIPTimeInSeconds();
			
			// Negative remaining VIP time is clamped to 0, so an expired VIP is sent as "0".
			if (vipSeconds < 0)
			{
				vipSeconds = 0;
			}
			
			vipRemainingSeconds = vipSeconds.ToString();

			string sessionIndex = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumSessions_TotalProfile).ToString();

			bool returningPlayer = false;
			returningPlayer = true;
			
			AlleLor.Analytics.InitialSLSessionInfo(returningPlayer, localPlayerId, facebookId, gamecenterId, vipRemainingSeconds, sessionIndex, m_deepLinkId);
		}

		/// <summary>
		/// Sends the closing session parameters: player and social ids, time open and time spent
		/// running (each stat divided by 1000), device type, inbox visits and player age.
		/// </summary>
		private void AddFinalSessionCustomParams()
		{
			string localPlayerId = ServerDispatch.SafeLocalPlayerID.ToString();
			
			string facebookId = SLPluginSocial.LocalUser(SLSocialNetworkType.Facebook).id;
			facebookId = (facebookId == null) ? string.Empty : facebookId;
			
			string gamecenterId = SLPluginSocial.LocalUser(SLSocialNetworkType.GameCenter).id;
			gamecenterId = (gamecenterId == null) ? string.Empty : gamecenterId;
			
			string timeOpen = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeGameOpen_Session)/1000).ToString();
			string timeInRun = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.TimeRun_Session)/1000).ToString();
			string deviceType = string.Empty;
			deviceType = SupportedDevices.getCurrentDeviceType().ToString();
			string totalInboxVisits = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.InboxVisit_Session).ToString();
			string playerAge = PlayerState.Instance.PlayersAge.ToString();
			
			AlleLor.Analytics.FinalSLSessionInfo(localPlayerId, facebookId, gamecenterId, timeOpen, timeInRun, deviceType, totalInboxVisits, playerAge);
		}
	}
}
