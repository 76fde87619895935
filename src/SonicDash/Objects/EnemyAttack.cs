using UnityEngine;


namespace SonicDash.Objects
{
	/// <summary>
	/// Represents an attack spawned by an enemy
	/// </summary>
	public class EnemyAttack : MonoBehaviour, Utils.Visitable
	{

		[SerializeField]
		private float m_attackPreLoadTime = 0f;

		public float PreLoadTime
		{
			get { return m_attackPreLoadTime; }
		}
		#region Visitor
			
		/// <summary>
		/// Visitor pattern - called when we need to visit an enemy attack
		/// </summary>
		/// <param name="vistior">The visitor which wants to visit us</param>
		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}

		#endregion

        [SerializeField]
        GameObject m_attackRepresentation;

		/// <summary>
		/// Starting at 0 makes the first Update go negative and hide an attack that was never
		/// spawned.
		/// </summary>
		float m_timer = 0;//will deactivate at first update if not spawned
		[SerializeField]
		float m_attackDuration = float.MaxValue;
		public void Spawn()
		{
			m_attackRepresentation.SetActive(true);
			m_timer = m_attackDuration;
		}

		public void Kill()
		{
			m_attackRepresentation.SetActive(false);
		}
		public void Clear() { }

		void Update()
		{
			m_timer -= Time.deltaTime;
			if (m_timer < 0)
			{
				// Deactivating the object stops Update, so the timer does not keep running until
				// Spawn is called again.
				gameObject.SetActive(false);
				m_attackRepresentation.SetActive(false);
			}
		}
	}
}
