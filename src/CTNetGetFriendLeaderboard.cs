/*
 * A coroutine that fetches the friend leaderboard with an authenticated GET and reports through
 * the callback once on every path. It sends no body, so only exceptions and the decoded response
 * are logged. Transport and parse failures use HLNetEvent codes, and other server codes pass
 * through unchanged. A GetFriendLeaderboardResponse is delivered only when the status is OK and
 * the body parses.
 */
using System.Collections;
using System.Text;
using UnityEngine;

class CTNetGetFriendLeaderboard
{
    public delegate void GetFriendLeaderboardCallback(int status, object value );

    public static IEnumerator send(GetFriendLeaderboardCallback callback)
    {
        // Missing authentication is reported as NullArgument before any URL is built.
        if (CTNet.AuthenticationToken == null)
        {
            callback(HLNetEvent.Status.NullArgument, null);
            yield break;
        }
        StringBuilder sb = new StringBuilder();

        sb.Append(CTNet.BaseURL);
        sb.Append("GetFriendLeaderboard.hl");

        // A plain GET with the token header and no query parameters.
        HLNetHTTPRequest request = CTNet.CreateGetRequest(sb.ToString());

        //wait for the send to complete
        yield return request.Wait();

         // if an exception happened on the HTTP request
         if (request.exception != null)
        {
            CTNet.LogJSON("CTNetGetFriendLeaderboard : Exception", request.exception.Message);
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
            // The HTTP code rides on DeadRequest, for example a 404 reply gives DeadRequest + 404.
            callback(HLNetEvent.Status.DeadRequest + request.response.status, null);
            yield break;
        }

        //decode the response

        string responseText = HLNetCrypto.Decode(request.response);

        CTNet.LogJSON("CTNetGetFriendLeaderboard : response", responseText);
        
        HLNetObjectMap serializedObject = (HLNetObjectMap)HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);

        if (serializedObject == null)
        {
            callback(HLNetEvent.Status.ParseResponse, null);
            yield break;
        }
        int status;

        // The status field decides everything that follows, and if it cannot be read the reply is
        // rejected.
        if (serializedObject.deserialize<int>("status", out status, false) == false)
        {
            callback(HLNetEvent.Status.ParseResponseStatus, null);
            yield break;
        }

        if (status == CTNet.Status.OK)
        {
            CTNetTypes.GetFriendLeaderboardResponse getEventsResponse = CTNetTypes.GetFriendLeaderboardResponse.fromObject(serializedObject);
            if (getEventsResponse == null)
            {
                // A parse failure on an OK reply is reported as ParseBarResponse rather than OK.
                status = HLNetEvent.Status.ParseBarResponse;
            }
            callback(status, getEventsResponse);
            yield break;
        } else {
            // Non-OK server statuses are passed through without a response object.
            callback(status, null);
        }
    }
}
