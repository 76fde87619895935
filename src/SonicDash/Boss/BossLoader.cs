/*
 * Loads the boss scene additively, parents the tagged boss object under this singleton and
 * initialises it. It also owns a Projectiles child that fired mines are parented to, so unloading
 * can destroy them along with the boss.
 */
using System.Collections;
using SonicDash;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SonicDash.Boss
{
    public class BossLoader : MonoSingleton<BossLoader>
    {
        private const string BossTag = "Boss";

        public BossController CurrentBoss { get; private set; }

        public Transform ProjectilesHolder { get; private set; }

        private void Start()
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            GameObject projectilesGameObject = new GameObject("Projectiles");
            ProjectilesHolder = projectilesGameObject.transform;
            ProjectilesHolder.parent = transform;
        }

        public IEnumerator LoadBoss(bool startBehaviour)
        {
            SceneManager.LoadScene("s_eggmanBoss", LoadSceneMode.Additive);

            // An additive LoadScene finishes on the next frame, so the tagged object is searched
            // for only after one yield.
            yield return null;

            var bossGameObject = GameObject.FindGameObjectWithTag(BossTag);

            bossGameObject.transform.parent = transform;

            CurrentBoss = bossGameObject.GetComponent<BossController>();
            CurrentBoss.Initialise(startBehaviour);
        }

        public void UnLoadBoss()
        {
            Destroy(CurrentBoss.gameObject);
            CurrentBoss = null;

            // Clean up projectiles
            for (int a = 0; a < ProjectilesHolder.childCount; a++)
            {
                // Destroy is deferred to the end of the frame, so childCount and the child indices
                // stay stable during this loop.
                Destroy(ProjectilesHolder.GetChild(a).gameObject);
            }
        }

        public bool IsBossLoaded()
        {
            return CurrentBoss != null;
        }
    }
}
