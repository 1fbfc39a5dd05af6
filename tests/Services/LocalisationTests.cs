/*
 * Builds LocalisationManager instances under a chosen system language and checks string lookup,
 * parameter substitution, time formatting, the English fallback and crash reporting of missing
 * keys. Load sets the language only while the constructor runs.
 */
using System;
using Fabric.Crashlytics;
using UnityEngine;
using Xunit;

namespace Zeus.Tests.Services
{
    [Collection("Engine")]
    public class LocalisationTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a reset engine loop
        /// and an empty list of crash reports.
        /// </summary>
        public LocalisationTests()
        {
            EngineLoop.Reset();
            Crashlytics.Reports.Clear();
        }

        static LocalisationManager Load(SystemLanguage language)
        {
            Application.systemLanguage = language;
            try
            {
                // A fresh manager, as the first use of LocalisationManager.Instance builds one.
                return (LocalisationManager)Activator.CreateInstance(typeof(LocalisationManager), true);
            }
            finally
            {
                // Restored in finally so that a language set for one test does not reach later
                // tests, even when construction throws.
                Application.systemLanguage = SystemLanguage.English;
            }
        }

        [Fact]
        public void StringsComeFromTheSystemLanguageTableWithTheirParameters()
        {
            LocalisationManager french = Load(SystemLanguage.French);
            Assert.Equal(SystemLanguage.French, french.CurrentLanguage);
            Assert.Equal("Ana, Ork est prêt à se battre !", french.LookupString("local.notif.dayOne.1", "Ana", "Ork"));
            Assert.Equal("26 h 5 min", french.MakeTime(new TimeSpan(26, 5, 0)));

            // An unknown language falls back to the English table.
            LocalisationManager unknown = Load(SystemLanguage.Unknown);
            // The chest name is looked up first and passed as the parameter of the reminder text.
            Assert.Equal("Your Silver Chest is ready to open!", unknown.LookupString("local.notif.chestReady.1", unknown.LookupString("chest.silver.name")));
            Assert.Equal("45s", unknown.MakeTime(TimeSpan.FromSeconds(45)));
        }

        [Fact]
        public void AMissingKeyShowsTheKeyAndIsReportedToTheCrashLogOnce()
        {
            LocalisationManager english = Load(SystemLanguage.English);
            Assert.Equal("no.such.key", english.LookupString("no.such.key"));
            Assert.Equal("no.such.key", english.LookupString("no.such.key"));

            // Single passes only if the two lookups of the same key produced one report between
            // them.
            Crashlytics.Report report = Assert.Single(Crashlytics.Reports);
            Assert.Equal("no.such.key", report.Reason);
            Assert.Contains("Missing localisation key no.such.key for language English", report.Name);
        }
    }
}
