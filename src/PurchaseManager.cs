/*
 * Runs an in-app purchase from request through server receipt validation and reports the outcome
 * through caller-supplied callbacks. RequestPurchase records the purchase details and handlers,
 * checks the store, its initialisation, any pending validation and the profile connection, then
 * pre-validates with ProfileManager before starting the store purchase. PurchaseEventHandler takes
 * the store result: on success it starts server validation, sends analytics and tracking events
 * and reports Completed, and on failure it reports Cancelled or Failed. ValidatePurchaseHandler
 * decides whether IAPManager confirms the product and fires the validation callback.
 * _validatingProduct is the shared state marking a validation as pending.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;
using Assets.Scripts.Simulator;
using LitJson;

public sealed class PurchaseManager : MonoSingletonAuto<PurchaseManager>
{
    /// <summary>
    /// Outcome codes passed to the post-purchase handler; RequestPurchase, PurchaseEventHandler and
    /// the pre-validate callback each choose one of them.
    /// </summary>
    public enum PurchaseErrorCodes
    {
        Populate,
        Cache,
        Restricted,
        Network,
        Validating,
        Completed,
        Cancelled, // User actions.
        PreFailed,
        Failed, // Validation SDK or google error.
        Invalid,
        InvalidCanRetry,
        None
    }

    //PurchaseEvent data
    private string purchaseStoreName;
    /// <summary>
    /// Raw purchase details; the public getters of the string fields lower-case them, while the
    /// offer id and the numeric values are returned unchanged.
    /// </summary>
    private string purchaseIapId;
    private int purchaseGoldQuantity;
    private float purchaseTotalPricePaid;
    private string purchaseCurrencyCode;
    private string purchaseUid;
    private string purchaseOfferFID;
    public bool PurchaseWasValidated { get; set; }

    /// <summary>
    /// Returns the value through FixLower, so "GooglePlay" reads as "googleplay" and null reads as
    /// an empty string.
    /// </summary>
    public string PurchaseStoreName
    {
        get { return FixLower(purchaseStoreName); }

        private set { purchaseStoreName = value; }
    }

    public string PurchaseIapId
    {
        get { return FixLower(purchaseIapId); }

        private set { purchaseIapId = value; }
    }

    public int PurchaseGoldQuantity
    {
        get { return purchaseGoldQuantity; }

        private set { purchaseGoldQuantity = value; }
    }

    public float PurchaseTotalPricePaid
    {
        get { return purchaseTotalPricePaid; }

        private set { purchaseTotalPricePaid = value; }
    }

    public string PurchaseCurrencyCode
    {
        get { return FixLower(purchaseCurrencyCode); }

        private set { purchaseCurrencyCode = value; }
    }

    public string PurchaseUid
    {
        get { return FixLower(purchaseUid); }

        private set { purchaseUid = value; }
    }

    public string PurchaseOfferFID
    {
        get { return purchaseOfferFID; }

        private set { purchaseOfferFID = value; }
    }

    /// <summary>
    /// Clears only the recorded purchase details; the handlers, the pending validation and
    /// PurchaseWasValidated are left as they are.
    /// </summary>
    public void PrepareToPurchase()
    {
        purchaseStoreName = string.Empty;
        purchaseIapId = string.Empty;
        purchaseGoldQuantity = 0;
        purchaseTotalPricePaid = 0f;
        purchaseCurrencyCode = string.Empty;
        purchaseUid = string.Empty;
        purchaseOfferFID = string.Empty;
    }

    /// <summary>
    /// Receives one outcome code and a text, which is empty for most codes, holds the store result
    /// name for PreFailed and holds "Reason!Message" for store failures.
    /// </summary>
    public delegate void PostPurchaseHandlerDel(PurchaseErrorCodes errorCode, string errorText);

    private PostPurchaseHandlerDel _postPurchaseHandler;
    private Action<bool, bool> _postPurchaseValidationHandler;

    /// <summary>
    /// Non-null from ValidatePurchase until ValidatePurchaseHandler runs or PurchaseEventHandler
    /// catches an exception; IsValidating reads it.
    /// </summary>
    private Product _validatingProduct;

    /// <summary>
    /// The details and both handlers are stored before any check, so even a rejected request
    /// replaces the previous purchase data and callbacks. The checks run in a fixed order and the
    /// first failing one reports its code and returns: Restricted, then Cache, then Validating,
    /// then Network.
    /// </summary>
    public void RequestPurchase(string offerFID, IAPManager.IapItem item, PostPurchaseHandlerDel postPurchaseHandler, Action<bool, bool> postPurchaseValidationHandler)
    {
        PurchaseStoreName = IAPManager.Instance.StoreName;
        PurchaseIapId = item.ProductId;
        PurchaseGoldQuantity = item.Quantity;
        PurchaseTotalPricePaid = (float)item.LocalizedPrice;
        PurchaseCurrencyCode = item.IsoCurrencyCode;
        PurchaseOfferFID = offerFID;
        _postPurchaseHandler = postPurchaseHandler;
        _postPurchaseValidationHandler = postPurchaseValidationHandler;

        var iapErrorCode = IAPManager.Instance.GetInitErrorCode();

        if (!IAPManager.Instance.CanPurchase)
        {
            PostPurchaseHandler(PurchaseErrorCodes.Restricted, string.Empty);
            return;
        }

        if (iapErrorCode != IAPManager.ErrorCodes.None)
        {
            PostPurchaseHandler(PurchaseErrorCodes.Cache, string.Empty);
            return;
        }

        if (IsValidating)
        {
            PostPurchaseHandler(PurchaseErrorCodes.Validating, string.Empty);
            return;
        }

        if (!isProfileAccessible)
        {
            PostPurchaseHandler(PurchaseErrorCodes.Network, string.Empty);
            return;
        }

        // The pre-validate request carries an empty JSON object as its payload.
        var payload = "{}";
        ProfileManager.Instance.RequestPurchasePreValidate(
            PurchaseIapId, offerFID, payload, 
            (bool error) =>
                {
                    if (!error)
                    {
                        // A successful start reports nothing here; the outcome is delivered later,
                        // so only a start error reaches the handler at this point.
                        var result = IAPManager.Instance.StartPurchase(PurchaseIapId);
                        if (result != IAPManager.ErrorCodes.None)
                        {
                            var errorCode = PurchaseErrorCodes.PreFailed;
                            var errorText = result.ToString();
                            PostPurchaseHandler(errorCode, errorText);
                        }

                        // wait for IAP to process
                        return;
                    }
                });
    }

    /// <summary>
    /// One-shot: the handler is cleared after its first call, so later outcomes are dropped until
    /// RequestPurchase supplies a new handler.
    /// </summary>
    private void PostPurchaseHandler(PurchaseErrorCodes errorCode, string errorText)
    {
        if (_postPurchaseHandler != null)
        {
            _postPurchaseHandler(errorCode, errorText);
            _postPurchaseHandler = null;
        }
    }

    /// <summary>
    /// For each offer id, pushes the offer's current and previous gem counts to IAPManager under
    /// the offer's IAP id; the return value is 0 in every case.
    /// </summary>
    public int UpdateIapQuantities(string[] offerIDs)
    {
        foreach (var offerId in offerIDs)
        {
            var offerData = OfferManager.Instance.GetOffer(offerId);
            string iapId = offerData.iapID;
            int gems = offerData.gems;
            int gemsPrev = offerData.gemsPrevious;
            IAPManager.Instance.SetVirtualData(iapId, gems, gemsPrev);
        }
        return 0;
    }

    /// <summary>
    /// Falls back to true when no meta constants are loaded.
    /// </summary>
    private static bool CloseNow
    {
        get
        {
            return MetaConstsManager.metaConsts != null ? MetaConstsManager.metaConsts.purchaseCloseNow : true;
        }
    }

    public bool IsValidating
    {
        get { return _validatingProduct != null; }
    }

    /// <summary>
    /// The return value starts as CloseNow; a deferred success forces false and a store failure
    /// forces true. If an exception is thrown the pending validation is cleared and the value set
    /// so far is returned.
    /// </summary>
    public bool PurchaseEventHandler(IAPManager.PurchaseEventData purchaseEventData)
    {
        var unblock = CloseNow;
        try
        {
            var productId = purchaseEventData.ProductId ?? string.Empty;

            var txid = string.Empty;
            if (purchaseEventData.Product != null)
            {
                txid = purchaseEventData.Product.transactionID ?? string.Empty;
            }

            if (purchaseEventData.Success)
            {
                if (!IsValidating)
                {
                    // Validation runs first so _validatingProduct is set before the callbacks
                    // below, making IsValidating true for any purchase event that arrives
                    // meanwhile.
                    ValidatePurchase(purchaseEventData, txid);

                    var errorCode = PurchaseErrorCodes.Completed;
                    var errorText = string.Empty;

                    Analytics.Instance.Send(AnalyticsEvents.Standard.IapConfirmed(
                                                    PurchaseUid, productId, string.Empty, PurchaseCurrencyCode,
                                                    PurchaseTotalPricePaid, PurchaseOfferFID, txid, PurchaseGoldQuantity,
                                                    purchaseEventData.ReceiptData0, purchaseEventData.ReceiptData1,
                                                    purchaseEventData.ConversionRate, purchaseEventData.ConversionFile, purchaseEventData.CurrencyConverted, purchaseEventData.ConversionErrorCode
                                    ), null);

                    var ev = UserAcquisitionEvent.GetGemPack(purchaseEventData.ProductId);

                    if(ev != null)
                    {
                        ev.setRevenue(PurchaseTotalPricePaid, PurchaseCurrencyCode);
                        ev.setTransactionId(txid);
                        UserAcquisition.Instance.trackEvent(ev);
                    }

                    PostPurchaseHandler(errorCode, errorText);
                }
                else
                {
                    //Validation in progress, deffer
                    unblock = false;
                    Debug.LogWarning("Purchase Defer : " + productId + ":" + txid);
                }
            }
            else
            {
                // Only UserCancelled maps to Cancelled; every other failure reason maps to Failed.
                var errorCode = purchaseEventData.Reason == PurchaseFailureReason.UserCancelled ? PurchaseErrorCodes.Cancelled : PurchaseErrorCodes.Failed;
                var errorText = purchaseEventData.Reason + "!" + purchaseEventData.Message;
                PostPurchaseHandler(errorCode, errorText);
                unblock = true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            _validatingProduct = null;
        }

        return unblock;
    }

    /// <summary>
    /// Posts both receipt fields, the offer id and a JSON payload of uid, total price paid,
    /// currency and transaction id; the answer arrives in ValidatePurchaseHandler.
    /// </summary>
    private void ValidatePurchase(IAPManager.PurchaseEventData purchaseEventData, string txid)
    {
        var product = purchaseEventData.Product;

        _validatingProduct = product;

        var jsonDict = new Dictionary<string, object>
            {
                { "uid", PurchaseUid },
                { "tprip", PurchaseTotalPricePaid },
                { "curr", PurchaseCurrencyCode },
                { "txid", txid }
            };
        var payload = JsonMapper.ToJson(jsonDict);
        ProfileManager.Instance.RequestPurchaseValidateGoogle2(purchaseEventData.ReceiptData0, purchaseEventData.ReceiptData1, purchaseOfferFID, payload, ValidatePurchaseHandler);
    }

    /// <summary>
    /// A server error skips confirmation and marks failure. A graceful fail marks failure but still
    /// confirms the product as unsuccessful, unless its error text contains the receipt code below.
    /// With neither, the product is confirmed as successful. The pending product is then cleared
    /// and the validation handler is called once with both flags.
    /// </summary>
    private void ValidatePurchaseHandler(bool serverError)
    {
        var fullfilPuchase = true;
        var gracefulFail = ServerDataManager.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail;
        var purchaseSuccess = true;
        if (serverError || gracefulFail)
        {
            purchaseSuccess = false;
            var errorText = ServerDataManager.Instance.GetErrorString();
            if (serverError)
            {
                fullfilPuchase = false;
            }
            else if (!String.IsNullOrEmpty(errorText) && errorText.Contains("21005"))
            {
                // receipt data not well‐formed
                fullfilPuchase = false;
            }
        }

        if(fullfilPuchase)
        {
            // The third argument is the inverse of CloseNow.
            IAPManager.Instance.ConfirmPurchase(_validatingProduct, purchaseSuccess, !CloseNow);
        }

        _validatingProduct = null;
        PurchaseWasValidated = purchaseSuccess;

        if (_postPurchaseValidationHandler != null)
        {
            _postPurchaseValidationHandler(serverError, gracefulFail);
            _postPurchaseValidationHandler = null;
        }
    }

    private static string FixLower(string str)
    {
        return string.IsNullOrEmpty(str) ? string.Empty : str.ToLower();
    }

    /// <summary>
    /// True only when both the ProfileManager and ServerDataManager singletons are valid and
    /// ProfileManager reports that a request can be sent.
    /// </summary>
    private static bool isProfileAccessible
    {
        get
        {
            var returnValue = false;
            if (MonoSingletonAuto<ProfileManager>.ValidInstance() && MonoSingletonAuto<ServerDataManager>.ValidInstance())
            {
                returnValue = ProfileManager.Instance.SafeToRequest();
            }
            return returnValue;
        }
    }
}
