/*
 * Sends a bodyless GET to KeepAlive.hl under the current login and reports through a single
 * callback call. An exception, a missing response, a non-200 code, an unparseable body or a
 * missing status each end early with their own status code. An OK status yields a
 * KeepAliveResponse.
 */
using System.Collections;
using System.Text;
using UnityEngine;

class CTNetKeepAlive
{
    public delegate void KeepAliveCallback(int status, object value );

    public static IEnumerator send(KeepAliveCallback callback)
    {
        // With no token there is no session to keep alive, so NullArgument is reported and nothing
        // is sent.
        if (CTNet.AuthenticationToken == null)
        {
            callback(HLNetEvent.Status.NullArgument, null);
            yield break;
        }
        StringBuilder sb = new StringBuilder();

        sb.Append(CTNet.BaseURL);
        sb.Append("KeepAlive.hl");

        HLNetHTTPRequest request = CTNet.CreateGetRequest(sb.ToString());

        //wait for the send to complete
        yield return request.Wait();

         // if an exception happened on the HTTP request
         if (request.exception != null)
        {
            // The exception's message is logged before reporting, since the callback only receives
            // the Exception status.
            CTNet.LogJSON("CTNetKeepAlive : Exception", request.exception.Message);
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
            // The HTTP code rides on top of DeadRequest; for example, 503 reports DeadRequest +
            // 503.
            callback(HLNetEvent.Status.DeadRequest + request.response.status, null);
            yield break;
        }

        //decode the response

        string responseText = HLNetCrypto.Decode(request.response);

        CTNet.LogJSON("CTNetKeepAlive : response", responseText);
        
        HLNetObjectMap serializedObject = (HLNetObjectMap)HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);

        if (serializedObject == null)
        {
            callback(HLNetEvent.Status.ParseResponse, null);
            yield break;
        }
        int status;

        if (serializedObject.deserialize<int>("status", out status, false) == false)
        {
            callback(HLNetEvent.Status.ParseResponseStatus, null);
            yield break;
        }

        // Only CTNet.Status.OK builds a response; any other status is handed back as is with null.
        if (status == CTNet.Status.OK)
        {
            CTNetTypes.KeepAliveResponse keepAliveResponse = CTNetTypes.KeepAliveResponse.fromObject(serializedObject);
            if (keepAliveResponse == null)
            {
                // OK but unparseable bodies become ParseBarResponse, with a null value.
                status = HLNetEvent.Status.ParseBarResponse;
            }
            callback(status, keepAliveResponse);
            yield break;
        } else {
            callback(status, null);
        }
    }
}
