/*
 * Lets the player pick a new display name and walks through the server round trip. Show pre-fills
 * the fields with the current custom name. EndEditing updates the pending name, and SetName sends
 * it, closes the page and sets m_status to 1. Update then enqueues a "waiting" information dialog,
 * waits for the server result or a timeout, closes that dialog and shows a rejection message when
 * the name was refused. m_result is -1 until Event_ChangeNameResponse stores the server's value.
 */
using CTNetTypes;
using Lorsalio.Localisation;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
    /// <summary>
    /// Dialog showing username options
    /// </summary>
    public class ChangeNameDialog : DialogPage
    {
        /// <summary>
        /// Current change name status
        /// </summary>
        int m_status;

        /// <summary>
        /// Server response result
        /// </summary>
        int m_result;

        /// <summary>
        /// Timing variable for our state machine (we have to wait for the server)
        /// </summary>
        float m_waitingTime;

        /// <summary>
        /// Name to change the the user's name to
        /// </summary>
        string m_changeName = string.Empty;
        
        /// <summary>
        /// Current user name text
        /// </summary>
        [SerializeField] Text m_userName;
        
        /// <summary>
        /// New name text field
        /// </summary>
        [SerializeField] InputField m_nameInput;

        public ChangeNameDialog()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            // Interest is registered once in Awake, not in Show, so a response can still arrive
            // after this page has closed.
            HLEventDispatch.RegisterInterest("ChangeNameResponse", this);
        }

        public override void Show(object parameters)
        {
            base.Show(parameters);

            if (m_userName != null)
            {
                var userNameReference = ServerDispatch.CustomName;
                if (!string.IsNullOrEmpty(userNameReference))
                {
                    m_userName.text = userNameReference;
                    m_changeName = userNameReference;
                    m_nameInput.text = userNameReference;
                }
            }

            // Reopening resets the state machine and clears any earlier result, which also drops a
            // wait that is still pending.
            m_status = 0;
            m_result = -1;
        }

        void Update()
        {
            switch (m_status)
            {
                // State 1 runs once per request: it queues a button-less waiting dialog after the
                // current page and then moves on to state 2.
                case 1:
                    var displayProperties = new DialogGeneralInformation.DisplayProperties();
                    displayProperties.m_titleID = LanguageStringIdentifier.LABEL_CHANGE_NAME;
                    displayProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_WAITING_SERVER;
                    displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
                    displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                    displayProperties.m_negativeButtonEnabled = false;
                    displayProperties.m_closeButtonEnabled = false;
                    displayProperties.m_buttonsEnabled = false;

                    DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties, true);

                    m_status++;
                    break;

                case 2:
                    // Wait for the server to respond (or timeout)
                    m_waitingTime += Time.deltaTime;

                    // Time counts from the moment of the request, but the timeout is checked only
                    // while the information page is open. A result that arrives early still holds
                    // the dialog for 2 seconds. For example, a result at 0.5s closes it at just
                    // over 2s, and no result closes it after 8s.
                    if (DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Open && DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.general_information))
                    {
                        // We have response or timeout (8 seconds)
                        if ((m_result >= 0 && m_waitingTime > 2f) || m_waitingTime > 8f)
                        {
                            DialogSystem.Instance.CloseCurrentPage();

                            // A result of 0 ends quietly. Any positive result is a rejection: 1
                            // means the name already exists, and every other positive value shows
                            // the profanity message. After a timeout m_result is still -1, so no
                            // rejection is shown.
                            if (m_result > 0)
                            {
                                var failProperties = new DialogGeneralInformation.DisplayProperties();
                                failProperties.m_titleID = LanguageStringIdentifier.LABEL_NAME_REJECTED;

                                if (m_result == 1)
                                {
                                    failProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_NAME_EXISTS;
                                }
                                else
                                {
                                    failProperties.m_informationLabelID = LanguageStringIdentifier.LABEL_NAME_PROFANITY;
                                }

                                failProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
                                failProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
                                failProperties.m_negativeButtonEnabled = false;
                                failProperties.m_closeButtonEnabled = false;

                                DialogGeneralInformationHelper.OpenDialogGeneralInformation(failProperties, true);
                            }

                            // Going back to state 0 stops Update from doing anything until the
                            // next SetName.
                            m_status = 0;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Changes the user's name
        /// </summary>
        public void SetName()
        {
            // An empty name sends no request, yet the waiting flow below still starts and closes
            // after the 8-second timeout.
            if (!string.IsNullOrEmpty(m_changeName))
            {
                ServerDispatch.RequestChangeName(m_changeName);
            }

            Close();
            
            // go to generic confirmation dialog
            m_status = 1;
            // The result is reset after the request is sent, so a response must arrive after this
            // point to count.
            m_result = -1;
            m_waitingTime = 0f;
        }

        /// <summary>
        /// Edits the current user's name
        /// </summary>
        /// <param name="newName">New user name</param>
        public void EndEditing(string newName)
        {
            if (m_nameInput != null)
            {
                // Cancelled or empty edits are ignored, and m_changeName keeps its previous value.
                if (!m_nameInput.wasCanceled && !string.IsNullOrEmpty(newName))
                {
                    m_changeName = newName;
                    if (m_userName != null)
                    {
                        m_userName.text = newName;
                    }
                }
            }
        }

        /// <summary>
        /// event from the server response to a name change
        /// </summary>
        /// <param name="response">The change name respone</param>
        void Event_ChangeNameResponse(CheckNameResponse response)
        {
            // This only records the result; the state-2 branch of Update acts on it.
            m_result = response.Result;
        }
    }
}
