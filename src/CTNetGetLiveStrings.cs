/*
 * A coroutine that fetches server-supplied strings for the device locale with an authenticated
 * GET. It reports through the callback once on every path. Failures use HLNetEvent codes, non-OK
 * server codes pass through, and a GetLiveStringsResponse is delivered only for an OK status whose
 * body parses. The caller must iterate it for anything to happen.
 */
using System.Collections;
using System.Text;
using UnityEngine;

class CTNetGetLiveStrings
{
    public delegate void GetLiveStringsCallback(int status, object value );

    public static IEnumerator send(GetLiveStringsCallback callback)
    {
        // Nothing is sent when no token is set; NullArgument is reported instead.
        if (CTNet.AuthenticationToken == null)
        {
            callback(HLNetEvent.Status.NullArgument, null);
            yield break;
        }
        StringBuilder sb = new StringBuilder();

        sb.Append(CTNet.BaseURL);
        sb.Append("GetLiveStrings.hl?locale=");
        // The locale text is appended to the query string as is, with no URL escaping.
        sb.Append(AlleLor.Utils.GetDeviceLocale());

        HLNetHTTPRequest request = CTNet.CreateGetRequest(sb.ToString());

        //wait for the send to complete
        yield return request.Wait();

         // if an exception happened on the HTTP request
         if (request.exception != null)
        {
            CTNet.LogJSON("CTNetGetLiveStrings : Exception", request.exception.Message);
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
            // For example, a 500 reply is reported as DeadRequest + 500.
            callback(HLNetEvent.Status.DeadRequest + request.response.status, null);
            yield break;
        }

        //decode the response

        string responseText = HLNetCrypto.Decode(request.response);

        CTNet.LogJSON("CTNetGetLiveStrings : response", responseText);
        
        HLNetObjectMap serializedObject = (HLNetObjectMap)HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);

        if (serializedObject == null)
        {
            callback(HLNetEvent.Status.ParseResponse, null);
            yield break;
        }
        int status;

        // Without a readable status field the reply is reported as ParseResponseStatus.
        if (serializedObject.deserialize<int>("status", out status, false) == false)
        {
            callback(HLNetEvent.Status.ParseResponseStatus, null);
            yield break;
        }

        if (status == CTNet.Status.OK)
        {
            CTNetTypes.GetLiveStringsResponse getEventsResponse = CTNetTypes.GetLiveStringsResponse.fromObject(serializedObject);
            if (getEventsResponse == null)
            {
                // An OK body that fails to parse is reported as ParseBarResponse with a null
                // value.
                status = HLNetEvent.Status.ParseBarResponse;
            }
            callback(status, getEventsResponse);
            yield break;
        } else {
            // Any other server status reaches the caller unchanged, with no response object.
            callback(status, null);
        }
    }
}
