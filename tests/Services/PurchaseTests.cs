/*
 * Checks that a purchase the store never charged credits nothing and sends no revenue, that a paid
 * one is validated, credited once and tracked in Amplitude and Adjust, and that replaying its
 * receipt is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.adjust.sdk;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Services
{
    [Collection("Engine")]
    public class PurchaseTests : IDisposable
    {
        readonly Server server = Server.Start(0);

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void AnUnpaidPurchaseCreditsNothingAndAPaidOneIsValidatedAndCreditedOnce()
        {
            ProfileManager profile = Harness.LogIn(server);
            // Cleared so that the emptiness checks below see only this test's purchases.
            Amplitude.Instance.Revenues.Clear();
            Adjust.TrackedEvents.Clear();
            IAPManager iap = MonoSingletonAuto<IAPManager>.Instance;
            PurchaseManager purchases = MonoSingletonAuto<PurchaseManager>.Instance;
            iap.Init(purchases.PurchaseEventHandler, MonoSingletonAuto<OfferManager>.Instance.GetIAPIDs(), null, null, null, null, null, null);
            // Gives the product of offer offerGems1 its quantity, 100 gems, as checked below.
            purchases.UpdateIapQuantities(new[] { "offerGems1" });
            IAPManager.IapItem item = iap.IapItems.Single(i => i.ProductId == "ttbgems01");
            Assert.Equal(100, item.Quantity);
            int gems = profile.Gems();

            var results = new List<PurchaseManager.PurchaseErrorCodes>();
            var validations = new List<bool>();
            purchases.RequestPurchase("offerGems1", item, (code, text) => results.Add(code), (error, graceful) => validations.Add(error));
            Assert.True(EngineLoop.RunUntil(() => results.Count == 1, 2000));
            // Waits for the server queue to empty so that a credit sent late would still show in
            // the gem count.
            Harness.Settle();
            Assert.Equal(PurchaseManager.PurchaseErrorCodes.Failed, results[0]);
            // A failed store purchase does not reach validation, so its callback does not run.
            Assert.Empty(validations);
            Assert.Equal(gems, profile.Gems());
            Assert.Empty(Amplitude.Instance.Revenues);
            Assert.Empty(Adjust.TrackedEvents);

            // The user pays in the store's payment sheet.
            UnityPurchasing.PayForNextPurchase("ttbgems01");
            purchases.RequestPurchase("offerGems1", item, (code, text) => results.Add(code), (error, graceful) => validations.Add(error));
            // Validation is the last step, so the purchase result recorded at index 1 is checked
            // only after waiting for it.
            Assert.True(EngineLoop.RunUntil(() => validations.Count == 1, 2000));
            Assert.Equal(PurchaseManager.PurchaseErrorCodes.Completed, results[1]);
            Assert.False(validations[0]);
            Assert.True(purchases.PurchaseWasValidated);
            Assert.Equal(gems + 100, profile.Gems());
            Assert.Equal("ttbgems01", Amplitude.Instance.Revenues.Single().EventProperties["platform_id"]);
            AdjustEvent gemPack = Adjust.TrackedEvents.Single();
            // Revenue is rounded to two places before comparing, so a value near 0.01 matches.
            Assert.Equal(("GP_GEM_PACK_1_TOKEN", 0.01, "usd"), (gemPack.eventToken, Math.Round(gemPack.revenue, 2), gemPack.currency));

            // The same receipt sent again is refused and credits nothing.
            bool? replayError = null;
            // Resends the signature recorded with the credited revenue. The callback's argument is
            // the error flag, so true means the receipt was refused.
            profile.RequestPurchaseValidateGoogle2(Amplitude.Instance.Revenues[0].ReceiptSignature, "", "offerGems1", "{}", error => replayError = error);
            Harness.Settle();
            Assert.True(replayError);
            Assert.Equal(gems + 100, profile.Gems());
        }
    }
}
