using Lorsalio.Localisation;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Tells the player they won VIP time from the inbox: how many hours, and whether it extends
	/// VIP they already had.
	/// </summary>
	public class WonVipDialog : DialogPage
	{
		[SerializeField] private Text m_durationText;
		[SerializeField] private Text m_descriptionText;

		private int m_vipHours;
		private bool m_vipExtension;

		public int VipHours
		{
			get { return m_vipHours; }
			set { m_vipHours = value; Refresh(); }
		}

		public bool VipExtension
		{
			get { return m_vipExtension; }
			set { m_vipExtension = value; Refresh(); }
		}

		private void Refresh()
		{
			if (m_durationText != null)
			{
				m_durationText.text = (m_vipHours == 1)
					? HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_DURATION_1H)
					: string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_DURATION), m_vipHours);
			}
			if (m_descriptionText != null)
			{
				m_descriptionText.text = HLLanguage.Strings.GetString(m_vipExtension ? LanguageStringIdentifier.INBOX_VIP_EXTRA_DESCRIPTION : LanguageStringIdentifier.INBOX_VIP_DESCRIPTION);
			}
		}
	}
}
