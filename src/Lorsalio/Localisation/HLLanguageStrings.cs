using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Lorsalio.Localisation
{
    /// <summary>
    /// The string table of the current language, read at boot from the data file shipped with the
    /// game (StreamingAssets/Localisation/&lt;Language&gt;.txt, one "IDENTIFIER=text" a line, '#'
    /// starts a comment, "\n" in a text is a line break). Keyed by the identifier's value, so the
    /// enum and a name give the same entry. An identifier with no entry gives its own name, and
    /// None (no identifier set) gives an empty string, which is how callers leave a label out.
    /// </summary>
    public class HLLanguageStrings : MonoBehaviour
    {
        public const string StringsFolder = "Localisation";

        private Dictionary<int, string> m_strings = new Dictionary<int, string>();

        /// <summary>
        /// True once a table has been read; EntryPoint waits on it at boot.
        /// </summary>
        public static bool IsLoaded
        {
            get;
            private set;
        }

        private void Awake()
        {
            HLLanguage.FindLanguageBehaviours();
            Load(HLLanguage.State != null ? HLLanguage.State.CurrentLanguage : HLLanguageState.Language.English_UK);
        }

        /// <summary>
        /// Reads the table for the language; a missing file leaves it empty.
        /// </summary>
        public void Load(HLLanguageState.Language language)
        {
            m_strings.Clear();
            string path = Path.Combine(Path.Combine(Application.streamingAssetsPath, StringsFolder), language.ToString() + ".txt");
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int split = line.IndexOf('=');
                    if (line.StartsWith("#") || split <= 0)
                    {
                        continue;
                    }
                    m_strings[Key(line.Substring(0, split).Trim())] = line.Substring(split + 1).Replace("\\n", "\n");
                }
            }
            IsLoaded = true;
        }

        /// <summary>
        /// Adds strings keyed by identifier name (the live strings the server sends), replacing
        /// entries of the same identifier.
        /// </summary>
        public void AddStrings(IDictionary<string, string> strings)
        {
            foreach (KeyValuePair<string, string> entry in strings)
            {
                m_strings[Key(entry.Key)] = entry.Value;
            }
        }

        public bool HasString(LanguageStringIdentifier id)
        {
            return m_strings.ContainsKey((int)id);
        }

        public string GetString(LanguageStringIdentifier id)
        {
            string text;
            if (id == LanguageStringIdentifier.None)
            {
                return string.Empty;
            }
            return m_strings.TryGetValue((int)id, out text) ? text : id.ToString();
        }

        public string GetString(string id)
        {
            string text;
            return m_strings.TryGetValue(Key(id), out text) ? text : id;
        }

        /// <summary>
        /// A member name gives its value; any other name gives its hash, as the members are made.
        /// </summary>
        private static int Key(string id)
        {
            LanguageStringIdentifier member;
            if (Enum.TryParse(id, false, out member) && Enum.IsDefined(typeof(LanguageStringIdentifier), member))
            {
                return (int)member;
            }
            return HLCRC32.GenerateInt(id);
        }
    }

} // namespace Lorsalio.Localisation
