// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): keeps and logs what it is given; nothing leaves the machine.
using System.Collections.Generic;
using System.Diagnostics;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public class Report
        {
            public string Name;
            public string Reason;
            public string StackTrace;
        }

        public static readonly List<string> Logs = new List<string>();
        public static readonly List<Report> Reports = new List<Report>();
        public static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public static string UserName { get; private set; }

        public static void Log(string message)
        {
            Logs.Add(message);
            UnityEngine.Debug.Log("Crashlytics: " + message);
        }

        public static void SetKeyValue(string key, string value) { Values[key] = value; }

        public static void SetUserName(string name) { UserName = name; }

        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            Reports.Add(new Report { Name = name, Reason = reason, StackTrace = stackTraceString });
            UnityEngine.Debug.Log("Crashlytics: non-fatal " + name + ": " + reason);
        }

        public static void RecordCustomException(string name, string reason, StackTrace stackTrace)
        {
            RecordCustomException(name, reason, stackTrace != null ? stackTrace.ToString() : string.Empty);
        }

        public static void ThrowNonFatal()
        {
            try
            {
                throw new System.InvalidOperationException("Crashlytics test non-fatal");
            }
            catch (System.Exception e)
            {
                RecordCustomException(e.GetType().Name, e.Message, e.StackTrace);
            }
        }
    }
}
