using UnityEngine;
using SonicDash.AgeLimit;


namespace SonicDash
{
    // Sonic Boom Watch Step Counting
    
    public class SonicBoomWatch : MonoSingleton<SonicBoomWatch>
    {

        /// <summary>
        /// Steps needed for one prize.
        /// </summary>
        [SerializeField] private int m_stepsPerPrize = 30;    // How many steps are needed to recieve a prize
        /// <summary>
        /// Upper limit of prizes per daily rollover.
        /// </summary>
        [SerializeField] private int m_prizesPerDay = 5;      // The limit of prizes that can be recieved per rollover
        
        public void CheckForWatchPrizes()
        {
        }
    }
}
