using System.Text;

namespace SeldaVik.Runtime.Reflection
{
    public static class StringExtensionMethods
    {
        /// <summary>
        /// Turns a camel case identifier into a display name: the first letter is capitalised and
        /// a space goes before each new word, so "sliceCount" gives "Slice Count" and "rawHTMLText"
        /// gives "Raw HTML Text".
        /// </summary>
        public static string SpaceCamelCap(this string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var sb = new StringBuilder(name.Length + 8);
            sb.Append(char.ToUpperInvariant(name[0]));
            for (int i = 1; i < name.Length; i++)
            {
                char c = name[i];
                char prev = name[i - 1];
                bool nextLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
                if (char.IsUpper(c) && (char.IsLower(prev) || char.IsDigit(prev) || (char.IsUpper(prev) && nextLower)))
                {
                    sb.Append(' ');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
