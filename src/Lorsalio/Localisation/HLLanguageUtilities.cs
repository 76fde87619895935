using System.Globalization;
using UnityEngine;

namespace Lorsalio.Localisation
{
    /// <summary>
    /// Number formatting in the current language: its group and decimal separators come from the
    /// NUMBER_SEPARATOR and DECIMAL_SEPARATOR strings where the table has them, else they are those
    /// of English_UK (',' and '.').
    /// </summary>
    public class HLLanguageUtilities : MonoBehaviour
    {
        public string FormatNumber(double value, int decimals)
        {
            NumberFormatInfo format = (NumberFormatInfo)NumberFormatInfo.InvariantInfo.Clone();
            HLLanguageStrings strings = HLLanguage.Strings;
            if (strings != null && strings.HasString(LanguageStringIdentifier.NUMBER_SEPARATOR))
            {
                format.NumberGroupSeparator = strings.GetString(LanguageStringIdentifier.NUMBER_SEPARATOR);
            }
            if (strings != null && strings.HasString(LanguageStringIdentifier.DECIMAL_SEPARATOR))
            {
                format.NumberDecimalSeparator = strings.GetString(LanguageStringIdentifier.DECIMAL_SEPARATOR);
            }
            return value.ToString("N" + Mathf.Max(decimals, 0), format);
        }
    }

} // namespace Lorsalio.Localisation
