using SonicDash.Player;
using SonicDash.Track;
using UnityEngine;

//No namespaces because content uses this, whilst our code uses SonicDash.Particles namespace. If we use a namespace there will be a compile error due to duplicate names.
public class ParticleSplineTracker : MonoBehaviour
{
    /// <summary>
    /// Looked up in parents once in Start; if none is found, Update does nothing.
    /// </summary>
    private Character m_character;
    
    // Use this for initialization
    private void Start()
    {
        m_character = gameObject.GetComponentInParent<Character>();
    }
    
    // Update is called once per frame
    private void Update()
    {
        //Only run this script if a character if found.
        if (m_character != null)
        {
            Vector3 newPos = transform.position;

            // On an enerbeam the beam runner gives the position; otherwise the middle lane of the
            // track runner does. If neither runner exists, the current position is kept.
            if (m_character.isOnEnerbeam())
            {
                if (m_character.EnerbeamController.Runner != null)
                {
                    newPos = m_character.EnerbeamController.Runner.m_position;
                }
            }
            else
            {
                if (m_character.TrackRunner != null)
                {
                    //Get position and orientation from TrackPiece Middle lane.
                    Vector3 pos;
                    Quaternion rot;
                    m_character.TrackRunner.GetLanePosition(TrackPiece.Lane.Middle, out pos, out rot);
                    newPos = pos;
                }
            }

            //Keep z, so the particle stays in the correct z position. Track constant height should be zero, so keep the particles at zero
            newPos.y = 0;

            //setting X position to zero. The decal X position should never change
            newPos.x = 0;
            transform.position = newPos;
            transform.rotation = Quaternion.identity;
        }
    }
}
