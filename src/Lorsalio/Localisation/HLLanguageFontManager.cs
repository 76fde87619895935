/*
 * Pre-renders glyphs into three custom fonts at fixed sizes when this singleton awakes, so that
 * later text in those sizes finds its characters already in the font texture. The size 54 takes
 * its characters from the serialized override entry for the language that HLLanguage.State
 * reports. The sizes 80 and 110 use fixed digit and punctuation sets. HLLanguage.State must be set
 * before Awake runs, since it is read without a null check. Calling FixupCustomFonts again
 * requests the set for whichever language is current at that time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SonicDash.Utils;
using UnityEngine.Assertions;

namespace Lorsalio.Localisation
{
    public class HLLanguageFontManager : MonoSingleton<HLLanguageFontManager>
    {
        [Serializable]
        private class OverrideFontData
        {
            [SerializeField]
            public string m_customChars;

            [SerializeField]
            public HLLanguageState.Language m_language = HLLanguageState.Language.English_UK;

            [SerializeField]
            public List<Font> m_fontOverrides = new List<Font>();
        }

        [SerializeField, ReadOnly]
        private List<OverrideFontData> m_overrideFontData;

        [SerializeField]
        private Font[] m_baseFonts;

        [SerializeField]
        private Font m_customFont_54;

        [SerializeField]
        private Font m_customFont_80;

        [SerializeField]
        private Font m_customFont_110;

        protected override void Awake()
        {
            base.Awake();
            FixupCustomFonts();
        }

        public void FixupCustomFonts()
        {
            var overrideData = GetFontOverrideData(HLLanguage.State.CurrentLanguage);
            // Unity's object truth test fails for a missing or destroyed font. With no override
            // entry for the current language, the size 54 is skipped.
            if (m_customFont_54 && overrideData != null)
            {
                m_customFont_54.RequestCharactersInTexture(overrideData.m_customChars, 54);
            }
            if (m_customFont_80)
            {
                m_customFont_80.RequestCharactersInTexture("1234567890mk,.:", 80);
            }
            if (m_customFont_110)
            {
                m_customFont_110.RequestCharactersInTexture("1234567890x,.", 110);
            }
        }

        private OverrideFontData GetFontOverrideData(HLLanguageState.Language language)
        {
            // This is a linear search in which the first entry with a matching language wins, so
            // later duplicates are ignored.
            for (int i = 0; i < m_overrideFontData.Count; i++)
            {
                if (m_overrideFontData[i].m_language == language)
                {
                    return m_overrideFontData[i];
                }
            }
            return null;
        }
    }

} // namespace Lorsalio.Localisation
