/*
 * Wraps common string operations as library functions. These cover joining and splitting lists,
 * case and whitespace conversion, searching, substrings, comparison, float parsing, and
 * regular-expression replace and match. Most of them are static wrappers over the .NET string,
 * Regex and float APIs that turn a null string input into an empty string, zero or false instead
 * of throwing. The classes hold no state and the functions do not call one another.
 */
using SeldaVik.Runtime.Attributes;

using System;
using System.Linq;

using System.Collections.Generic;
using DX = SharpDX;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

using System.Text;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;


namespace SeldaVik.Library.Strings
{
	[FunctionLibrary("StringFunctions")]
	public class StringArraysFunctions
	{
        [Metadata("flt.library.base.string.joinaggregate", "Join", "String", SubCategory = "Aggregate", Author = "Seldavik", Help = "")]
        [Operator(false)]
        public static string Join(IReadOnlyList<string> input, string separator = "")
        {
            // A null list yields an empty string, and null entries inside the list become empty
            // strings under string.Join.
            return input == null ? "" : string.Join(separator, input);
        }

        [Metadata("flt.library.base.string.joinaggregatelines", "Join", "String", SubCategory = "Aggregate.Lines", Author = "Seldavik", Help = "")]
        [Operator(false)]
        public static string AsLines(IReadOnlyList<string> input)
        {
            // Lines are joined with CRLF, which SplitLines below turns back into the same entries.
            return input == null ? "" : string.Join("\r\n", input);
        }

        [Metadata("flt.library.base.string.splitaggregatelines", "Split", "String", SubCategory = "Lines", Author = "Seldavik", Help = "")]
        [Operator(false)]
        public static string[] SplitLines(string input)
        {
            // CRLF is listed before LF and CR so that a Windows line break splits once instead of
            // leaving an empty entry between CR and LF. StringSplitOptions.None keeps empty lines,
            // so a, LF, LF, b gives [a, "", b].
            return input == null ? new string[0] : input.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        }

        [Metadata("flt.library.base.string.join", "Join", "String", SubCategory = "", Author = "Seldavik", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        public static string Join([Default("")] string separator, params string[] inputs)
        {
            // The separator goes only between items: a, b, c with separator - give a-b-c, a single
            // input comes back unchanged, and no inputs give an empty string.
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < inputs.Length; i++)
            {
                if(i > 0) sb.Append(separator);
                sb.Append(inputs[i]);
            }
            return sb.ToString();
        }
    }

	[FunctionLibrary("StringFunctions")]
	public static class StringFunctions
	{
        [Metadata("flt.library.base.string.tostring", "ToString", "Object", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static string ToString(object input)
        {
            // Uses the object's own ToString override; null maps to an empty string rather than
            // throwing.
            return input != null ? input.ToString() : string.Empty;
        }

        [Metadata("flt.library.base.string.format", "ToFormattedString", "Object", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static string Format(object input, string format = "file_{0:00000}")
        {
            // format is a composite format string applied to the single argument; with the
            // default, 42 becomes file_00042.
            return input != null ? string.Format(format, input) : string.Empty;
        }

        [Metadata("flt.library.base.string.tolower", "ToLower", "String", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static string ToLower(string input = "")
        {
            // ToLower and ToUpper follow the current culture's casing rules.
            return input != null ? input.ToLower() : string.Empty;
        }

        [Metadata("flt.library.base.string.toupper", "ToUpper", "String", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static string ToUpper(string input = "")
        {
            
            return input != null ? input.ToUpper() : string.Empty;
        }

        [Metadata("flt.library.base.string.trim", "Trim", "String", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static string Trim(string input = "")
        {
            return input != null ? input.Trim() : string.Empty;
        }

        [Metadata("flt.library.base.string.length", "Length", "String", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static int Length(string input = "")
        {
            return input != null ? input.Length : 0;
        }

        [Metadata("flt.library.base.string.contains", "Contains", "String", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool Contains(string input = "", string other = "")
        {
            // A null input gives false, but other must not be null, because string.Contains throws
            // ArgumentNullException for a null argument.
            return input != null ? input.Contains(other) : false;
        }


        [Metadata("flt.library.base.string.startswith", "StartsWith", "String", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool StartsWith(string input = "", string other = "")
        {
            // StartsWith and EndsWith with a string argument compare using the current culture,
            // and an empty other always matches.
            return input != null ? input.StartsWith(other) : false;
        }

        [Metadata("flt.library.base.string.endswith", "EndsWith", "String", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool EndsWith(string input = "", string other = "")
        {
            return input != null ? input.EndsWith(other) : false;
        }

        [Metadata("flt.library.base.string.substring", "Substring", "String", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public static string Substring([Default("")] string input, int startIndex, int length)
        {
            if (input != null)
            {
                // Clamps length to the characters left after startIndex: hello with startIndex 3
                // and length 10 gives length 2 and returns lo. A startIndex past the end, a
                // negative startIndex or a negative length still makes Substring throw, which is
                // caught below.
                length = Math.Min(input.Length - startIndex, length);
                try
                {
                    return input.Substring(startIndex, length);
                }
                catch
                {
                    // Any exception from Substring yields an empty string instead of an error.
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        [Metadata("flt.library.base.string.equals", "=", "String", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool Equals([Default("")] string input1, [Default("")] string input2, bool caseSensitive)
        {
            // With ignoreCase set to !caseSensitive, the comparison is culture-sensitive. Two
            // nulls compare equal, and a null never equals a non-null string.
            return string.Compare(input1, input2, !caseSensitive) == 0;
        }
    }


    [FunctionLibrary("StringFunctions")]
    public static class StringFunctionsParse
    {
        [Metadata("flt.library.base.string.tryparsefloat", "TryParse", "String", SubCategory = "Float", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void TryParseFloat(string input, out float output, out bool isvalid)
        {
            // float.TryParse uses the current culture's number format; on failure, including null
            // input, output is 0 and isvalid is false.
            isvalid = float.TryParse(input, out output);
        }
    }

    [FunctionLibrary("RegExprFunctions")]
    public static class StringFunctionRegExpr
    {
        [Metadata("flt.library.base.string.rexexprreplace", "RegExpr", "String", SubCategory = "Replace", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static string RegExprMatchReplace(string input, string replaceBy, string pattern)
        {
            // Null or empty input returns an empty string before the pattern is compiled, so an
            // invalid pattern raises no error in that case. Note that the parameter order is
            // input, replaceBy, pattern, while Regex.Replace takes pattern before replacement.
            if (string.IsNullOrEmpty(input))
                return "";
            else
                return Regex.Replace(input, pattern, replaceBy);
        }

        [Metadata("flt.library.base.string.regexprmatch", "RegExpr", "String", SubCategory = "Match", Author = "Seldavik")]
        [Operator(false)]
        public static string[] RegExprMatch(string input, string pattern)
        {


            if (string.IsNullOrEmpty(input))
                return new string[0];
            else
            {
                // Reading Count runs the whole search; each entry then receives the full matched
                // text, and capture groups are ignored.
                var matches = Regex.Matches(input, pattern);
                var find = new string[matches.Count];

                for (int i = 0; i < matches.Count; i++)
                {
                    find[i] = matches[i].Value;
                }
                return find;

            }
        }
    }
}
