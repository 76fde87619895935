/*
 * Shows the player's name and friend code, lets them submit a friend's code and reports the
 * server's answer through general information dialogs. AddFriendCode sends the request, closes
 * this page and starts a small state machine in m_status that Update advances each frame. State 1
 * opens a waiting dialog. State 2 waits for the result stored by Event_AddCustomFriendResponse or
 * for a timeout, then closes the waiting dialog and opens a result dialog. ForceToUppercase and
 * EndEditing keep m_friendCode and the displayed code in step with the input field.
 */
using Lorsalio.Localisation;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
    public class PlayerCodeDialog : DialogPage
    {
        [SerializeField] private Text m_userName;
        [SerializeField] private Text m_userCode;
        [SerializeField] private Text m_friendCodeText;
        [SerializeField] private InputField m_friendCodeInput;

        private string m_friendCode = string.Empty;

        /// <summary>
        /// 0 is idle, 1 means the waiting dialog must be opened, 2 means waiting for the close
        /// condition.
        /// </summary>
        private int m_status;
        /// <summary>
        /// -1 while no response has arrived, 0 for a null response, otherwise the server's result
        /// code.
        /// </summary>
        private int m_result;
        /// <summary>
        /// Seconds spent in state 2 since the request was sent.
        /// </summary>
        private float m_waitingTime;

        public bool IsChangeNameAvailable { 
            get { return ServerDispatch.IsChangeNameAvailable(); } 
            // The setter discards any assigned value; the getter asks ServerDispatch on every
            // read.
            set { } 
        }
        
        protected override void Awake()
        {
            base.Awake();
            // Registers this page for the "AddCustomFriendResponse" event, whose result m_result
            // takes in Event_AddCustomFriendResponse.
            HLEventDispatch.RegisterInterest("AddCustomFriendResponse", this);
        }

        public override void Show(object parameters)
        {
            base.Show(parameters);
            if (m_userName != null)
            {
                string customName = ServerDispatch.CustomName;
                // An empty custom name leaves the label's existing text in place.
                if (!string.IsNullOrEmpty(customName))
                {
                    m_userName.text = customName;
                }
            }
            if (m_userCode != null)
            {
                m_userCode.text = ServerDispatch.FriendCode;
            }
        }

        public void Update()
        {
            switch (m_status)
            {
                case 1:
                    {
                        DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
                        displayProperties.m_titleID = LanguageStringIdentifier.LABEL_ADD_FRIEND;
                        displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_WAITING_SERVER;
                        displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
                        displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                        displayProperties.m_negativeButtonEnabled = false;
                        displayProperties.m_closeButtonEnabled = false;
                        // All buttons are disabled, so the player can't dismiss the waiting
                        // dialog; state 2 closes it.
                        displayProperties.m_buttonsEnabled = false;
                        DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties);

                        // Moving on at once makes sure the waiting dialog is opened a single time.
                        ++m_status;
                    }
                    break;
                case 2:
                    {
                        // Time keeps adding up even while the waiting dialog isn't the open page;
                        // the checks below simply wait until it is.
                        m_waitingTime += Time.deltaTime;

                        if (DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Open &&
                            DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.general_information))
                        {
                            // Closes at least 2 s after sending once a response has arrived, or
                            // after 8 s regardless, e.g. a response at 0.5 s closes at about 2 s,
                            // and no response closes at about 8 s with m_result still -1.
                            if ((m_result >= 0 && m_waitingTime > 2.0f) || m_waitingTime > 8.0f)
                            {
                                DialogSystem.Instance.CloseCurrentPage();
                                // Results -1 and 0 only close the waiting dialog; no result dialog
                                // follows.
                                if (m_result > 0)
                                {
                                    DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
                                    displayProperties.m_titleID = LanguageStringIdentifier.LABEL_ADD_FRIEND;
                                    switch (m_result)
                                    {
                                        case 1:
                                            {
                                                displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_SUCCESS;
                                                // A successful add also tells the leaderboard menu
                                                // that the friends list changed.
                                                LeaderboardsMenu.Instance.FriendsLeaderboardChanged();
                                            }
                                            break;
                                        case 2:
                                            {
                                                displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_NOT_FOUND;
                                            }
                                            break;
                                        case 3:
                                            {
                                                displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_LIMIT_REACHED;
                                            }
                                            break;
                                        case 4:
                                            {
                                                displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_ALREADY_FRIENDS;
                                            }
                                            break;
                                        // Any other positive code shows the generic error message.
                                        default:
                                            {
                                                displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_FRIEND_ERROR;
                                            }
                                            break;
                                    }
                                    displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
                                    displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                                    displayProperties.m_negativeButtonEnabled = false;
                                    displayProperties.m_closeButtonEnabled = false;
                                    DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties, true);
                                }

                                // Returns to idle whether or not a result dialog was opened.
                                m_status = 0;
                            }
                        }
                    }
                    break;
            }
        }

        public void AddFriendCode()
        {
            // Nothing is sent and no state changes for an empty code.
            if (!string.IsNullOrEmpty(m_friendCode))
            {
                MonoSingleton<ServerDispatch>.Instance.RequestAddCustomFriend(m_friendCode);

                Close();

                // Reset so that Update starts from the waiting dialog with no result and a zero
                // timer.
                m_status = 1;
                m_result = -1;
                m_waitingTime = 0f;
            }
        }

        public void ForceToUppercase()
        {
            if (m_friendCodeInput != null)
            {
                string current = m_friendCodeInput.text;
                // The uppercased text is also written back into the input, so a typed "ab12" is
                // stored and shown as "AB12".
                m_friendCode = current.ToUpper();

                if (m_friendCodeText != null)
                {
                    m_friendCodeText.text = m_friendCode;
                }

                m_friendCodeInput.text = m_friendCode;
            }
        }

        public void EndEditing(string friendCode)
        {
            // Cancelled or empty edits keep the code that was stored before.
            if (m_friendCodeInput != null && !m_friendCodeInput.wasCanceled && !string.IsNullOrEmpty(friendCode))
            {
                m_friendCode = friendCode;

                if (m_friendCodeText != null)
                {
                    m_friendCodeText.text = friendCode;
                }
            }
        }

        private void Event_AddCustomFriendResponse(CTNetTypes.CustomFriendResponse response)
        {
            if (response != null)
            {
                m_result = response.Result;
            }
            else
            {
                // A null response is recorded as 0, which closes the waiting dialog after 2 s
                // without a result dialog.
                m_result = 0;
            }
        }
    }
}
