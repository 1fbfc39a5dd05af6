using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Services
{
    /// <summary>
    /// What the boot sets up before the services run: a fresh run folder, the Boot scene's EPS objects
    /// and a login with the Boot1 files at the MetaServer stand-in.
    /// </summary>
    static class Harness
    {
        public static ProfileManager LogIn(Server server)
        {
            EngineLoop.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "svc-tests-" + Guid.NewGuid().ToString("N"));
            var eps = new GameObject("EPS");
            eps.AddComponent<EPSNotificationManager>();
            eps.AddComponent<EPSUnitySocialHelper>();

            MonoSingletonAuto<ServerDataManager>.Instance.serverURL = server.Url;
            ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
            profileManager.SetBootFileGroups(new List<string> { "Boot1" });
            profileManager.ResetBootFileGroups();
            profileManager.StartCoroutine(profileManager.WaitForInit());
            Assert.True(EngineLoop.RunUntil(() => profileManager.logInStatus == ProfileManager.LogInStatus.Ended, 5000));
            return profileManager;
        }

        public static void Settle()
        {
            Assert.True(EngineLoop.RunUntil(() => ServerDataManager.Instance.RequestsInQueue() == 0, 2000));
        }
    }
}
