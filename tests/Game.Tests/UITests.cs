/*
 * Checks, in a hosted engine scene, that localised strings and formatted numbers reach UI Text
 * components. Each test builds its objects inside EngineHost.Build, starting with a language table
 * from UITestScene.BuildLanguage. The frames are then advanced with EngineHost.Step or
 * EngineHost.Run before the texts are checked. The second test also checks that the string table
 * answers by name and by identifier, and that strings added at run time replace loaded ones.
 */
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.UI;
using SonicDash.UI.Converters;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LocalisationTests : EngineTest
    {
        [Fact]
        public void LocalisedStringAndFormattedNumberReachTheirTexts()
        {
            // Declared outside the build lambda so the assertions, which run after the scene is
            // built and stepped, can read the texts.
            Text formatted = null, plain = null, number = null, fraction = null, loading = null;
            EngineHost.Build(() =>
            {
                // Adds a TEST_COUNT entry with two placeholders, which FormatStringOnStart below
                // fills with 3 and 10, so the expected text is "3 of 10".
                UITestScene.BuildLanguage("# test table", "TEST_COUNT={0} of {1}");
                formatted = new GameObject("Count").AddComponent<Text>();
                HLLocalisedString count = formatted.gameObject.AddComponent<HLLocalisedString>();
                // The identifier is built from the key name through HLCRC32.GenerateInt rather
                // than taken from a named enum member.
                count.StringID = (LanguageStringIdentifier)HLCRC32.GenerateInt("TEST_COUNT");
                count.FormatStringOnStart(3, 10);
                plain = new GameObject("Ok").AddComponent<Text>();
                plain.gameObject.AddComponent<HLLocalisedString>().StringID = LanguageStringIdentifier.ACTION_OK;

                GameObject score = new GameObject("Score");
                IntCounter counter = score.AddComponent<IntCounter>();
                // Set writes the field by name, so an end value of 1234567 with two decimal places
                // is expected to show as "1,234,567.00".
                UITestScene.Set(counter, "m_defaultEndValue", 1234567);
                NumberFormatter formatter = score.AddComponent<NumberFormatter>();
                UITestScene.Set(formatter, "m_numberInput", new PropertyReference(counter, "Output"));
                UITestScene.Set(formatter, "m_decimalPlaces", 2);
                number = new GameObject("Number").AddComponent<Text>();
                PropertyBinding binding = number.gameObject.AddComponent<PropertyBinding>();
                binding.Source = new PropertyReference(formatter, "Output");
                binding.Target = new PropertyReference(number, "text");
                // SkipCounter comes before StartCounter, and the test expects the full end value
                // after three frames, not an intermediate count.
                counter.SkipCounter();
                counter.StartCounter();

                // A fractional number keeps its decimals.
                GameObject alpha = new GameObject("Alpha");
                alpha.AddComponent<CanvasGroup>().alpha = 0.25f;
                NumberFormatter share = alpha.AddComponent<NumberFormatter>();
                UITestScene.Set(share, "m_numberInput", new PropertyReference(alpha.GetComponent<CanvasGroup>(), "alpha"));
                UITestScene.Set(share, "m_decimalPlaces", 2);
                fraction = new GameObject("Fraction").AddComponent<Text>();
                PropertyBinding shareBinding = fraction.gameObject.AddComponent<PropertyBinding>();
                shareBinding.Source = new PropertyReference(share, "Output");
                shareBinding.Target = new PropertyReference(fraction, "text");

                loading = new GameObject("Loading").AddComponent<Text>();
                loading.gameObject.AddComponent<LoadingDots>();
            });
            EngineHost.Step(3);

            Assert.Equal("3 of 10", formatted.text);
            Assert.Equal("ACTION_OK", plain.text);
            Assert.Equal("1,234,567.00", number.text);
            Assert.Equal("0.25", fraction.text);
            Assert.Equal("LOADING", loading.text);
            // After 0.6 seconds of run time the test expects one dot appended to the loading text.
            EngineHost.Run(0.6f);
            Assert.Equal("LOADING.", loading.text);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void StringTableKeysByIdentifierAndTakesLiveStrings()
        {
            EngineHost.Build(() => UITestScene.BuildLanguage());
            Assert.True(HLLanguageStrings.IsLoaded);
            // The static Strings accessor must be the same instance as the HLLanguageStrings
            // component found in the scene.
            Assert.Same(HLLanguage.Strings, Object.FindObjectOfType<HLLanguageStrings>());
            Assert.Equal("ACTION_YES", HLLanguage.Strings.GetString("ACTION_YES"));
            Assert.Equal("12,345", HLLanguage.Utilities.FormatNumber(12345, 0));

            // Adding a value for an existing key replaces it, and both the name lookup and the
            // identifier lookup return the new value.
            HLLanguage.Strings.AddStrings(new System.Collections.Generic.Dictionary<string, string> { { "ACTION_YES", "live" } });
            Assert.Equal("live", HLLanguage.Strings.GetString(LanguageStringIdentifier.ACTION_YES));
            Assert.Equal("live", HLLanguage.Strings.GetString("ACTION_YES"));
        }
    }
}
