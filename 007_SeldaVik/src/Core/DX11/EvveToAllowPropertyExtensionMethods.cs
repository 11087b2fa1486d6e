using System.Reflection;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Which members of the EvveTo property bags become pins (RegisterProperties' predicate).
    /// </summary>
    public static class EvveToAllowPropertyExtensionMethods
    {
        /// <summary>
        /// Only settable properties of plain values (numbers, vectors, colours, flags, text) become
        /// pins; resources such as textures are set by the node itself.
        /// </summary>
        public static bool EvveToAllowProperty(this MemberInfo member)
        {
            var property = member as PropertyInfo;
            if (property == null || property.GetSetMethod() == null)
            {
                return false;
            }
            return property.PropertyType.IsValueType || property.PropertyType == typeof(string);
        }
    }
}
