/*
 * Keeps the player's message inbox and a persisted outbox in step with the game server. Login and
 * keep-alive responses trigger a fetch when the server reports newer messages, and each fetch
 * replaces the inbox and raises events. Outgoing sends and deletes queue in m_outbox, are written
 * to and read back from the property store through its save and load events, and Update posts them
 * one at a time, keeping m_currentOutgoing set until the post callback clears it.
 */
using System;
using System.Collections.Generic;

using SonicDash;
using SonicDash.Utils;

using UnityEngine;

public class ServerDispatchMessages : MonoSingleton<ServerDispatchMessages>
{
    /// <summary>
    /// Read-only view over one server message item; FromUser stays null until ResolveUser finds a
    /// matching friend or the local player.
    /// </summary>
    public class MessageEntry
    {
        CTNetTypes.MessageItem m_messageItem;
        SLSocialUser m_fromUser;

        public MessageEntry(CTNetTypes.MessageItem item)
        {
            m_messageItem = item;
        }

        public long MessageID
        {
            get
            {
                return m_messageItem.MessageId;
            }
        }

        public long FromID
        {
            get
            {
                return m_messageItem.FromId;
            }
        }

        public int MessageType
        {
            get
            {
                // MessageType packs two values: the low four bits are the type and the rest, taken
                // by dividing by 16, the event id. For example 53 gives type 5 and event 3.
                return m_messageItem.MessageType & 15;
            }
        }

        public int EventId
        {
            get
            {
                return m_messageItem.MessageType / 16;
            }
        }

        public string Caption
        {
            get
            {
                return m_messageItem.MessageCaption;
            }
        }

        public string Body
        {
            get
            {
                return m_messageItem.MessageBody;
            }
        }

        public int Flags
        {
            get
            {
                return m_messageItem.MessageFlags;
            }
        }

        public string GiftProductId
        {
            get
            {
                return m_messageItem.GiftProductId;
            }
        }

        public int GiftQuantity
        {
            get
            {
                return m_messageItem.GiftQuantity;
            }
        }

        public SLSocialUser FromUser
        {
            get
            {
                return m_fromUser;
            }
        }

        /// <summary>
        /// A friend's Facebook id is preferred and the Game Center id used only when it is null; if
        /// the sender is neither a friend nor the local player, m_fromUser keeps its previous
        /// value.
        /// </summary>
        public void ResolveUser()
        {
            CTNetTypes.ActiveFriend activeFriend = ServerDispatch.FriendsDispatch.FindUser(m_messageItem.FromId);
            if (activeFriend != null)
            {
                string userId = activeFriend.FacebookId;
                if (userId == null)
                {
                    userId = activeFriend.GamecenterId;
                }
                m_fromUser = ServerDispatch.FriendsDispatch.FindSocialUser(userId);
            }
            else if (m_messageItem.FromId == ServerDispatch.LocalPlayerID)
            {
                m_fromUser = SLPluginSocial.Me;
            }
        }
    }

    /// <summary>
    /// Save keys; the {0} placeholder is the outbox index, so the type of the fourth entry is
    /// stored as ServerDispatch_Outbox3_Type.
    /// </summary>
    const string SaveProperty_OutboxCount = "ServerDispatch_OutboxCount";
    const string SaveProperty_Outbox_Type = "ServerDispatch_Outbox{0}_Type";
    const string SaveProperty_Outbox_FromPlayerId = "ServerDispatch_Outbox{0}_FromPlayerId";
    const string SaveProperty_Outbox_ToPlayerId = "ServerDispatch_Outbox{0}_ToPlayerId";
    const string SaveProperty_Outbox_MessageType = "ServerDispatch_Outbox{0}_MessageType";
    const string SaveProperty_Outbox_MessageFlags = "ServerDispatch_Outbox{0}_MessageFlags";
    const string SaveProperty_Outbox_MessageData = "ServerDispatch_Outbox{0}_MessageData";
    const string SaveProperty_Outbox_GiftProductId = "ServerDispatch_Outbox{0}_GiftProductId";
    const string SaveProperty_Outbox_GiftQuantity = "ServerDispatch_Outbox{0}_GiftQuantity";
    const string SaveProperty_Outbox_Marker = "ServerDispatch_Outbox{0}_MsgMarker";

    /// <summary>
    /// Null until the first fetch completes, and replaced with a new list on each fetch.
    /// </summary>
    List<MessageEntry> m_messages;

    List<OutgoingMessage> m_outbox = new List<OutgoingMessage>();
    OutgoingMessage m_currentOutgoing = null;

    /// <summary>
    /// Highest message id the server has reported; a keep-alive fetches only when its id is greater
    /// than this.
    /// </summary>
    long m_lastMessageId = 0L;
    /// <summary>
    /// Highest id among the last fetched messages, used to decide whether a fetch brought something
    /// new.
    /// </summary>
    long m_lastFetchedMessageId;

    public static List<MessageEntry> Messages
    {
        get
        {
            return ServerDispatchMessages.Instance.m_messages;
        }
    }

    public static long LastFetchedMessageId
    {
        get
        { 
            return ServerDispatchMessages.Instance.m_lastFetchedMessageId; 
        }
    }

    public void OnLogin(CTNetTypes.LoginResponse loginResponse)
    {
        m_lastMessageId = loginResponse.LatestMessageId;

        // The inbox is fetched at login only when the server reports at least one message.
        if (loginResponse.LatestMessageCount > 0)
        {
            ServerDispatchMessages.Instance.DoFetchMessages();
        }
    }

    public void OnKeepAlive(CTNetTypes.KeepAliveResponse keepAliveResponse)
    {
        // An equal or lower keep-alive id skips the fetch, so repeated keep-alives don't refetch.
        if (m_lastMessageId < keepAliveResponse.LastMessageId)
        {
            m_lastMessageId = keepAliveResponse.LastMessageId;
            ServerDispatchMessages.Instance.DoFetchMessages();
        }
    }

    public static void RefreshMessageInbox()
    {
        // While offline nothing is fetched or queued for later.
        if (ServerDispatch.IsServerOnline())
        {
            ServerDispatchMessages.Instance.DoFetchMessages();
        }
    }

    public void DeleteMessage(long messageId)
    {
        OutgoingMessage message = new OutgoingMessage
        {
            m_type = OutgoingMessage.OutgoingType.Delete,
            m_fromPlayerId = ServerDispatch.LocalPlayerID,
            m_toPlayerId = messageId
        };
        
        // The marker puts 1 at bit 48 and the current Unix time in the low 48 bits (the mask is
        // 2^48 - 1): a time of 1,000 gives 281,474,976,711,656.
        long marker = 1L;
        marker <<= 48;
        marker |= Utilities.ToUnixTime(DateTime.UtcNow) & 281474976710655L;
        message.m_messageMarker = marker;
        
        m_outbox.Add(message);
        HLPropertyStore.Save();
    }

    protected override void Awake()
    {
        base.Awake();

        // These match the Event_OnPropertyStoreSave and Event_OnPropertyStoreLoad handlers below,
        // which write m_outbox to the property list and rebuild it from one.
        HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
        HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
    }

    void Start()
    {
            
    }
        
	void Update ()
    {
        // The saved outbox goes out one message at a time while online, each at most once a
        // session.
        if (m_currentOutgoing == null && ServerDispatch.IsServerOnline())
        {
            // Find returns the first entry not yet tried this session, so the queue is posted in
            // insertion order.
            m_currentOutgoing = m_outbox.Find(m => !m.m_sentAttemptThisSession);
            if (m_currentOutgoing != null)
            {
                m_currentOutgoing.m_sentAttemptThisSession = true;
                DoPostMessage();
            }
        }
	}

    void Event_OnPropertyStoreSave(HLPropertyList propertyList)
    {
        // The count is stored first so the load side knows how many indexes to read.
        // m_sentAttemptThisSession isn't saved, so every reloaded message is eligible to be posted
        // again.
        propertyList.AddProperty<int>(SaveProperty_OutboxCount, m_outbox.Count);
        for (int i = 0; i < m_outbox.Count; ++i)
        {
            OutgoingMessage message = m_outbox[i];

            propertyList.AddProperty<int>(string.Format(SaveProperty_Outbox_Type, i), (int)message.m_type);
            propertyList.AddProperty<long>(string.Format(SaveProperty_Outbox_FromPlayerId, i), message.m_fromPlayerId);
            propertyList.AddProperty<long>(string.Format(SaveProperty_Outbox_ToPlayerId, i), message.m_toPlayerId);
            propertyList.AddProperty<int>(string.Format(SaveProperty_Outbox_MessageType, i), message.m_messageType);
            propertyList.AddProperty<int>(string.Format(SaveProperty_Outbox_MessageFlags, i), message.m_messageFlags);
            propertyList.AddProperty<string>(string.Format(SaveProperty_Outbox_MessageData, i), message.m_messageData);
            propertyList.AddProperty<string>(string.Format(SaveProperty_Outbox_GiftProductId, i), message.m_giftProductId);
            propertyList.AddProperty<int>(string.Format(SaveProperty_Outbox_GiftQuantity, i), message.m_giftQuantity);
            propertyList.AddProperty<long>(string.Format(SaveProperty_Outbox_Marker, i), message.m_messageMarker);
        }
    }

    void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
    {
        int outboxCount = 0;
        if (propertyList.PropertyValid(SaveProperty_OutboxCount))
        {
            outboxCount = propertyList.AsInt(SaveProperty_OutboxCount);
        }
            
        // Clearing first means the outbox ends up holding only the stored entries; a missing key
        // leaves that field at its OutgoingMessage default, e.g. Send for the type.
        m_outbox.Clear();
        for (int i = 0; i < outboxCount; ++i)
        {
            OutgoingMessage message = new OutgoingMessage();

            string key = string.Format(SaveProperty_Outbox_Type, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_type = (OutgoingMessage.OutgoingType)propertyList.AsInt(key);
            }

            key = string.Format(SaveProperty_Outbox_FromPlayerId, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_fromPlayerId = propertyList.AsLong(key);
            }
            
            key = string.Format(SaveProperty_Outbox_ToPlayerId, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_toPlayerId = propertyList.AsLong(key);
            }

            key = string.Format(SaveProperty_Outbox_MessageType, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_messageType = propertyList.AsInt(key);
            }
            
            key = string.Format(SaveProperty_Outbox_MessageFlags, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_messageFlags = propertyList.AsInt(key);
            }
            
            key = string.Format(SaveProperty_Outbox_MessageData, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_messageData = propertyList.AsString(key);
            }

            key = string.Format(SaveProperty_Outbox_GiftProductId, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_giftProductId = propertyList.AsString(key);
            }

            key = string.Format(SaveProperty_Outbox_GiftQuantity, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_giftQuantity = propertyList.AsInt(key);
            }

            key = string.Format(SaveProperty_Outbox_Marker, i);
            if (propertyList.PropertyValid(key))
            {
                message.m_messageMarker = propertyList.AsLong(key);
            }

            m_outbox.Add(message);
        }

    }

    private void DoFetchMessages()
    {
        // The coroutine runs on this MonoBehaviour and reports through GetMessagesCallback.
        StartCoroutine(CTNetGetMessages.send(GetMessagesCallback));
    }

    public void OnMessageArrayReceived(CTNetTypes.MessageItem[] messages)
    {
        // The inbox is rebuilt from scratch; an empty array leaves an empty list and a maximum id
        // of 0.
        m_messages = new List<MessageEntry>();
        long maxMessageNumber = 0;
        foreach (CTNetTypes.MessageItem item in messages)
        {
            MessageEntry entry = new MessageEntry(item);
            m_messages.Add(entry);

            if (entry.MessageID > maxMessageNumber)
            {
                maxMessageNumber = entry.MessageID;
            }
        }

        // The new-message event needs an earlier fetch with a nonzero maximum: going from 40 to 42
        // raises it, while the first fetch after start, with a previous value of 0, only raises
        // OnInboxMessagesFetched.
        if(maxMessageNumber != m_lastFetchedMessageId && m_lastFetchedMessageId != 0L)
        {
            HLEventDispatch.GenerateEvent("OnInboxMessagesHasNewMessage");
        }
        m_lastFetchedMessageId = maxMessageNumber;

        HLEventDispatch.GenerateEvent("OnInboxMessagesFetched");
    }
        
    public void GetMessagesCallback(int status, object value)
    {
        // Only status 0 updates the inbox; any other status leaves the previous messages in place.
        if (status == 0)
        {
            CTNetTypes.GetMessagesResponse messageResponse = value as CTNetTypes.GetMessagesResponse;
            OnMessageArrayReceived(messageResponse.Messages);
        }
    }

    void DoPostMessage()
    {
        // A delete goes out the same way: its marker's top bits say so, and ToId names the message.
        {
            CTNetTypes.PostMessageRequest request = new CTNetTypes.PostMessageRequest();
            request.Message = new CTNetTypes.MessageItem();

            // BuildType is set only for development and QA builds and left at its default
            // otherwise.
            if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Development)
            {
                request.BuildType = "dev";
            }
            if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.QA)
            {
                request.BuildType = "qa";
            }

            string playersName = string.Empty;
            if (SLPluginSocial.LocalLoggedIn(SLSocialNetworkType.GameCenter))
            {
                playersName = SLPluginSocial.LocalUser(SLSocialNetworkType.GameCenter).name;
            }
            // Facebook is checked second, so its name wins when the player is logged into both
            // networks; with neither, an empty name is sent.
            if (SLPluginSocial.LocalLoggedIn(SLSocialNetworkType.Facebook))
            {
                playersName = SLPluginSocial.LocalUser(SLSocialNetworkType.Facebook).name;
            }
            request.PlayerFullName = playersName;

            request.Message.MessageCaption = string.Empty;
            request.Message.MessageBody = m_currentOutgoing.m_messageData;
            request.Message.MessageType = m_currentOutgoing.m_messageType;
            request.Message.MessageFlags = m_currentOutgoing.m_messageFlags;
            request.Message.GiftProductId = m_currentOutgoing.m_giftProductId;
            request.Message.GiftQuantity = m_currentOutgoing.m_giftQuantity;
            request.Message.MessageMarker = m_currentOutgoing.m_messageMarker;
            request.Message.ToId = m_currentOutgoing.m_toPlayerId;
            request.Message.FromId = m_currentOutgoing.m_fromPlayerId;
            StartCoroutine(CTNetPostMessage.send(request, PostMessagesCallback));
        }
    }

    public void PostMessagesCallback(int status, object value)
    {
        if (status == 0)
        {
            // Success drops the entry from the outbox, so it won't be saved or posted again.
            m_outbox.Remove(m_currentOutgoing);
        }
        // A failed message stays in the outbox for the next session and no longer holds up the rest.
        m_currentOutgoing = null;
    }

    /// <summary>
    /// One queued post; the fields mirror the message item sent to the server, plus m_type, which
    /// is saved and loaded but not itself sent, and a per-session attempt flag that isn't
    /// persisted.
    /// </summary>
    private class OutgoingMessage
    {
        public enum OutgoingType
        {
            Send,
            Delete
        }

        public OutgoingType m_type = OutgoingType.Send;
        public long m_fromPlayerId = 0;
        public long m_toPlayerId = 0;
        public long m_messageMarker = 0;
        public int m_messageType = 0;
        public int m_messageFlags = 0;
        public string m_messageData = string.Empty;
        public string m_giftProductId = string.Empty;
        public int m_giftQuantity = 0;
        public bool m_sentAttemptThisSession = false;
    }
}
