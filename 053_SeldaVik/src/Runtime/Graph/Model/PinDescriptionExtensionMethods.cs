using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph.Model
{
    public static class PinDescriptionExtensionMethods
    {
        /// <summary>
        /// If an optional attribute of type TAttribute is used to modify the description, return true
        /// </summary>
        /// <typeparam name="TAttribute"></typeparam>
        /// <param name="description"></param>
        /// <returns></returns>
        public static bool HasOptionalAttribute<TAttribute>(this PropertyMetadata description)
        {
            return description.HasOptionalAttribute(typeof(TAttribute));
        }

        /// <summary>
        /// Returns the optional attribute.
        /// </summary>
        /// <typeparam name="TAttribute"></typeparam>
        /// <param name="description"></param>
        /// <returns></returns>
        public static TAttribute GetOptionalAttribute<TAttribute>(this PropertyMetadata description)
        {
            return (TAttribute)description.GetOptionalAttribute(typeof(TAttribute));
        }

        /// <summary>
        /// Adds an optional attribute to the description via a fluent API.
        /// </summary>
        /// <typeparam name="TAttribute"></typeparam>
        /// <param name="description"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public static PropertyMetadata WithOptionalAttribute<TAttribute>(this PropertyMetadata description, TAttribute attribute)
        {
            description.SetOptionalAttribute(attribute);

            return description;
        }
    }
}
