/*
 * Dialog that shows one leaderboard entry and lets the player remove that friend.
 * SetLeaderboardIndex stores a leaderboard and row in static fields, and Show reads that row to
 * fill in the name, score, photo, VIP mark, rank, three character slots and three sprite slots.
 * Show also picks which friend button is visible. RemoveFriend closes the dialog, resets the
 * shared status, result and timer fields, and sends a removal request. The response handler stores
 * the server's result code, and Update runs a small state machine that opens a waiting dialog and
 * later replaces it with a message for that result.
 */
using System;
using SonicDash;
using SonicDash.Events;
using SonicDash.Sprites;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;
using Lorsalio;

namespace SonicDash.UI {
  public class FriendInfoDialog : DialogPage
  {
    [SerializeField]
    private Text m_userName;
    [SerializeField]
    private Text m_userScore;
    [SerializeField]
    private Image m_userImage;
    [SerializeField]
    private Image m_userRank;
    [SerializeField]
    private GameObject m_vipImage;
    [SerializeField]
    private CharacterSpecificContent m_character0;
    [SerializeField]
    private CharacterSpecificContent m_character1;
    [SerializeField]
    private CharacterSpecificContent m_character2;
    [SerializeField]
    private Image m_sprite0;
    [SerializeField]
    private Image m_sprite1;
    [SerializeField]
    private Image m_sprite2;
    [SerializeField]
    private GameObject m_removeFriendButton;
    [SerializeField]
    private GameObject m_facebookFriendButton;
    [SerializeField]
    private GameObject m_gamecenterFriendButton;

    /// <summary>
    /// Static, so the leaderboard and row chosen through SetLeaderboardIndex are shared by every
    /// instance and must be set before Show.
    /// </summary>
    private static EventLeaderboard m_leaderboard;
    /// <summary>
    /// Stays -1 until SetLeaderboardIndex is called.
    /// </summary>
    private static int m_leaderboardIndex = -1;

    /// <summary>
    /// Update's state: 0 idle, 1 waiting dialog still to be opened, 2 waiting for the server result
    /// or the timeout.
    /// </summary>
    private int m_status;
    /// <summary>
    /// -1 means no response yet, 0 means an invalid (null) response, and a positive value is the
    /// server's result code.
    /// </summary>
    private int m_result;
    /// <summary>
    /// Seconds since the waiting dialog was opened; Update compares it with its 2 and 8 second
    /// limits.
    /// </summary>
    private float m_waitingTime;
    /// <summary>
    /// Editor-assigned sprite, kept so Show can put it back when an entry has no photo.
    /// </summary>
    private UnityEngine.Sprite m_defaultProfilePic;

    protected override void Awake ()
    {
      base.Awake();
      
      if (m_userImage != null) {
        m_defaultProfilePic = m_userImage.sprite;
      }

      // Registers for the removal response whose handler fills m_result for Update.
      HLEventDispatch.RegisterInterest("RemoveCustomFriendResponse", this);
    }
    
    public override void Show(object parameters)
    {
      base.Show(parameters);
      
      /// Update user details
      if (m_leaderboard != null) {
        if (m_userName != null) {
          m_userName.text = m_leaderboard.GetUserName(m_leaderboardIndex);
        }
        if (m_userScore != null) {
          m_userScore.text = m_leaderboard.GetUserScore(m_leaderboardIndex).ToString();
        }
        if (m_userImage != null) {
          Texture2D photo = m_leaderboard.GetUserImage(m_leaderboardIndex);
          if (photo != null) {
            RectTransform rectTransform = (RectTransform)m_userImage.transform;
            Rect rec = new Rect(0, 0, photo.width, photo.height);
            // Builds a sprite over the whole photo, using the image rect's anchored position as
            // the pivot argument.
            UnityEngine.Sprite fieldSprite = UnityEngine.Sprite.Create(photo, rec, rectTransform.anchoredPosition);
            m_userImage.sprite = fieldSprite;
          } else {
            m_userImage.sprite = m_defaultProfilePic;
          }
        }
        if (m_vipImage != null) {
          m_vipImage.SetActive(m_leaderboard.IsUserVip(m_leaderboardIndex));
        }
        if (m_userRank != null) {
          int rank = m_leaderboard.GetUserRank(m_leaderboardIndex);
          LeaderboardsMenu.LoadRankIcon(m_userRank, rank);
        }
        if (m_character0 != null) {
          // Slots 0 to 2 of the entry fill the three character views in order.
          m_character0.SetCharacter(m_leaderboard.GetCharacter(m_leaderboardIndex,0));
          m_character0.RefreshContent();
        }
        if (m_character1 != null) {
          m_character1.SetCharacter(m_leaderboard.GetCharacter(m_leaderboardIndex,1));
          m_character1.RefreshContent();
        }
        if (m_character2 != null) {
          m_character2.SetCharacter(m_leaderboard.GetCharacter(m_leaderboardIndex,2));
          m_character2.RefreshContent();
        }
        if (m_sprite0 != null) {
          int spriteId = m_leaderboard.GetSprite(m_leaderboardIndex,0);
          // An id that the sprite database cannot resolve hides that slot instead of showing an
          // empty image.
          SonicDash.Sprites.Sprite theSprite = SpriteDatabase.Instance.GetSpriteByUniqueId(spriteId);
          if (theSprite != null) {
            m_sprite0.gameObject.SetActive(true);
            m_sprite0.sprite = GetSpriteImage(theSprite, m_leaderboard.GetSpriteLevel(m_leaderboardIndex,0));
          } else {
            m_sprite0.gameObject.SetActive(false);
          }
        }
        if (m_sprite1 != null) {
          int spriteId = m_leaderboard.GetSprite(m_leaderboardIndex,1);
          SonicDash.Sprites.Sprite theSprite = SpriteDatabase.Instance.GetSpriteByUniqueId(spriteId);
          if (theSprite != null) {
            m_sprite1.gameObject.SetActive(true);
            m_sprite1.sprite = GetSpriteImage(theSprite, m_leaderboard.GetSpriteLevel(m_leaderboardIndex,1));
          } else {
            m_sprite1.gameObject.SetActive(false);;
          }
        }
        if (m_sprite2 != null) {
          int spriteId = m_leaderboard.GetSprite(m_leaderboardIndex,2);
          SonicDash.Sprites.Sprite theSprite = SpriteDatabase.Instance.GetSpriteByUniqueId(spriteId);
          if (theSprite != null) {
            m_sprite2.gameObject.SetActive(true);
            m_sprite2.sprite = GetSpriteImage(theSprite, m_leaderboard.GetSpriteLevel(m_leaderboardIndex,2));
          } else {
            m_sprite2.gameObject.SetActive(false);
          }
        }
        long playerId = m_leaderboard.GetPlayerId(m_leaderboardIndex);
        CTNetTypes.ActiveFriend friend = ServerDispatch.FriendsDispatch.FindUser(playerId);
        // The local player, and anyone not found in the friends list, get no friend button at all.
        if (m_leaderboard.GetPlayerId(m_leaderboardIndex) == ServerDispatch.SafeLocalPlayerID || friend == null) {
          if (m_removeFriendButton != null) {
            m_removeFriendButton.SetActive(false);
          }
          if (m_facebookFriendButton != null) {
            m_facebookFriendButton.SetActive(false);
          }
          if (m_gamecenterFriendButton != null) {
            m_gamecenterFriendButton.SetActive(false);
          }
        } else if (friend == null || friend.Type == 1) { // web friend
          if (m_removeFriendButton != null) {
            m_removeFriendButton.SetActive(true);
          }
          if (m_facebookFriendButton != null) {
            m_facebookFriendButton.SetActive(false);
          }
          if (m_gamecenterFriendButton != null) {
            m_gamecenterFriendButton.SetActive(false);
          }
        } else { // social friend
          // For social friends the primary network decides the button, and an unlisted network
          // falls back to the remove button.
          SLSocialNetworkType socialType;
          ServerDispatch.FriendsDispatch.GetPrimarySocialIDWithNetwork(playerId, out socialType);
          switch (socialType) {
            case SLSocialNetworkType.Facebook: {
              if (m_removeFriendButton != null) {
                m_removeFriendButton.SetActive(false);
              }
              if (m_facebookFriendButton != null) {
                m_facebookFriendButton.SetActive(true);
              }
              if (m_gamecenterFriendButton != null) {
                m_gamecenterFriendButton.SetActive(false);
              }
              break;
            }
            case SLSocialNetworkType.GameCenter: {
              if (m_removeFriendButton != null) {
                m_removeFriendButton.SetActive(false);
              }
              if (m_facebookFriendButton != null) {
                m_facebookFriendButton.SetActive(false);
              }
              if (m_gamecenterFriendButton != null) {
                m_gamecenterFriendButton.SetActive(true);
              }
              break;
            }
            default: {
              if (m_removeFriendButton != null) {
                m_removeFriendButton.SetActive(true);
              }
              if (m_facebookFriendButton != null) {
                m_facebookFriendButton.SetActive(false);
              }
              if (m_gamecenterFriendButton != null) {
                m_gamecenterFriendButton.SetActive(false);
              }
              break;
            }
          }
        }
      }
    }

    public void Update ()
    {
      // Status 1 opens the waiting dialog and moves to 2, and status 2 waits for the result, then
      // returns to 0.
      switch (m_status) {
        case 1: {
          /// Show the waiting dialog
          DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
          displayProperties.m_titleID = LanguageStringIdentifier.ACTION_REMOVE_FRIEND;
          displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_WAITING_SERVER;
          displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
          displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
          displayProperties.m_negativeButtonEnabled = false;
          displayProperties.m_closeButtonEnabled = false;
          displayProperties.m_buttonsEnabled = false;
          // The waiting dialog has all its buttons disabled, so only Update closes it.
          DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties, true);
          m_status++;
          break;
        }
        case 2: {
          /// Update the waiting time and show the server result
          m_waitingTime += Time.deltaTime;
          // Acts only while the general information page, which is the waiting dialog, is open.
          if (DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Open && DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.general_information)) {
            // Closes once a result is known and at least 2 seconds have passed, or after 8 seconds
            // regardless. For example, a result arriving at 0.5s closes just after 2s, while no
            // response closes at 8s with m_result still -1.
            if ((m_result >= 0 && m_waitingTime > 2.0f) || m_waitingTime > 8.0f) {
              DialogSystem.Instance.CloseCurrentPage();
              // A timeout (-1) or an invalid response (0) closes the waiting dialog without
              // showing any message.
              if (m_result > 0) {
                DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
                displayProperties.m_titleID = LanguageStringIdentifier.ACTION_REMOVE_FRIEND;
                switch (m_result) {
                case 1: {
                  displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_REMOVED;
                  // On success, the row is removed from the shared leaderboard before the menu is
                  // told to refresh.
                  m_leaderboard.RemoveEntry(m_leaderboardIndex);
                  LeaderboardsMenu.Instance.FriendsLeaderboardChanged();
                  break;
                }
                case 2: {
                  displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_NOT_FOUND;
                  break;
                }
                case 3: {
                  displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_LIMIT_REACHED;
                  break;
                }
                case 4: {
                  displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_ALREADY_FRIENDS;
                  break;
                }
                default: {
                  displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_ERROR;
                  break;
                }
                }
                displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
                displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                displayProperties.m_negativeButtonEnabled = false;
                displayProperties.m_closeButtonEnabled = false;
                DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties, true);
              }
              m_status = 0;
            }
          }
          break;
        }
      }
    }

    /// <summary>
    /// Must be called before Show and before RemoveFriend, because both read these static fields.
    /// </summary>
    public static void SetLeaderboardIndex(EventLeaderboard leaderboard, int index)
    {
      m_leaderboard = leaderboard;
      m_leaderboardIndex = index;
    }

    /// <summary>
    /// OnClick(RemoveFriendButton) handler.
    /// </summary>
    public void RemoveFriend()
    {
      /// Close leaderboard info dialog
      Close();

      /// Start the waiting dialog
      m_status = 1;

      /// By default result is an error response from the server. Start a timeout counter.
      m_result = -1;
      // Resets the timer so Update's 2 and 8 second limits count from this request. The request
      // uses the static row, which must still point at this friend.
      m_waitingTime = 0f;

      /// Send the remove request
      MonoSingleton<ServerDispatch>.Instance.RequestRemoveCustomFriend(m_leaderboard.GetPlayerId(m_leaderboardIndex));
    }

    /// <summary>
    /// A null response is stored as 0, so Update closes the waiting dialog after 2 seconds with no
    /// message.
    /// </summary>
    void Event_RemoveCustomFriendResponse(CTNetTypes.CustomFriendResponse response)
    {
      if (response != null) {
        m_result = response.Result;
      } else {
        /// Invalid response received from server
        m_result = 0;
      }
    }

    /// <summary>
    /// Picks the thumbnail for a friend's sprite slot from the sprite's definition type.
    /// </summary>
    private UnityEngine.Sprite GetSpriteImage(SonicDash.Sprites.Sprite theSprite, int spriteLevel)
    {
      // Consumables have one image, while durables take the level into account.
      if (theSprite.Definition.Type == Constants.SpriteDefines.SpriteType.Consumable) {
        /// Return consumable thumb
        ConsumableSprite consumable = (ConsumableSprite)theSprite;
        return consumable.DisplayImage;
      } else if (theSprite.Definition.Type == Constants.SpriteDefines.SpriteType.Durable) {
        /// Return durable level thumb
        DurableSprite durable = (DurableSprite)theSprite;
        return durable.DisplayImage(spriteLevel);
      }
      // Any other sprite type gives no image.
      return null;
    }
  }
}
