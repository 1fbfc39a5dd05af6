// Stand-in for the Zendesk support SDK (ZendeskSDK): logs what it would show; no request leaves the machine.
using System;
using System.Collections;
using UnityEngine;

namespace ZendeskSDK
{
    public class ZDKError
    {
    }

    public static class ZDKConfig
    {
        public static string ZendeskUrl { get; private set; }
        public static string Identity { get; private set; }
        public static Hashtable CustomFields { get; private set; }

        /// <summary>
        /// The OAuth client id is ignored here, while the real SDK uses it to authenticate against
        /// the help desk.
        /// </summary>
        public static void Initialize(GameObject gameObject, string zendeskUrl, string applicationId, string oauthClientId)
        {
            ZendeskUrl = zendeskUrl;
            Debug.Log("Zendesk: initialised for " + zendeskUrl + " with app " + applicationId);
        }

        public static void SetCustomFields(Hashtable customFields) { CustomFields = customFields; }

        public static void AuthenticateAnonymousIdentity() { Identity = string.Empty; }

        /// <summary>
        /// The email is dropped here, where the real SDK keeps name, email and external id as the
        /// anonymous identity.
        /// </summary>
        public static void AuthenticateAnonymousIdentity(string name, string email, string externalId)
        {
            Identity = name + " " + externalId;
        }

        public static void CallbackResponse(string results) { Debug.Log("Zendesk: callback " + results); }
    }

    public class ZDKRequestCreationConfig
    {
        public string RequestSubject;
        public string AdditionalRequestInfo;
        public string[] Tags;
    }

    public static class ZDKRequests
    {
        public static void ShowRequestCreationWithConfig(ZDKRequestCreationConfig config)
        {
            Debug.Log("Zendesk: would show the request form '" + config.RequestSubject + "' (" + config.AdditionalRequestInfo + ") tagged " + string.Join(",", config.Tags ?? new string[0]));
        }
    }

    public static class ZDKHelpCenter
    {
        public static void ShowHelpCenter() { Debug.Log("Zendesk: would show the help centre"); }
    }

    public static class ZDKRequestProvider
    {
        // No request form is ever submitted here, so there are no requests and no comments.
        public static void GetAllRequests(Action<ArrayList, ZDKError> callback) { callback(new ArrayList(), null); }

        public static void GetComments(string requestId, Action<ArrayList, ZDKError> callback) { callback(new ArrayList(), null); }
    }
}
