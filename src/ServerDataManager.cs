using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using log4net;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The metagame server connection. Requests are queued and sent one at a time: an operation goes as a
/// JSON object by POST to serverURL/operation, stamped with the UID, the device and the next nonce; a
/// data file is fetched by GET from serverURL/data/name. A refused request leaves its error type and
/// text here until ClearServerError, and is handed to the registered error delegate.
/// </summary>
public class ServerDataManager : MonoSingletonAuto<ServerDataManager>
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(ServerDataManager));

	public enum ServerErrorType
	{
		NONE,
		NetworkError,
		TimeOut,
		NoConnection,
		Portal,
		ServerMaintenance,
		MultipleActiveLogIns,
		DeviceUnsupported,
		ProfileBlocked,
		ServerRefused,
		ForcedUpdate,
		GracefulFail,
	}

	private class PendingRequest
	{
		public string operation;
		public JsonData args;
		public Action<string> onText;
		public Action<JsonData> onReply;
		public Action<bool> onDone;
	}

	private const string UIDFileName = "UID";
	private const string DeviceIDKey = "DeviceID";

	/// <summary>
	/// The metagame server; it runs on this machine.
	/// </summary>
	public string serverURL = "http://127.0.0.1:8090";
	/// <summary>
	/// Set to make the next request fail as if there were no connection.
	/// </summary>
	public bool forceConnectionError;
	/// <summary>
	/// The quickest round trip seen so far, in seconds.
	/// </summary>
	public float metaConnectivityBestTime = float.PositiveInfinity;

	private readonly Queue<PendingRequest> queue = new Queue<PendingRequest>();
	private ServerErrorType errorType = ServerErrorType.NONE;
	private string errorString = string.Empty;
	private Action<ServerErrorType> networkErrorDel;
	private long nonce;
	private string uid;

	private static string UIDFilePath
	{
		get { return Path.Combine(Application.persistentDataPath, UIDFileName); }
	}

	/// <summary>
	/// The profile this device logs in as, kept in the UID file; null before the first login.
	/// </summary>
	public string UID
	{
		get
		{
			if (uid == null && File.Exists(UIDFilePath))
			{
				uid = File.ReadAllText(UIDFilePath);
			}
			return uid;
		}
		set
		{
			uid = value;
			File.WriteAllText(UIDFilePath, value);
		}
	}

	/// <summary>
	/// Forgets the profile, so the next login makes a new guest.
	/// </summary>
	public void DeleteUIDFile()
	{
		uid = null;
		File.Delete(UIDFilePath);
	}

	private string DeviceID()
	{
		if (!PlayerPrefs.HasKey(DeviceIDKey))
		{
			PlayerPrefs.SetString(DeviceIDKey, Guid.NewGuid().ToString("N"));
			PlayerPrefs.Save();
		}
		return PlayerPrefs.GetString(DeviceIDKey, null);
	}

	public ServerErrorType GetErrorType()
	{
		return errorType;
	}

	public string GetErrorString()
	{
		return errorString;
	}

	public void RegisterNetworkErrorDel(Action<ServerErrorType> del)
	{
		networkErrorDel = del;
	}

	public void ClearServerError()
	{
		errorType = ServerErrorType.NONE;
		errorString = string.Empty;
	}

	/// <summary>
	/// Takes back the nonce of a request the server refused, so the next request uses it again.
	/// </summary>
	public void RollBackNonce()
	{
		--nonce;
	}

	/// <summary>
	/// Requests waiting, counting the one being sent.
	/// </summary>
	public int RequestsInQueue()
	{
		return queue.Count;
	}

	public void RequestDataFile(string name, Action<string> onData)
	{
		Enqueue(new PendingRequest { operation = "data/" + name, onText = onData });
	}

	/// <summary>
	/// Sends an operation. onReply gets the server's reply when it succeeds; onDone then gets whether an
	/// error occurred. A Login starts the nonces afresh.
	/// </summary>
	public void Request(string operation, JsonData args, Action<JsonData> onReply, Action<bool> onDone)
	{
		Enqueue(new PendingRequest { operation = operation, args = args, onReply = onReply, onDone = onDone });
	}

	private void Enqueue(PendingRequest request)
	{
		queue.Enqueue(request);
		if (queue.Count == 1)
		{
			StartCoroutine(SendQueue());
		}
	}

	private IEnumerator SendQueue()
	{
		while (queue.Count > 0)
		{
			PendingRequest request = queue.Peek();
			UnityWebRequest www = new UnityWebRequest(serverURL + "/" + request.operation, request.args == null ? "GET" : "POST");
			if (request.args != null)
			{
				if (request.operation == "Login")
				{
					nonce = 0;
				}
				if (UID != null)
				{
					request.args["UID"] = UID;
				}
				request.args["DeviceID"] = DeviceID();
				request.args["Nonce"] = ++nonce;
				www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(request.args.ToJson()));
				www.uploadHandler.contentType = "application/json";
			}
			www.downloadHandler = new DownloadHandlerBuffer();

			float sent = Time.realtimeSinceStartup;
			if (forceConnectionError)
			{
				forceConnectionError = false;
				Fail(request, ServerErrorType.NoConnection, "NoConnection:forced");
			}
			else
			{
				yield return www.Send();
				metaConnectivityBestTime = Math.Min(metaConnectivityBestTime, Time.realtimeSinceStartup - sent);
				try
				{
					Receive(request, www);
				}
				catch (Exception e)
				{
					// A failing handler is logged; the requests after it still go.
					Logger.Error("Handling the reply to " + request.operation + " failed", e);
				}
			}
			queue.Dequeue();
		}
	}

	private void Receive(PendingRequest request, UnityWebRequest www)
	{
		if (www.isError)
		{
			Fail(request, ServerErrorType.NetworkError, www.error);
			return;
		}
		string text = Encoding.UTF8.GetString(www.downloadHandler.data);
		if (www.responseCode != 200)
		{
			Fail(request, ServerErrorType.ServerRefused, "ServerRefused:" + text);
			return;
		}
		if (request.onText != null)
		{
			request.onText(text);
			return;
		}
		JsonData reply = JsonMapper.ToObject(text);
		if (((IDictionary)reply).Contains("ErrorType"))
		{
			Fail(request, (ServerErrorType)Enum.Parse(typeof(ServerErrorType), (string)reply["ErrorType"]), (string)reply["ErrorString"]);
			return;
		}
		if (request.onReply != null)
		{
			request.onReply(reply);
		}
		if (request.onDone != null)
		{
			request.onDone(false);
		}
	}

	private void Fail(PendingRequest request, ServerErrorType type, string text)
	{
		Logger.ErrorFormat("Request {0} failed: {1} {2}", request.operation, type, text);
		errorType = type;
		errorString = text;
		if (networkErrorDel != null)
		{
			networkErrorDel(type);
		}
		if (request.onDone != null)
		{
			request.onDone(true);
		}
	}
}
