using UnityEngine;
using SonicDash;
using SonicDash.Player;
using SonicDash.Cameras;
using System;
using System.Collections;

/// <summary>
/// This will activate the animator given to it, and once completed will allow the player to run
/// </summary>
public class Cutscene : MonoBehaviour
{
	[SerializeField]
	private CameraProxy[]	m_cameraProxies;
	[SerializeField]
	private Animator[]		m_cameraAnimators;
	[SerializeField]
	private Animator		m_eggmanAnimator;
	[SerializeField]
	private float			m_duration = 3.0f;
	[SerializeField]
	private float			m_initialShotDuration = 2.0f;

	public CameraProxy[] CameraProxies { get { return m_cameraProxies; } }

	public float Duration { get { return m_duration; } }

	/// <summary>
	/// Starts the cutsene
	/// </summary>
	/// <param name="shortVersion"></param>
	public void Play(bool shortVersion)
	{			
		// Normalised start time for Animator.Play: skipping the initial shot starts both
		// animations at m_initialShotDuration/m_duration, e.g. 2/3 = 0.667 with the defaults.
		float playbackStart = 0f;
		if ( shortVersion ) {
			playbackStart = m_initialShotDuration/m_duration;
		}
		// Any camera being animated (may be more than one)
		for ( int i = 0; i < m_cameraAnimators.Length; ++i ) {
			m_cameraAnimators[i].Play( "Take 001", -1, playbackStart);
		}
		
		m_eggmanAnimator.Play("Eggman_Intro", -1, playbackStart);	
		// Time left to wait must match the skipped part, e.g. 3 - 2 = 1 second for the short
		// version; otherwise the camera would switch back before or after the animation ends.
		float remainingTime = m_duration - (shortVersion ? m_initialShotDuration : 0);

		// Trigger intro animation for character so that start in right place during cutscene
		Character currentCharacter = Team.Instance.CurrentCharacter;
		currentCharacter.MainTrackMovementController.TriggerIntro(shortVersion);

		// Start the cutscene co-routine
		StartCoroutine(DoPlay(remainingTime));
	}

	private IEnumerator DoPlay(float duration)
	{
		float elapsedTime = 0f;

		// Use a random CameraProxy in the array of CameraProxies
		int proxyToUse = UnityEngine.Random.Range( 0, m_cameraProxies.Length );

		// Registered here so that a run ending mid-cutscene destroys this object through
		// Event_EndRunning instead of leaving the coroutine running.
		HLEventDispatch.RegisterInterest("EndRunning", this);

		// Swtich to the intro camera
		CameraStateMachine.Instance.SetIntroCutsceneState(m_cameraProxies[proxyToUse]);						

		// Placed at the character's z and then parented, so the cutscene follows the character
		// while the camera proxy is in use.
		transform.position = new Vector3(0.0f, 0.0f, Team.Instance.CurrentCharacter.transform.position.z);		
		transform.parent = Team.Instance.CurrentCharacter.transform;
		while(elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		// Now switch back to the usual camera
		CameraStateMachine.Instance.SetState(CameraStates.Following);

		// Destroy does not stop this coroutine mid-frame, so the CutsceneFinished event below is
		// still raised.
		KillCutscene();

		//Generating the event lets the character controller know to start running
		HLEventDispatch.GenerateEvent("CutsceneFinished");
	}

	private void Event_EndRunning(PlayerStateWriter writer, string reason)
	{
		KillCutscene();
	}

	/// <summary>
	/// Unregistering before Destroy keeps the dispatcher from calling a destroyed object; both the
	/// normal finish and EndRunning come through here.
	/// </summary>
	private void KillCutscene()
	{
		HLEventDispatch.UnregisterInterest("EndRunning", this);
		Destroy(gameObject);
	}
}
