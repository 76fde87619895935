/*
 * Loads the TemplateSection assets found under the Resources path Track/ plus the configured
 * subfolder when the component starts, and exposes them together with a switch that turns rail
 * generation off.
 */
using SonicDash.Templates;
using UnityEngine;

namespace SonicDash.Track
{
	public class TrackGeneratorTemplates : MonoBehaviour
    {
        [SerializeField]
        private bool m_disableRailGenerating;

        [SerializeField]
        private string m_subFolder = string.Empty;
        private TemplateSection[] m_allAvailableSections;

        public bool IsLoaded { get; private set; }

        public bool DisableRailGenerating
        {
            get
            {
                return m_disableRailGenerating;
            }
        }

        public TemplateSection[] TemplateSections { get { return m_allAvailableSections; } }

        void Start()
        {
            LoadTemplates();
        }
        private void LoadTemplates()
        {
            string path = string.Format("{0}{1}",
                "Track/",
                m_subFolder);

            // TemplateSections stays null until Start has run this, and IsLoaded is set only after
            // the array is assigned.
            m_allAvailableSections = Resources.LoadAll<TemplateSection>(path);
            IsLoaded = true;
        }
    }
}
