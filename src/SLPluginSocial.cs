/*
 * Tracks social login state per network and relays requests to an Android Java plugin, with every
 * static member reading m_instance, so Awake must run before any of them. Game code calls static
 * methods such as Login, RequestFriendsList or InviteUser, which reach the plugin only after
 * SocialInitialise has created the Java class; that happens once player state has loaded and the
 * age check allows the Social feature. Public instance methods taking a string payload, such as
 * OnLoginSuccess and OnGetFriends, parse newline-separated fields into arrays indexed by network
 * and raise events through HLEventDispatch. A coroutine drains a static queue of users needing
 * avatar images, and Update forces login completion after a timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SLPluginSocial : MonoBehaviour
{
    /// <summary>
    /// Property store key under which m_autoLoginSocial is saved and loaded.
    /// </summary>
    private const string SaveProperty_AutoLogin = "SocialAutoLogin";
    private const int MaxDummyCount = 7;
    /// <summary>
    /// Seconds Update waits after a login starts before it treats both networks as finished.
    /// </summary>
    private const float MaxLoginTimeout = 25f;

    /// <summary>
    /// Friends from every network share one list; OnGetFriends skips an id that is already present,
    /// whatever its network.
    /// </summary>
    private List<SLSocialUser> m_friends;
    /// <summary>
    /// Slot per network, indexed by (int)SLSocialNetworkType and sized by its Max value, created in
    /// Awake so fields can be read before any login.
    /// </summary>
    private SLSocialUser[] m_me;
    private bool[] m_loggedIn;
    /// <summary>
    /// Set when a network's login attempt has ended, whether it succeeded, failed or timed out, and
    /// cleared only by the logout paths.
    /// </summary>
    private bool[] m_logInComplete;
    /// <summary>
    /// Stops RequestFriendsList from asking the plugin twice for one network until a logout resets
    /// it.
    /// </summary>
    private bool[] m_friendsRequested;
    private bool[] m_friendsComplete;
    private float m_elapsedLoginWaitTime;
    private bool m_loginStarted;
    private bool m_fullLogin;
    private bool m_sdksInitialised;
    /// <summary>
    /// Saved across sessions; a Facebook login success sets it, Logout clears it, and
    /// InitialAutoLogin uses it to choose between a real Login and an immediate skip.
    /// </summary>
    private bool m_autoLoginSocial;

    public static bool FullLogin
    {
        get
        {
            return m_instance.m_fullLogin;
        }
        private set
        {
            m_instance.m_fullLogin = value;
        }
    }

    public static List<SLSocialUser> Friends()
    {
        return m_instance.m_friends;
    }

    public static SLSocialUser LocalUser(SLSocialNetworkType type)
    {
        // Max is the count of networks rather than a network, so it returns null instead of
        // indexing past the end of m_me.
        if(type == SLSocialNetworkType.Max)
        {
            return null;
        }

        return m_instance.m_me[(int)type];
    }

    /// <summary>
    /// Returns the user of the first logged-in network in m_networkPriority, so with both logged in
    /// the Facebook user wins; null when none is.
    /// </summary>
    public static SLSocialUser Me
    {
        get
        {
            for(int priority = 0; priority < m_networkPriority.Length; ++priority)
            {
                SLSocialNetworkType network = m_networkPriority[priority];
                if(LocalLoggedIn(network))
                {
                    return LocalUser(network);
                }
            }
            return null;
        }
    }

    public static bool LocalLoggedIn(SLSocialNetworkType type)
    {
        return m_instance.m_loggedIn[(int)type];
    }

    public static bool IsLoggedIn
    {
        get
        {
            for(int priority = 0; priority < m_networkPriority.Length; ++priority)
            {
                SLSocialNetworkType network = m_networkPriority[priority];
                if(LocalLoggedIn(network))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Any network other than GameCenter is written as "fb".
    /// </summary>
    private static string NetworkToString(SLSocialNetworkType type)
    {
        if(type == SLSocialNetworkType.GameCenter)
        {
            return "gc";
        }
        return "fb";
    }

    /// <summary>
    /// Any token other than "gc" maps to Facebook, so an unexpected token from a payload still
    /// lands in the Facebook slot.
    /// </summary>
    private static SLSocialNetworkType StringToNetwork(string data)
    {
        if(data == "gc")
        {
            return SLSocialNetworkType.GameCenter;
        }
        return SLSocialNetworkType.Facebook;
    }

    /// <summary>
    /// m_instance is assigned here; a static accessor called before this would dereference null.
    /// </summary>
    void Awake()
    {
        m_friends = new List<SLSocialUser>();
        m_instance = this;
        m_autoLoginSocial = false;

        m_me = new SLSocialUser[(int)SLSocialNetworkType.Max];
        m_loggedIn = new bool[(int)SLSocialNetworkType.Max];
        m_logInComplete = new bool[(int)SLSocialNetworkType.Max];
        m_friendsRequested = new bool[(int)SLSocialNetworkType.Max];
        m_friendsComplete = new bool[(int)SLSocialNetworkType.Max];

        for(int network = 0; network < (int)SLSocialNetworkType.Max; ++network)
        {
            m_me[network] = new SLSocialUser();
            m_loggedIn[network] = false;
            m_logInComplete[network] = false;
            m_friendsRequested[network] = false;
            m_friendsComplete[network] = false;
        }

        // Runs for the lifetime of this component, pacing avatar requests.
        StartCoroutine(ProcessAvatarImageQueue());
    }

    /// <summary>
    /// True only when every network has finished login and each one that logged in also has its
    /// friends. Example: Facebook logged in with friends done and GameCenter failed gives true;
    /// GameCenter still pending gives false.
    /// </summary>
    public static bool IsFriendsComplete()
    {
        bool completed = true;
        for(int network = 0; network < (int)SLSocialNetworkType.Max; ++network)
        {
            if(m_instance.m_logInComplete[network])
            {
                if(m_instance.m_loggedIn[network] && m_instance.m_friendsComplete[network] == false)
                {
                    completed = false;
                    break;
                }
            }
            else
            {
                completed = false;
                break;
            }
        }
        return completed;
    }

    void Start()
    {
        HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
        HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
        HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
    }

    void Event_PlayerStateLoadComplete(SonicDash.PlayerState state)
    {
        StartCoroutine(WaitToInitialiseSocialSdks());
    }

    /// <summary>
    /// Polls once per frame until the age limit manager exists and an age is set. If Social is
    /// blocked, s_socialInterface stays null and every plugin wrapper below does nothing;
    /// m_sdksInitialised stops a second player state load from initialising again.
    /// </summary>
    private IEnumerator WaitToInitialiseSocialSdks()
    {
        while(SonicDash.AgeLimit.AgeLimitManager.Instance == null)
        {
            yield return null;
        }
        while(SonicDash.AgeLimit.AgeLimitManager.Instance.AgeNotSet == true)
        {
            yield return null;
        }

        if(SonicDash.AgeLimit.AgeLimitManager.Instance.IsFeatureBlocked("Social") == false)
        {
            if(!m_sdksInitialised)
            {
                SocialInitialise();
                m_sdksInitialised = true;
            }
        }
    }

    void Update()
    {
        // Counts only while a login is running and not yet complete; after MaxLoginTimeout it
        // marks both networks complete and raises the completion event, so listeners are not left
        // waiting.
        if(m_loginStarted && !m_fullLogin)
        {
            m_elapsedLoginWaitTime += Time.deltaTime;
            if(m_elapsedLoginWaitTime > MaxLoginTimeout)
            {
                m_elapsedLoginWaitTime = 0;
                m_fullLogin = true;
                m_logInComplete[(int)SLSocialNetworkType.Facebook] = true;
                m_logInComplete[(int)SLSocialNetworkType.GameCenter] = true;
                HLEventDispatch.GenerateEvent(EventNames.OnSocialLoginComplete);  
            }
        }    
    }

    void Event_OnPropertyStoreSave(HLPropertyList propertyList)
    {
        propertyList.AddProperty(SaveProperty_AutoLogin, m_autoLoginSocial);
    }

    void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
    {
        // A missing property leaves the current value, which Awake set to false.
        if(propertyList.PropertyValid(SaveProperty_AutoLogin))
        {
            m_autoLoginSocial = propertyList.AsBool(SaveProperty_AutoLogin); 
        }
    }

    /// <summary>
    /// Order used by Me, IsLoggedIn and NotifyLoginComplete; NotifyLoginComplete checks only the
    /// networks listed here.
    /// </summary>
    static SLSocialNetworkType[] m_networkPriority = { SLSocialNetworkType.Facebook, SLSocialNetworkType.GameCenter };

    public class EventNames
    {
        public const string OnSocialAutoLoginSkip = "OnSocialAutoLoginSkip";
        public const string OnSocialLoginStarted = "OnSocialLoginStarted";
        public const string OnSocialLoginSuccess = "OnSocialLoginSuccess";
        public const string OnSocialLoginFail = "OnSocialLoginFail";
        public const string OnSocialGetFriends = "OnSocialGetFriends";
        public const string OnSocialLoginComplete = "OnSocialLoginComplete";
        public const string OnSocialLogoutSuccess = "OnSocialLogoutSuccess";
        public const string OnSocialLogoutFail = "OnSocialLogoutFail";
        public const string OnSocialImageLoaded = "OnSocialImageLoaded";
    }

    [SerializeField] private Texture2D m_placeholderFriendIcon;
    private static SLPluginSocial m_instance;
    /// <summary>
    /// Checks the Facebook slot alone, unlike IsLoggedIn which accepts any network.
    /// </summary>
    public static bool IsSocialLoggedIn()
    {
        if(LocalLoggedIn(SLSocialNetworkType.Facebook))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Payload lines are network token, user id and display name, e.g. "fb\n123\nAnn" fills the
    /// Facebook slot with id 123. The fields are indexed directly, so a payload with fewer than
    /// three lines throws.
    /// </summary>
    public void OnLoginSuccess(string data)
    {
        string[] outerPayload = data.Split('\n');

        // Extract the network ID
        SLSocialNetworkType networkID = StringToNetwork(outerPayload[0]);

        // Reports the previous id before it is overwritten below.
        SonicDash.Analytics.Telemetry.A18_PlayerIDChange(networkID.ToString(), m_me[(int)networkID].id, outerPayload[1]);

        m_me[(int)networkID].network = networkID;
        m_me[(int)networkID].id = outerPayload[1];
        m_me[(int)networkID].name = outerPayload[2];
        m_loggedIn[(int)networkID] = true;
        HLEventDispatch.GenerateEvent(EventNames.OnSocialLoginSuccess, m_me[(int)networkID]);
        if(networkID == SLSocialNetworkType.Facebook)
        {
            if(!m_autoLoginSocial)
            {
            }
            // Makes the next InitialAutoLogin call Login instead of skipping.
            m_autoLoginSocial = true;
        }
        if(networkID == SLSocialNetworkType.Facebook)
        {
            // Facebook was just marked logged in and is first in priority, so Me is the user set
            // above.
            RequestAvatarImage(Me);
        }
        NotifyLoginComplete(networkID);
    }

    /// <summary>
    /// Payload is only the network token; the network still counts as complete so the overall login
    /// can finish.
    /// </summary>
    public void OnLoginFail(string data)
    {
        SLSocialNetworkType networkID = StringToNetwork(data);
        m_loggedIn[(int)networkID] = false;
        HLEventDispatch.GenerateEvent(EventNames.OnSocialLoginFail, networkID);
        if(networkID == SLSocialNetworkType.Facebook)
        {
            if(!m_autoLoginSocial)
            {
            }
        }
        NotifyLoginComplete(networkID);
    }

    /// <summary>
    /// Marks this network done, then recomputes m_fullLogin as true only if every priority network
    /// is done. Example: Facebook finishing while GameCenter is pending leaves it false and raises
    /// no event.
    /// </summary>
    public void NotifyLoginComplete(SLSocialNetworkType networkID)
    {
        m_logInComplete[(int)networkID] = true;
        m_fullLogin = true;

        for(int priority = 0; priority < m_networkPriority.Length; ++priority)
        {
            SLSocialNetworkType network = m_networkPriority[priority];

            if(m_logInComplete[(int)network] == false)
            {
                m_fullLogin = false;
            }
        }

        if(m_fullLogin)
        {
            HLEventDispatch.GenerateEvent(EventNames.OnSocialLoginComplete);  
        }
    }

    public void OnFriendInvited(string data)
    {
        string[] outerPayload = data.Split('\n');
        // first value is the network id
        for(int search = 1; search < outerPayload.Length; ++search)
        {
        }
        // InviteClosed is raised whatever the payload holds.
        HLEventDispatch.GenerateEvent("InviteClosed");
    }

    public void OnFriendInviteFailed(string data)
    {
        HLEventDispatch.GenerateEvent("InviteClosed");
    }

    /// <summary>
    /// Payload lines are network token, player id and image address.
    /// </summary>
    public void OnImageLoadedAndroid(string data)
    {
        string[] outerPayload = data.Split('\n');
        StartCoroutine(FetchHTTPImage (outerPayload [0], outerPayload [1], outerPayload [2]));
    }

    /// <summary>
    /// Loads the image and gives it to the local user whose id matches, or else to the first friend
    /// with that id. When the address is five characters or shorter, no request is made and a null
    /// texture is still assigned and announced.
    /// </summary>
    public IEnumerator FetchHTTPImage(string netIDToken, string playerIDToken, string addressToken)
    {
        SLSocialNetworkType netID = StringToNetwork(netIDToken);
        Texture2D imageTexture = null;

        // Some URLs come back too short to be valid, so we have to double check first
        if(addressToken.Length > 5)
        {
            WWW www = new WWW(addressToken);
            yield return www;
            imageTexture = www.texture;
        }

        // Assign textures where interested
        if(m_me[(int)netID].id == playerIDToken)
        {
            m_me[(int)netID].avatarImage = imageTexture;
            HLEventDispatch.GenerateEvent(EventNames.OnSocialImageLoaded, playerIDToken);   
        }
        else
        {
            for(int search = 0; search < m_friends.Count; ++search)
            {
                if(m_friends[search].id == playerIDToken)
                {
                    m_friends[search].avatarImage = imageTexture;
                    HLEventDispatch.GenerateEvent(EventNames.OnSocialImageLoaded, playerIDToken);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Payload is network token, friend count, then id and name lines per friend. Example
    /// "fb\n2\nA\nAnn\nB\nBob": friend 0 reads indexes 2 and 3, friend 1 reads 4 and 5. int.Parse
    /// throws on a non-numeric count.
    /// </summary>
    public void OnGetFriends(string data)
    {
        string[] outerPayload = data.Split('\n');
        SLSocialNetworkType networkID = StringToNetwork(outerPayload[0]);

        // Extract the friend count
        int friendCount = int.Parse(outerPayload[1]);
        if(friendCount == 0)
        {
        } else {
            // Increment per friend, id -> name
            int incrementPerFriend = 2;

            for(int friendIter = 0; friendIter < friendCount; ++friendIter)
            {
                int currentFriendIndex = 2 + (friendIter * incrementPerFriend);
                string currentFriendID = outerPayload[currentFriendIndex];

                // A friend already in the list keeps its first entry and network, and no second
                // avatar request is made.
                bool newFriend = true;
                for(int search = 0; search < m_friends.Count; ++search)
                {
                    if(m_friends[search].id == currentFriendID)
                    {
                        newFriend = false;
                        break;
                    }
                }

                if(newFriend)
                {
                    SLSocialUser user = new SLSocialUser();
                    user.network = networkID;
                    user.id = currentFriendID;
                    user.name = outerPayload[currentFriendIndex+1];
                    m_friends.Add(user);

                    RequestAvatarImage(user); 
                }
            }
        }

        // Set even for zero friends; the event carries the whole merged list, not only this
        // network's friends.
        m_friendsComplete[(int)networkID] = true;

        HLEventDispatch.GenerateEvent(EventNames.OnSocialGetFriends, m_friends);
    }

    /// <summary>
    /// Without the saved flag the plugin is not contacted: Facebook is marked complete and
    /// m_loginStarted starts the Update timer, which completes GameCenter after MaxLoginTimeout if
    /// nothing else does.
    /// </summary>
    public static void InitialAutoLogin()
    {
        if(m_instance.m_autoLoginSocial == false)
        {
            m_instance.m_loginStarted = true;
            m_instance.NotifyLoginComplete(SLSocialNetworkType.Facebook);
        }
        else
        {
            Login();
        }
    }

    /// <summary>
    /// Skips null users, users who already have an image and users already queued, so each waits in
    /// the queue once.
    /// </summary>
    public static void RequestAvatarImage(SLSocialUser user)
    {
        if(user != null && user.avatarImage == null && !m_avatarImageQueue.Contains(user))
        {
            m_avatarImageQueue.Enqueue(user);
        }
    }

    // request a new image every 5 seconds
    private IEnumerator ProcessAvatarImageQueue()
    {
        // One request at most every five seconds; avatarImage is checked again because an image
        // can arrive while the user waits in the queue.
        while(true)
        {
            if(m_avatarImageQueue.Count > 0 )
            {
                SLSocialUser user = m_avatarImageQueue.Dequeue();
                if(user.avatarImage == null)
                {
                    DoRequestAvatarImage(user);
                }
            }

            yield return new WaitForSeconds(5);
        }
    }


    /// <summary>
    /// Setting m_loginStarted starts the Update timeout before the plugin is asked to authenticate.
    /// </summary>
    public static void Login()
    {
        m_instance.m_loginStarted = true;
        SocialAuthenticate();
    }

    /// <summary>
    /// Resets only the Facebook slot but clears the whole friends list, including friends from
    /// other networks, then raises login complete so listeners refresh.
    /// </summary>
    public static void Logout()
    {
        int network = (int)SLSocialNetworkType.Facebook;
        if(m_instance.m_loggedIn[network])
        {
            m_instance.m_loggedIn[network] = false;
            m_instance.m_logInComplete[network] = false;
            m_instance.m_friendsRequested[network] = false;
            m_instance.m_friendsComplete[network] = false;
            m_instance.m_fullLogin = false;
            m_instance.m_loginStarted = false;
            m_instance.m_autoLoginSocial = false;
            m_instance.m_friends.Clear();
            HLEventDispatch.GenerateEvent(EventNames.OnSocialLogoutSuccess, m_instance.m_me[network]);
            
            SocialLogout();
            HLEventDispatch.GenerateEvent(EventNames.OnSocialLoginComplete);  
        }
        else
        {
            HLEventDispatch.GenerateEvent(EventNames.OnSocialLogoutFail, SLSocialNetworkType.Facebook);
        }
    }

    /// <summary>
    /// At most one request per network until a logout resets m_friendsRequested.
    /// </summary>
    public static void RequestFriendsList(SLSocialNetworkType network)
    {
        if(!m_instance.m_friendsRequested[(int)network])
        {
            m_instance.m_friendsRequested[(int)network] = true;
            SocialRequestFriendsList(NetworkToString(network));
        }
    }

    // called from RequestAvatarImage process
    public static void DoRequestAvatarImage(SLSocialUser user)
    {
        if(user != null)
        {
            string networkID = NetworkToString(user.network);
            SocialRequestAvatarImage(networkID, user.id);
        }
    }

    public static void ReportAchievement(string achievementIentifier, float percentComplete)
    {
        SocialReportAchievement(achievementIentifier, percentComplete);
    }

    // user we want to send the invite to
    public static void InviteUser(SLSocialUser user, string heading, string message)
    {
        if(user != null)
        {
            string networkID = NetworkToString(user.network);
            SocialInviteFriend(networkID, user.id, heading, message);
        }
    }

    // select a friend to invite
    public static void InviteSelect(string heading, string message)
    {
        // Sends an empty id where InviteUser sends a chosen user's id.
        SocialInviteFriend(NetworkToString(SLSocialNetworkType.Facebook), string.Empty, heading, message);
    }

    // share a message
    public static void Share(string message, string storeLink)
    {
        SocialShare(message, storeLink);
    }

    public static void DisplayAchievements()
    {
        SocialDisplayAchievements();
    }

    /// <summary>
    /// Null until SocialInitialise succeeds, and set back to null if the Java class lookup throws;
    /// while null, each wrapper below does nothing.
    /// </summary>
    private static AndroidJavaClass s_socialInterface = null;

    private static void SocialInitialise()
    {
        try
        {
            s_socialInterface = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.social.HLSocialInterface");
            s_socialInterface.CallStatic("SocialInitialise");
        }
        catch (AndroidJavaException)
        {
            s_socialInterface = null;
        }
    }

    private static void SocialAuthenticate()
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("SocialAuthenticate");
    }

    private static void SocialLogout()
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("SocialLogout");
    }

    private static void SocialRequestFriendsList(string network_id)
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("SocialRequestFriendsList", network_id);
    }

    private static void SocialRequestAvatarImage(string network_id, string id)
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("SocialRequestAvatarImage", network_id, id);
    }

    /// <summary>
    /// Returns 0 when the plugin has not been initialised.
    /// </summary>
    private static int SocialIsLoggedIn()
    {
        if (s_socialInterface != null)
            return s_socialInterface.CallStatic<int>("SocialIsLoggedIn");

        return 0;
    }

    private static void SocialReportAchievement(string achievementId, float progress)
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("SocialReportAchievement", achievementId, progress);
    }

    private static void SocialInviteFriend(string network_id, string id, string heading, string message)
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("SocialInviteFriend", network_id, id, heading, message);
    }

    public static void SocialShare(string message, string storeLink)
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("SocialShare", message, storeLink);
    }

    // Google Play
    public static void GooglePlayLogin()
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("GooglePlaySignin");
    }

    public static void GooglePlayLogout()
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("GooglePlaySignout");
    }

    public static void ShareScreenshot(string uri, string subtitle, string dialogTitle)
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("ShareScreenshot", uri, subtitle, dialogTitle);
    }

    /// <summary>
    /// If the interface is missing, initialisation is tried once more before giving up silently.
    /// </summary>
    public static void SocialDisplayAchievements()
    {
        if (s_socialInterface != null)
            s_socialInterface.CallStatic("DisplayAchievements");
        else
        {
            //if the social interface was not ready the first time and has now been initialised attempted to open the achievements view again
            SocialInitialise();
            if (s_socialInterface != null)
                s_socialInterface.CallStatic("DisplayAchievements");
        }
    }

    /// <summary>
    /// Resets only the GameCenter slot and clears its id, so FetchHTTPImage no longer matches that
    /// local user; m_fullLogin and the friends list are left as they are.
    /// </summary>
    public void OnGPLogout()
    {
        int network = (int)SLSocialNetworkType.GameCenter;
        if(m_instance.m_loggedIn[network])
        {
            m_instance.m_loggedIn[network] = false;
            m_instance.m_logInComplete[network] = false;
            m_instance.m_friendsRequested[network] = false;
            m_instance.m_friendsComplete[network] = false;
            m_instance.m_me[network].id = null;
            HLEventDispatch.GenerateEvent(EventNames.OnSocialLogoutSuccess, m_instance.m_me[network]);
        }
        else
        {
            HLEventDispatch.GenerateEvent(EventNames.OnSocialLogoutFail, SLSocialNetworkType.GameCenter);
        }
    }

    /// <summary>
    /// Static, so it is shared across instances; filled by RequestAvatarImage and drained by
    /// ProcessAvatarImageQueue.
    /// </summary>
    public static System.Collections.Generic.Queue<SLSocialUser> m_avatarImageQueue  = new System.Collections.Generic.Queue<SLSocialUser>();
}
