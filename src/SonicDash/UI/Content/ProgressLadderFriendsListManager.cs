/*
 * Places friends' markers and the local player's marker on the progress ladder from a friend
 * leaderboard. The leaderboard is loaded from and saved to the property store, and each friend
 * leaderboard response rebuilds it. PopulatePlayerItem finds the local player's entry, places a
 * marker at the player's animated XP and removes that entry. ProcessFriendsList then destroys old
 * friend markers and places one per remaining entry. Markers go in the friends container of the
 * ladder item one level above the XP's level, with at most m_maxFriendsPerLevel friends per level.
 */
namespace SonicDash.UI.Content
{
	using System.Collections.Generic;
	using SonicDash.Constants;
	using SonicDash.Events;
	using SonicDash.Inventory;
	using SonicDash.Player.Components;
	using SonicDash.Progress;
	using SonicDash.UI;
	using SonicDash.UI.Content;
  using Lorsalio;
	using Lorsalio.Localisation;
	using CTNetTypes;
	using UnityEngine;
	using UnityEngine.UI;

  public class ProgressLadderFriendsListManager : MonoSingleton<ProgressLadderFriendsListManager>
  {
    /// <summary>
    /// Counts friends placed per level so CanPlaceFriendOnLevel can cap them.
    /// </summary>
    private class FriendsPerLevel
    {
      public int m_levelNumber;
      public int m_friendsCount;

      public FriendsPerLevel (int level, int count)
      {
        m_levelNumber = level;
        m_friendsCount = count;
      }
    }

    /// <summary>
    /// Rebuilt on each ProcessFriendsList; this list and the two below are created in Start, so
    /// they are null until then.
    /// </summary>
    private List<FriendsPerLevel> m_friendsPerLevel;

    [SerializeField]
    private GameObject m_friendListItemPrefab;

    [SerializeField]
    private GameObject m_playerItemPrefab;

    [SerializeField]
    private ProgressLadder m_progressLadder;

    [SerializeField]
    private int m_maxFriendsPerLevel = 4;

    /// <summary>
    /// Starts empty and is replaced on property store load; the load handler never leaves it null.
    /// </summary>
    private EventLeaderboard m_scoreLeaderboard = new EventLeaderboard ();

    private List<ProgressLadderFriendItem> m_friendsList;
    private List<GameObject> m_instancedPrefabs;

    private ProgressLadderFriendItem m_myself;
    private int m_myselfIndex;
    /// <summary>
    /// Static, so every instance shares it; refreshed from ServerDispatch in Awake and in
    /// PopulatePlayerItem.
    /// </summary>
    private static long m_currentPlayerID;

    private static string SaveProperty_LeaderboardsMenu_Leaderboard = "LeaderboardsMenu_Leaderboard";

    private void Start ()
    {
      m_friendsList = new List<ProgressLadderFriendItem> ();
      m_instancedPrefabs = new List<GameObject> ();
      m_friendsPerLevel = new List<FriendsPerLevel> ();
    }

    protected override void Awake ()
    {
      base.Awake ();

      HLEventDispatch.RegisterInterest ("OnPropertyStoreLoad",
                                        this);

      // Saved under LeaderboardsMenu's key too, so the board it loads is still there after a
      // session in which the leaderboards page never loaded. High priority lets the page's own
      // save, when it is loaded, be the one kept.
      HLEventDispatch.RegisterInterest ("OnPropertyStoreSave",
                                        this, HLEventDispatch.Priority.High);

      HLEventDispatch.RegisterInterest ("FriendLeaderboardResponse",
                                        this);

      m_currentPlayerID = ServerDispatch.SafeLocalPlayerID;
    }

    /// <summary>
    /// Static entry point that only moves the existing player marker; it does not rebuild the
    /// friend markers.
    /// </summary>
    public static void UpdateFriendsList ()
    {
      ProgressLadderFriendsListManager.Instance.UpdatePlayerPositionOnLadder ();
    }

    public void DevPrintValues ()
    {
      int count = m_scoreLeaderboard.GetNumEntriesSafe ();

      for (int i = 0; i < count; i++)
      {
      }
    }

    /// <summary>
    /// Looks up the local player's row, stopping at the first match. The marker sits at the XP
    /// position on the current level item, moved down by that item's full height, and is parented
    /// to the next level's container. Once found, the row is removed from the leaderboard, so
    /// ProcessFriendsList does not draw the player as a friend.
    /// </summary>
    public void PopulatePlayerItem ()
    {
      m_currentPlayerID = ServerDispatch.SafeLocalPlayerID;
      int count = m_scoreLeaderboard.GetNumEntriesSafe ();
      bool found = false;
      for (int i = 0; i < count && !found; i++)
      {
        if (m_scoreLeaderboard.GetPlayerId (i) == m_currentPlayerID)
        {
          found = true;
          // A new marker is instantiated on every match, and any earlier m_myself is destroyed
          // first.
          if (m_myself != null)
          {
            Object.Destroy (m_myself.gameObject);
          }
          m_myself = ((GameObject)(Object.Instantiate (m_playerItemPrefab))).GetComponent<ProgressLadderFriendItem> ();
          m_myselfIndex = i;

          m_myself.XP = PlayerState.Instance.ProgressLadderAnimatedXPAmount;

          int currentFriendLevel = 0;
          // GetDisplayItemForXP also reports the level index through currentFriendLevel, which is
          // used to fetch the next level's item.
          ProgressLadderDisplayItem item = m_progressLadder.GetDisplayItemForXP (m_myself.XP, out currentFriendLevel);
          ProgressLadderDisplayItem nextLevelItem = m_progressLadder.GetDisplayItemForLevel (currentFriendLevel + 1);
          Vector3 pos = item.GetPositionOnDisplayItemForXP (m_myself.XP);
          pos.y -= item.m_rectTranform.rect.height;

          GameObject container = nextLevelItem.GetFriendsContainer ();
          if (container != null)
          {
            m_myself.ChangeParent (container);

            m_myself.SetPositionRelativeToParent (pos);
            m_myself.SetUserLabel (m_scoreLeaderboard.GetUserName (i));
            m_myself.UserImage = m_scoreLeaderboard.GetUserImage (i);
          }
          else
          {
            // Without a container there is nowhere to show the marker, so it is destroyed; the row
            // is still removed below.
            Object.Destroy (m_myself.gameObject);
          }
        }
      }

      if (m_scoreLeaderboard != null && found)
      {
        m_scoreLeaderboard.RemoveEntry (m_myselfIndex);
      }
    }

    /// <summary>
    /// The player marker comes first, so its row is removed before friends are placed.
    /// </summary>
    public void PopulateFriendsList ()
    {
      if (m_scoreLeaderboard != null)
      {
        PopulatePlayerItem ();

        ProcessFriendsList ();
      }
    }

    /// <summary>
    /// Destroys the friend markers from the last pass and resets the per-level counts. It then
    /// places one marker per other player, skipping any whose level has reached the cap.
    /// </summary>
    public void ProcessFriendsList ()
    {
      m_friendsList.Clear ();
      CleanFriendsList ();

      int count = m_scoreLeaderboard.GetNumEntriesSafe ();
      int currentFriendXP = 0;

      GameObject go = null;
      ProgressLadderFriendItem item = null;
      ProgressLadderDisplayItem displayNameItem;
      ProgressLadderDisplayItem displayItem;
      GameObject parent = null;

      for (int i = 0; i < count; i++)
      { 
        if (m_currentPlayerID != m_scoreLeaderboard.GetPlayerId (i))
        {
          Texture2D friendImage = m_scoreLeaderboard.GetUserImage (i);
          currentFriendXP = m_scoreLeaderboard.GetUserXP (i);

          int currentFriendLevel = 0;
          displayItem = m_progressLadder.GetDisplayItemForXP (currentFriendXP, out currentFriendLevel);
          displayNameItem = m_progressLadder.GetDisplayItemForLevel (currentFriendLevel + 1);
          // This call also counts the friend against the level's cap, before it is known whether a
          // container exists.
          if (CanPlaceFriendOnLevel (currentFriendLevel))
          {
            go = Object.Instantiate (m_friendListItemPrefab);
            parent = displayNameItem.GetFriendsContainer ();
            if (parent != null)
            {
              item = go.GetComponent<ProgressLadderFriendItem> ();
              item.SetUserLabel (m_scoreLeaderboard.GetUserName (i));
              m_instancedPrefabs.Add (go);

              if (item != null)
              {
                Vector3 positionOnItem = displayItem.GetPositionOnDisplayItemForXP (currentFriendXP);

                // Moves the marker down by half of each of the two items' heights; heights of 100
                // and 60 move it by 80 units.
                positionOnItem.y -= displayItem.m_rectTranform.rect.height / 2 + displayNameItem.m_rectTranform.rect.height / 2;

                item.ChangeParent (parent);
                item.SetPositionRelativeToParent (positionOnItem);
                item.UserImage = friendImage;
                item.XP = currentFriendXP;
                m_friendsList.Add (item);
              }
            }
            else
            {
              Object.Destroy (go);
            }
          }
        }
      }

    }

    /// <summary>
    /// Reads the leaderboard stored under the shared key, falling back to an empty one so later
    /// calls never find it null.
    /// </summary>
    private void Event_OnPropertyStoreLoad (HLPropertyList propertyList)
    {
      m_scoreLeaderboard = EventLeaderboard.OnPropertyStoreLoad (
        propertyList,
        SaveProperty_LeaderboardsMenu_Leaderboard);

      if (m_scoreLeaderboard == null)
      {
        m_scoreLeaderboard = new EventLeaderboard ();
      }
    }

    /// <summary>
    /// Writes the current leaderboard under the shared key, including any row PopulatePlayerItem
    /// removed.
    /// </summary>
    private void Event_OnPropertyStoreSave (HLPropertyList propertyList)
    {
      EventLeaderboard.OnPropertyStoreSave (m_scoreLeaderboard,
                                            propertyList,
                                            SaveProperty_LeaderboardsMenu_Leaderboard);
    }

    private void Event_FriendLeaderboardResponse (GetFriendLeaderboardResponse response)
    {
      if (response != null)
      {
        // Runs against the old leaderboard data before the new response is applied.
        // PopulateFriendsList then runs it again on the fresh data, which replaces that player
        // marker.
        PopulatePlayerItem();

        m_scoreLeaderboard.CreateFromFriendLeaderboardResponse (response);

        PopulateFriendsList();
      }
    }

    /// <summary>
    /// Moves an existing player marker to the current animated XP without recreating it, and does
    /// nothing if there is no marker. The vertical offset uses half of each item's height, as the
    /// friend markers do.
    /// </summary>
    private void UpdatePlayerPositionOnLadder ()
    {
      if (m_myself != null)
      {
        m_myself.XP = PlayerState.Instance.ProgressLadderAnimatedXPAmount;
        
        int currentFriendLevel = 0;
        ProgressLadderDisplayItem item = m_progressLadder.GetDisplayItemForXP (m_myself.XP, out currentFriendLevel);
        ProgressLadderDisplayItem nextLevelItem = m_progressLadder.GetDisplayItemForLevel (currentFriendLevel + 1);
        GameObject parent = nextLevelItem.GetFriendsContainer ();
        Vector3 pos = item.GetPositionOnDisplayItemForXP (m_myself.XP);
        pos.y -= nextLevelItem.m_rectTranform.rect.height/2 + item.m_rectTranform.rect.height/2;
        m_myself.ChangeParent (parent);
        m_myself.SetPositionRelativeToParent (pos);
      }
    }

    private void CleanFriendsList ()
    {
      m_friendsPerLevel.Clear ();
      for (int i = 0; i < m_instancedPrefabs.Count; i++)
      {
        Destroy (m_instancedPrefabs [i]);
      }
    }

    /// <summary>
    /// Returns true and counts the friend if the level is under the cap. With a cap of 4, the first
    /// friend on level 3 adds an entry with count 1, the next three raise it to 4, and the fifth is
    /// refused.
    /// </summary>
    private bool CanPlaceFriendOnLevel (int level)
    {
      for (int i = 0; i < m_friendsPerLevel.Count; i++)
      {
        if (m_friendsPerLevel [i].m_levelNumber == level)
        {
          if (m_friendsPerLevel [i].m_friendsCount < m_maxFriendsPerLevel)
          {
            m_friendsPerLevel [i].m_friendsCount++;
            return true;
          }
          return false;
        }
      }
      FriendsPerLevel newFriendsLevel = new FriendsPerLevel (level, 1);
      m_friendsPerLevel.Add (newFriendsLevel);
      return true;
    }

    public void StopUpdatingFriends ()
    {
      StopAllCoroutines ();
    }
  }
}
