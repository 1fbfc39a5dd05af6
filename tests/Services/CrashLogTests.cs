/*
 * Checks CrashLog against Crashlytics' recorded logs and reports. Breadcrumbs are formatted, kept
 * in a trail capped at 32 entries and also logged. Handled errors and exceptions become reports in
 * the order they are raised.
 */
using System;
using Fabric.Crashlytics;
using UnityEngine;
using Xunit;

namespace Zeus.Tests.Services
{
    [Collection("Engine")]
    public class CrashLogTests
    {
        public CrashLogTests()
        {
            EngineLoop.Reset();
            Crashlytics.Logs.Clear();
            Crashlytics.Reports.Clear();
        }

        [Fact]
        public void BreadcrumbsAreKeptAndHandledErrorsGoToCrashlytics()
        {
            CrashLog log = MonoSingletonAuto<CrashLog>.Instance;
            log.Init();
            // 41 crumbs in all, so the 32 kept are Step 9 through Step 39, which is 31 entries,
            // plus the last message.
            for (int i = 0; i < 40; i++)
            {
                log.LeaveBreadcrumb("Step {0}", i);
            }
            // Braces with no arguments are kept as written.
            log.LeaveBreadcrumb("Loading {Shop} Items");

            string[] trail = log.CrumbTrail.ToArray();
            Assert.Equal(32, trail.Length);
            Assert.Equal("Step 9", trail[0]);
            Assert.Equal("Loading {Shop} Items", trail[31]);
            Assert.Contains("Step 39", Crashlytics.Logs);

            // The error's format arguments are applied to the report's reason. The exception's
            // report takes its type name as name and its message as reason.
            log.LogHandledError("Unhandled error occurred during matchmaking: {0}", "timeout");
            log.LogHandledException(new InvalidOperationException("boom"));
            Assert.Collection(Crashlytics.Reports,
                r => Assert.Equal("Unhandled error occurred during matchmaking: timeout", r.Reason),
                r => { Assert.Equal("InvalidOperationException", r.Name); Assert.Equal("boom", r.Reason); });
        }
    }
}
