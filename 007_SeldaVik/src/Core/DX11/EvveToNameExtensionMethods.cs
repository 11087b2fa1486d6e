using System.Reflection;
using System.Text;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Pin names for the EvveTo property bags: the Name attribute when there is one, else the
    /// member name with a space before each inner capital ("MinimumBlur" gives "Minimum Blur").
    /// </summary>
    public static class EvveToNameExtensionMethods
    {
        public static string EvveToName(this MemberInfo member)
        {
            var attribute = member.GetCustomAttribute<NameAttribute>();
            if (attribute != null)
            {
                return attribute.Name;
            }

            var name = new StringBuilder();
            for (int i = 0; i < member.Name.Length; i++)
            {
                char c = member.Name[i];
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(member.Name[i - 1]))
                {
                    name.Append(' ');
                }
                name.Append(c);
            }
            return name.ToString();
        }
    }
}
