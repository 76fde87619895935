using SonicDash.Objects;
using SonicDash.Track;
using UnityEngine;

namespace SonicDash.Player.Components
{
    /// <summary>
    /// A trigger under the runner, active only while it is in the air: obstacles and enemies that
    /// pass through it were jumped over.
    /// </summary>
    public class JumpDetectionController : MonoBehaviour
    {
        private void OnTriggerEnter(Collider collider)
        {
            if (collider.GetComponentInParent<Enemy>() != null)
            {
                MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.JumpedEnemy, 1);
            }
            else if (collider.GetComponentInParent<TrackObstacle>() != null)
            {
                MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.JumpedObstacle, 1);
            }
        }
    }
}
