/*
 * Clicking unlocks each character type except None through CharacterUnLocks.Instance, passing null
 * as the second argument.
 */
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
    [RequireComponent(typeof(Button))]
    public class DebugUnlockCharsHandler : MonoBehaviour
    {
        public void Click()
        {
            // Types come from casting each integer below GetCount, so every type is reached only
            // when the enum's values run from 0 without gaps.
            for (int i = 0; i < EnumUtilities.GetCount<CharacterDefines.Type>(); ++i)
            {
                CharacterDefines.Type type = (CharacterDefines.Type)i;
                if (type != CharacterDefines.Type.None)
                {
                    CharacterUnLocks.Instance.UnLock( type, null );
                }
            }
        }

        protected void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Click);
        }
    }
}
