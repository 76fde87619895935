/*
 * Clicking adds a new instance of each sprite that SpriteDatabase lists as enabled and also
 * reports enabled in game to the SpriteInventory. It then marks sprite slots unlocked. Sprites and
 * slots are written under two separate PlayerStateWriters.
 */
using SonicDash.Inventory;
using SonicDash.Sprites;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
    [RequireComponent(typeof(Button))]
    public class DebugUnlockSpritesHandler : MonoBehaviour
    {
        public void Click()
        {
            SpriteDefinition[] spriteDefinitions = SpriteDatabase.Instance.GetAllEnabledSprites();

            using (PlayerStateWriter writer = new PlayerStateWriter("DebugUnlockSpritesHandler"))
            {
                for (int i = 0; i < spriteDefinitions.Length; ++i)
                {
                    // Each definition from GetAllEnabledSprites is checked again here, and any
                    // that fail are skipped.
                    if (SpriteDatabase.Instance.IsSpriteEnabledInGame(spriteDefinitions[i]))
                    {
                        SpriteInstance spriteInstance = SpriteInventory.Instance.CreateSpriteInstance(spriteDefinitions[i]);
                        SpriteInventory.Instance.Add(spriteInstance, writer);
                    }
                }
            }

            using (PlayerStateWriter writer = new PlayerStateWriter("Debug Unlock Sprite Slots"))
            {
                // The loop bound fixes the count at three slots, indices 0, 1 and 2.
                for (int i=0; i<3; ++i)
                {
                    writer.PlayerState.SetSpriteSlotUnlocked(i, true);
                }
            }
        }

        protected void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Click);
        }
    }
}
