// Stand-in for the EPS in-house SDK (global EPSNotificationManager): keeps the local notifications it is asked to schedule in a list and logs them.
using System.Collections.Generic;
using UnityEngine;

public class EPSNotificationManager : MonoBehaviour
{
    public class LocalNotification
    {
        public string Id;
        public double DelaySeconds;
        public string Title;
        public string Message;
    }

    public readonly List<LocalNotification> Scheduled = new List<LocalNotification>();
    // The device setting; local notifications are allowed until the user turns them off.
    public bool UserPermission = true;
    private bool schedulingEnabled = true;
    private bool dispatching = true;

    // The SDK's objects outlive scene changes.
    void Awake() { DontDestroyOnLoad(gameObject); }

    public bool HasUserPermission() { return UserPermission; }

    public void EnableScheduling(bool enable) { schedulingEnabled = enable; }

    public void ResumeNotificationDispatch() { dispatching = true; }

    public void StopNotificationDispatch(bool clearScheduled)
    {
        dispatching = false;
        if (clearScheduled) Scheduled.Clear();
    }

    public void ScheduleLocalNotification(string id, double delaySeconds, string title, string message)
    {
        if (!schedulingEnabled || !dispatching)
        {
            Debug.Log("Notifications: scheduling is off, dropped '" + title + "'");
            return;
        }
        Scheduled.Add(new LocalNotification { Id = id, DelaySeconds = delaySeconds, Title = title, Message = message });
        Debug.Log("Notifications: '" + title + "' in " + delaySeconds + " s: " + message);
    }
}
