/*
 * A coroutine that posts an EventEnter request to the server and reports once through the callback
 * on every path. It must be iterated by the caller. Local failures use HLNetEvent codes, and HTTP
 * errors are reported as DeadRequest plus the HTTP code. Server results other than OK are
 * forwarded unchanged. An EventEnterResponse object is delivered only for an OK status whose body
 * parses.
 */
using System.Collections;
using System.Text;
using UnityEngine;

class CTNetEventEnter
{
    public delegate void EventEnterCallback(int status, object value );

    public static IEnumerator send(CTNetTypes.EventEnterRequest eventRequest, EventEnterCallback callback)
    {
        // Without a token, NullArgument is reported and nothing is sent.
        if (CTNet.AuthenticationToken == null)
        {
            callback(HLNetEvent.Status.NullArgument, null);
            yield break;
        }
        StringBuilder sb = new StringBuilder();

        sb.Append(CTNet.BaseURL);
        sb.Append("EventEnter.hl");

        HLNetObjectMap eventDataRequestObject = eventRequest.toObject();

        // Serialization problems, whether a null object or null JSON, are both reported as
        // NullRequest.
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
        // The request is logged and saved as EventEnter.json before sending, and both calls are
        // skipped in Distribution builds.
        CTNet.LogJSON("CTNetEventEnter : request", jsonString);
		CTNet.RecordJSON("EventEnter", jsonString);
		
        // This POST carries HL-Auth, and its body goes through HLNetCrypto.Encode.
        HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);

        //wait for the send to complete
        yield return request.Wait();

         // if an exception happened on the HTTP request
         if (request.exception != null)
        {
            CTNet.LogJSON("CTNetEventEnter : Exception", request.exception.Message);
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
            // The HTTP code is folded into the status, for example a 503 reply gives DeadRequest +
            // 503.
            callback(HLNetEvent.Status.DeadRequest + request.response.status, null);
            yield break;
        }

        //decode the response

        string responseText = HLNetCrypto.Decode(request.response);

        CTNet.LogJSON("CTNetEventEnter : response", responseText);

        HLNetObjectMap serializedObject = (HLNetObjectMap)HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);

        if (serializedObject == null)
        {
            callback(HLNetEvent.Status.ParseResponse, null);
            yield break;
        }
        int status;

        // The status field must be present and readable; otherwise ParseResponseStatus is
        // reported.
        if (serializedObject.deserialize<int>("status", out status, false) == false)
        {
            callback(HLNetEvent.Status.ParseResponseStatus, null);
            yield break;
        }
        if (status == CTNet.Status.OK)
        {
            CTNetTypes.EventEnterResponse postResponse = CTNetTypes.EventEnterResponse.fromObject(serializedObject);
            if (postResponse == null)
            {
                // An OK reply whose body fails to parse becomes ParseBarResponse, still with a
                // null value.
                status = HLNetEvent.Status.ParseBarResponse;
            }
            callback(status, postResponse);
            yield break;
        } else {
            // Non-OK server codes, such as ClaimedByOther, reach the caller with a null value.
            callback(status, null);
        }
    }
}
