/*
 * Scores near misses. When a hazard leaves a box trigger around the character, the hazard's
 * Visitable accepts a visitor that has handlers registered for enemy, obstacle, attack and
 * boss-mine types. A handler adds score, bumps a stat and starts a cooldown. Update runs that
 * cooldown down to zero. The box is resized between running and rolling shapes.
 */
using SonicDash.Boss;
using SonicDash.Gameplay;
using SonicDash.Objects;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Player.Components
{
	public class NearMissController : MonoBehaviour
	{
		private class NearMissVisitor : Visitor
		{
			public Collider Collider { get; set; }
		}

		[SerializeField]
		private BoxCollider m_collider;

		/// <summary>
		/// Default is zero, so both sizes must be set in the Inspector or the box has no volume.
		/// </summary>
		[SerializeField]
		private Vector3 m_sizeRunning = new Vector3(0f, 0f, 0f);

		[SerializeField]
		private Vector3 m_sizeRolling = new Vector3(0f, 0f, 0f);

		/// <summary>
		/// Reused for every reshape; x stays 0 because only y and z are set.
		/// </summary>
		private Vector3 m_center = default(Vector3);

		private Character m_character;

		private NearMissVisitor m_nearVisitor;

		/// <summary>
		/// Cooldown in seconds; near misses are ignored while it is above zero.
		/// </summary>
		private float m_timer;

		public void SetShapeRunning()
		{
			ShapeColliderAs(m_sizeRunning);
		}

		public void SetShapeRolling()
		{
			ShapeColliderAs(m_sizeRolling);
		}

		private void Start()
		{
			m_character = GetComponentInParent<Character>();
			// Set first, so the collider has a valid shape before any trigger event.
			SetShapeRunning();
			m_nearVisitor = new NearMissVisitor();
			// Each listed hazard type maps to the same scoring handler.
			m_nearVisitor.AddVisitor(typeof(Enemy), OnTriggerEnter_IsMiss);
			m_nearVisitor.AddVisitor(typeof(ObstacleCollision), OnTriggerEnter_IsMiss);
			m_nearVisitor.AddVisitor(typeof(EnemyAttack), OnTriggerEnter_IsMiss);
			m_nearVisitor.AddVisitor(typeof(BossInteractableMineController), OnTriggerEnter_IsMiss);
			m_nearVisitor.AddVisitor(typeof(BossPermanentMineController), OnTriggerEnter_IsMiss);
		}

		private void Update()
		{
			if (m_timer > 0f)
			{
				m_timer -= Time.deltaTime;
			}
			// Clamps overshoot. For example, with 0.1 s left and a 0.3 s frame, the timer reaches
			// -0.2, then becomes 0.
			if (m_timer < 0f)
			{
				m_timer = 0f;
			}
		}

		private void OnTriggerExit(Collider collider)
		{
			// Only the active, controllable character scores, and not while jumping, invincible,
			// dead or in debug invincibility; inactive colliders are skipped too.
			if (MonoSingleton<Team>.Instance.CurrentCharacter == null || m_character != MonoSingleton<Team>.Instance.CurrentCharacter || !m_character.EnableInput || m_character.IsDebugInvincible() || m_character.MainTrackMovementController.IsJumping || m_character.Invincibility.Invincible || m_character.MainTrackMovementController.IsDeadState || !collider.gameObject.activeSelf)
			{
				return;
			}
			if (m_timer > 0f)
			{
				return;
			}
			if (collider.gameObject.GetComponent(typeof(Visitable)) is Visitable visitable)
			{
				// Stored on the visitor before Accept, so handlers can reach the collider through
				// it.
				m_nearVisitor.Collider = collider;
				visitable.Accept(m_nearVisitor);
			}
		}

		private void ShapeColliderAs(Vector3 size)
		{
			m_collider.size = size;
			// Offsets the box so it extends up and forward from the origin. For example, size
			// (1,2,4) gives center (0,1,2), and the box spans y 0..2 and z 0..4.
			m_center.y = size.y * 0.5f;
			m_center.z = size.z * 0.5f;
			m_collider.center = m_center;
		}

		private void OnTriggerEnter_IsMiss(Visitable element, Visitor visitor)
		{
			MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.NearMiss, 1f);
			MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.NearMiss, 1);
			// The cooldown length comes from the current character, so it can differ between
			// characters.
			m_timer = MonoSingleton<Team>.Instance.CurrentCharacter.CooldownTimeBetweenNearMisses;
		}
	}
}
