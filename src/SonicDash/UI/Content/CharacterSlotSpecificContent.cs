using UnityEngine;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Character content for one of the team's three slots; the bound views under it read their
	/// slot from here.
	/// </summary>
	public class CharacterSlotSpecificContent : CharacterSpecificContent
	{
		[SerializeField]
		private int m_slot;

		public int Slot
		{
			get { return m_slot; }
		}
	}
}
