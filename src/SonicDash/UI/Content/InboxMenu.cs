using System;
using System.Collections.Generic;
using Lorsalio;
using Lorsalio.Localisation;

using SonicDash.Inventory;

using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Inbox page that keeps one banner child per inbox item under the panel, reusing existing
	/// banners before cloning the template.
	/// </summary>
	public class InboxMenu : MenuPage
	{
		/// <summary>
		/// Banner that we want to make copies of
		/// </summary>
		[SerializeField] public GameObject m_inboxBanner;
		
		/// <summary>
		/// Provides access to the panel where we expect the banners to exist
		/// </summary>
		[SerializeField] public GameObject m_inboxPanel;
		
		/// <summary>
		/// Whether the no internet dialog has already been shown
		/// </summary>
		private bool m_shownNoInternetDialog;


		/// <summary>
		/// For doing text interpolation we need the total number of messages that exist in the inbox.
		/// </summary>
		public int TotalInboxMessages { get; private set; }
		
		
		public bool InboxEmpty
		{
			get
			{
				return TotalInboxMessages == 0;
			}
			private set
			{
			}
		}

		public int UnreadInboxMessages
		{
			get
			{
				// Returns 0 when the inbox manager is missing instead of failing.
				InboxManager inboxManager = MonoSingleton<InboxManager>.Instance;
				return (inboxManager ? inboxManager.NumItems : 0);
			}
			set
			{
			}
		}
		
		public override void Show(object parameters)
		{
			base.Show(parameters);
			
			Refresh();
			
			MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.InboxVisit, 1);
			
			// The no-connection notice is shown at most once per page instance, and only when the
			// connection check fails.
			if (!m_shownNoInternetDialog && !ServerDispatch.EnsureConnectionNotifyUser())
			{
				m_shownNoInternetDialog = true;
			}
		}

		public override void Hide()
		{
			base.Hide();
			// Raised on every hide, whether or not anything was paused.
			HLEventDispatch.GenerateEvent("OnPauseCounterReset");
		}
		
		private void LateUpdate()
		{
			// Refreshes only while this page is current; the flag is cleared afterwards so each
			// inbox update is applied once.
			if (MenuSystem.Instance.CurrentPage == this && MonoSingleton<InboxManager>.Instance.IsUpdated)
			{
				Refresh();
				MonoSingleton<InboxManager>.Instance.IsUpdated = false;
			}
		}

		public void Refresh()
		{
			MonoSingleton<InboxManager>.Instance.Refresh();
			TotalInboxMessages = MonoSingleton<InboxManager>.Instance.NumItems;
			// The message count is still updated when there is no panel, so the properties stay
			// correct without any banners.
			if (m_inboxPanel == null)
			{
				return;
			}
			// Now ensure that the number of active banners properly reflects the number of items we have.
			#region This block
			m_inboxBanner.SetActive(true);
			RectTransform inboxPanelTransform = (RectTransform)m_inboxPanel.transform;
			List<RectTransform> bannerChildren = new List<RectTransform>();
			
			for (int i = 0; i < inboxPanelTransform.childCount; i++)
			{	
				Transform child = inboxPanelTransform.GetChild(i);
				// Only children tagged as inbox banners count as slots; other panel children are
				// left alone.
				if (child.gameObject.tag == "InboxBanner")
				{
					RectTransform bannerTransform = (RectTransform)child;
					bannerChildren.Add(bannerTransform);
				}
			}
			
			// The template banner is a tagged child of the panel, so if it is not there, no
			// banners are made at all.
			if (bannerChildren.Count > 0)
			{
				// Check if this level supports the detailed UI. In this case we can have far more
				// banners to display without scaling up our UI bar to be ridiculously tall, so we
				// can 'bump the limit' on these sorts of devices.
				int maxItemsToDisplay = SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.DetailedUI)
					? 20 : 10;
				// Need to make at most the number of items of banners, but no more than the max value.
				int numItemsToDisplay = Math.Min(MonoSingleton<InboxManager>.Instance.NumItems, maxItemsToDisplay);
				
				// Iterate through our current children banners, and ensure that slot has the corresponding banner item
				for (int i = 0; i < bannerChildren.Count; i++)
				{
					// Slot i shows item i; for example, 12 items with a limit of 10 fill slots 0
					// to 9 and remove the rest.
					if (i < numItemsToDisplay)
					{
						InboxBanner banner = bannerChildren[i].gameObject.GetComponentInChildren<InboxBanner>(true);
						banner.Setup(MonoSingleton<InboxManager>.Instance.GetItem(i));
					}
					else if (!bannerChildren[i].gameObject.Equals(m_inboxBanner))
					{
						// If it's more than width of our limit, make sure we destroy it
						bannerChildren[i].SetParent(null, false);
						// Unparented first so the panel layout drops it at once, since Destroy
						// only takes effect at the end of the frame.
						Destroy(bannerChildren[i].gameObject);
					}
					else
					{
						// The template is never destroyed, only hidden, so later refreshes can
						// still clone it.
						bannerChildren[i].gameObject.SetActive(false);
					}
				}
				
				// Create new banners based on the number of items that we need to display, up to the limit
				for (int i = bannerChildren.Count; i < numItemsToDisplay; i++)
				{
					// Clones of the template come out active because the template was switched on
					// at the top of this block.
					GameObject bannerGameObject = (GameObject)Instantiate(m_inboxBanner);
					RectTransform transform = (RectTransform)bannerGameObject.transform;
					transform.SetParent(inboxPanelTransform, false);
					
					InboxBanner banner = bannerGameObject.transform.GetComponentInChildren<InboxBanner>();
					banner.Setup(MonoSingleton<InboxManager>.Instance.GetItem(i));
					
				}
			}
			#endregion	
		}
		
		public void ShowInboxIcon()
		{
			// Both icon methods do nothing unless this overlay page is already loaded and holds a
			// MenuHud.
			OverlayPage hud = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>(48440092);
			if (hud != null)
			{
				MenuHud menuHud = hud.gameObject.GetComponent<MenuHud>();
				if (menuHud != null)
				{
					menuHud.EnableInbox();
				}
			}
		}
		
		public void HideInboxIcon()
		{
			OverlayPage hud = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>(48440092);
			if (hud != null)
			{
				MenuHud menuHud = hud.gameObject.GetComponent<MenuHud>();
				if (menuHud != null)
				{
					menuHud.DisableInbox();
				}
			}
		}
	}
}
