/*
 * Base holds an event's name, sample rate and two string-keyed dictionaries, one for user
 * properties and one for event parameters, which subclasses and their factory methods fill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class AnalyticsEvents {

    public class Base {
        protected Base(string name, long sampleRate) {
            Name = name;
            SampleRate = sampleRate;
            UserProperties = new Dictionary<string, object>();
            EventParameters = new Dictionary<string, object>();
        }

        public String Name { get; private set; }
        public long SampleRate { get; private set; }
        public Dictionary<string, object> UserProperties { get; private set; }
        public Dictionary<string, object> EventParameters { get; private set; }

        /// <summary>
        /// Only sampleRate is read. A missing key or null value keeps the current rate; a present
        /// value must be a boxed long, since the unboxing cast throws InvalidCastException for an
        /// int or double.
        /// </summary>
        public virtual void FromJson(Dictionary<string, object> json) {
            object output;

            json.TryGetValue("sampleRate", out output);
            if (output != null) {
                this.SampleRate = (long) output;
            }
        }

        public virtual void GatherUserProperties() {
            this.UserProperties["analytics_type"] = MonoSingletonAuto<Analytics>.Instance.Type;
            // group is an empty string until metaConsts is loaded.
            this.UserProperties["group"] = MetaConstsManager.metaConsts != null ? MetaConstsManager.metaConsts.group.ToString() : String.Empty;

            this.EventParameters["session_time"] = MonoSingletonAuto<Analytics>.Instance.SessionTime;
        }
    }
}
