/*
 * Shows the sprite inventory popup page straight away with the given properties, instead of
 * queuing it.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class DialogSpriteInventoryHelper : MonoBehaviour
    {
        public static void OpenDialogSpriteInventory(DialogSpriteInventory.DisplayProperties displayProperties)
        {
            // the package ID for this dialog
            DialogSystem.Instance.ShowPage(DialogPageIdentifier.sprite_inventory_popups, displayProperties);
        }
    }
}
