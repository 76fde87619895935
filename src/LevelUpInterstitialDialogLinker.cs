/*
 * Sends the player from a level-up dialog to the page it promotes. Feature rewards go straight to
 * a menu page. Character rewards open character select, then select that character and queue its
 * info dialog.
 */
using SonicDash.UI;
using SonicDash.UI.Content;
using System.Collections;
using SonicDash.Constants;
using UnityEngine;

public class LevelUpInterstitialDialogLinker : MonoBehaviour
{
    public void OnCharacterShowMe(CharacterDefines.Type characterToSelect)
    {
        MenuSystem.Instance.MoveToPage(MenuPageIdentifier.characterselect);

        StartCoroutine(SwitchAndShowSelectedCharacter(characterToSelect));
    }

    public void OnFeatureShowMe(MenuPageIdentifier targetPage)
    {
        MenuSystem.Instance.MoveToPage(targetPage);
    }    

    IEnumerator SwitchAndShowSelectedCharacter(CharacterDefines.Type characterToSelect)
    {
        // Waits one frame so the move to character select runs before the selection and the dialog
        // queueing.
        yield return null;
        MonoSingleton<CharacterSelectedInfo>.Instance.SelectedCharacter(characterToSelect);

        DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.character_select_info, null, (DialogPage page) =>
        {
            Carousel component = page.GetComponentInChildren<Carousel>();
            if (component != null)
            {
                component.CenterOnCharacter(characterToSelect);
            }
        });
    }
}
