/*
 * Holds the inspector-configured default colour tables for progress ladder panels, rewards and
 * text. Each table is a list of elements that pair a name and an ElementState with a serializable
 * group of colours. Consumers such as RewardColours pick an element by its state. The getters hand
 * out the stored lists themselves, not copies, so a caller that changes a list changes the
 * defaults for everyone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Progress
{
	public class ProgressLadderMasterColours : MonoBehaviour
	{
		[Serializable]
		public class ProgressLadderPanelColours
		{
			public Sprite m_backgroundTexture;

			public Material m_keyImageShader;

			/// <summary>
			/// The colours default to black, so a field left unset in the inspector renders as
			/// black.
			/// </summary>
			public Color m_cornerEdgeColour = Color.black;

			public Color m_cornerInnerColour = Color.black;

			public Color m_backgroundFadeStart = Color.black;

			public Color m_backgroundFadeEnd = Color.black;

			public Color m_borderColour = Color.black;

			public Color m_keyImageTint = Color.black;
		}

		[Serializable]
		public class ProgressLadderRewardColours
		{
			public Material m_prizeBoxMaterial;

			public Color m_edgeColour = Color.black;

			public Color m_innerColour = Color.black;

			public Color m_dropShadowColour = Color.black;

			public Color m_prizeBoxTint = Color.black;
		}

		[Serializable]
		public class ProgressLadderTextColours
		{
			/// <summary>
			/// Text is the one group that defaults to white rather than black.
			/// </summary>
			public Color m_TextColour = Color.white;
		}

		[Serializable]
		public class ProgressLadderPanelColoursListElement
		{
			/// <summary>
			/// RewardColours matches entries on state alone and never reads this name.
			/// </summary>
			public string m_name;

			public ProgressLadderDisplayItem.ElementState state;

			public ProgressLadderPanelColours colours;
		}

		[Serializable]
		public class ProgressLadderRewardColoursListElement
		{
			public string m_name;

			public ProgressLadderDisplayItem.ElementState state;

			public ProgressLadderRewardColours colours;
		}

		[Serializable]
		public class ProgressLadderTextColoursListElement
		{
			public string m_name;

			public ProgressLadderDisplayItem.ElementState state;

			public ProgressLadderTextColours colours;
		}

		[SerializeField]
		private List<ProgressLadderPanelColoursListElement> m_defaultPanelColours;

		[SerializeField]
		private List<ProgressLadderRewardColoursListElement> m_defaultRewardColours;

		[SerializeField]
		private List<ProgressLadderTextColoursListElement> m_defaultTextColours;

		/// <summary>
		/// Callers receive the serialized list directly; if the inspector list was left empty, they
		/// get an empty list.
		/// </summary>
		public List<ProgressLadderPanelColoursListElement> GetDefaultPanelColours()
		{
			return m_defaultPanelColours;
		}

		public List<ProgressLadderRewardColoursListElement> GeDefaultRewardColours()
		{
			return m_defaultRewardColours;
		}

		public List<ProgressLadderTextColoursListElement> GeDefaultTextColours()
		{
			return m_defaultTextColours;
		}
	}
}
