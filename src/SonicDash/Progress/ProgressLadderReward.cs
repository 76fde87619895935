/*
 * Serializable description of one ladder reward. Character and feature info are NonSerialized, so
 * they must be filled in at runtime.
 */
using System;
using SonicDash.Player.Components;
using UnityEngine;

namespace SonicDash.Progress
{
	[Serializable]
	public class ProgressLadderReward
	{
		public ProgressLadderManager.RewardType m_rewardType;

		public string m_rewardIdentifier;

		public Sprite m_rewardImage;

		[NonSerialized]
		public TeamSwapCharacterInformation m_characterInfo;

		[NonSerialized]
		public UnlockableFeature m_featureInfo;

		public string m_name = "RewardItem";

		/// <summary>
		/// Defaults to a quantity of one reward.
		/// </summary>
		public float m_rewardQuantity = 1f;

		public string m_text = string.Empty;

		public bool m_disabledByMigration;
	}
}
