using UnityEngine;


/// <summary>
/// Validates if input consists of a valid number.
/// </summary>
namespace TMPro
{
    /// <summary>
    /// Example of a custom input validator that only allows digits to be entered.
    /// </summary>
    [System.Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // Only ASCII digits are accepted. They are always appended at the end, whatever pos
            // is.
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            // Returning char 0 rejects the character.
            return (char)0;
        }
    }
}
