/*
 * Decides what one back press does for the object this component sits on. It tries these in order:
 * close a dialog, leave pause, step back a menu page, leave an overlay, offer to quit from the
 * splash page, or pause a running game. The component registers with the manager in Awake and
 * unregisters in OnDestroy. Process returns true once it has acted, so the manager asks no further
 * triggers. Closing works by clicking a button found by name, so that button's own handlers do the
 * real work.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.UI;
using Lorsalio.Localisation;

public class AndroidBackButtonTrigger : MonoBehaviour
{
	private void Awake()
	{
		AndroidBackButtonManager.Instance.Register(this);
	}

	private void OnDestroy()
	{
		AndroidBackButtonManager.Instance.Unregister(this);
	}

    public void DialogGeneralInformationConfirmQuit()
    {
        Application.Quit();
    }

    public bool Process()
	{
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		// A canvas group that exists but is not interactable makes this trigger decline, leaving
		// the press for another.
		if ((canvasGroup != null) && !canvasGroup.interactable)
		{
			return false;
		}

        OverlayPage overlay = GetComponent<OverlayPage>();
        if (overlay != null)
        {
            // Background overlays and the object named Debug Display never take the press.
            if ((overlay.Target == OverlayPage.OverlayTarget.Background) || (overlay.name == "Debug Display"))
            {
                return false;
            }
        }

        DialogPage associatedDialog = GetComponent<DialogPage>();
        // While any dialog is open, only a trigger on a dialog page acts. It returns true even
        // when no close or cancel button was found, so the press is still used up.
        if (!DialogSystem.Instance.Empty)
        {
            if (associatedDialog != null)
            {
                PressCloseOrCancel(associatedDialog.gameObject);
                return true;
            }
            return false;
        }
        // An open pause page while paused is handled by toggling pause, not by moving back.
        if ((MenuSystem.Instance.CurrentPage) && (MenuSystem.Instance.CurrentPage.Identifier == "pause" &&
            MonoSingleton<PauseSystem>.Instance.IsPaused))
        {
            MonoSingleton<PauseSystem>.Instance.RequestTogglePause();
            return true;
        }
        if (MenuSystem.Instance.CanMoveBack && MenuSystem.Instance.CanLeaveCurrentPage())
        {
            // If no close or cancel button on the current page is clicked, the menu steps back to
            // the previous page.
            if (!PressCloseOrCancel(MenuSystem.Instance.CurrentPage.gameObject))
            {
                MenuSystem.Instance.MoveToPreviousPage();
                return true;
            }
            return false;
        }
        if (overlay != null)
        {
            OpenPreviousMenuPage previousMenu = GetComponentInChildren<OpenPreviousMenuPage>();
            if (previousMenu != null)
            {
                // Acts only when there is page history or a default page is set.
                if (MenuSystem.Instance.CanMoveBack || (previousMenu.GetDefaultPage() !=
                    OpenPreviousMenuPage.DefaultPage.None))
                {
                    if (!PressCloseOrCancel(overlay.gameObject))
                    {
                        previousMenu.OpenPage();
                        return true;
                    }
                }
            }
        }
        else if (MenuSystem.Instance.CurrentPage && PressCloseOrCancel(MenuSystem.Instance.CurrentPage.gameObject))
        {
            return true;
        }
        // On the splash page, back opens a confirmation dialog whose confirm callback quits the
        // application.
        if ((MenuSystem.Instance.CurrentPage) && (MenuSystem.Instance.CurrentPage.Identifier == "splash"))
        {
            DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
            displayProperties.m_confirmationCallback = DialogGeneralInformationConfirmQuit;
            displayProperties.m_titleID = LanguageStringIdentifier.LEAVE_APPLICATION_TITLE;
            displayProperties.m_informationLabelID = LanguageStringIdentifier.LEAVE_APPLICATION_CONFIRMATION;
            displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
            displayProperties.m_negativeButtonLabelID = LanguageStringIdentifier.LEAVE_APPLICATION_REFUSE;
            displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.LEAVE_APPLICATION_ACCEPT;
            DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties, false);
            return true;
        }
        if ((GameFlow.Instance.RunInProgress) && !PauseSystem.Instance.IsPaused)
        {
            // Inside a tunnel segment the pause is still requested, but with canOpen false.
            bool canOpen = (Team.Instance.CurrentCharacter.CurrentSegment.SegmentType !=
                TrackSegment.Type.Tunnel);
            MonoSingleton<PauseSystem>.Instance.RequestPause(canOpen);
            return true;
        }
        return false;
	}

    private bool PressCloseOrCancel(GameObject obj)
    {
        // Buttons are searched in hierarchy order, including obj itself. The first interactable
        // one whose name contains close or cancel in any case is clicked; for example, CloseButton
        // or btn_CANCEL would match.
        Button[] buttons = obj.GetComponentsInChildren<Button>();
        for (int i = 0; i < buttons.Length; ++i)
        {
            if (!buttons[i].IsInteractable())
            {
                continue;
            }
            if ((buttons[i].name.IndexOf("close", System.StringComparison.OrdinalIgnoreCase) >= 0) ||
                (buttons[i].name.IndexOf("cancel", System.StringComparison.OrdinalIgnoreCase) >= 0))
            {
                buttons[i].onClick.Invoke();
                return true;
            }
        }
        return false;
    }
}
