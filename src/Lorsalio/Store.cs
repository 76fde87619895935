using System.Collections.Generic;
using Billing;

namespace Lorsalio {
	/// <summary>
	/// The game's side of the platform's billing service. A payment ends in "ProvideContent"
	/// (appStoreId, quantity, source, identifier, transactionId, receipt, price, currency,
	/// timeStamp, signature) or in "PaymentFailed" (appStoreId, PaymentErrorCode).
	/// </summary>
	public static class Store {
		static readonly Dictionary<string, ProductDetails> s_products = new Dictionary<string, ProductDetails>();

		/// <summary>
		/// Asks the billing service about a product the first time; Done once it is listed,
		/// ErrorNA while it isn't.
		/// </summary>
		public static ProductStateCode GetProductState(string appStoreId) {
			return GetDetails(appStoreId) != null ? ProductStateCode.Done : ProductStateCode.ErrorNA;
		}

		/// <summary>The service's answer reaches the game on a later frame, as the platform's message would.</summary>
		public static void RequestPayment(string appStoreId, int quantity, string identifier) {
			PurchaseResult result = BillingService.Purchase(appStoreId, quantity);
			new UnityEngine.GameObject("Payment answer").AddComponent<PaymentAnswer>().m_answer = () => {
				if (result.Response == BillingResponse.Ok) {
					HLEventDispatch.GenerateEvent(StoreEvents.ProvideContent, appStoreId, quantity, ProvideContentSource.Purchase, identifier,
						result.TransactionId, result.Receipt, result.Price, result.Currency, result.Timestamp, result.Signature);
				}
				else {
					HLEventDispatch.GenerateEvent(StoreEvents.PaymentFailed, appStoreId, ToErrorCode(result.Response));
				}
			};
		}

		class PaymentAnswer : UnityEngine.MonoBehaviour {
			public System.Action m_answer;

			void Update() {
				Destroy(gameObject);
				m_answer();
			}
		}

		/// <summary>The price as the store shows it, with its currency sign; empty if unlisted.</summary>
		public static string GetProductCost(string appStoreId) {
			ProductDetails details = GetDetails(appStoreId);
			return details != null ? details.Price : string.Empty;
		}

		/// <summary>The price as a plain number; empty if unlisted.</summary>
		public static string GetProductCostClean(string appStoreId) {
			ProductDetails details = GetDetails(appStoreId);
			return details != null ? details.CleanPrice : string.Empty;
		}

		public static string GetProductCurrencyCode(string appStoreId) {
			ProductDetails details = GetDetails(appStoreId);
			return details != null ? details.CurrencyCode : string.Empty;
		}

		static ProductDetails GetDetails(string appStoreId) {
			ProductDetails details;
			if (!s_products.TryGetValue(appStoreId, out details) || details == null) {
				details = BillingService.QueryProduct(appStoreId);
				s_products[appStoreId] = details;
			}
			return details;
		}

		static PaymentErrorCode ToErrorCode(BillingResponse response) {
			switch (response) {
				case BillingResponse.UserCancelled: return PaymentErrorCode.PaymentCancelled;
				case BillingResponse.BillingUnavailable: return PaymentErrorCode.PaymentNotAllowed;
				case BillingResponse.ItemUnavailable: return PaymentErrorCode.PaymentInvalid;
				default: return PaymentErrorCode.Unknown;
			}
		}
	}

} // namespace Lorsalio
