/*
 * Posts a CustomFriendRequest to the RemoveCustomFriend.hl endpoint as an authenticated JSON POST
 * and hands the outcome to a callback. It goes through the same stages as the notification post:
 * token check, request serialization, waiting on the HTTP request, decoding, reading the top-level
 * status, then parsing a CustomFriendResponse. A stage that fails ends the coroutine with a status
 * for that stage and a null value.
 */
using System.Collections;
using System.Text;
using UnityEngine;

class CTNetRemoveCustomFriend
{
    public delegate void RemoveCustomFriendCallback(int status, object value );

    /// <summary>
    /// callback fires once per completed run; a caller that stops advancing the enumerator during
    /// the wait gets no callback at all.
    /// </summary>
    public static IEnumerator send(CTNetTypes.CustomFriendRequest friendRequest, RemoveCustomFriendCallback callback)
    {
        if (CTNet.AuthenticationToken == null)
        {
            callback(HLNetEvent.Status.NullArgument, null);
            yield break;
        }
        StringBuilder sb = new StringBuilder();

        sb.Append(CTNet.BaseURL);
        sb.Append("RemoveCustomFriend.hl");

        HLNetObjectMap friendRequestObject = friendRequest.toObject();

        if (friendRequestObject == null)
        {
            callback(HLNetEvent.Status.NullRequest, null);
            yield break;
        }
        string jsonString = HLNetJSONSerializer.Encode(friendRequestObject);

        // A null from toObject and a null encoding both report NullRequest, so the two cannot be
        // told apart from the status.
        if (jsonString == null)
        {
            callback(HLNetEvent.Status.NullRequest, null);
            yield break;
        }
        CTNet.LogJSON("CTNetRemoveCustomFriend : request", jsonString);
		CTNet.RecordJSON("RemoveCustomFriend", jsonString);
		
        HLNetHTTPRequest request = CTNet.CreatePostRequest(sb.ToString(), jsonString, true);

        //wait for the send to complete
        yield return request.Wait();

         // if an exception happened on the HTTP request
         if (request.exception != null)
        {
            CTNet.LogJSON("CTNetRemoveCustomFriend : Exception", request.exception.Message);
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
            callback(HLNetEvent.Status.DeadRequest + request.response.status, null);
            yield break;
        }

        //decode the response

        string responseText = HLNetCrypto.Decode(request.response);

        CTNet.LogJSON("CTNetRemoveCustomFriend : response", responseText);

        HLNetObjectMap serializedObject = (HLNetObjectMap)HLNetJSONSerializer.Decode<HLNetObjectMap>(responseText);

        if (serializedObject == null)
        {
            callback(HLNetEvent.Status.ParseResponse, null);
            yield break;
        }
        int status;

        // status is read from the top-level map before any typed parsing; if it cannot be read,
        // the call ends with ParseResponseStatus.
        if (serializedObject.deserialize<int>("status", out status, false) == false)
        {
            callback(HLNetEvent.Status.ParseResponseStatus, null);
            yield break;
        }
        if (status == CTNet.Status.OK)
        {
            // CustomFriendResponse must read status, result and playerId, so an OK reply that
            // fails on playerId still ends as ParseBarResponse; on success, Result has to be
            // checked to see whether the friend was actually removed.
            CTNetTypes.CustomFriendResponse postResponse = CTNetTypes.CustomFriendResponse.fromObject(serializedObject);
            if (postResponse == null)
            {
                status = HLNetEvent.Status.ParseBarResponse;
            }
            callback(status, postResponse);
            yield break;
        } else {
            callback(status, null);
        }
    }
}
