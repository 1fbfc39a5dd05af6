/*
 * Builds funnel-step events on one shared Funnel instance, tagging it with the step's integer
 * index and a zero-padded step name.
 */
using System;
using UnityEngine;

public partial class AnalyticsEvents {

	public class Funnel : Basic {
		protected Funnel(String name, long sampleRate) : base(name, sampleRate) {
		}

		private static readonly Funnel _FunnelTrigger = new Funnel("tutorial_progress", 100);

		public static Funnel FunnelTrigger(FunnelEvents eventType) {
			_FunnelTrigger.EventParameters["event_index"] = (int) eventType;
			// An enum member with value 12 formats as 00012 followed by an underscore and its
			// name.
			_FunnelTrigger.EventParameters["step_name"] = String.Format("{0:00000}_{1}", ((int) eventType), Enum.GetName(typeof (FunnelEvents), eventType));
			Debug.Log("Triggering funnel event: " + _FunnelTrigger.EventParameters["step_name"]);
			return _FunnelTrigger;
		}
	}
}
