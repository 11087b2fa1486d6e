using System.Reflection;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Runtime
{
    public static class TypeConverterFactoryExtensions
    {
        /// <summary>
        /// The priority named by the factory class's ConverterFactoryPriority attribute; Default
        /// when the class carries none.
        /// </summary>
        public static TypeConverterFactoryPriority Priority(this ITypeConverterFactory factory)
        {
            var attribute = factory.GetType().GetCustomAttribute<ConverterFactoryPriorityAttribute>();
            return attribute != null ? attribute.Priority : TypeConverterFactoryPriority.Default;
        }
    }
}
