/*
 * Toggles the social login from a button, keeps the log-in and log-out labels in step with the
 * login state, and raises the login reward confirmation page after a successful login. Click only
 * starts the login or logout; the two registered social events bring back the result, update the
 * labels and decide whether the page is shown now or queued.
 */
namespace SonicDash.DebugMenu
{
	using SonicDash.UI;

	using System.Collections;

	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(Button))]
	public class FacebookButtonHandler : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_logInText;
		[SerializeField]
		private GameObject m_logOutText;
		[SerializeField]
		private bool m_onlyShowIfLoggedOut = false;
		
		/// <summary>
		/// Set when this button started a login, so the success handler can tell a button login
		/// from any other one.
		/// </summary>
		private bool m_buttonClicked = false;

		/// <summary>
		/// Shared by every instance: once any login success has gone through
		/// HandlePlayersNotRewarded, later successes skip its dialog check.
		/// </summary>
		private static bool s_loginHandled = false;

		public void Click()
		{
			// check to see if we are login out
			if (SLPluginSocial.IsSocialLoggedIn())
			{
				// Logout
				SLPluginSocial.Logout();
			}
			else
			{
				m_buttonClicked = true;
				// Login
				SLPluginSocial.Login();
			}
		}

		protected void Awake()
		{
			HLEventDispatch.RegisterInterest("OnSocialLogoutSuccess", this);
			HLEventDispatch.RegisterInterest("OnSocialLoginSuccess", this);
		}

		protected void OnDestroy()
		{
			// Interests stay registered while disabled so the logout event can turn this back on.
			HLEventDispatch.UnregisterAllInterests(this);
		}

		protected void OnEnable()
		{
			// Clearing first keeps the Awake registration and this one from stacking, however
			// often the object is re-enabled.
			HLEventDispatch.UnregisterAllInterests(this);
			HLEventDispatch.RegisterInterest("OnSocialLogoutSuccess", this);
			HLEventDispatch.RegisterInterest("OnSocialLoginSuccess", this);

			// True when logged in, so it shows the log-out label and hides the log-in one.
			bool showLogIn = SLPluginSocial.IsSocialLoggedIn();

			if (m_logInText != null)
			{
				m_logInText.SetActive(!showLogIn);
			}

			if (m_logOutText != null)
			{
				m_logOutText.SetActive(showLogIn);
			}

			if (m_onlyShowIfLoggedOut && showLogIn)
			{
				gameObject.SetActive(false);
			}
		}

		private void Event_OnSocialLoginSuccess(SLSocialUser user)
		{
			// Runs before m_buttonClicked is cleared below, because it reads that flag to leave
			// button-started logins to the code that follows.
			HandlePlayersNotRewarded();

			if (m_logInText != null)
			{
				m_logInText.SetActive(false);
			}

			if (m_logOutText != null)
			{
				m_logOutText.SetActive(true);
			}

			// An active button shows the page itself after a short delay; an inactive one can't
			// run a coroutine, so it only enqueues the page, and only for a login it started.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(RewardFacebookLogin());
				m_buttonClicked = false;
			}
			else if (m_buttonClicked && !HasPlayerBeenRewardedBefore())
			{
				DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.facebook_login_confirm, null, null);
				m_buttonClicked = false;
			}
		}
		private void Event_OnSocialLogoutSuccess(SLSocialUser user)
		{
			if (m_logInText != null)
			{
				m_logInText.SetActive(true);
			}

			if (m_logOutText != null)
			{
				m_logOutText.SetActive(false);
			}

			gameObject.SetActive(true);
		}

		private IEnumerator RewardFacebookLogin()
		{
			yield return new WaitForSeconds ((float)0.5);

			if(!HasPlayerBeenRewardedBefore ())
			{
				DialogSystem.Instance.ShowPage(DialogPageIdentifier.facebook_login_confirm, null, null);
			}
		}

		private bool HasPlayerBeenRewardedBefore()
		{
			return PlayerState.Instance.FacebookLoginRewarded;
		}

		private void HandlePlayersNotRewarded()
		{
			if (!s_loginHandled)
			{
				s_loginHandled = true;

				// we're not doin the thing, this is only player login
				if (!m_buttonClicked && !HasPlayerBeenRewardedBefore())
				{
					DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.facebook_login_confirm, null, null);
				}
			}
		}
	}
}
