// Stand-in for the EPS in-house SDK (global EPSFacebookManager): its Facebook sign-in wrapper; signed out unless a test's own call signs the user in.
using System;
using Facebook.Unity;
using UnityEngine;

public static class EPSFacebookManager
{
    public class UserProfile
    {
        public string name;
        public string gender;
        public string location;
        public string email;
        public int numFriends;
    }

    private class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
    }

    private static string userId;

    public static UserProfile LastUserProfile { get; private set; }

    public static void Init() { Debug.Log("Facebook: initialised"); }

    public static bool IsLoggedIn() { return userId != null; }

    public static string UserId() { return userId ?? string.Empty; }

    // What the user does in the Facebook dialog; only a test calls it.
    public static void UserSignsIn(string id, UserProfile profile)
    {
        userId = id;
        LastUserProfile = profile;
    }

    public static void Login(FacebookDelegate<ILoginResult> callback)
    {
        Debug.Log("Facebook: login " + (IsLoggedIn() ? "as " + userId : "cancelled, nobody signed in"));
        callback(new LoginResult { Cancelled = !IsLoggedIn() });
    }

    public static void Login(Action callback)
    {
        Login(result => callback());
    }

    public static void Logout()
    {
        userId = null;
        LastUserProfile = null;
    }
}
