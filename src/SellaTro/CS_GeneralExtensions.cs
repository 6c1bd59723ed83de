/// <summary>
/// This Script adds Extension methods (it extends existing classes to allow more useful stuff all kinds of stuff)
/// </summary>
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TMPro;

namespace SellaTro
{
    // Add utility functions to classes
    public static class CS_GeneralExtensions
    {
        public static void ResetTransformation(this Transform _ThisTransform)
        {
            // Position, rotation and scale are all set in local space.
            // Under a parent, this places the object at the parent's
            // origin.
            _ThisTransform.localPosition = Vector3.zero;
            _ThisTransform.localRotation = Quaternion.identity;
            _ThisTransform.localScale = new Vector3(1, 1, 1);
        }

        // allows you you get the plain text from a TextMeshProUGUI text element, stripped of any html tags
        public static string GetPlainText(this TextMeshProUGUI _ThisTextMeshProUGUI)
        {
            string text = _ThisTextMeshProUGUI.text;
            var resultString = new StringBuilder(text.Length);
            bool inHtmlTag = false;

            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                // Everything from a '<' up to the next '>' is dropped. A literal '<' therefore
                // hides the text that follows it, and an unclosed tag drops the rest of the
                // string.
                if (inHtmlTag)
                {
                    if (c == '>')
                    {
                        inHtmlTag = false;
                    }
                }
                else
                {
                    if (c == '<')
                    {
                        inHtmlTag = true;
                    }
                    else
                    {
                        resultString.Append(c);
                    }
                }
            }

            return resultString.ToString();
        }

        // Replaces the first instance of _Search with _Replace, if found, and retunr the updated string
        public static string ReplaceFirst(this string _Text, string _Search, string _Replace)
        {
            // IndexOf(string) compares using the current culture.
            int pos = _Text.IndexOf(_Search);
            if (pos < 0)
            {
                return _Text;
            }
            return _Text.Substring(0, pos) + _Replace + _Text.Substring(pos + _Search.Length);
        }

        // give a _StringIn string with _StringTag and an optional additional DataStrimg
        // e.g. _ResponceString = "Now a new string <rule_Link=\"9.0\">Rule 9.0</rule_Link> and some more text";
        // the function will return the text between the tags,
        // and _StringData will contain "9.0"
        public static string ExtractStringWithData(this string _StringIn, string _StringTag, out string _StringData)
        {
            // pointers to string starts / ends

            string subStr = string.Format("<{0}>", _StringTag);
            // The plain tag form is tried first, so _StringData is null whenever "<tag>" appears
            // anywhere in the string.
            if (_StringIn.IndexOf(subStr) >= 0)
            {
                _StringData = null;
                return ExtractString(_StringIn, _StringTag);
            }

            subStr = string.Format("<{0}=\"", _StringTag);
            // Assumes the opening tag with data and its closing tag are both present. Only the
            // first occurrence is read.
            int extractStart = _StringIn.IndexOf(subStr) + subStr.Length;
            _StringData = _StringIn.Substring(extractStart, _StringIn.IndexOf(@""">", extractStart) - extractStart);

            // Skips the data and the two closing characters of the opening tag. In
            // <rule_Link="9.0">, the data length is 3, so 3 + 2 moves past the quote and '>'.
            extractStart += _StringData.Length + 2;
            int extractEnd = _StringIn.IndexOf(string.Format("</{0}>", _StringTag), extractStart);

            return _StringIn.Substring(extractStart, extractEnd - extractStart);
        }

        // give a _StringIn string with _StringTag, extract the string from within  the sub string that matches _StringTag
        // e.g. _ResponceString = "Now a new string <rule_Link>Rule 9.0</rule_Link> and some more text";
        // the function will return the text between the tags only
        public static string ExtractString(this string _StringIn, string _StringTag)
        {
            // pointers to string starts / ends
            string subStr = string.Format("<{0}>", _StringTag);
            // Only the first occurrence of the tag is extracted, and both tags are assumed to be
            // present.
            int extractStart = _StringIn.IndexOf(subStr) + subStr.Length;
            int extractEnd = _StringIn.IndexOf(string.Format("</{0}>", _StringTag), extractStart);

            return _StringIn.Substring(extractStart, extractEnd - extractStart);
        }
        // give a _StringIn string with _StringTag, extract the string from within  the sub string that matches _StringTag outputting the string with the sub section removed
        // e.g. _ResponceString = "Now a new string <rule_Link>Rule 9.0</rule_Link> and some more text";
        // the function will return the text between the tags only, and output "Now a new string  and some more text"
        public static string ExtractString(this string _StringIn, string _StringTag, out string _StringWithSubStringRemoved)
        {
            // pointers to string starts / ends
            string subStr = string.Format("<{0}>", _StringTag);
            int extractStart = _StringIn.IndexOf(subStr) + subStr.Length;
            int extractEnd = _StringIn.IndexOf(string.Format("</{0}>", _StringTag), extractStart);

            // The removed span covers the opening tag, the content and the closing tag, which is
            // one character longer than the opening tag. For tag "b" in "<b>x</b>", extractStart
            // is 3 and extractEnd is 4, so 8 characters are removed from index 0.
            _StringWithSubStringRemoved = _StringIn.Remove(extractStart - subStr.Length, (extractEnd - extractStart) + (subStr.Length * 2) + 1);
            
            return _StringIn.Substring(extractStart, extractEnd - extractStart);
        }

        // Count how many instances of _Pattern are there in _StringIn
        public static int CountStringOccurrences(this string _StringIn, string _Pattern)
        {
            // Loop through all instances of the string _Pattern.
            int count = 0;
            int i = 0;
            while ((i = _StringIn.IndexOf(_Pattern, i)) != -1)
            {
                // Resumes after the whole match, so matches never overlap. For example, "aaaa"
                // with "aa" counts 2.
                i += _Pattern.Length;
                count++;
            }

            return count;
        }

        // return the numeric int value of a string
        public static int GetIntValue(this string _StringToConvert)
        {
            int value;
            // Null, empty or unparsable input gives 0, which cannot be told apart from a real "0".
            // Parsing uses the current culture.
            if (int.TryParse(_StringToConvert, out value))
                return value;

            return 0;
        }

        public static float GetFloatValue(this string _StringToConvert)
        {
            float value;
            if (float.TryParse(_StringToConvert, out value))
                return value;

            return 0f;
        }

        // Copy the Vector3 values to this Vector3
        public static Vector3 FromVector(this Vector3 vec1, Vector3 vec2)
        {
            // Vector3 is a struct, so vec1 is a copy. The caller must use the returned value.
            vec1.x = vec2.x;
            vec1.y = vec2.y;
            vec1.z = vec2.z;

            return vec1;
        }

        // Copy the Vector2 values and z to this Vector3
        public static Vector3 FromVector(this Vector3 vec1, Vector2 vec2, float z)
        {
            vec1.x = vec2.x;
            vec1.y = vec2.y;
            vec1.z = z;

            return vec1;
        }

        // Copy the Vector2 values to this Vector2
        public static Vector2 FromVector(this Vector2 vec1, Vector2 vec2)
        {
            // Vector2 is a struct, so only the returned value carries the copy.
            vec1.x = vec2.x;
            vec1.y = vec2.y;

            return vec1;
        }

        // Copy the Vector3 values to this Vector2
        public static Vector2 FromVector(this Vector2 vec1, Vector3 vec2)
        {
            vec1.x = vec2.x;
            vec1.y = vec2.y;

            return vec1;
        }

        // Convert a string of `#RRGGBB` or `#RRGGBBAA` to a color. If the input is invalid it will always return white
        public static Color ToColor(this string _Color)
        {
            // The leading '#' is required so that the named colours accepted by TryParseHtmlString
            // are rejected. The length check guards the index.
            if (_Color.Length == 0 || _Color[0] != '#')
                return Color.white;

            if (ColorUtility.TryParseHtmlString(_Color, out Color color))
                return color;

            return Color.white;
        }

        // Search IndexOf with StringComparison.OrdinalIgnoreCase
        public static bool ContainsIgnoreCase(this string _ThisString, string _StringToCheck)
        {
            // An empty _StringToCheck always counts as found.
            return _ThisString.IndexOf(_StringToCheck, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // Search replace with StringComparison.OrdinalIgnoreCase
        public static string ReplaceIgnoreCase(this string _ThisString, string _StringToCheck, string _NewString)
        {
            return _ThisString.Replace(_StringToCheck, _NewString, StringComparison.OrdinalIgnoreCase);
        }

        // Replaces, ignoring case, only whole entries of a comma-separated list (one list per line)
        public static string ReplaceListEntryIgnoreCase(this string _ThisString, string _StringToCheck, string _NewString)
        {
            return System.Text.RegularExpressions.Regex.Replace(_ThisString, @"(?<=^|,\s*)" + System.Text.RegularExpressions.Regex.Escape(_StringToCheck) + @"(?=\s*(,|$))", _Match => _NewString, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);
        }

        // Replaces, ignoring case, only whole words
        public static string ReplaceWordIgnoreCase(this string _ThisString, string _StringToCheck, string _NewString)
        {
            return System.Text.RegularExpressions.Regex.Replace(_ThisString, @"(?<!\w)" + System.Text.RegularExpressions.Regex.Escape(_StringToCheck) + @"(?!\w)", _Match => _NewString, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        // Search / Replace with StringComparison
        public static string Replace(this string _ThisString, string _StringToCheck, string _NewString, StringComparison _ComparisonType)
        {
            if (_ThisString == null)
            {
                throw new ArgumentNullException("_ThisString");
            }

            // An empty source is returned before _StringToCheck is validated, so a null search
            // string does not throw here.
            if (_ThisString.Length == 0) // if the string to be replaced is empty, return the value of this instance
            {
                return _ThisString;
            }

            if (_StringToCheck == null)
            {
                throw new ArgumentNullException("_StringToCheck");
            }

            if (_StringToCheck.Length == 0)
            {
                throw new ArgumentException("String cannot be of zero length.");
            }

            // if same length or shorter than original string 
            //...(shortest possible is removal of all instances of a single character for an entire string)
            StringBuilder resultStringBuilder = new StringBuilder(_ThisString.Length);

            // helper for special case of replacing with empty string
            bool isReplacementNullOrEmpty = string.IsNullOrEmpty(_NewString);

            const int valueNotFound = -1;
            int foundAt;
            int startSearchFrom = 0;
            // Searching resumes after each match, so inserted replacement text is never searched
            // again.
            while ((foundAt = _ThisString.IndexOf(_StringToCheck, startSearchFrom, _ComparisonType)) != valueNotFound)
            {
                int charsUntilReplacment = foundAt - startSearchFrom;
                bool isNothingToAppend = charsUntilReplacment == 0;
                if (!isNothingToAppend)
                {
                    resultStringBuilder.Append(_ThisString, startSearchFrom, charsUntilReplacment);
                }

                // A null or empty replacement simply removes each match.
                if (!isReplacementNullOrEmpty)
                {
                    resultStringBuilder.Append(_NewString);
                }

                startSearchFrom = foundAt + _StringToCheck.Length;
                // A match that ends at the end of the string leaves nothing to copy, so the result
                // is returned early.
                if (startSearchFrom == _ThisString.Length)
                {
                    return resultStringBuilder.ToString();
                }
            }

            // when not found "_StringToCheck" or after bypassing it (even if at end)
            int charsUntilStringEnd = _ThisString.Length - startSearchFrom;
            resultStringBuilder.Append(_ThisString, startSearchFrom, charsUntilStringEnd);

            return resultStringBuilder.ToString();
        }

        // copy the string to the clipboard
        public static void CopyToClipboard(this string _ThisString)
        {
            // Sets the system clipboard through Unity.
            GUIUtility.systemCopyBuffer = _ThisString;
        }
    }
}
