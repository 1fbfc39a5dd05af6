/*
 * Wraps the local user server's HTTP endpoints for the game. Setup must run first: it creates a
 * helper object whose coroutines run every request. SetUser stores the id used in request paths
 * and the secret used to sign requests. Each public method starts a private coroutine that waits
 * on PerformWebRequest. PerformWebRequest sends the request, parses the JSON envelope and hands
 * back a RequestResponse through a callback that the coroutine captures in a local. The coroutine
 * then calls the success callback with the envelope's playerData, or the failure callback with the
 * error text.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class APIConnector
{
    /// <summary>
    /// Inserted into every /user/{id} path; if SetUser was never called, string concatenation
    /// leaves that path segment empty.
    /// </summary>
    private string userid;
    /// <summary>
    /// When null or empty, PerformWebRequest adds no signature header; createUser passes the new
    /// secret to its caller instead of storing it here.
    /// </summary>
    private string clientSecret;
    
    /// <summary>
    /// Host for all request coroutines; stays null until Setup runs, so every public request method
    /// depends on Setup being called first.
    /// </summary>
    private APIHelper gobj;
    /// <summary>
    /// The user API server; it runs on this machine.
    /// </summary>
    public string serverURL = "http://127.0.0.1:8090";
    
    /// <summary>
    /// Receives the playerData object and the clientSecret string read from inside that object.
    /// </summary>
    public delegate void OnAccountCreation(WyrmTale.JSON p, string clientSecret);
    public delegate void OnSuccess(WyrmTale.JSON p);
    public delegate void OnFailure(Exception e); 
    private delegate void OnWebResponseReceived(RequestResponse response);
    
    public APIConnector()
    {
        
    }
    
    public void Setup()
    {
        // StartCoroutine needs a component on a live GameObject, so a fresh object carrying an
        // APIHelper component is made to host the coroutines.
        gobj = new GameObject("API Helper", typeof(APIHelper)).GetComponent<APIHelper>();
    }
    
    public void SetUser(string userid, string clientSecret) {
        this.userid = userid;
        this.clientSecret = clientSecret;
    }
    
    public void CreateUser(OnAccountCreation successCallback, OnFailure failureCallback)
    {
        gobj.StartCoroutine(createUser(successCallback, failureCallback));
    }
    
    public void FetchUser(OnSuccess successCallback, OnFailure failureCallback)
    {
        gobj.StartCoroutine(fetchUser(successCallback, failureCallback));
    }
    
    public void UpdateDeck(int[] deck, int[] library, OnSuccess successCallback, OnFailure failureCallback)
    {
        gobj.StartCoroutine(updateDeck(deck, library, successCallback, failureCallback));
    }

    public void UpgradeCard(int card, OnSuccess successCallback, OnFailure failureCallback)
    {
        gobj.StartCoroutine(upgradeCard(card, successCallback, failureCallback));
    }
    
    
    private IEnumerator createUser(OnAccountCreation successCallback, OnFailure failureCallback) {
        var body = new WyrmTale.JSON();
        // Provide data extra data which might be useful later
        body["version"] = Application.version;
        body["analytics-id"] = MonoSingletonAuto<Analytics>.Instance.GetDeviceId();
        // Android maps to "gp", iPhone to "ios", and anything else, editor included, to "oth".
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                body["platform"] = "gp";
                break;
            case RuntimePlatform.IPhonePlayer:
                body["platform"] = "ios";
                break;
            default:
                body["platform"] = "oth";
                // In editor we use the computer name
                body["analytics-id"] = Environment.MachineName + '-' + Application.platform;
                break;
        }
        RequestResponse response = null;
        // Yielding the nested enumerator suspends this coroutine until PerformWebRequest ends; the
        // lambda copies its result into the local response.
        yield return PerformWebRequest(serverURL + "/user", "POST", (RequestResponse w) => { 
            response = w;
        }, body.serialized);
        
        if (response == null)
        {
            // Raised inside the coroutine, so neither callback runs when no response was
            // delivered.
            throw new Exception("Web Request did not return");
        }
        
        if (response.success) {
            if (successCallback != null)
            {
                // The envelope's playerData object is read twice: once passed whole, once to pull
                // out its clientSecret field.
                successCallback(response.data.ToJSON("playerData"), response.data.ToJSON("playerData").ToString("clientSecret"));
            }
        } else if (failureCallback != null) {
            failureCallback(new Exception(response.error));
            // Logged only when a failure callback was given.
            Debug.LogWarning(response.error);
        }
    }
    
    private IEnumerator fetchUser(OnSuccess successCallback, OnFailure failureCallback)
    {
        RequestResponse response = null;
        yield return PerformWebRequest(serverURL + "/user/" + userid, "GET", (RequestResponse w) => { 
            response = w;
        });
        
        if (response == null)
        {
            throw new Exception("Web Request did not return");
        }
        
        if (response.success) {
            if (successCallback != null)
            {
                successCallback(response.data.ToJSON("playerData"));
            }
        } else if (failureCallback != null) {
            failureCallback(new Exception(response.error));
            Debug.LogError(response.error);
        }
    }
    
    private IEnumerator updateDeck(int[] deck, int[] library, OnSuccess successCallback, OnFailure failureCallback)
    {
        var body = new WyrmTale.JSON();
        // Both arrays go into the body as JSON arrays under "deck" and "library", posted to
        // /user/{id}/cards.
        body["deck"] = deck;
        body["library"] = library;
        
        RequestResponse response = null;
        yield return PerformWebRequest(serverURL + "/user/" + userid + "/cards", "POST", (RequestResponse w) => { 
            response = w;
        }, body.serialized);
        
        if (response == null)
        {
            throw new Exception("Web Request did not return");
        }
        
        if (response.success) {
            if (successCallback != null)
            {
                successCallback(response.data.ToJSON("playerData"));
            }
        } else if (failureCallback != null) {
            failureCallback(new Exception(response.error));
            Debug.LogError(response.error);
        }
    }

    private IEnumerator upgradeCard(int card, OnSuccess successCallback, OnFailure failureCallback)
    {
        RequestResponse response = null;
        // The body is an empty JSON object rather than null because PerformWebRequest encodes the
        // body of every POST, and encoding null would throw.
        yield return PerformWebRequest(serverURL + "/user/" + userid + "/cards/" + card, "POST",
            (RequestResponse w) => { response = w; }, "{}");

        if (response == null)
        {
            throw new Exception("Web Request did not return");
        }

        if (response.success)
        {
            if (successCallback != null)
            {
                successCallback(response.data.ToJSON("playerData"));
            }
        }
        else if (failureCallback != null)
        {
            failureCallback(new Exception(response.error));
            Debug.LogWarning(response.error);
        }
    }
    
    /// <summary>
    /// Result handed from PerformWebRequest to the calling coroutine. data holds the whole parsed
    /// envelope rather than its data field, which is why callers read playerData straight from it;
    /// data is null when the request failed or the body could not be parsed.
    /// </summary>
    private class RequestResponse {
        public UnityWebRequest request;
        public bool success;
        public string error;
        public WyrmTale.JSON data;
    }
    
    private IEnumerator PerformWebRequest(string url, string method, OnWebResponseReceived callback, string body = null) {
        UnityWebRequest www = new UnityWebRequest(url, method);

        // Only POST and PUT get an upload body; GET requests go out with none.
        if (method == "POST" || method == "PUT")
        {
            // Encode the body
            www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
            www.uploadHandler.contentType = "application/json";
        }
        // Signs the request with the Base64 MD5 digest of url + method + body + secret. For a GET
        // the null body adds nothing, so fetchUser hashes ".../user/{id}GET" followed by the
        // secret.
        if (clientSecret != null && clientSecret != "")
        {
            MD5 md5 = MD5.Create();
            www.SetRequestHeader("Authorisation", Convert.ToBase64String(
                md5.ComputeHash(Encoding.UTF8.GetBytes(url + method + body + clientSecret))));
        }

        // Buffers the reply bytes so they can be decoded and parsed below.
        www.downloadHandler = new DownloadHandlerBuffer();
   
        yield return www.Send();
        
        if (!www.isError)
        {
            // Schema of incoming request
            /*
            {
                success: boolean,
                error?: string,
                data?: any
            }
           */
           
            // Parse body
            var data = www.downloadHandler.data;
            var response = new WyrmTale.JSON();
            string jsonText = Encoding.UTF8.GetString(data);
            // Assigning serialized parses the text, and a malformed body throws here.
            try {
                response.serialized = jsonText;
            }
            catch (Exception e)
            {
                //Exception handling
                string ex = "";
                // Adds the status code only when it falls outside 200–299; a 404 with an
                // unparseable body yields "404: " followed by the raw text.
                if (www.responseCode < 200 || www.responseCode >= 300)
                {
                    ex = www.responseCode.ToString() + ": ";
                }
                callback(new RequestResponse {
                    request = www,
                    error  = "Cannot parse response body: " + e.Message + "\n\n" + ex + jsonText,
                    success = false,
                    data = null
                });
                yield break;
            }
            
            // The envelope's own success flag decides the outcome, so a readable reply with
            // success false still counts as a failure.
            if (response.ToBoolean("success")) {
                callback(new RequestResponse {
                    request = www,
                    error = null,
                    success = true,
                    data = response
                });
            } else {
                callback(new RequestResponse {
                    request = www,
                    error = response.ToString("error"),
                    success = false,
                    data = response
                });
            }
        }
        else
        {
            // Transport errors get the same status prefix; a response code of 0 is below 200, so
            // it also produces a "0: " prefix.
            string ex = "";
            if (www.responseCode < 200 || www.responseCode >= 300)
            {
                ex = www.responseCode.ToString() + ": ";
            }
            callback(new RequestResponse {
                request = www,
                error =  ex + www.error,
                success = false,
                data = null
            });
        }
    }

}
