/*
 * A coroutine that posts an EventData request and reports through the callback once on every path;
 * it must be iterated to run. A missing token, an empty request, an HTTP exception, a missing or
 * non-200 response and parse failures each map to an HLNetEvent code. A non-OK server status is
 * passed through. An EventDataResponse is delivered only when the server says OK and the body
 * parses.
 */
using System.Collections;
using System.Text;
using UnityEngine;

class CTNetEventData
{
    public delegate void EventDataCallback(int status, object value );

    public static IEnumerator send(CTNetTypes.EventDataRequest eventDataRequest, EventDataCallback callback)
    {
        // Stops before any request is built when there is no token.
        if (CTNet.AuthenticationToken == null)
        {
            callback(HLNetEvent.Status.NullArgument, null);
            yield break;
        }
        StringBuilder sb = new StringBuilder();

        sb.Append(CTNet.BaseURL);
        sb.Append("EventData.hl");

        HLNetObjectMap eventDataRequestObject = eventDataRequest.toObject();

        // A null request object or failed encoding both report NullRequest.
        if (eventDataRequestObject == null)
        {
            callback(HLNetEvent.Status.NullRequest, null);
            yield break;
        }
        string jsonString = HLNetJSONSerializer.Encode(eventDataRequestObject);

        if (jsonString == null)
        {
            callback(HLNetEvent.Status.NullRequest, null);
            yield break;
        }
        // The request JSON is logged and recorded before sending, outside Distribution builds.
        CTNet.LogJSON("CTNetEventData : request", jsonString);
		CTNet.RecordJSON("EventData", jsonString);
		
        // The request is sent with the auth header. The body is encoded, and compressed when
        // Encode chooses to.
        HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);

        //wait for the send to complete
        yield return request.Wait();

         // if an exception happened on the HTTP request
         if (request.exception != null)
        {
            CTNet.LogJSON("CTNetEventData : Exception", request.exception.Message);
            callback(HLNetEvent.Status.Exception, null);
            yield break;
        }

        //did the request complete?
        if (request.response == null)
        {
            callback(HLNetEvent.Status.DeadRequest, null);
            yield break;
        }

        //is the response status available and valid
        if (request.response.status != 200)
        {
            // Non-200 replies report DeadRequest plus the HTTP code, for example 404 gives
            // DeadRequest + 404.
            callback(HLNetEvent.Status.DeadRequest + request.response.status, null);
            yield break;
        }

        //decode the response

        string responseText = HLNetCrypto.Decode(request.response);

        CTNet.LogJSON("CTNetEventData : response", responseText);

        HLNetObjectMap serializedObject = (HLNetObjectMap)HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);

        if (serializedObject == null)
        {
            callback(HLNetEvent.Status.ParseResponse, null);
            yield break;
        }
        int status;

        // Without a readable status field the response is rejected as ParseResponseStatus.
        if (serializedObject.deserialize<int>("status", out status, false) == false)
        {
            callback(HLNetEvent.Status.ParseResponseStatus, null);
            yield break;
        }
        // The full response is parsed only on OK. Any other server code is forwarded with a null
        // value.
        if (status == CTNet.Status.OK)
        {
            CTNetTypes.EventDataResponse postResponse = CTNetTypes.EventDataResponse.fromObject(serializedObject);
            if (postResponse == null)
            {
                // Marks a failed parse of an OK body so the caller does not see OK with a null
                // value.
                status = HLNetEvent.Status.ParseBarResponse;
            }
            callback(status, postResponse);
            yield break;
        } else {
            callback(status, null);
        }
    }
}
