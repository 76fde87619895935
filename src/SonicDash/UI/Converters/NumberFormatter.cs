/*
 * Turns a bound numeric property into display text. It uses HLLanguage.Utilities.FormatNumber with
 * m_decimalPlaces when that utility exists, and plain ToString otherwise. An invalid reference
 * gives an empty string.
 */
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.UI.Converters
{
    [AddComponentMenu("Boom UI/Converters/Number Formatter")]
    public class NumberFormatter : ValueConverter<string>
    {
        [SerializeField]
        private PropertyReference m_numberInput;
        [SerializeField]
        private int m_decimalPlaces;

        public override string Calculate()
        {
            if (m_numberInput.isValid)
            {
                if (HLLanguage.Utilities != null) 
                {
                    return HLLanguage.Utilities.FormatNumber(System.Convert.ToDouble(m_numberInput.Get()), m_decimalPlaces);
                }
                else 
                {
                    return m_numberInput.Get().ToString();
                }
            }
            else
            {
                return string.Empty;
            }
        }

       
    }
}
