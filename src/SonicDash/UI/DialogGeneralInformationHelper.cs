/*
 * Opens the general information page, either straight away or queued after the current page.
 */
using UnityEngine;
using Lorsalio.Localisation;

namespace SonicDash.UI
{
    public class DialogGeneralInformationHelper : MonoBehaviour
    {
        public static void OpenDialogGeneralInformation(DialogGeneralInformation.DisplayProperties displayProperties, bool enqueue = false)
        {
            if (enqueue)
            {
                // ChangeNameDialog and EventEnterDialog pass true, so their messages wait behind
                // the page that is open now.
                DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.general_information, displayProperties);
            }
            else
            {
                DialogSystem.Instance.ShowPage(DialogPageIdentifier.general_information, displayProperties);
            }
        }
    }
}
