using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EPS;
using LitJson;
using log4net;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Front to the store's billing through Unity Purchasing: adds the gem packs once, starts a
/// purchase, hands every store answer to the purchase event handler, and confirms a purchase with
/// the store when told to.
/// </summary>
public class IAPManager : MonoSingletonAuto<IAPManager>, IStoreListener
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(IAPManager));

    public enum ErrorCodes
    {
        None,
        NotInitialised,
        InitFailed,
        UnknownProduct
    }

    public class IapItem
    {
        public string ProductId;
        public string LocalizedPriceString;
        public decimal LocalizedPrice;
        public string IsoCurrencyCode;
        public int Quantity;
    }

    /// <summary>
    /// For a paid purchase ReceiptData0 is the store's purchase data and ReceiptData1 its
    /// signature; the currency fields stay unset, as no conversion is made here.
    /// </summary>
    public class PurchaseEventData
    {
        public bool Success;
        public string ProductId;
        public Product Product;
        public PurchaseFailureReason Reason;
        public string Message;
        public string ReceiptData0;
        public string ReceiptData1;
        public float ConversionRate;
        public string ConversionFile;
        public bool CurrencyConverted;
        public int ConversionErrorCode;
    }

    /// <summary>
    /// Returns true when the store may close the purchase now, false to keep it pending.
    /// </summary>
    public delegate bool PurchaseEventDel(PurchaseEventData purchaseEventData);

    public readonly List<IapItem> IapItems = new List<IapItem>();

    private readonly List<Product> pendingProducts = new List<Product>();
    private IStoreController controller;
    private ErrorCodes initErrorCode = ErrorCodes.NotInitialised;
    private PurchaseEventDel purchaseEventDel;
    private Action<IapItem> onProductAdded;
    private Action onInitialised;
    private Action<List<IapItem>> onInitialisedItems;
    private Action onInitFailed;
    private Action<InitializationFailureReason> onInitFailedReason;

    public bool InitialProductAddCompleted { get; private set; }

    /// <summary>
    /// No parental or device restriction on purchases is known here.
    /// </summary>
    public bool CanPurchase
    {
        get { return true; }
    }

    public string StoreName
    {
        get { return Application.platform == RuntimePlatform.IPhonePlayer ? "AppleAppStore" : EPSBuildSettings.AmazonBuild ? "AmazonAppStore" : "GooglePlay"; }
    }

    public ErrorCodes GetInitErrorCode()
    {
        return initErrorCode;
    }

    public void Init(PurchaseEventDel purchaseEventDel, string[] productIds, Action<IapItem> onProductAdded, Action<string> onProductUnavailable,
        Action onInitialised, Action<List<IapItem>> onInitialisedItems, Action onInitFailed, Action<InitializationFailureReason> onInitFailedReason)
    {
        this.purchaseEventDel = purchaseEventDel;
        this.onProductAdded = onProductAdded;
        this.onInitialised = onInitialised;
        this.onInitialisedItems = onInitialisedItems;
        this.onInitFailed = onInitFailed;
        this.onInitFailedReason = onInitFailedReason;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var id in productIds)
        {
            builder.AddProduct(id, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
    {
        controller = storeController;
        initErrorCode = ErrorCodes.None;
        IapItems.Clear();
        foreach (var product in controller.products.all)
        {
            var item = new IapItem
            {
                ProductId = product.definition.id,
                LocalizedPriceString = product.metadata.localizedPriceString,
                LocalizedPrice = product.metadata.localizedPrice,
                IsoCurrencyCode = product.metadata.isoCurrencyCode
            };
            IapItems.Add(item);
            if (onProductAdded != null) onProductAdded(item);
        }
        InitialProductAddCompleted = true;
        logger.InfoFormat("IAP initialised with {0} products from {1}", IapItems.Count, StoreName);
        if (onInitialised != null) onInitialised();
        if (onInitialisedItems != null) onInitialisedItems(IapItems);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        initErrorCode = ErrorCodes.InitFailed;
        logger.ErrorFormat("IAP initialisation failed: {0}", error);
        if (onInitFailed != null) onInitFailed();
        if (onInitFailedReason != null) onInitFailedReason(error);
    }

    /// <summary>
    /// Sets the gem count of a product; prev, the count before an offer changed it, is not shown.
    /// </summary>
    public void SetVirtualData(string iapId, int gems, int prev)
    {
        var item = IapItems.Find(x => x.ProductId == iapId);
        if (item != null)
        {
            item.Quantity = gems;
        }
    }

    public ErrorCodes StartPurchase(string productId)
    {
        if (controller == null)
        {
            return initErrorCode;
        }
        if (controller.products.WithID(productId) == null)
        {
            return ErrorCodes.UnknownProduct;
        }
        logger.InfoFormat("Starting purchase of {0}", productId);
        controller.InitiatePurchase(productId);
        return ErrorCodes.None;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        var product = e.purchasedProduct;
        var data = new PurchaseEventData { Success = true, ProductId = product.definition.id, Product = product };
        JsonData receipt = JsonMapper.ToObject(product.receipt);
        string payload = (string)receipt["Payload"];
        if (payload.StartsWith("{"))
        {
            JsonData purchase = JsonMapper.ToObject(payload);
            data.ReceiptData0 = (string)purchase["json"];
            data.ReceiptData1 = (string)purchase["signature"];
        }
        else
        {
            data.ReceiptData0 = payload;
            data.ReceiptData1 = string.Empty;
        }

        if (purchaseEventDel(data))
        {
            return PurchaseProcessingResult.Complete;
        }
        pendingProducts.Add(product);
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        logger.WarnFormat("Purchase of {0} failed: {1}", product != null ? product.definition.id : string.Empty, reason);
        purchaseEventDel(new PurchaseEventData
        {
            Success = false,
            ProductId = product != null ? product.definition.id : null,
            Product = product,
            Reason = reason,
            Message = reason.ToString()
        });
    }

    /// <summary>
    /// A purchase kept pending is closed with the store here; one already closed needs nothing
    /// more from the store.
    /// </summary>
    public void ConfirmPurchase(Product product, bool success, bool confirmPending)
    {
        logger.InfoFormat("Purchase of {0} confirmed, validated: {1}", product.definition.id, success);
        if (confirmPending)
        {
            pendingProducts.Remove(product);
            controller.ConfirmPendingPurchase(product);
        }
    }

    /// <summary>
    /// After the given seconds, purchases still pending are handed to the purchase event handler
    /// again, so that one deferred behind another validation is validated in its turn.
    /// </summary>
    public void StartPurchaseCleanUp(int seconds)
    {
        StartCoroutine(PurchaseCleanUp(seconds));
    }

    private IEnumerator PurchaseCleanUp(int seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        foreach (var product in pendingProducts.ToList())
        {
            pendingProducts.Remove(product);
            if (ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }) == PurchaseProcessingResult.Complete)
            {
                controller.ConfirmPendingPurchase(product);
            }
        }
    }
}
