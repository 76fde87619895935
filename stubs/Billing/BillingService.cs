// Stand-in for the platform's billing service (the app store's in-app purchase API), which
// can't be had off a device. It knows no products and answers every payment unpaid, unless a
// test's own call to PayNextRequest lets the next request through.
using System;

namespace Billing
{
    public enum BillingResponse
    {
        Ok,
        UserCancelled,
        BillingUnavailable,
        ItemUnavailable,
        Error
    }

    /// <summary>What the service answers for one payment request.</summary>
    public class PurchaseResult
    {
        public BillingResponse Response;
        public string ProductId;
        public int Quantity;
        public string TransactionId;
        public string Receipt;
        public string Signature;
        public string Price;
        public string Currency;
        public long Timestamp;
    }

    /// <summary>A product as the store lists it.</summary>
    public class ProductDetails
    {
        public string ProductId;
        public string Price;
        public string CleanPrice;
        public string CurrencyCode;
    }

    public static class BillingService
    {
        static int s_paymentsAllowed;
        static int s_transactionCount;

        /// <summary>For tests only: the next payment request is paid.</summary>
        public static void PayNextRequest()
        {
            s_paymentsAllowed++;
        }

        /// <summary>No product is listed here: null for every id.</summary>
        public static ProductDetails QueryProduct(string productId)
        {
            return null;
        }

        public static PurchaseResult Purchase(string productId, int quantity)
        {
            PurchaseResult result = new PurchaseResult { ProductId = productId, Quantity = quantity };
            if (s_paymentsAllowed == 0)
            {
                result.Response = BillingResponse.BillingUnavailable;
                return result;
            }
            s_paymentsAllowed--;
            s_transactionCount++;
            result.Response = BillingResponse.Ok;
            result.TransactionId = "standin-" + s_transactionCount;
            result.Receipt = "standin-receipt-" + s_transactionCount;
            result.Signature = string.Empty;
            result.Price = string.Empty;
            result.Currency = string.Empty;
            result.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return result;
        }
    }
}
