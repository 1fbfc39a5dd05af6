/*
 * Checks that UserAcquisition.Init starts Adjust with the configured app token and leaves its
 * object active. Events tracked through it reach Adjust's recorded list in order with their
 * tokens, and the gem pack keeps its revenue, currency and transaction ID.
 */
using System;
using System.Linq;
using com.adjust.sdk;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Services
{
    [Collection("Engine")]
    public class AttributionTests : IDisposable
    {
        readonly Server server = Server.Start(0);

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void InitStartsAdjustAndEventsReachItWithTheirTokenAndRevenue()
        {
            Harness.LogIn(server);
            // The list is cleared after login, so only events tracked by this test are counted.
            Adjust.TrackedEvents.Clear();
            UserAcquisition userAcquisition = MonoSingletonAuto<UserAcquisition>.Instance;
            userAcquisition.Init();
            Assert.Equal("YOUR_ADJUST_APP_TOKEN", Adjust.StartedConfig.appToken);
            Assert.True(userAcquisition.gameObject.activeSelf);

            userAcquisition.trackEvent(UserAcquisitionEvent.MatchStarted);
            // The gem pack event is looked up by product ID, and revenue and transaction ID are
            // set on it before tracking.
            UserAcquisitionEvent gemPack = UserAcquisitionEvent.GetGemPack("ttbgems01");
            gemPack.setRevenue(0.99, "usd");
            gemPack.setTransactionId("tx1");
            userAcquisition.trackEvent(gemPack);

            Assert.Equal(new[] { "GP_MATCH_STARTED_TOKEN", "GP_GEM_PACK_1_TOKEN" }, Adjust.TrackedEvents.Select(e => e.eventToken));
            AdjustEvent tracked = Adjust.TrackedEvents[1];
            Assert.Equal((0.99, "usd", "tx1"), (tracked.revenue, tracked.currency, tracked.transactionId));
        }
    }
}
