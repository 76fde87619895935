using System.Collections.Generic;
using SonicDash.Templates;
using UnityEngine;
using System.ComponentModel;
using SonicDash.Utils;
using System;

namespace SonicDash.Track
{
	/// <summary>
	/// Picks the template section and segment the track builds next, in one of three modes: normal
	/// (shuffled sections for the current difficulty), an ordered list that loops, or a specific
	/// section repeated a set number of times.
	/// </summary>
	public class TrackGenerator : MonoBehaviour
	{
		public enum GenerationType
        {
			Normal,
			OrderedTrack,
			SpecificSection
        }

		[DefaultValue(false)]
		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Difficulty is static, so it is shared by every generator. ChangeDifficulty only sets the
		/// next value, and it takes effect at a section boundary.
		/// </summary>
		private static float s_currentGenerationDifficulty = 1;
		private static float s_nextGenerationDifficulty = 1;

		private List<TemplateSection> m_allSections = new List<TemplateSection>();
		private List<TemplateSection> m_currentDifficultyAvailableSections = new List<TemplateSection>();
		private List<TemplateSection> m_currentDifficultyUsedSections = new List<TemplateSection>();

		private List<TemplateSection> m_currentDifficultTunnelExitsSections = new List<TemplateSection>();
		private List<TemplateSection> m_currentDifficultyGroundRailsSections = new List<TemplateSection>();

		private float m_currentAvailableSectionsDifficulty = 1;

		private Track m_track;

		// Normal generation, uses m_currentDifficultyAvailableSections in a continuous way, with the addition of a random TunnelExit when reaches the last segment of a section.
		private GenerationType m_generationType = GenerationType.Normal;
		private GenerationType m_nextGenerationType = GenerationType.Normal;

		private TrackGeneratorTemplates m_templates;

		private BitFlags32 m_possibleThemes = 0;

		private TemplateSection[] m_orderedTrack;
		private TemplateSection m_specificSection;
		private int m_remainingSpecificSectionsToGenerate;

		private bool m_resetSegmentIndexWhenReturningToNormal; // It is used only for tunnel exit sections, so the segment index doesn't go back to 0 when returning from tunnel to normal

		private int m_currentSectionsIndex;
		private int m_currentSegmentIndex;
		private int m_currentSpecificSegmentIndex;
		private int m_currentOrderedSectionsIndex;
		private int m_currentOrderedSegmentIndex;

		private bool m_pendingForcedRegeneration;

		public static float CurrentDifficulty { get { return s_currentGenerationDifficulty; } }

		public GenerationType CurrentGenerationType { get { return m_generationType; } }
		public GenerationType NextGenerationType { get { return m_nextGenerationType; } }

		public static void ChangeDifficulty(float newDifficulty)
        {
			s_nextGenerationDifficulty = newDifficulty;
		}

		/// <summary>
		/// Clears all cursors and the used list, then rebuilds either the normal pool at the
		/// current difficulty or restarts the stored ordered track from its first segment. The
		/// track is cleared last.
		/// </summary>
		public void Reset(bool isOrdered) // When calling Reset with a track that begins having a specific difficulty the difficulty will change once the first segment is generated (not before!)
        {
			m_currentSectionsIndex = 0;

			m_currentSegmentIndex = 0;
			m_currentSpecificSegmentIndex = 0;

			m_currentOrderedSectionsIndex = 0;
			m_currentOrderedSegmentIndex = 0;

			m_pendingForcedRegeneration = false;

			m_currentDifficultyUsedSections.Clear();

			if (!isOrdered)
            {
				UpdateForNewDifficulty(s_currentGenerationDifficulty, false);
			}
			else
            {
				SetGenerationToOrdered(m_orderedTrack, true, true);
			}

			m_track.Clear();
		}

		public void StartNextSection()
		{
			// This is only used by the normal track generation
			if (s_currentGenerationDifficulty != s_nextGenerationDifficulty || m_currentAvailableSectionsDifficulty != s_nextGenerationDifficulty)
			{
				UpdateForNewDifficulty(s_nextGenerationDifficulty, false);
				m_currentSectionsIndex = 0;
				m_currentSegmentIndex = 0;
			}
			else
			{
				m_currentSectionsIndex++;
				if (m_currentSectionsIndex >= m_currentDifficultyAvailableSections.Count)
				{
					// Passing true clears the used list, so every matching section can come back
					// in a new shuffled order.
					UpdateForNewDifficulty(s_currentGenerationDifficulty, true);
					m_currentSectionsIndex = 0;
				}
			}
			m_currentSegmentIndex = 0;
		}

		public void SetGenerationToNormal(bool forceNow)
        {
			m_nextGenerationType = GenerationType.Normal;

			if (forceNow)
            {
				m_generationType = m_nextGenerationType;

				if (s_currentGenerationDifficulty != s_nextGenerationDifficulty)
				{
					// This is the case in a specific section becomes the difficulty of the next generation and the track must return to normal, it may have changed when the generation for a specific section was requested. It is also used when generating tunnel exits.
					UpdateForNewDifficulty(s_nextGenerationDifficulty, false);
				}
			}

			// This runs even when the switch is deferred, so a tunnel exit's segment index is
			// reset as soon as the return to normal is requested.
			if (m_resetSegmentIndexWhenReturningToNormal)
            {
				m_currentSegmentIndex = 0;
            }
		}

		public void SetGenerationToOrdered(TemplateSection[] orderedTrack, bool forceNow, bool resetToBeginning)
        {
			m_nextGenerationType = GenerationType.OrderedTrack;

			if (forceNow)
            {
				m_generationType = m_nextGenerationType;
			}

			// A null track keeps the previously stored one.
			if (orderedTrack != null) // This can be null, in this case it will use the last used one, and then reset back to beginning ( this is when there's a pending forced regeneration )
			{
				m_orderedTrack = orderedTrack;
			}

			if (resetToBeginning)
            {
				m_currentOrderedSectionsIndex = 0;
				m_currentOrderedSegmentIndex = 0;
			}
		}

		/// <summary>
		/// The amount counts whole passes through the section. The counter is decremented in
		/// GenerateNextSegment at each section end, and the mode returns to normal when it reaches
		/// 0. An amount of 0 or less never reaches 0 there.
		/// </summary>
		public void SetGenerationToSpecific(TemplateSection specificSection, int amount, bool forceNow, bool resetToBeginning, bool resetSegmentIndexWhenReturningToNormal)
        {
			m_nextGenerationType = GenerationType.SpecificSection;
			m_remainingSpecificSectionsToGenerate = amount;

			m_resetSegmentIndexWhenReturningToNormal = resetSegmentIndexWhenReturningToNormal;

			if (forceNow)
            {
				m_generationType = m_nextGenerationType;
			}

			m_specificSection = specificSection;
			if (resetToBeginning)
            {
				m_currentSpecificSegmentIndex = 0;
			}
		}

		// Generate Specific Section

		public void GenerateGroundRails()
		{
			if (!m_templates.DisableRailGenerating)
			{
				// Random.Range with ints excludes the maximum. An empty rail pool gives index 0,
				// and indexing the empty list throws.
				int index = UnityEngine.Random.Range(0, m_currentDifficultyGroundRailsSections.Count);
				SetGenerationToSpecific(m_currentDifficultyGroundRailsSections[index], 1, false, true, false);
			}
		}

		public void GenerateTunnelExit()
        {
			// Throws when no tunnel exit matches the current difficulty.
			int index = UnityEngine.Random.Range(0, m_currentDifficultTunnelExitsSections.Count);
			SetGenerationToSpecific(m_currentDifficultTunnelExitsSections[index], 1, false, true, true);
		}

		// Next segment

		// Next is for the track generation system. This method is to be called without blocking by an outside entity
		// If the TrackGenerator already is called with a blocking track, it will continue with a body track in the one it was before the block
		// So it doesn't block itself. It would be blocked in the TrackManager, but the first block content would last ALL track length... that's not how it is intended to be...
		public System.Collections.IEnumerator GenerateNextSegment(TrackPiece.Lane lane, Pair<TemplateSection, TemplateSegment> result, bool restrictGaps, bool blocking)
        {
			// These are made in case the first segment is finished, and must return to normal but has a pending forced regeneration, so we can continue to generate a segment

			int requiredLength = 0;
			if (m_generationType == GenerationType.SpecificSection)
            {
				yield return StartCoroutine(GenerateNextSegmentSpecificSection(lane, result, restrictGaps, blocking));
				// The mode's segment cursor is read after generating, so a value equal to the
				// section's segment count means the section has just finished.
				requiredLength = m_currentSpecificSegmentIndex;
			}
			else if (m_generationType == GenerationType.OrderedTrack)
            {
				yield return StartCoroutine(GenerateNextSegmentOrderedTrack(lane, result, restrictGaps, blocking));
				requiredLength = m_currentOrderedSegmentIndex;
			}
			else
            {
				yield return StartCoroutine(GenerateNextSegmentNormal(lane, result, restrictGaps, blocking));
				requiredLength = m_currentSegmentIndex;
			}

			if (result.First.m_templateSegments.Length == requiredLength)
			{
				if (m_generationType == GenerationType.SpecificSection)
				{
					// All this is to know the amount of specific sections to spawn, if it is 0, the section is over.
					m_remainingSpecificSectionsToGenerate--;
					if (m_remainingSpecificSectionsToGenerate == 0)
                    {
						// Back to normal :)
						SetGenerationToNormal(false); // This is needed so when returning to GenerationType.Normal it updates and positions the track, when it changes is when the blocking segment has finished.
					}
				}

				// A deferred mode change is applied only here, at the end of a section, so a
				// blocking section is never cut off partway.
				if (m_generationType != m_nextGenerationType)
				{
					// This is for blocking tracks, we need to force the generation type
					m_generationType = m_nextGenerationType;
				}

				// This is only possible when generation the normal track
				if (m_generationType == GenerationType.Normal)
				{
					// When there is a pending forced regeneration the m_generationType will be GenerationType.Normal, and we fell in via requiredLength == result.First.m_templateSegments.Length :)
					if (s_currentGenerationDifficulty != s_nextGenerationDifficulty || m_pendingForcedRegeneration)
					{
						UpdateForNewDifficulty(s_nextGenerationDifficulty, false);
					}
				}
			}
		}
		private System.Collections.IEnumerator GenerateNextSegmentSpecificSection(TrackPiece.Lane lane, Pair<TemplateSection, TemplateSegment> result, bool restrictGaps, bool blocking)
		{
			result.First = m_specificSection;
			// Wraps back to the first segment when the same specific section is generated again.
			if(result.First.m_templateSegments.Length == m_currentSpecificSegmentIndex)
            {
				m_currentSpecificSegmentIndex = 0;
			}

			if (m_currentSpecificSegmentIndex == 0)
			{
				m_track.StartSection(result.First.name, lane);
			}

			result.Second = result.First.m_templateSegments[m_currentSpecificSegmentIndex];
			yield return StartCoroutine(m_track.CreateNextSegmentLike(result.First, result.Second, lane, restrictGaps, blocking));

			// A fork makes the normal pool rebuild once the section ends, even if the difficulty
			// did not change.
			if (result.Second.IsFork())
            {
				m_pendingForcedRegeneration = true;
			}

			m_currentSpecificSegmentIndex++;
		}

		private System.Collections.IEnumerator GenerateNextSegmentOrderedTrack(TrackPiece.Lane lane, Pair<TemplateSection, TemplateSegment> result, bool restrictGaps, bool blocking)
		{
			result.First = m_orderedTrack[m_currentOrderedSectionsIndex];
			if (result.First.m_templateSegments.Length == m_currentOrderedSegmentIndex)
            {
				// Wraps around, so the ordered track loops forever.
				m_currentOrderedSectionsIndex = ++m_currentOrderedSectionsIndex % m_orderedTrack.Length;
				result.First = m_orderedTrack[m_currentOrderedSectionsIndex];

				m_currentOrderedSegmentIndex = 0;
			}

			// Also starts a section when the track is empty, for example right after Reset cleared
			// it mid-section.
			if(m_currentOrderedSegmentIndex == 0 || m_track.m_sections.Count == 0)
            {
				m_track.StartSection(result.First.name, lane);
            }

			result.Second = result.First.m_templateSegments[m_currentOrderedSegmentIndex];
			yield return StartCoroutine(m_track.CreateNextSegmentLike(result.First, result.Second, lane, restrictGaps, blocking));

			m_currentOrderedSegmentIndex++;
		}

		private System.Collections.IEnumerator GenerateNextSegmentNormal(TrackPiece.Lane lane, Pair<TemplateSection, TemplateSegment> result, bool restrictGaps, bool blocking)
        {
			result.First = m_currentDifficultyAvailableSections[m_currentSectionsIndex];
			if (result.First.m_templateSegments.Length == m_currentSegmentIndex)
			{
				// StartNextSection may rebuild and reshuffle the pool, so the section is read
				// again after it.
				StartNextSection();
				result.First = m_currentDifficultyAvailableSections[m_currentSectionsIndex];
			}

			if (m_currentSegmentIndex == 0)
			{
				m_track.StartSection(result.First.name, lane);
			}

			result.Second = result.First.m_templateSegments[m_currentSegmentIndex];
			yield return StartCoroutine(m_track.CreateNextSegmentLike(result.First, result.Second, lane, restrictGaps, blocking));

			m_currentSegmentIndex++;

			// If the next will be a new section, then the current one must be stored as used, so next time is was picked it doesn't get picked again
			if (result.First.m_templateSegments.Length == m_currentSegmentIndex)
            {
				m_currentDifficultyUsedSections.Add(result.First);
			}
		}

		public void DespawnFirstSegment()
        {
			m_track.DespawnSegmentAtIndex(0);
		}

		// As the templates are loaded from resources (can't be serialised in TrackGenerator), we need to reload the sections from the templates for every changing action
		public void OverrideTemplates(TrackGeneratorTemplates templates, bool regenerateCurrentAvailableSections)
        {
			m_templates = templates;
			m_allSections.Clear();
			m_allSections.AddRange(m_templates.TemplateSections);

			if (regenerateCurrentAvailableSections) UpdateForNewDifficulty(CurrentDifficulty, true);
			else m_pendingForcedRegeneration = true;
		}

		/// <summary>
		/// Appends to the pool without clearing it, so adding the same templates twice makes those
		/// sections twice as likely to appear.
		/// </summary>
		public void AddTemplates(TrackGeneratorTemplates templates, bool regenerateCurrentAvailableSections)
		{
			m_allSections.AddRange(templates.TemplateSections);

			if (regenerateCurrentAvailableSections) UpdateForNewDifficulty(CurrentDifficulty, true);
			else m_pendingForcedRegeneration = true;
		}

		public void UseStandardTemplates(bool regenerateCurrentAvailableSections)
		{
			m_templates = GetComponent<TrackGeneratorTemplates>();
			m_allSections.Clear();
			m_allSections.AddRange(m_templates.TemplateSections);

			if (regenerateCurrentAvailableSections) UpdateForNewDifficulty(CurrentDifficulty, true);
			else m_pendingForcedRegeneration = true;
		}

		/// <summary>
		/// This depends on TrackGeneratorTemplates having loaded first. Its TemplateSections stays
		/// null until its own Start runs, and AddRange throws on null.
		/// </summary>
		void Start()
		{
			m_track = GetComponent<Track>();
			m_templates = GetComponent<TrackGeneratorTemplates>();
			m_allSections.Clear();
			m_allSections.AddRange(m_templates.TemplateSections);

			IsLoaded = true;
		}

		/// <summary>
		/// Used sections whose maximum difficulty is below the new level can no longer match, so
		/// dropping them keeps the list short.
		/// </summary>
		private void RemoveLowLevelSectionsFromUsedSections(float difficultyLevel)
        {
			for (int i = m_currentDifficultyUsedSections.Count - 1; i >= 0; i--)
			{
				if (m_currentDifficultyUsedSections[i].m_difficultyMax < difficultyLevel)
                {
					m_currentDifficultyUsedSections.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Fills the three pools with sections whose range [min, max] contains the level, and then
		/// keeps only normal sections that carry one randomly chosen theme set. If the result is
		/// empty, it retries once with used sections included.
		/// </summary>
		private void GenerateCurrentSections(float difficultyLevel, bool ignoredUsed)
        {
			m_currentDifficultyAvailableSections.Clear();
			m_currentDifficultyGroundRailsSections.Clear();
			m_currentDifficultTunnelExitsSections.Clear();

			m_possibleThemes.clear();
			var allPossibleThemes = EnumUtilities.GetValues<TemplateSection.Themes>(); // This could be a class var, but it isn't that expensive, so don't worry

			RemoveLowLevelSectionsFromUsedSections(difficultyLevel); // there is no need to have used sections with lower level than the actual difficulty, so we remove them before traversing the whole list of sections

			for (int i = 0; i < m_allSections.Count; i++)
			{
				if(m_allSections[i].m_difficultyMin <= difficultyLevel && m_allSections[i].m_difficultyMax >= difficultyLevel)
                {
					if (ignoredUsed || !m_currentDifficultyUsedSections.Contains(m_allSections[i]))
					{
						if (m_allSections[i].IsGroundRails)
						{
							m_currentDifficultyGroundRailsSections.Add(m_allSections[i]);
						}
						else if (m_allSections[i].IsTunnelExit)
						{
							m_currentDifficultTunnelExitsSections.Add(m_allSections[i]);
						}
						else
						{
							m_currentDifficultyAvailableSections.Add(m_allSections[i]);
						}

						// This is used to check what Themes are possible
						for (int tma = 0; tma < allPossibleThemes.Length; tma++)
						{
							if (!m_possibleThemes.isSet((int)allPossibleThemes[tma]) && (m_allSections[i].SectionThemes & allPossibleThemes[tma]) == allPossibleThemes[tma])
							{
								m_possibleThemes.set((int)allPossibleThemes[tma], true);
							}
						}
					}
				}
			}

			var numberOfSetBits = m_possibleThemes.numberOfSetBits();
			// An int range with its maximum excluded gives 0..setBits. For example, 3 possible
			// themes give a value from 0 to 3.
			var randomIndex = UnityEngine.Random.Range(0, numberOfSetBits + 1); // This is 0 if no Themes are to be used
			var randomThemes = m_possibleThemes.getMaskFromNthSetBit(randomIndex); // This is the nth set bit, so it returns all of the desired Themes together

			randomIndex = 0; // Can use this var again :)
			// randomIndex is forced to 0, so this branch runs only when no theme bits were set and
			// no normal section matched.
			if (randomIndex == numberOfSetBits && m_currentDifficultyAvailableSections.Count == 0)
			{
				if(!ignoredUsed)
                {
					GenerateCurrentSections(difficultyLevel, true);
				}
				
				return;
			}

			// We just remove sections that don't have the random Themes available and not the entire TemplateSection, since a TemplateSection may have segments that can or not be used with the random Themes
			for (int i = m_currentDifficultyAvailableSections.Count - 1; i >= 0; i--)
			{
				// Every bit of the chosen mask must be present. A section having only some of the
				// themes is removed.
				if (((int)m_currentDifficultyAvailableSections[i].SectionThemes & randomThemes) != randomThemes) // Not the same as ! active_flag
				{
					m_currentDifficultyAvailableSections.RemoveAt(i);
				}
			}

			// If the retry with used sections also finds nothing,
			// m_currentAvailableSectionsDifficulty keeps its old value. StartNextSection then sees
			// the mismatch and tries again.
			if (m_currentDifficultyAvailableSections.Count == 0)
			{
				if (!ignoredUsed)
				{
					GenerateCurrentSections(difficultyLevel, true);
				}
				return;
			}

			m_currentAvailableSectionsDifficulty = difficultyLevel;
		}

		private void log(string text)
        {
        }

		/// <summary>
		/// The difficulty is stored before the pools are built, and the cursors are reset last
		/// because the shuffle changes the order.
		/// </summary>
		private void UpdateForNewDifficulty(float newDifficulty, bool ignoredUsed)
        {
			s_currentGenerationDifficulty = newDifficulty;
			m_pendingForcedRegeneration = false;

            if (ignoredUsed)
            {
                // Reset all sections :)
                m_currentDifficultyUsedSections.Clear();
            }

			GenerateCurrentSections(s_currentGenerationDifficulty, ignoredUsed);

			// START OF SHUFFLE
			Utilities.Shuffle(m_currentDifficultyAvailableSections);
			Utilities.Shuffle(m_currentDifficultyGroundRailsSections);
			Utilities.Shuffle(m_currentDifficultTunnelExitsSections);

			m_currentSectionsIndex = 0;
			m_currentSegmentIndex = 0;
		}
	}
}
