/*
 * Drives ScheduleNotificationHelper against a logged-in profile and checks which local
 * notifications EPSNotificationManager holds after focus is lost. Scheduling waits for Init and
 * for a registration with the server before a focus loss produces anything. During a tutorial only
 * the tutorial's reminder is scheduled.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Services
{
    [Collection("Engine")]
    public class NotificationTests : IDisposable
    {
        /// <summary>
        /// A step whose Execute yields forever, keeping the tutorial unfinished for the whole test.
        /// </summary>
        class WaitingStep : TutorialStep
        {
            public override string StepName { get { return "Waiting"; } }

            public override IEnumerator Execute(Action earlyComplete)
            {
                while (true)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Each test instance starts its own server, and Dispose stops it.
        /// </summary>
        readonly Server server = Server.Start(0);

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Turns a callback-style request into a blocking one: it runs the engine loop for up to
        /// 2000 ms until the callback reports, then requires that it reported no error.
        /// </summary>
        static void Request(Action<Action<bool>> request)
        {
            bool? error = null;
            request(e => error = e);
            Assert.True(EngineLoop.RunUntil(() => error.HasValue, 2000));
            Assert.False(error.Value);
        }

        [Fact]
        public void LosingFocusSchedulesTheRemindersOnceBootIsDoneAndNotificationsAreAllowed()
        {
            ProfileManager profile = Harness.LogIn(server);
            MonoSingleton<EPSNotificationManager>.Instance.gameObject.AddComponent<ScheduleNotificationHelper>();
            long unlocked = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
            // The chest unlocks an hour from now, which gives the chest reminder its delay.
            server.FindAccount((string)profile.GetUID()).Cards.Add(new MetaServer.Card { IID = "Cchest", FID = "chestSilver_0", VS = 1, LevelUpTime = unlocked });
            Request(profile.RequestProfile);
            EPSNotificationManager notifications = MonoSingleton<EPSNotificationManager>.Instance;
            ScheduleNotificationHelper helper = notifications.GetComponent<ScheduleNotificationHelper>();
            EngineLoop.RunFrame();

            EngineLoop.SetFocus(false);
            helper.Init();
            EngineLoop.SetFocus(false);
            // Neither the loss before Init nor the one after it schedules anything while
            // notifications are not registered.
            Assert.Empty(notifications.Scheduled);

            Request(callback => profile.RequestRegisterNotifications(1, callback));
            EngineLoop.SetFocus(true);
            // Regaining focus schedules nothing; only the next loss does.
            Assert.Empty(notifications.Scheduled);
            EngineLoop.SetFocus(false);

            Assert.Equal(new[] { "Back to battle?", "The arena calls", "It has been a while", "Chest ready", "Unlock a chest" },
                notifications.Scheduled.Select(n => n.Title));
            // One, three and seven days in seconds.
            Assert.Equal(new double[] { 86400, 259200, 604800 }, notifications.Scheduled.Take(3).Select(n => n.DelaySeconds));
            // Close to the 3600 s set above, less the seconds spent since then.
            Assert.InRange(notifications.Scheduled[3].DelaySeconds, 3590, 3601);
            Assert.EndsWith("Silver Chest is ready to open!", notifications.Scheduled[3].Message);
            Assert.Equal(4 * 3600, notifications.Scheduled[4].DelaySeconds);
        }

        [Fact]
        public void DuringTheTutorialOnlyItsReminderIsScheduled()
        {
            ProfileManager profile = Harness.LogIn(server);
            Request(callback => profile.RequestRegisterNotifications(1, callback));
            MonoSingleton<EPSNotificationManager>.Instance.gameObject.AddComponent<ScheduleNotificationHelper>();
            var walker = new GameObject("Tutorial");
            walker.SetActive(false);
            // Added while the object is inactive so that Steps is set before the controller's
            // Awake runs on activation.
            walker.AddComponent<global::Tutorial.TutorialController>().Steps = new TutorialStep[] { new WaitingStep() };
            walker.SetActive(true);
            EPSNotificationManager notifications = MonoSingleton<EPSNotificationManager>.Instance;
            notifications.GetComponent<ScheduleNotificationHelper>().Init();
            EngineLoop.RunFrame();

            EngineLoop.SetFocus(false);
            var reminder = Assert.Single(notifications.Scheduled);
            Assert.Equal(("Your training awaits", 6 * 3600.0), (reminder.Title, reminder.DelaySeconds));
        }
    }
}
