/*
 * Shows an inbox item's league ranking result: Setup stores the item, and Show writes its
 * description text and loads the icon for its new rank. Setup must come before Show, which reads
 * the stored item.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
	public class LeagueRankingDialog : DialogPage
	{
		private SonicDash.Inventory.InboxManager.InboxItem	m_myItem;

		[SerializeField]	private Image							m_rankIcon	= null;
		[SerializeField]	private Text							m_infoText	= null;
		
		protected override void Awake()
        {
            base.Awake();
        }

		public override void Show( object parameters )
		{
			base.Show( parameters );

			if( m_infoText != null )
			{
				m_infoText.text = m_myItem.DescriptionString;
			}

			if( m_rankIcon != null )
			{
				SonicDash.UI.Content.LeaderboardsMenu.LoadRankIcon( m_rankIcon, m_myItem.NewRank );
			}
		}

		public void Setup( SonicDash.Inventory.InboxManager.InboxItem myItem )
		{
			m_myItem = myItem;
		}
	}
}
