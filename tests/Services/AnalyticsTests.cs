/*
 * Checks the analytics layer against the Amplitude instance, whose recorded events and revenues
 * are cleared for each test. After Harness.LogIn, Analytics sends events with the player's user
 * properties and filters them by sample rate. An IAP event becomes a revenue record instead of an
 * event, and an onboarding pulse fires while the player is idle. Sample rates are changed through
 * FromJson on the static event definitions, and the onboarding rate is restored afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Services
{
    [Collection("Engine")]
    public class AnalyticsTests : IDisposable
    {
        readonly Server server = Server.Start(0);
        /// <summary>
        /// Amplitude.Instance is shared, so the constructor clears its lists to start each test
        /// from nothing.
        /// </summary>
        readonly Amplitude amplitude = Amplitude.Instance;

        public AnalyticsTests()
        {
            amplitude.Events.Clear();
            amplitude.Revenues.Clear();
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void EventsGoToAmplitudeWithThePlayersPropertiesByTheirSampleRate()
        {
            ProfileManager profile = Harness.LogIn(server);
            Analytics analytics = MonoSingletonAuto<Analytics>.Instance;
            analytics.Init();

            // Properties passed to Send travel with the event, and the player's analytics ID, gold
            // and store are set as user properties.
            analytics.Send(AnalyticsEvents.Standard.SignUp(new[] { "boot" }), new Dictionary<string, object> { { "extra", 7 } });
            var sent = amplitude.Events.Single();
            Assert.Equal("sign_up", sent.Key);
            Assert.Equal(7, sent.Value["extra"]);
            Assert.Equal(profile.GetAnalID(), amplitude.UserProperties["user_id"]);
            Assert.Equal(profile.Gold(), amplitude.UserProperties["current_coin"]);
            Assert.Equal("GooglePlay", amplitude.UserProperties["store"]);

            // A sample rate at or below the player's roll drops the event.
            AnalyticsEvents.Metagame._CardUpgraded.FromJson(new Dictionary<string, object> { { "sampleRate", 0L } });
            analytics.Send(AnalyticsEvents.Metagame.CardUpgraded("creepKnight_1", 2, 50));
            Assert.Single(amplitude.Events);

            // Funnel triggers are rejected by Send with ArgumentException and record nothing; they
            // go through SendFunnelEvent instead.
            Assert.Throws<ArgumentException>(() => analytics.Send(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameLoaded)));
            Assert.Single(amplitude.Events);

            // A confirmed IAP is recorded as a revenue with its product, quantity, price, receipt
            // and signature. The receipt stays out of the revenue's event properties, and no extra
            // event is recorded.
            analytics.Send(AnalyticsEvents.Standard.IapConfirmed("ttbgems01", "GooglePlay", "", "usd", 0.99f, "offer", "tx1", 1,
                "signature", "receipt", 1f, "", false, 0));
            Amplitude.Revenue revenue = amplitude.Revenues.Single();
            Assert.Equal(("ttbgems01", 1, 0.99f, "receipt", "signature"), (revenue.ProductId, revenue.Quantity, (float)revenue.Price, revenue.Receipt, revenue.ReceiptSignature));
            Assert.False(revenue.EventProperties.ContainsKey("receipt"));
            Assert.Single(amplitude.Events);

            // For a player within the onboarding sample, each pulse time of idling with no touch sends a pulse.
            long onboardingRate = AnalyticsEvents.Gameplay._Onboarding.SampleRate;
            AnalyticsEvents.Gameplay._Onboarding.FromJson(new Dictionary<string, object> { { "sampleRate", 100L } });
            // With rate 100 a pulse must arrive within the wait, and the onboarding time then
            // reads 10 to 11.
            Assert.True(EngineLoop.RunUntil(() => amplitude.Events.Count > 1, 400));
            AnalyticsEvents.Gameplay._Onboarding.FromJson(new Dictionary<string, object> { { "sampleRate", onboardingRate } });
            var pulse = amplitude.Events.Last();
            Assert.Equal(("onboarding", "pulse"), (pulse.Key, pulse.Value["type"]));
            Assert.InRange(analytics.OnboardingTime, 10, 11);
        }

        [Fact]
        public void TutorialStepsAreSentOnceAndInOrderOnly()
        {
            Harness.LogIn(server);
            Analytics analytics = MonoSingletonAuto<Analytics>.Instance;
            // PresentIntroduction appears twice and GameLoaded comes between steps. Only the first
            // PresentIntroduction and then HighlightEnemyArea are recorded, each as
            // tutorial_progress.
            foreach (var step in new[] { FunnelEvents.PresentIntroduction, FunnelEvents.PresentIntroduction, FunnelEvents.GameLoaded, FunnelEvents.HighlightEnemyArea })
            {
                analytics.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(step));
            }

            Assert.Equal(new[] { "00002_PresentIntroduction", "00004_HighlightEnemyArea" },
                amplitude.Events.Select(e => (string)e.Value["step_name"]));
            Assert.All(amplitude.Events, e => Assert.Equal("tutorial_progress", e.Key));
        }
    }
}
