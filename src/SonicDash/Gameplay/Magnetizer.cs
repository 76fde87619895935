/*
 * Each frame, rings are pulled toward the character from two independent sources. One is a powerup
 * magnet, switched by OnMagnetActivated and OnMagnetEnded, which uses the shared distance and
 * time. The other is a per-character ability that follows the dash: it is active from
 * OnDashActivated to OnDashEnded for enabled setups and is suspended while in a tunnel. Update
 * calls RingStreak.MagnetizeRingsAtDistanceFromCharacter for each active source, so both can pull
 * in the same frame. Starting or ending a run, and reviving, clear both sources.
 */
using UnityEngine;
using SonicDash.Track;
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.Inventory;
using SonicDash.SpriteBehaviour;
using SonicDash.Sprites;
using SonicDash.Constants;
using System;
using Lorsalio.Localisation;

namespace SonicDash.Gameplay
{
	/// <summary>
    /// This class will use the RingStreak class to have all rings within a range, do a magnetic catch
    /// </summary>
	public class Magnetizer : MonoSingleton<Magnetizer>
	{
		public enum MagneticObject
		{
			Rings,
			All
		}

		[Serializable]
		public class MagnetizerCharacterSetup
		{
			public CharacterDefines.Type m_character;
			public MagneticObject m_magneticObjects;
			public bool m_enabled = true;
			public float m_atractionTimeToReachCharacter = 0.5f;
			public float m_atractionDistance = 15.0f;
			public string m_abilityNameStringID = string.Empty;
			public string m_abilityName = string.Empty;

			public bool Active 
			{ 
				// Set only by the dash and tunnel events; Update magnetizes with this setup's
				// distance, time and object kind while it is true.
				get; 
				set; 
			}
		}

		[SerializeField]
		private MagnetizerCharacterSetup[] m_characterSetups;
		[SerializeField]
		private float				m_magnetDistance = 15.0f;
		[SerializeField]
		private float				m_magnetTimeToReach = 0.5f;
		
		/// <summary>
		/// State of the powerup magnet, kept separately from the per-character dash ability.
		/// </summary>
		private bool				m_activeAsPowerup = false;
		private MagneticObject		m_magnetizerMagneticObjects;
	
		public float GetAttractionTime(CharacterDefines.Type characterType)
		{
			int charID = -1;
			if(GetCurrentCharacterSetupID(ref charID))
			{
				return m_characterSetups[charID].m_atractionTimeToReachCharacter;			
			}

			// With no setup for the current character, the attraction time is 1.
			return 1;
		}

        public void UpdateStrings(HLLanguageStrings languageStrings)
        {
            for (int i = 0; i < m_characterSetups.Length; ++i)
            {
                LanguageStringIdentifier languageIdentifier = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_characterSetups[i].m_abilityNameStringID);
                m_characterSetups[i].m_abilityName = languageStrings.GetString(languageIdentifier);
            }
        }

        private void Start()
		{
            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("EndRunning", this);			
            HLEventDispatch.RegisterInterest("OnDashActivated", this);
            HLEventDispatch.RegisterInterest("OnDashEnded", this);
           	HLEventDispatch.RegisterInterest("EnterTunnel", this);
        	HLEventDispatch.RegisterInterest("ExitTunnel", this);
			HLEventDispatch.RegisterInterest("OnMagnetActivated", this);			
			HLEventDispatch.RegisterInterest("OnMagnetEnded", this);
			HLEventDispatch.RegisterInterest("OnRevive", this);	
		}

		private void Update()
		{
			if(Team.Instance == null)
			{
				return;
			}
			
			if(m_activeAsPowerup)
			{
				// The powerup pull uses the shared distance and time, with the object kind sent by
				// OnMagnetActivated.
				RingStreak.MagnetizeRingsAtDistanceFromCharacter(Team.Instance.CurrentCharacter.CurrentPosition, m_magnetDistance, m_magnetTimeToReach, m_magnetizerMagneticObjects);
			}

			int charID = -1;
			if(GetCurrentCharacterSetupID(ref charID))
			{
				if(m_characterSetups[charID].Active)
				{
					RingStreak.MagnetizeRingsAtDistanceFromCharacter(Team.Instance.CurrentCharacter.CurrentPosition, m_characterSetups[charID].m_atractionDistance, m_characterSetups[charID].m_atractionTimeToReachCharacter, m_characterSetups[charID].m_magneticObjects);
				}			
			}
		}	

		/// <summary>
		/// The first setup that matches the current character is used; charID is left unchanged
		/// when none matches.
		/// </summary>
		private bool GetCurrentCharacterSetupID(ref int charID)
		{
			for(int i = 0; i < m_characterSetups.Length; ++i)
			{
				if(m_characterSetups[i].m_character == Team.Instance.CurrentCharacterType)
				{
					charID = i;
					return true;
				}
			}
			return false;
		}

		private void Event_StartRunning()
		{
			int charID = -1;
			if(GetCurrentCharacterSetupID(ref charID))
			{
				m_characterSetups[charID].Active = false;
			}
			m_activeAsPowerup = false;
		}
		
		private void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			int charID = -1;
			if(GetCurrentCharacterSetupID(ref charID))
			{
				m_characterSetups[charID].Active = false;
			}
			m_activeAsPowerup = false;
		}	

		private void Event_OnRevive()
        {
			// Revive clears both the dash ability and the powerup magnet, the same as ending the
			// run.
			Event_EndRunning(null, string.Empty);
        }

		private void Event_OnDashActivated()
		{
			int charID = -1;
			if(GetCurrentCharacterSetupID(ref charID))
			{
				if(m_characterSetups[charID].m_enabled)
				{
					m_characterSetups[charID].Active = true;
				}
				else
				{
					m_characterSetups[charID].Active = false;
				}
			}		
		}
		
		private void Event_OnDashEnded()
		{
			int charID = -1;
			if(GetCurrentCharacterSetupID(ref charID))
			{
				m_characterSetups[charID].Active = false;
			}
		}

		/// <summary>
		/// Tunnels suspend the dash ability: entering deactivates it, and exiting reactivates it
		/// only if the dash is still going.
		/// </summary>
		private void Event_EnterTunnel()
		{
			if(Dashing.Instance.IsDashing)
			{
				Event_OnDashEnded();
			}
		}
		
		private void Event_ExitTunnel()
		{
			if(Dashing.Instance.IsDashing)
			{
				Event_OnDashActivated();
			}
		}

		private void Event_OnMagnetActivated(MagneticObject magnetType)
		{
			m_activeAsPowerup = true;
			m_magnetizerMagneticObjects = magnetType;
		}
		
		private void Event_OnMagnetEnded()
		{
			m_activeAsPowerup = false;
		}

		public bool GetName(CharacterDefines.Type character, ref string name)
		{
			for(int i = 0; i < m_characterSetups.Length; ++i)
			{
				if(m_characterSetups[i].m_character == character && m_characterSetups[i].m_enabled)
				{
					// Looks up the name by its string ID, and only for enabled setups, rather than
					// reading the cached m_abilityName.
					name = HLLanguage.Strings.GetString(m_characterSetups[i].m_abilityNameStringID);
					return true;
				}
			}
			return false;
		}
	}
}
