using System;
using LitJson;

/// <summary>
/// Real-money gem purchases as the server checks them: the offer before the store takes payment, the
/// store's receipt after it.
/// </summary>
public partial class ProfileManager
{
	public void RequestPurchasePreValidate(string iapID, string offerFID, string payload, Action<bool> callback)
	{
		JsonData args = Args("IapID", iapID);
		args["OfferFID"] = offerFID;
		args["Payload"] = payload;
		Send("PurchasePreValidate", args, null, callback);
	}

	/// <summary>
	/// The server credits the offer's gems once per paid order; they come back in VeryRawRewards.
	/// </summary>
	public void RequestPurchaseValidateGoogle2(string receiptData, string signature, string offerFID, string payload, Action<bool> callback)
	{
		JsonData args = Args("ReceiptData", receiptData);
		args["Signature"] = signature;
		args["OfferFID"] = offerFID;
		args["Payload"] = payload;
		SendForRewards("PurchaseValidateGoogle2", args, callback);
	}
}
