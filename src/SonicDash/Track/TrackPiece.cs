/*
 * A piece of track described by its type, lane, level and special kinds such as rail or enerbeam.
 * It carries the spline its end position is read from. Static helpers classify piece types, and
 * spawning and despawning go through the shared track pools keyed by object name.
 */
using SonicDash.Player;
using SonicDash.Splines;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Track
{
	public class TrackPiece : MonoBehaviour
	{
		public enum Type
		{
			Straight,
			Gap,
			Up,
			Down,
			TurnLeft,
			TurnRight,
			Tunnel,
			HalfUp,
			HalfDown,
			TurnLeft2,
			TurnRight2,
			DownLeft,
			DownRight,
			SteepUp,
			SteepHalfUp,
			SteepDown,
			SteepHalfDown,
			Empty,
		}

		public enum Lane
		{
			Left,
			Middle,
			Right,
			Any
		}

		public const float Width = 1.6f;
		
		[SerializeField]
		private string m_ID;
		[SerializeField]
		private Type m_type;
		[SerializeField]
		private Lane m_lane;
		[SerializeField]
		private int m_level = 0;
		[SerializeField]
		private bool m_isRail;
		[SerializeField]
		private bool m_isEnerbeam;
		[SerializeField]
		private bool m_isOnlyOverGround;
		[SerializeField]
		private bool m_isOnlySecondLevel;
		[SerializeField]
		private bool m_isTransitionGround;
		[SerializeField]
		private BaseSpline m_spline;

		public Type PieceType { get { return m_type; } }
		public Lane PieceLane { get { return m_lane; } set { m_lane = value; } } // At the moment this is used once the gap or entry ramp has already spawned, because we need to know the level of the last piece which depends on which lane is connected to
		public int Level { get { return m_level; } set { m_level = value; } }
		public bool IsRail { get { return m_isRail; } }
		public bool IsEnerbeam { get { return m_isEnerbeam; } }
		public bool IsOnlyOverGround { get { return m_isOnlyOverGround; } }
		public bool IsOnlySecondLvel { get { return m_isOnlySecondLevel; } }
		public bool IsTransitionGround { get { return m_isTransitionGround; } }
		public BaseSpline Spline { get { return m_spline; } }

		/// <summary>
		/// Rising types always return true. Falling types return true only when onlyUp is false:
		/// for example, SteepDown with onlyUp true gives false. Every other type, including turns
		/// and gaps, gives false.
		/// </summary>
		public static bool IsSlope(Type pieceType, bool onlyUp)
		{
			switch (pieceType)
			{
				case Type.Up:
				case Type.HalfUp:
				case Type.SteepUp:
				case Type.SteepHalfUp:
					return true;

				case Type.Down:
				case Type.HalfDown:
				case Type.SteepDown:
				case Type.SteepHalfDown:
					return !onlyUp;
			}
			return false;
		}

		/// <summary>
		/// Both turn widths in each direction count, and downward turns such as DownLeft do not.
		/// </summary>
		public static bool IsTurn(TrackPiece.Type pieceType)
		{
			switch (pieceType)
			{
				case TrackPiece.Type.TurnLeft:
				case TrackPiece.Type.TurnRight:
				case TrackPiece.Type.TurnLeft2:
				case TrackPiece.Type.TurnRight2:
					return true;
			}
			return false;
		}

		/// <summary>
		/// True for Tunnel and Empty pieces and for any piece flagged as rail or enerbeam, whatever
		/// its type.
		/// </summary>
		public bool IsCommon()
        {
			if(m_type == Type.Tunnel || m_type == Type.Empty || m_isRail || m_isEnerbeam)
            {
				return true;
            }
			return false;
        }

		/// <summary>
		/// The returned piece keeps whatever transform the pool gives it; the caller is responsible
		/// for positioning it.
		/// </summary>
		public static TrackPiece SpawnPieceLike(TrackPiece original)
		{
			var pool = TrackResourcesManager.TrackPools.GetPool(original.gameObject.name);
			GameObject spawned = TrackResourcesManager.TrackPools.Spawn(pool);
			return spawned.GetComponent<TrackPiece>();
		}

		public void Despawn()
		{
			TrackResourcesManager.TrackPools.Despawn(gameObject);
		}

		/// <summary>
		/// The end of a piece is the tail knot of its spline. A piece without a spline returns a
		/// default-constructed LightweightTransform.
		/// </summary>
		public LightweightTransform GetEndOfPiece()
		{
			if(m_spline != null)
				return m_spline.GetTailKnot();
			return new LightweightTransform();
		}
	}
}
