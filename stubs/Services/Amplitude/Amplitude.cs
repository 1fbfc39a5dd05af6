// Stand-in for the Amplitude analytics SDK (global class Amplitude): keeps and logs what it is sent; nothing leaves the machine.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Amplitude
{
    public class Revenue
    {
        public string ProductId;
        public int Quantity;
        public double Price;
        public string Receipt;
        public string ReceiptSignature;
        public string RevenueType;
        public IDictionary<string, object> EventProperties;
    }

    private static Amplitude instance;
    public static Amplitude Instance { get { return instance ?? (instance = new Amplitude()); } }

    public string ApiKey { get; private set; }
    public string UserId { get; private set; }
    public bool InSession { get; private set; }
    /// <summary>
    /// A new id is made on each run, where the real SDK keeps the device id across launches.
    /// </summary>
    private readonly string deviceId = Guid.NewGuid().ToString();
    public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();
    public readonly List<KeyValuePair<string, Dictionary<string, object>>> Events = new List<KeyValuePair<string, Dictionary<string, object>>>();
    public readonly List<Revenue> Revenues = new List<Revenue>();

    public void init(string apiKey)
    {
        ApiKey = apiKey;
        Debug.Log("Amplitude: init " + apiKey);
        startSession();
    }

    public string getDeviceId() { return deviceId; }

    public void setUserId(string userId)
    {
        UserId = userId;
        Debug.Log("Amplitude: user id " + userId);
    }

    public void setUserProperties(IDictionary<string, object> properties)
    {
        foreach (var p in properties) UserProperties[p.Key] = p.Value;
    }

    public void startSession() { InSession = true; Debug.Log("Amplitude: session started"); }

    public void endSession() { InSession = false; Debug.Log("Amplitude: session ended"); }

    public void logEvent(string eventType, IDictionary<string, object> eventProperties)
    {
        Events.Add(new KeyValuePair<string, Dictionary<string, object>>(eventType, new Dictionary<string, object>(eventProperties)));
        Debug.Log("Amplitude: event " + eventType + " (" + eventProperties.Count + " properties)");
    }

    public void logRevenue(string productId, int quantity, double price, string receipt, string receiptSignature, string revenueType, IDictionary<string, object> eventProperties)
    {
        Revenues.Add(new Revenue { ProductId = productId, Quantity = quantity, Price = price, Receipt = receipt, ReceiptSignature = receiptSignature,
            RevenueType = revenueType, EventProperties = new Dictionary<string, object>(eventProperties) });
        Debug.Log("Amplitude: revenue " + productId + " x" + quantity + " at " + price);
    }
}
