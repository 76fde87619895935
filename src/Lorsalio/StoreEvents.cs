/*
 * Defines the store event names as string constants, each equal to its own identifier, so code
 * that sends or matches these names shares one definition.
 */
using UnityEngine;

namespace Lorsalio {
//============================================================================
public class StoreEvents {
	public const string ProvideContent												= "ProvideContent";
	public const string PaymentFailed												= "PaymentFailed";
	public const string ProductStateChanged											= "ProductStateChanged";
	public const string PurchaseStarted												= "PurchaseStarted";
	public const string RestorePurchasesComplete									= "RestorePurchasesComplete";
    public const string RestorePurchasesFailed                                      = "RestorePurchasesFailed";
	
}

} // namespace Lorsalio
