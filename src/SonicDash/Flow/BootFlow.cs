using System.Collections;
using SonicDash;
using SonicDash.Loaders;
using UnityEngine;

namespace SonicDash.Flow
{
	/// <summary>
	/// Controls the boot sequence for the entire game.
	/// </summary>
	public class BootFlow : MonoSingleton<BootFlow>
	{
		/// <summary>
		/// Gets or sets the loading text.
		/// </summary>		
		public string LoadingText
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the time in which the boot flow finished all loading.
		/// </summary>		
		public float TimeWhenLoaded
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the loading progress in terms of measurable content.
		/// </summary>		
		public float LoadingProgress
		{
			get
			{
				return EntryPoint.LoadingProgress;
			}
		}



		[SerializeField]
		private Canvas m_canvas;                     // The boot screen canvas object.
		[SerializeField]
		private GameObject[] m_objectsToDestroy;     // Tutorial only - camera
        [SerializeField]
        private GameObject m_progressAnimatedObject;        // Optional - to play on two separate animations separately
													
		public static void HideCanvas()
		{
			if (MonoSingleton<BootFlow>.Instance == null)
			{
				return;
			}

			// Assumes the canvas reference and every entry of the destroy array are assigned; a
			// null entry throws here.
			MonoSingleton<BootFlow>.Instance.m_canvas.enabled = false;

			int length = MonoSingleton<BootFlow>.Instance.m_objectsToDestroy.Length;
			for (int i = 0; i < length; ++i)
			{
				// Deactivated before Destroy because Destroy only takes effect at the end of the
				// frame, so the objects disappear right away.
				MonoSingleton<BootFlow>.Instance.m_objectsToDestroy[i].SetActive(false);
				GameObject.Destroy(MonoSingleton<BootFlow>.Instance.m_objectsToDestroy[i]);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			StartCoroutine(ShowProgress());
		}

        /// <summary>
        /// Starts the optional animation and particles once, then waits until loading has finished.
        /// It does not update any progress values itself.
        /// </summary>
        IEnumerator ShowProgress()
        {
            LoadingText = "[Placeholder] Loading!";

            Animation anim = null;
            ParticleSystem particle = null;

            if (m_progressAnimatedObject != null)
            {
                anim =  m_progressAnimatedObject.GetComponent<Animation>();
                if (anim != null)
                {
                    anim.Play();
                }

                particle = m_progressAnimatedObject.GetComponentInChildren<ParticleSystem>();
                if (particle != null)
                {
                    particle.Play();
                }
            }

            while (!EntryPoint.LoadingComplete)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

		private void Start()
		{
			// Uses real time, so the stamp is not affected by Time.timeScale.
			TimeWhenLoaded = Time.realtimeSinceStartup;
		}
	}
}
