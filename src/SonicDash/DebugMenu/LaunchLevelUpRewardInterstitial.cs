/*
 * Debug button that fills the progress ladder's interstitial list with one entry for each of five
 * reward types and then shows them. Every entry carries the same sample texts and the Tails
 * character; only the reward type changes, and the Feature entry also points at the landing menu
 * page. The entries must be queued before ShowRewardInterstitials is called, since that call works
 * from the list built here.
 */
using SonicDash.UI;

using UnityEngine;
using UnityEngine.UI;

using SonicDash.Constants;

using SonicDash.Progress;


namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class LaunchLevelUpRewardInterstitial : MonoBehaviour
	{
		public string ButtonText { get; set;}

		public void Click ()
		{
			// Character interstitial
			
			LevelUpInterstitialDialog.InterstitialRewardType rType;
			rType = LevelUpInterstitialDialog.InterstitialRewardType.Character;
			
			MonoSingleton<ProgressLadderManager>.Instance.AddInterstitialListDebug(
				new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo (
					rType, 0, "+25%", "silver Box", "Tails", "Second Chance", "One extra free revive per run", CharacterDefines.Type.Tails, MenuPageIdentifier.None, null));
			
			// feature interstitial
			rType = LevelUpInterstitialDialog.InterstitialRewardType.Feature;
			
			// Unlike the other entries, this one passes MenuPageIdentifier.landing instead of
			// None.
			MonoSingleton<ProgressLadderManager>.Instance.AddInterstitialListDebug(
				new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo (
					rType, 0, "+25%", "silver Box", "Tails", "Second Chance", "One extra free revive per run", CharacterDefines.Type.Tails, MenuPageIdentifier.landing, null));
			
			
			// multiplier upgrade
			rType = LevelUpInterstitialDialog.InterstitialRewardType.MultiplierUpgrade;
			
			MonoSingleton<ProgressLadderManager>.Instance.AddInterstitialListDebug(
				new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo (
					rType, 0, "+25%", "silver Box", "Tails", "Second Chance", "One extra free revive per run", CharacterDefines.Type.Tails, MenuPageIdentifier.None, null));
			
			// Prize Box
			rType = LevelUpInterstitialDialog.InterstitialRewardType.PrizeBox;
			
			MonoSingleton<ProgressLadderManager>.Instance.AddInterstitialListDebug(
				new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo (
					rType, 0, "+25%", "silver Box", "Tails", "Second Chance", "One extra free revive per run", CharacterDefines.Type.Tails, MenuPageIdentifier.None, null));

			// Combo
			rType = LevelUpInterstitialDialog.InterstitialRewardType.Combo;
			
			MonoSingleton<ProgressLadderManager>.Instance.AddInterstitialListDebug(
				new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo (
					rType, 0, "+25%", "silver Box", "Tails", "Second Chance", "One extra free revive per run", CharacterDefines.Type.Tails, MenuPageIdentifier.None, null));

			// Called last, after all five entries are in the list.
			MonoSingleton<ProgressLadderManager>.Instance.ShowRewardInterstitials();
		}

		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		
			// Sets the label in code at Awake rather than through a default value attribute.
			ButtonText = "Launch LevelUp Reward Interstitial";
		}
	}
}
