/*
 * Clicking grants m_ringsToGive of "GoldRing" and m_redRingsToGive of "RedStarRing" through
 * Vendor's RewardContent. Both rewards are tagged "ViaDebug" and share one PlayerStateWriter
 * labelled "Debug Add Rings".
 */
using SonicDash;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent( typeof( Button ) )]
	public class DebugGainRingsHandler : MonoBehaviour 
	{
		/// <summary>
		/// Public, so a value set on the component replaces these defaults.
		/// </summary>
		public int m_ringsToGive = 500;
		public int m_redRingsToGive = 10;

		public void Click()
		{
			using ( PlayerStateWriter writer = new PlayerStateWriter( "Debug Add Rings" ) )
			{
				Vendor.RewardContext rewardContext = new Vendor.RewardContext( "GoldRing" );
				rewardContext.Quantity = m_ringsToGive;
				MonoSingleton<Vendor>.Instance.RewardContent( rewardContext, writer, null, "ViaDebug" );

				Vendor.RewardContext rewardContext2 = new Vendor.RewardContext( "RedStarRing" );
				rewardContext2.Quantity = m_redRingsToGive;
				MonoSingleton<Vendor>.Instance.RewardContent( rewardContext2, writer, null, "ViaDebug" );
			}
		}

		protected void Awake()
		{
			GetComponent<Button> ().onClick.AddListener (Click);
		}
	}
}
