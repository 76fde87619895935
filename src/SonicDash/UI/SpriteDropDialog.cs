/*
 * Dialog that announces a won sprite, reading it from the static SpriteWon, which must be set
 * before Show. Show fills the title, level, ability and image, and fires the inspector event for
 * durable or consumable sprites. Hide turns on free sprite drop notifications once the FTUE
 * second-drop phase is complete. HideComplete asks the prize box to award its next prize.
 * OnDoneButton moves the menus so the sprite can be selected.
 */
using UnityEngine;
using UnityEngine.UI;

using SonicDash.Sprites;
using SonicDash.FTUE;
using SonicDash.UI.Content;
using SonicDash.Player;
using SonicDash.Inventory;
using System;
using Lorsalio.Localisation;
using SonicDash.Analytics;
using SpriteType = SonicDash.Constants.SpriteDefines.SpriteType;

namespace SonicDash.UI
{
	public class SpriteDropDialog : DialogPage
	{

		[SerializeField] UnityEngine.Events.UnityEvent m_onConsumableAwarded;
		[SerializeField] UnityEngine.Events.UnityEvent m_onDurableAwarded;

		[SerializeField] PropertyReference m_title;
		[SerializeField] PropertyReference m_level;
		[SerializeField] PropertyReference m_ability;
		[SerializeField] PropertyReference m_image;

		/// <summary>
		/// Static, so callers set it before opening the dialog; Show and OnDoneButton both read it.
		/// </summary>
		public static SpriteInstance SpriteWon { get; set; }
		public static bool AwardingFTUESprite { get; set; }

		protected override void Awake()
		{
			base.Awake();
		}
		
		public override void Show(object parameters)
		{
			base.Show(parameters);
		
			SpriteUIData data = SpriteWon.Parent.GetComponent<SpriteUIData>();

			string effectString = string.Empty;

			string spriteName = HLLanguage.Strings.GetString(SpriteWon.Parent.NameStringIdentifier);
			m_title.Set(string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SPRITE_WON), spriteName));

			// Without SpriteUIData, the effect string stays empty and the ability text is
			// formatted with an empty argument.
			if (data)
			{
				if (SpriteWon.Parent.Type == SpriteType.Durable)
				{
					DurableSpriteInstance durable = (DurableSpriteInstance)SpriteWon;
					effectString = data.GetDurableEffectString(durable.GetLevel());
				}
				else
				{
					effectString = data.GetConsumableEffectString();
				}
			}

			if (SpriteWon.Parent.Type == SpriteType.Durable)
			{
				m_onDurableAwarded.Invoke();
				DurableSpriteInstance durable = (DurableSpriteInstance)SpriteWon;
				// The level is shown one-based: a GetLevel of 0 displays "1".
				m_level.Set(((int)durable.GetLevel() + 1).ToString());

			}
			else
			{
				m_onConsumableAwarded.Invoke();
			}

			m_ability.Set(string.Format(HLLanguage.Strings.GetString(SpriteWon.Parent.AbilityStringIdentifier), effectString));
			m_image.Set(SpriteWon.DisplayImage);
		}

		public override void Hide()
		{			
			base.Hide();
			
			if (FTUEManager.Instance.IsPhaseComplete(FTUEManager.Phase.FTUE_Sprite_Get_Second_Drop))
			{
				NotificationScheduler.Instance.EnableNotificationScheduling(NotificationManager.NotificationType.FreeSpriteDrop);
			}
		}

		protected override void HideComplete()
		{
			// Awarded before base.HideComplete runs.
			PrizeBoxManager.Instance.AwardNextPrizeInBox();

			base.HideComplete();
		}

		public void OnDoneButton()
		{
			Close();
			
			// Select the sprite and move to the page that lets the user run!
			if (MenuSystem.Instance.CurrentPage == null) 
			{
				// Main menu is not loaded - probably in gameplay - shift to main menu page
				MenuSystem.Instance.MoveToPage(MenuPageIdentifier.landing, null);
			}
			else  
			{	// Find if this individual sprite page is actually loaded - If it is, trigger the autoselect
				// Looked up before any navigation, so it can be compared with the page that
				// becomes current after leaving the roster.
				Content.SpriteSelectPage spriteSelectPage = UnityEngine.Object.FindObjectOfType<Content.SpriteSelectPage>();

				// From the sprite roster, the menu steps back first; if that lands on the sprite
				// select page, the sprite is auto-selected there.
				if (MenuSystem.Instance.CurrentPageID == (int)MenuPageIdentifier.spriteRoster)
				{
					MenuSystem.Instance.MoveToPreviousPage();
				}


				if (spriteSelectPage && MenuSystem.Instance.CurrentPage == spriteSelectPage)
				{
					spriteSelectPage.AutoSelectSprite(SpriteWon);
				}
				else if (MenuSystem.Instance.CurrentPageID != (int)MenuPageIdentifier.spriteRoster)
				{
					// Won on another page (the inbox): the sprite page opens with the sprite selected.
					SpriteInstance sprite = SpriteWon;
					// The lambda captures a local copy, so a later change to SpriteWon doesn't
					// alter which sprite the page selects.
					MenuSystem.Instance.MoveToPage(MenuPageIdentifier.sprite_select, page => ((Content.SpriteSelectPage)page).AutoSelectSprite(sprite));
				}
			}
		}
	}
}
