/*
 * Collects named analytics events as JSON, merges in shared properties and the user identity, and
 * sends each event as a base64 query string in its own GET request. Events tracked before identify
 * supplies a user id wait in incompleteQueue; later events go straight to a bounded send queue.
 * flushQueue drains that queue while fewer than maxConcurrentRequests requests are in flight. Each
 * finished request triggers another flush, so the queue keeps draining until it is empty. A failed
 * request puts its payload back at the front. timedActions, when run as a coroutine, tracks a
 * heartbeat and flushes at a fixed interval.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System;

public class Phantasm : MonoBehaviour
{
	#region Constants
	public const string TEST_SERVER_URL = "http://phantasm-test.example/t";
	public const string PROD_SERVER_URL = "http://phantasm.example/t";
	#endregion

	#region Delegates
	public delegate void callback(ref JSONObject evt);
	public delegate void logger(string _msg);
	#endregion

	#region Properties
	public bool useAsserts = true;
	public bool verbose = true;
	public logger externalLog;
	public int maxConcurrentRequests = 2;
	public int maxQueuedEvents = 1000;
	public int flushInterval = 90;
	public string serverUrl = PROD_SERVER_URL;

	private JSONObject properties;
	private List<JSONObject> incompleteQueue = null;
	private List<string> queue = new List<string>();
	private IEnumerator intervalCoroutine;
	private int currentRequests = 0;

	public uint numLoads = 0;
	public callback sendCallback = null;
	#endregion

	#region Static properties
	static uint intervalHandle = 0;
	static Regex base64Plus = new Regex("\\+");
	static Regex base64Slash = new Regex("/");
	#endregion

	#region Public Methods
	void Start()
	{
		Setup("YOUR_APP_ID", "1");
	}

	public void Setup(string appId, string appVersion)
	{
	}

	IEnumerator timedActions(int _seconds)
	{
		while (true)
		{
			yield return new WaitForSeconds(_seconds);
			track("heartbeats", null);
			flushQueue();
		}
	}

	/// <summary>
	/// Reads properties, which identify creates, so identify must run before track. Shared
	/// properties fill only keys the caller did not set, but app_id and a non-empty user_id always
	/// overwrite.
	/// </summary>
	public void track(string name, JSONObject _params = null)
    {
    	assert(!string.IsNullOrEmpty(name), new string[] {"Empty name", name});
    	log(new string[] {"track", name});
    	if (_params == null)
    	{
    		_params = new JSONObject();
    	}
    	if (incompleteQueue == null)
    	{
    		incompleteQueue = new List<JSONObject>();
    	}
    	
    	foreach (string k in properties.keys)
    	{
    		if (!_params.HasField(k))
    		{
    			_params[k] = properties[k];
    		}
    	}

		_params["app_id"] = properties["app_id"];
		if (properties.HasField("user_id") && !string.IsNullOrEmpty(properties["user_id"].str))
		{
			_params["user_id"] = properties["user_id"];
		}
		
    	_params.SetField("name", name);
    	// Client time in whole seconds since the Unix epoch, sent as a string.
    	TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
    	int secs = (int)t.TotalSeconds;
    	_params.SetField("utc_client", secs.ToString());
    	
		if (!properties.HasField("user_id") || string.IsNullOrEmpty(properties["user_id"].str))
    	{
    		incompleteQueue.Add(_params);
    	}
    	else
    	{
    		// push to queue
    		pushEvent(_params);
    	}
    }

    private void pushEvent(JSONObject evt)
    {
		string copy = evt.ToString();
		log(new string[] {"pushing event onto queue", copy});
    	// The callback gets the event by ref after the log copy is made, so it can change or
    	// replace what gets serialized.
    	if (sendCallback != null)
    	{
    		sendCallback(ref evt);
    	}

		string serializedEvent = toJsonBase64(evt);
		// Oldest entries are dropped while the queue is longer than maxQueuedEvents, then the new
		// event is appended.
		while (queue.Count > maxQueuedEvents)
		{
			queue.RemoveAt(0);
		}
		queue.Add(serializedEvent);
    }
    
    private string toJsonBase64(JSONObject JSONEvent)
    {
    	string serializedEvent = JSONEvent.ToString();
		byte[] encoded = Encoding.UTF8.GetBytes(serializedEvent);
		string result = Convert.ToBase64String(encoded);
		// Swaps + and / for - and _; any = padding stays and is escaped later by buildGetUrl.
		result = base64Plus.Replace(result, "-");
		result = base64Slash.Replace(result, "_");
		return result;
    }

	private void flushQueue()
    {
    	log(new string [] { "putting requests on the wire"});
    	// Nothing is sent until both user_id and app_id are present.
    	if (properties.HasField("user_id") && properties["user_id"] != null && properties.HasField("app_id") && properties["app_id"] != null && queue.Count > 0)
    	{
	    	while (queue.Count > 0 && currentRequests < maxConcurrentRequests)
    		{
	    		string serialized = queue[0];
    			queue.RemoveAt(0);
				sendEvent(serialized);
    		}
    	}
    }

    private string buildGetUrl(string serialized)
    {
    	return serverUrl + "?" + Uri.EscapeDataString(serialized);
    }

    private void requestDone()
    {
    	log(new string[] {"request done"});
    	currentRequests--;
    	if (currentRequests < 0)
    	{
    		currentRequests = 0;
    	}
    	// Each completion frees a slot, which this flush refills from the queue.
    	if (currentRequests < maxConcurrentRequests)
    	{
    		flushQueue();
    	}
    }

    private IEnumerator WaitForWWW(WWW request, string serialized)
	{
		yield return request;

		if (!string.IsNullOrEmpty(request.error))
		{
			log(new string[] {"WWW error", request.error, serialized});

			// The failed event goes to the front, so the next flush sends it before newer ones.
			queue.Insert(0, serialized);
		}
		
		requestDone();
	}

    private void sendEvent(string serialized)
    {
    	log(new string[] {"sending event", currentRequests.ToString(), serialized});
		string req = buildGetUrl(serialized);
		
    	// Counted before the request starts, so the loop in flushQueue sees the slot as taken.
    	currentRequests++;
		
		WWW _www = new WWW(req);
		
		StartCoroutine(WaitForWWW(_www, serialized));
    }

    private void log(params string[] msgs)
    {
    	if (!verbose)
    	{
    		return;
    	}

    	TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
    	int secs = (int)t.TotalSeconds;

    	string ulogmsg = "Phantasm " + secs + ": " + string.Join(" ", msgs);
		if (externalLog != null)
		{
			externalLog(ulogmsg);
		}
    }

    private void assert(bool truth, params string[] msgs)
    {
    	if (!useAsserts)
    	{
    		return;
    	}
    	if (!truth)
    	{
			throw new ArgumentException(string.Join(" ", msgs));
		}
    }

    /// <summary>
    /// Each pass turns two random bytes into four hex digits and adds a dash after digits 8, 12, 16
    /// and 20; for example, 0x1A and 0x2B give "1A2B". When Main.getSteamId returns null, 32 digits
    /// come out as 8-4-4-4-12. Otherwise the loop stops at 16 digits, which end with a dash.
    /// </summary>
    public string generateRandomId()
    {
    	string uuid = String.Empty;

		string steam_16 = null;

		steam_16 = Main.getSteamId();
		
		int i = 0;
		
		System.Security.Cryptography.RandomNumberGenerator rn = System.Security.Cryptography.RandomNumberGenerator.Create();
		byte[] _bytes = new byte[2];
		while (i < 16 || (steam_16 == null && i < 32))
		{
			rn.GetBytes(_bytes);
			int _val = (_bytes[0] << 8) | _bytes[1];
			string x = _val.ToString("X4");
			
			uuid += x;
			i += 4;
			
			if (i == 8 || i == 12 || i == 16 || i == 20)
			{
				uuid += "-";
			}
		}
    	
    	return uuid;
    }

    public void setProperty(string name, string value)
    {
    	properties.SetField(name, value);
    }
    
    public string createUserId()
    {
    	return generateRandomId();
    }

    public void identify(string userId)
    {
    	if (properties == null)
    	{
    		properties = new JSONObject();
    	}
    	assert(!string.IsNullOrEmpty(userId), new string[] {"Empty user id", userId});
    	
		// The first user id wins: a different id given later is ignored, while the same id again
		// re-sends anything in the incomplete queue.
		if (properties.HasField("user_id") && properties["user_id"].str != userId)
		{
			return;
		}
		
    	properties.SetField("user_id", userId);
    	log(new string[] {"user identified as " + userId});
    	
		if (incompleteQueue != null)
		{
	    	foreach (JSONObject e in incompleteQueue)
    		{
    			e.SetField("user_id", userId);
    			pushEvent(e);
    		}
    		incompleteQueue.Clear();
		}
    }
    
    public string getSDK()
    {
    	return "as0";
    }

    public void unsetProperty(string name)
    {
    }
    
    public string getSaveData()
    {
    	return string.Empty;
    }
    
    public void loadSaveData(string saved)
    {
    }
    #endregion
}
