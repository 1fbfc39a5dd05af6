// Stand-in for the Adjust attribution SDK (com.adjust.sdk.AdjustAttribution): the attribution fields, read from JSON or a dictionary.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustAttribution
    {
        public string adid { get; set; }
        public string network { get; set; }
        public string adgroup { get; set; }
        public string campaign { get; set; }
        public string creative { get; set; }
        public string clickLabel { get; set; }
        public string trackerName { get; set; }
        public string trackerToken { get; set; }

        public AdjustAttribution() {}

        public AdjustAttribution(string jsonString)
            : this(LitJson.JsonMapper.ToObject<Dictionary<string, string>>(jsonString)) {}

        public AdjustAttribution(Dictionary<string, string> data)
        {
            if (data == null) return;
            adid = Get(data, "adid");
            network = Get(data, "network");
            adgroup = Get(data, "adgroup");
            campaign = Get(data, "campaign");
            creative = Get(data, "creative");
            clickLabel = Get(data, "clickLabel");
            trackerName = Get(data, "trackerName");
            trackerToken = Get(data, "trackerToken");
        }

        private static string Get(Dictionary<string, string> data, string key)
        {
            string value;
            return data.TryGetValue(key, out value) ? value : null;
        }
    }
}
