using System;
using System.IO;
using System.Reflection;
using Lorsalio.Localisation;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Scene pieces the page and localisation tests share.</summary>
    public static class UITestScene
    {
        /// <summary>Sets a serialized field as the inspector would.</summary>
        public static void Set(object target, string field, object value)
        {
            Type type = target.GetType();
            FieldInfo info = null;
            for (; info == null && type != null; type = type.BaseType)
            {
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            info.SetValue(target, value);
        }

        /// <summary>
        /// Points StreamingAssets at a fresh folder holding these string table lines (none: the
        /// shipped table) and builds the language object of the boot scene.
        /// </summary>
        public static GameObject BuildLanguage(params string[] lines)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));
            string strings = Path.Combine(folder, HLLanguageStrings.StringsFolder);
            Directory.CreateDirectory(strings);
            string shipped = Path.Combine(AppContext.BaseDirectory, "../../../../../src/StreamingAssets/Localisation/English_UK.txt");
            File.WriteAllLines(Path.Combine(strings, "English_UK.txt"), lines.Length > 0 ? lines : File.ReadAllLines(shipped));
            Application.streamingAssetsPath = folder;
            GameObject language = new GameObject("Language");
            language.AddComponent<HLLanguageState>();
            language.AddComponent<HLLanguageStrings>();
            language.AddComponent<HLLanguageUtilities>();
            return language;
        }
    }
}
