/*
 * Accepts only digits and rewrites the whole text so that typed digits build up the format (###)
 * ###-####, adding the brackets, space and dash itself and moving the caret past them.
 */
using UnityEngine;


namespace TMPro
{
    /// <summary>
    /// Example of a custom input validator that validates the input to be in the form of (###) ###-####.
    /// </summary>
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // Logs on every call, including calls for characters that are then rejected.
            Debug.Log("Trying to validate...");

            // Non-digits are rejected by returning (char)0, and text and pos are left unchanged.
            if (ch < '0' || ch > '9') return (char)0;

            int length = text.Length;

            // Runs every case from 0 up to the current length. The text changes only in the case
            // where i equals length, but pos is assigned in every case reached, so its final value
            // comes from that same case. Example: "(12" has length 3, so case 3 appends the digit
            // plus ") ", giving "(123) ", and pos ends at 6. At length 14 or more the text is left
            // as it is and pos ends at 14.
            for (int i = 0; i < length + 1; i++)
            {
                switch (i)
                {
                    //Enter (###) ###-#### = 14 characters
                    case 0: if (i == length) text = "(" + ch; pos = 2; break;
                    case 1: if (i == length) text += ch; pos = 2; break;
                    case 2: if (i == length) text += ch; pos = 3; break;
                    case 3: if (i == length) text += ch + ") "; pos = 6; break;
                    case 4: if (i == length) text += ") " + ch; pos = 7; break;
                    case 5: if (i == length) text += " " + ch; pos = 7; break;
                    case 6: if (i == length) text += ch; pos = 7; break;
                    case 7: if (i == length) text += ch; pos = 8; break;
                    case 8: if (i == length) text += ch + "-"; pos = 10; break;
                    case 9: if (i == length) text += "-" + ch; pos = 11; break;
                    case 10: if (i == length) text += ch; pos = 11; break;
                    case 11: if (i == length) text += ch; pos = 12; break;
                    case 12: if (i == length) text += ch; pos = 13; break;
                    case 13: if (i == length) text += ch; pos = 14; break;
                }
            }

            return ch;
        }
    }
}
