using UnityEngine;
using System;
using Lorsalio.Localisation;
using SonicDash.UI.Content;

// ---------------------------------------------------------------
namespace SonicDash.Vip
{
	/// <summary>
	/// Responsibilty is to check current VIP status
	/// And display this in user interfaces components
	/// Usage: Uses the Content Presenter and Visitors to present information into UI components
	/// </summary>

	public class VipChecker : MonoBehaviour
	{
		/// <summary>
		/// False when no VipManager instance exists; the empty setters make the properties
		/// read-only to callers.
		/// </summary>
		public bool IsVip
		{
			get
			{
				if (MonoSingleton<VipManager>.Instance != null)
				{
					return MonoSingleton<VipManager>.Instance.IsVip;
				}
				else
				{
					return false;
				}
			}
			private set { }
		}

		public bool IsNotVip
		{
			get
			{
				return !IsVip;
			}
			private set { }
		}

		public string VipTime
		{
			get
			{
                if (MonoSingleton<VipManager>.Instance != null && MonoSingleton<VipManager>.Instance.IsVip)
				{
					// Expiry is subscription time plus duration, compared with HLTime's clock
					// rather than the device clock.
					DateTime tNextUpsellDateTime =  PlayerState.Instance.VipSubscriptionDate.AddHours(PlayerState.Instance.VipDurationHours);
					TimeSpan rTimeDiff = tNextUpsellDateTime - HLTime.GetCurrentTime().CurrentTime;
					// The localised format takes days, hours and minutes as arguments 0, 1 and 2;
					// past expiry these come out negative.
					string displayString = String.Format
                        (HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_TIME), 
                            rTimeDiff.Days, 
                            rTimeDiff.Hours, 
                            rTimeDiff.Minutes);

					return displayString;
				}

				else
				{
					// Placeholder text shown when not VIP or when no manager exists.
					return "X Days Y Hours Z Minutes";	
				}
			}
			private set { }
		}

	}
}
