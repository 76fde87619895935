/*
 * Component for one character entry that keeps its display values, purchase cost, unlock level,
 * group visibility and lock state, in public fields with getter and setter pairs. Setting the lock
 * state swaps the portrait material between greyscale and default, and enabling the component
 * rewrites the unlock-requirement text from the character's unlock level.
 */
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.Player.Components;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.Inventory
{
	/* Functionality to support binding a character unlock cost to a character select page entry
	 */
	public class CharacterUnlockCostsBinding : MonoBehaviour
	{
		/// <summary>
		/// Selects whose team-swap information supplies the unlock level.
		/// </summary>
		[SerializeField]
		private CharacterDefines.Type m_character;
		public string PurchaseCost = "0";
		public string LevelUnlockedAt = "0";
		public bool PurchaseGroupEnable = true;
		public bool IsLocked = true;
		
		[SerializeField]
		private Text m_unlocksText;
		
		[SerializeField]
		private Image m_charImage;
		
		[SerializeField]
		private Material m_defaultMaterial;
		
		[SerializeField]
		private Material m_greyscaleMaterial;
		
		/// <summary>
		/// Re-reads the localized requirement string and unlock level each time the entry is
		/// enabled.
		/// </summary>
		private void OnEnable() {
			CharacterUnlockedAtLevel();
		}
		
		public string GetPurchaseCostText()
		{
			return PurchaseCost;
		}
		
		public void SetPurchaseCostText( string text )
		{
			PurchaseCost = text;
		}
	
		public string GetLevelUnlockedAtText()
		{
			return LevelUnlockedAt;
		}
		
		public void SetLevelUnlockedAtText( string text )
		{
			LevelUnlockedAt = text;
		}
		
		public bool GetPurchaseGroupEnable()
		{
			return PurchaseGroupEnable;
		}
		
		public void SetPurchaseGroupEnable( bool b )
		{
			PurchaseGroupEnable = b;
		}
		
		public bool GetIsLocked()
		{
			return IsLocked;
		}
		
		public void SetIsLocked( bool b )
		{
			// m_charImage must be assigned, as both branches set its material.
			IsLocked = b;
			
			// Update material
			if ( IsLocked )
			{
				m_charImage.material = m_greyscaleMaterial;
			} else 
			{
				m_charImage.material = m_defaultMaterial;
			}
		}
		
		public void CharacterUnlockedAtLevel()
		{
			var unlockRequirementString = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.CHARACTER_UNLOCK_REQUIREMENTS);
			var teamSwapCharInfo = CharacterInformationController.Instance.GetTeamSwapCharacterInformation(m_character);
			// The stored unlock level counts from 0 and is shown counting from 1, so a stored 4 is
			// displayed as level 5.
			unlockRequirementString = string.Format(unlockRequirementString, teamSwapCharInfo.m_unlocksAtLevel + 1); // change to make 0 based as 1 based
			m_unlocksText.text = unlockRequirementString;
		}
		
	}
	
}
