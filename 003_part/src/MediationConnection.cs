/*
 * Posts mediation requests to a server and routes the outcome. SendRequest wraps the payload with
 * its controller and action names and starts the PostRequest coroutine on this MonoBehaviour. The
 * coroutine sends a form-encoded body and reports transport and status failures as network_error
 * tracking events. Successful bodies go to HandleResult, which forwards responses for one
 * controller to MediationTrack. Nothing is sent unless MediationHandler.Instance.UseExternalSetup
 * is true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class MediationConnection : MonoBehaviour
{
	public static MediationConnection Conn { get; set; }

	public void SendRequest(           string url,
		                   string      action,
		                   string      controller,
		                   JSONObject  data)
	{
		if (!MediationHandler.Instance.UseExternalSetup)
		{
			return;
		}

		// The envelope keys are short: d holds the payload, c the controller and a the action. The
		// logging and result handlers below read c and a back from this object.
		JSONObject opt = new JSONObject();

		// Add the data as a JSONObject
		opt.AddField("d", data);
		// Add the controller
		opt.AddField("c", controller);
		// Add the action
		opt.AddField("a", action);
		StartCoroutine(PostRequest(url, opt));
	}

	IEnumerator PostRequest(string url, JSONObject jObj)
	{
		UnityWebRequest request = new UnityWebRequest(url, "POST");

		// The body is a single form field named data that carries the URL-escaped JSON text, which
		// matches the form-urlencoded header set below.
		string data = "data=" + WWW.EscapeURL(jObj.Print());
		byte[]            postBytes = new UTF8Encoding().GetBytes(data);
		request.uploadHandler   = new UploadHandlerRaw(postBytes);
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

		yield return request.SendWebRequest();

		if (request.result == UnityWebRequest.Result.ConnectionError ||
		    request.result == UnityWebRequest.Result.ProtocolError)
		{
			SendNetworkErrorTracking(jObj, request.responseCode, request.error);
		}
		else
		{
			Debug.Log("Mediation: Response: " + request.downloadHandler.text);
			// Reached only when Unity reported neither a connection nor a protocol error. Any code
			// above 200 other than 201, such as 204, is still treated as a failure, while 200, 201
			// and lower codes count as success.
			if (request.responseCode != 201 && request.responseCode > 200) // success results - 200,201
			{
				SendNetworkErrorTracking(jObj, request.responseCode, request.error);
				HandleServerResponseFail(jObj);
			}
			else
			{
				yield return null;

				if (request.downloadHandler.data != null)
				{
					string responseData = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
					Debug.Log("Mediation: Response for request (" + jObj.GetField("c").str + "," + jObj.GetField("a").str + "): " + responseData);
					HandleResult(responseData ,jObj);
				}
			}
		}

		// Runs after all three outcomes above, so the request is released once its response has
		// been read.
		request.Dispose();
	}

	void HandleResult(string responseData,JSONObject jObj)
	{
		if (string.IsNullOrEmpty(responseData))
		{
			return;
		}
		
		// Only the "renvator_admon_coe" controller has its response routed to tracking; other
		// responses are logged and dropped.
		if (jObj.GetField("c")
		        .str == "renvator_admon_coe")
		{
			MediationTrack.Instance.HandleServerResponse(responseData);
		}
	}
	void HandleServerResponseFail(JSONObject jObj)
	{
		if (jObj.GetField("c")
		        .str == "renvator_admon_coe")
		{
			MediationTrack.Instance.HandleServerResponseFailed(jObj);
		}
	}

	/// <summary>
	/// Missing request data or absent c/a fields leave empty strings. The record puts the
	/// controller in TrackingEvent, the error text in detail 1, the action in detail 2 and the
	/// status code, as text, in detail 3.
	/// </summary>
	void SendNetworkErrorTracking(JSONObject requestData,  long responseCode = -1, string error = "")
	{
		string requestPath = "";
		string requestController = "";
		if (requestData != null)
		{
			requestPath = requestData.HasField("a") ? requestData.GetField("a").str : "";
			requestController = requestData.HasField("c") ? requestData.GetField("c").str : "";
		}
		
		Tracking tracking = new Tracking
		{
			TrackingCategory = "network_error",
			TrackingEvent = requestController,
			TrackingEventDetail1 = error,
			TrackingEventDetail2 = requestPath,
			TrackingEventDetail3 = responseCode.ToString()
		};
		MediationTrack.Instance.TrackCounter(tracking);
	}
}
