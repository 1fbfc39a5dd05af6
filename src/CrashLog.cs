/*
 * Keeps the latest breadcrumbs in CrumbTrail, at most MaxCrumbs of them, and passes crumbs,
 * handled errors, exceptions, key values and the user name on to Crashlytics. Errors also go to
 * the log4net logger.
 */
using System;
using System.Collections.Generic;
using Fabric.Crashlytics;
using log4net;

/// <summary>
/// The project's front to the crash reporter: a trail of the latest breadcrumbs, which also go to
/// the reporter's log, and handled errors recorded as non-fatal reports.
/// </summary>
public class CrashLog : MonoSingletonAuto<CrashLog>
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(CrashLog));

    private const int MaxCrumbs = 32;

    public readonly Queue<string> CrumbTrail = new Queue<string>();

    public void Init()
    {
        Crashlytics.Log("Crash log initialised");
        logger.Info("Crash log initialised");
    }

    public void LeaveBreadcrumb(string format, params object[] parameters)
    {
        // Formats only when parameters are given, so a crumb with literal braces and no arguments
        // passes through as it is.
        string crumb = parameters.Length > 0 ? string.Format(format, parameters) : format;
        // A full trail drops its oldest crumb first, so the 33rd crumb pushes out the first and
        // the count stays at 32.
        if (CrumbTrail.Count == MaxCrumbs)
        {
            CrumbTrail.Dequeue();
        }
        CrumbTrail.Enqueue(crumb);
        Crashlytics.Log(crumb);
    }

    public void LogHandledError(string format, params object[] parameters)
    {
        LogHandledErrorWithTrace(parameters.Length > 0 ? string.Format(format, parameters) : format, Environment.StackTrace);
    }

    public void LogHandledErrorWithTrace(string message, string stackTrace)
    {
        logger.Error(message);
        Crashlytics.RecordCustomException("HandledError", message, stackTrace);
    }

    public void LogHandledException(Exception e)
    {
        logger.Error("Handled exception", e);
        // An exception that was never thrown has no StackTrace, so the stack at this call is sent
        // instead.
        Crashlytics.RecordCustomException(e.GetType().Name, e.Message, e.StackTrace ?? Environment.StackTrace);
    }

    public void SetValue(string key, string value)
    {
        Crashlytics.SetKeyValue(key, value);
    }

    public void SetUsername(string name)
    {
        Crashlytics.SetUserName(name);
    }
}
