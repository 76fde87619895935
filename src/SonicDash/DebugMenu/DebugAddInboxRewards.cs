/*
 * Button component that calls InboxManager.Instance.AddTestRewards on click; Awake attaches Click
 * to the required Button.
 */
using SonicDash.Inventory;
using SonicDash.Player;
using UnityEngine;
using UnityEngine.UI;
using SonicDash;

namespace SonicDash.DebugMenu
{
	[RequireComponent( typeof(Button) )]
	public class DebugAddInboxRewards : MonoBehaviour
	{
		public void Click () 
		{
			InboxManager.Instance.AddTestRewards();
		}

		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}
	}
}
