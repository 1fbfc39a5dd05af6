// Stand-in for the Adjust attribution SDK (com.adjust.sdk.AdjustEvent): an event token with its revenue, transaction id and parameters.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public readonly string eventToken;
        public double revenue;
        public string currency;
        public string transactionId;
        public readonly Dictionary<string, string> callbackParameters = new Dictionary<string, string>();
        public readonly Dictionary<string, string> partnerParameters = new Dictionary<string, string>();

        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            revenue = amount;
            this.currency = currency;
        }

        public void setTransactionId(string transactionId) { this.transactionId = transactionId; }
        public void addCallbackParameter(string key, string value) { callbackParameters[key] = value; }
        public void addPartnerParameter(string key, string value) { partnerParameters[key] = value; }
    }
}
