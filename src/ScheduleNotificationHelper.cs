using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Helper class to setup all the notifications we want to schedule. It just fills in the form the EPSNotificationManager expects
// We should never schedule notifications that involve user-specific data that might change before the notification is triggered. Because the notification must be scheduled
// much earlier than that can be reasonably detected. Not very applicable to the initial pilot, but relevant later.
public class ScheduleNotificationHelper : MonoBehaviour
{
    /// <summary>
    /// Delays are in seconds: 6 h is 21600, 24 h is 86400, 168 h is 604800 and 4 h is 14400. Only
    /// Tutorial, the three re-engagement entries and ChestReadyToBeUnlocked have a delay. Looking
    /// up any other key throws KeyNotFoundException.
    /// </summary>
    private enum LocalPn
    {
        // Re-engage the user
        Tutorial,
        Reengagement1Day,
        Reengagement3Days,
        Reengagement7Days,

        // Prompt to open a card chest from Hall of Idols
        ChestReadyToOpen,

        // Prompt to unlock a card chest from the queue
        ChestReadyToBeUnlocked,

        // Prompt to claim a daily free chest
        FreeChestReady,

        // Prompt to start filling a (shield) chest from the queue
        ShieldChestReadyToBeFilled,
    }

    // Delay per notification from Boot completed.
    private readonly Dictionary<LocalPn, double> notificationDelays = new Dictionary<LocalPn, double>
    {
        {LocalPn.Tutorial, new TimeSpan(6,0,0).TotalSeconds},
        {LocalPn.Reengagement1Day, new TimeSpan(24,0,0).TotalSeconds},
        {LocalPn.Reengagement3Days, new TimeSpan(72,0,0).TotalSeconds},
        {LocalPn.Reengagement7Days, new TimeSpan(168,0,0).TotalSeconds},
        
        // Blocking notification, covers chests and free chest
        {LocalPn.ChestReadyToBeUnlocked, new TimeSpan(4, 0, 0).TotalSeconds},
    };
    
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ScheduleNotificationHelper));

    private bool HasFinishedLoading = false;

    /// <summary>
    /// Until this runs, focus changes schedule nothing.
    /// </summary>
    public void Init()
    {
        HasFinishedLoading = true;
    }

    // On app losing focus, if the user enabled local notifications, they should be scheduled
    private void OnApplicationFocus(bool focused)
    {
        if (!HasFinishedLoading)
        {
            logger.Info("Not scheduling Notifications because boot has not finished");
            return;
        }

        // Needs both a profile setting above 0 and the OS permission. Scheduling happens on each
        // loss of focus, never on regaining it.
        bool hasPushNotificationsEnabled = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs > 0 &&
                                           MonoSingleton<EPSNotificationManager>.Instance.HasUserPermission();
        if (!focused && hasPushNotificationsEnabled)
        {
            Debug.Log("BootManager: re-scheduling the local push notifications");
            ScheduleLocalNotifications();
        }
    }
    
    private void ScheduleLocalNotifications()
    {
        Profile profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();

        // While the tutorial is incomplete, its reminder replaces the three re-engagement
        // reminders. Chest reminders follow either way.
        if (Tutorial.TutorialController.TutorialNotComplete(profile))
        {
            // The text is for the next stage, so stage 2 reads the step3 keys.
            int step = profile.TutorialStage + 1;
            string title = LocalisationManager.Instance.LookupString($"local.notif.tutorial.step{step}.Title");
            string message = LocalisationManager.Instance.LookupString($"local.notif.tutorial.step{step}");

            MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(string.Empty,
                notificationDelays[LocalPn.Tutorial], title, message);
        }
        else
        {
            string activeHero = MonoSingletonAuto<ProfileManager>.Instance.GetActiveHeroName();
            string[] dayOneMessages = {LocalisationManager.Instance.LookupString("local.notif.dayOne.1", profile.Name, activeHero), LocalisationManager.Instance.LookupString("local.notif.dayOne.2", profile.Name)};
            string[] dayThreeMessages = {LocalisationManager.Instance.LookupString("local.notif.dayThree.1", profile.Name), LocalisationManager.Instance.LookupString("local.notif.dayThree.2", activeHero, profile.Name)};
            string[] daySevenMessages = {LocalisationManager.Instance.LookupString("local.notif.daySeven.1", profile.Name), LocalisationManager.Instance.LookupString("local.notif.daySeven.2", profile.Name, activeHero)};

            // Range with ints excludes the upper bound, so the index is 0 or 1.
            int randomIndex = UnityEngine.Random.Range(0, dayOneMessages.Length);
            MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(string.Empty,
                notificationDelays[LocalPn.Reengagement1Day], LocalisationManager.Instance.LookupString("local.notif.dayOne.Title"),
                dayOneMessages[randomIndex]);

            randomIndex = UnityEngine.Random.Range(0, dayThreeMessages.Length);
            MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(string.Empty,
                notificationDelays[LocalPn.Reengagement3Days], LocalisationManager.Instance.LookupString("local.notif.dayThree.Title"),
                dayThreeMessages[randomIndex]);

            randomIndex = UnityEngine.Random.Range(0, daySevenMessages.Length);
            MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(string.Empty,
                notificationDelays[LocalPn.Reengagement7Days], LocalisationManager.Instance.LookupString("local.notif.daySeven.Title"),
                daySevenMessages[randomIndex]);
        }
        
        ScheduleChestsNotifications(profile);
    }
    
    private void ScheduleChestsNotifications(Profile profile)
    {
        // Only chests with both a levelUpID and a set LevelUpTime get a ready reminder.
        IEnumerable<MetaCard> chestsWithLevelupTime = MonoSingletonAuto<ProfileManager>.Instance.GetCards("chest")
            .Where(c =>
                !string.IsNullOrEmpty(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(c.FID).levelUpID) &&
                c.LevelUpTime != null);
        foreach (MetaCard chest in chestsWithLevelupTime)
        {
            string chestName = LocalisationManager.Instance.LookupString(
                MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(chest.FID).localisedName);

            string[] notificationMessages =
            {
                LocalisationManager.Instance.LookupString("local.notif.chestReady.1", chestName),
                LocalisationManager.Instance.LookupString("local.notif.chestReady.2", profile.Name, chestName),
            };
            // Measured against server time rather than the device clock. A chest ready at 14:00
            // server time, with the server at 13:30, waits 1800 s. Overdue chests give a negative
            // span, which is clamped to 0 so they fire at once.
            TimeSpan serverTimeToWaitBeforeSending = chest.LevelUpTime.Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(string.Empty,
                Math.Max(0, serverTimeToWaitBeforeSending.TotalSeconds),
                LocalisationManager.Instance.LookupString("local.notif.chestReady.Title"),
                notificationMessages[UnityEngine.Random.Range(0, notificationMessages.Length)]);
        }

        string[] unlockMessages =
        {
            LocalisationManager.Instance.LookupString("local.notif.chestUnlock.1"),
            LocalisationManager.Instance.LookupString("local.notif.chestUnlock.2"),
        };
        // If the user has any chest at all, we remind him to come back when it will be available
        int chestsQueueSize = MonoSingletonAuto<ProfileManager>.Instance.GetCards("chest")
            .Count(c => !string.IsNullOrEmpty(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(c.FID).levelUpID));
        // Counts chests with a levelUpID whether or not a LevelUpTime is set. It sends one
        // reminder after the fixed 4 h delay, not one per chest.
        if (chestsQueueSize > 0)
        {
            MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(string.Empty,
                notificationDelays[LocalPn.ChestReadyToBeUnlocked],
                LocalisationManager.Instance.LookupString("local.notif.chestUnlock.Title"),
                unlockMessages[UnityEngine.Random.Range(0, unlockMessages.Length)]);
        }
        
        // Free chest ready
        string[] freeChestMessages =
        {
            LocalisationManager.Instance.LookupString("local.notif.freeChest.1"),
            LocalisationManager.Instance.LookupString("local.notif.freeChest.2", profile.Name),
        };
        // Free chests are found among the "misc" cards by FID, and only those with a LevelUpTime
        // are scheduled.
        List<MetaCard> freeChests = MonoSingletonAuto<ProfileManager>.Instance.Cards("misc")
            .Where(c => c.FID == "miscFreeGacha_0")
            .Where(c => c.LevelUpTime != null).ToList();
        foreach (var chest in freeChests)
        {
            TimeSpan serverTimeToWaitBeforeSending = chest.LevelUpTime.Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(string.Empty,
                Math.Max(0, serverTimeToWaitBeforeSending.TotalSeconds),
                LocalisationManager.Instance.LookupString("local.notif.freeChest.Title"),
                message: freeChestMessages[UnityEngine.Random.Range(0, freeChestMessages.Length)]);
        }
        
        // Shield chest with keys ready
        string[] shieldChestMessages =
        {
            LocalisationManager.Instance.LookupString("local.notif.shieldChest.1"),
            LocalisationManager.Instance.LookupString("local.notif.shieldChest.2", profile.Name),
        };
        // Shield chests come from GetFriendlyCards, not from the chest list above.
        List<MetaCard> shieldChestWithKeys = MonoSingletonAuto<ProfileManager>.Instance.GetFriendlyCards("miscKeyedGacha_0");
        foreach (var chest in shieldChestWithKeys)
        {
            // Needs keys either obtained over time or bought
            // Note: If the user is oscillating packed/unpacked, the active chest will be in the shield, the queued chest in the sync'ed library. Confusing.
            if (chest.LevelUpTime == null) continue;
            
            TimeSpan serverTimeToWaitBeforeSending = chest.LevelUpTime.Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(string.Empty,
                Math.Max(0, serverTimeToWaitBeforeSending.TotalSeconds),
                LocalisationManager.Instance.LookupString("local.notif.shieldChest.Title"),
                message: shieldChestMessages[UnityEngine.Random.Range(0, shieldChestMessages.Length)]);
        }
    }
}
