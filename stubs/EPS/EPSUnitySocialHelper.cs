// Stand-in for the EPS in-house SDK (global EPSUnitySocialHelper): its platform games sign-in; signed out unless a test's own call signs the user in.
using System;
using UnityEngine;

public class EPSUnitySocialHelper : MonoBehaviour
{
    public enum InitCallbackStage
    {
        AfterInitComplete
    }

    private string userId;

    // The SDK's objects outlive scene changes.
    void Awake() { DontDestroyOnLoad(gameObject); }

    public bool IsUserAuthenticated() { return userId != null; }

    public string GetUserID() { return userId ?? string.Empty; }

    // What the user does in the platform's sign-in dialog; only a test calls it.
    public void UserSignsIn(string id) { userId = id; }

    public void SignIn(Action<bool, bool, string> callback, InitCallbackStage stage, bool silent)
    {
        Debug.Log("Social sign-in: " + (IsUserAuthenticated() ? "signed in as " + userId : "nobody signed in"));
        callback(IsUserAuthenticated(), false, GetUserID());
    }

    public void SignOut(bool clearAccount) { userId = null; }
}
