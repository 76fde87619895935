/*
 * Feeds the track sections placed in the open scenes to the tracks manager. LoadScene gathers the
 * active sections, splits off rail and enerbeam ones, sorts each group by name and deactivates
 * them. It then loads the game and tracks scenes additively, waiting a frame after each. Once
 * TracksManager exists, each group is handed over as that track's ordered gameplay, and the main
 * group is padded with a repeated fill section.
 */
namespace SonicDash.Utils
{
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.SceneManagement;

	using SonicDash.Templates;
	using SonicDash.Track;

	public class EditorLoader : MonoBehaviour
	{
		public const string EditorSceneNameStart = "s_editor";

		public const string TracksSegmentExportSuffix = "_Exported";

		[SerializeField]
		private string m_gameSceneName = string.Empty;

		/// <summary>
		/// m_fillSection is appended m_amountToFill times after the sorted main sections.
		/// </summary>
		[SerializeField]
		private TemplateSection m_fillSection;
		[SerializeField]
		private int m_amountToFill;

		/// <summary>
		/// When true, LoadScene skips m_gameSceneName, loads only the tracks scene, and leaves
		/// GlobalBendShader enabled.
		/// </summary>
		public bool m_falseEditor = false;

		public bool m_forceBoss = false;

		/// <summary>
		/// Coroutine that must be started with StartCoroutine, because its yields give each
		/// additive scene a frame to finish loading before the next step.
		/// </summary>
		public IEnumerator LoadScene()
		{
			// Collected before any scene is loaded, so only sections on active objects already in
			// the open scenes are picked up.
			List<TemplateSection> tSections = new List<TemplateSection>(FindObjectsOfType<TemplateSection>());
			List<TemplateSection> tRailSections = new List<TemplateSection>();
			List<TemplateSection> tEnerbeamSections = new List<TemplateSection>();

			// Move rail and enerbeam sections out of the main list.
			int i = tSections.Count;
			// Walks backwards so that RemoveAt does not shift the entries still to be visited.
			while (i > 0)
			{
				if (tSections[i - 1].m_type == Track.Type.Rails)
				{
					tRailSections.Add(tSections[i - 1]);
					tSections.RemoveAt(i - 1);
				}
				else if (tSections[i - 1].m_type == Track.Type.Enerbeam)
				{
					tEnerbeamSections.Add(tSections[i - 1]);
					tSections.RemoveAt(i - 1);
				}

				--i;
			}

			// string.Compare orders names character by character, so "Section10" sorts before
			// "Section2".
			tSections.Sort(delegate (TemplateSection x, TemplateSection y)
			{
				return string.Compare(x.name, y.name);
			});

			tRailSections.Sort(delegate (TemplateSection x, TemplateSection y)
			{
				return string.Compare(x.name, y.name);
			});

			tEnerbeamSections.Sort(delegate (TemplateSection x, TemplateSection y)
			{
				return string.Compare(x.name, y.name);
			});

			// The sections are deactivated here, before the scenes load, yet the same objects are
			// still passed to the tracks manager below.
			for (i = 0; i < tSections.Count; ++i)
			{
				tSections[i].gameObject.SetActive(false);
			}

			for (i = 0; i < tRailSections.Count; ++i)
			{
				tRailSections[i].gameObject.SetActive(false);
			}

			for (i = 0; i < tEnerbeamSections.Count; ++i)
			{
				tEnerbeamSections[i].gameObject.SetActive(false);
			}

			if (!m_falseEditor)
			{
				SceneManager.LoadScene(m_gameSceneName, LoadSceneMode.Additive);
				yield return null;
			}

			SceneManager.LoadScene(SceneNames.s_tracks, LoadSceneMode.Additive);

			// Objects from an additively loaded scene appear only on the next frame, so this wait
			// lets FindObjectOfType see the TracksManager from s_tracks.
			yield return null;

			// The s_tracks scene must provide a TracksManager for the calls below.
			TracksManager tManager = FindObjectOfType<TracksManager>();


			// With 3 main sections and m_amountToFill at 2, the array holds 5 entries, and indices
			// 3 and 4 are m_fillSection.
			TemplateSection[] newSections = new TemplateSection[tSections.Count + m_amountToFill];
			tSections.CopyTo(newSections, 0);
			for (i = 0; i < m_amountToFill; ++i)
			{
				newSections[i + tSections.Count] = m_fillSection;
			}

			tManager.SetOrderedGameplayForTrack(Track.Type.Main, newSections, true, true);

			// The main track is always set, even when its array is empty, whereas the rail and
			// enerbeam tracks are set only when at least one such section was found.
			if (tRailSections.Count > 0)
			{
				TemplateSection[] newRailSections = new TemplateSection[tRailSections.Count];

				tRailSections.CopyTo(newRailSections);

				tManager.SetOrderedGameplayForTrack(Track.Type.Rails, newRailSections, true, true);
			}

			if (tEnerbeamSections.Count > 0)
			{
				TemplateSection[] newEnerbeamSections = new TemplateSection[tEnerbeamSections.Count];

				tEnerbeamSections.CopyTo(newEnerbeamSections);

				tManager.SetOrderedGameplayForTrack(Track.Type.Enerbeam, newEnerbeamSections, true, true);
			}

			if (!m_falseEditor)
			{
				// Needs a GlobalBendShader on this same GameObject whenever m_falseEditor is
				// false.
				this.GetComponent<GlobalBendShader>().enabled = false;
			}
		}
	}
}
