/*
 * An obstacle placed on the track, described by its type, lane placement and ground or level
 * restrictions. It is spawned from a pool and destroyed through Kill, which updates score and
 * statistics.
 */
using UnityEngine;
using SonicDash.Player;
using SonicDash.Gameplay;

namespace SonicDash.Track
{
	public class TrackObstacle : TrackPlaceable
	{
		public const string HardCollidersObjectName = "hardcolliders";
		public const string SoftCollidersObjectName = "softcolliders";

		public enum Type
		{
			Block, Low, Medium, High, Trap, HeightGapBlocker, HalfHeightGapBlocker, Mine, DecorationNormalToRail, DecorationRailToNormal, DecorationNormalEndFall
		}

		public enum Placement
		{
			Single, DoubleLeft, DoubleRight, DoubleSides, Triple
		}

		public Type m_type;
		public Placement m_placement;

		public bool m_isOnlyOverGround;
		public bool m_isOnlySecondLevel;
		public bool m_isTransitionGround;

		/// <summary>
		/// The pool is looked up by the original's name. The spawned copy is parented and then
		/// given a local position and rotation, so its placement is relative to the parent.
		/// </summary>
		public static TrackObstacle SpawnAndPlaceObstacleLike(TrackObstacle original, GameObject parent, Vector3 localPos, Quaternion localRot)
		{
			var pool = TrackResourcesManager.TrackPools.GetPool(original.name);
			TrackObstacle spawned = TrackResourcesManager.TrackPools.Spawn(pool).GetComponent<TrackObstacle>();
			spawned.transform.parent = parent.transform;
			spawned.transform.localPosition = localPos;
			spawned.transform.localRotation = localRot;

			return spawned;
		}

		/// <summary>
		/// The dash-attack obstacle score and the statistics are updated whether or not giveScore
		/// is true. Only the Scoring calls depend on it. Mines use the Mine criterion and also
		/// count as destroyed mines, and every other type counts as a smash.
		/// </summary>
		public void Kill(bool giveScore)
		{
			int charSetupID = -1;
			if(Gameplay.DashAttackController.Instance.GetCurrentCharacterSetupID(ref charSetupID) && Gameplay.DashAttackController.Instance.IsActiveForCharacter(charSetupID))
			{
				Gameplay.DashAttackController.Instance.AddObstacleScore(charSetupID, 1);
			}

			Banish();

			if(Dashing.Instance.IsDashing)
			{
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.SmashedObjectsDuringDash, 1);
			}
				
			if(m_type == Type.Mine)
			{
				if(giveScore) Scoring.Instance.AddScore(Scoring.ScoreCriteria.Mine, 1);
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.MinesDestroyed, 1);
			}
			else
			{
				if (giveScore) Scoring.Instance.AddScore(Scoring.ScoreCriteria.Smash, 1);
			}
		}
	}
}
