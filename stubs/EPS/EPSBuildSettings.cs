// Stand-in for the EPS in-house SDK (EPS.EPSBuildSettings): the settings of a development build.
using UnityEngine;

namespace EPS
{
    public static class EPSBuildSettings
    {
        private static readonly string[] EnvNames = { "Local", "Development", "Integration", "Staging", "Production" };

        public static int BuildTypeIndex { get { return 1; } }
        public static bool FinalBuild { get { return false; } }
        public static bool AnalyticsProduction { get { return false; } }
        public static bool AmazonBuild { get { return false; } }
        public static string AndroidBundleVersion { get { return Application.version; } }
        public static int AndroidBundleVersionCode { get { return 1; } }
        public static string iOSBundleVersion { get { return Application.version; } }

        public static bool isProduction() { return BuildTypeIndex == EnvNames.Length - 1; }
        public static string getEnvString() { return EnvNames[BuildTypeIndex]; }
        public static string getVersionString() { return Application.version; }
    }
}
