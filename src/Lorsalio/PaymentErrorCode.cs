namespace Lorsalio {
	/// <summary>
	/// Why the platform's billing refused a payment; raised with "PaymentFailed".
	/// </summary>
	public enum PaymentErrorCode : int {
		ClientInvalid,
		PaymentCancelled,
		PaymentInvalid,
		PaymentNotAllowed,
		InvalidReceipt,
		UnverifiedReceipt,
		HaveReachedSpendingLimit,
		Unknown
	}

} // namespace Lorsalio
