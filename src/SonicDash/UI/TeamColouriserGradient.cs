/*
 * Copies a start and end colour pair for one character onto a Gradient component, indexing the two
 * serialized arrays by the character enum's integer value. Both enum overloads cast and forward to
 * the int overload, which holds the range check.
 */
using SonicDash.Constants;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.UI
{
    public class TeamColouriserGradient : MonoBehaviour
    {
        /// <summary>
        /// Sized to the number of CharacterDefines.Type values, but serialized Inspector data can
        /// replace the array with one of a different length.
        /// </summary>
        [SerializeField] private Color[] StartColours = new Color[EnumUtilities.GetCount<CharacterDefines.Type>()];
        [SerializeField] private Color[] EndColours = new Color[EnumUtilities.GetCount<CharacterDefines.Type>()];

        public void Colourise(CharacterDefines.Type character)
        {
            Lorsalio.UI.Gradient gradient = this.GetComponent<Lorsalio.UI.Gradient>();
            this.Colourise(gradient, (int) character);
        }

        public void Colourise(Lorsalio.UI.Gradient gradient, CharacterDefines.Type character)
        {
            this.Colourise(gradient, (int) character);
        }

        public void Colourise(Lorsalio.UI.Gradient gradient, int index)
        {
            // An index past the end of either array leaves the gradient unchanged; with three
            // start colours, index 3 returns here.
            if (index >= StartColours.Length || index >= EndColours.Length)
            {
                return;
            }

            gradient.StartColour = StartColours[index];
            gradient.EndColour = EndColours[index];
        }
    }
}
