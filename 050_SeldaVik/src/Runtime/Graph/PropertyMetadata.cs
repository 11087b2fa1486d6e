using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Holds a property's name, its editor order and a list of optional attribute objects, keyed by
    /// their exact runtime type.
    /// </summary>
    public sealed class PropertyMetadata
    {
        #region Fields
        private string name;
        public string Name => name;

        private int order;
        public int Order => order;

        /// <summary>
        /// At most one attribute per exact runtime type; SetOptionalAttribute replaces rather than
        /// appends when the type is already present.
        /// </summary>
        private List<object> optionalAttributes = new List<Object>();
        #endregion

        #region Constructors
        /// <summary>Create a new propertyInfo metadata</summary>
        /// <param name="name">PropertyInfo name</param>
        /// <param name="order">propertyInfo order in the editor</param>
        public PropertyMetadata(string name, int order = 0)
        {
            // Null, empty and whitespace-only names are all rejected, so Name is never blank after
            // construction.
            if(string.IsNullOrWhiteSpace(name)) throw new ArgumentException(nameof(name), "Must be a non empty string");
            this.name = name;
            this.order = order;
        }
        #endregion


        #region Methods
        /// <summary>Check if the metadata holds the specified attribute</summary>
        /// <param name="attributeType">The type of the attribute</param>
        /// <returns></returns>
        public bool HasOptionalAttribute(Type attributeType)
        {
            for(int i = 0; i < optionalAttributes.Count; i++)
            {
                // Exact type match only, so an attribute of a derived type is not found when
                // asking for its base type or an interface.
                if(optionalAttributes[i].GetType() == attributeType) return true;
            }

            return false;
        }

        /// <summary>Check if the metadata holds the specified attribute</summary>
        /// <typeparam name="TAttribute">The type of the attribute</typeparam>
        /// <returns></returns>
        public bool HasOptionalAttribute<TAttribute>()
        {
            return HasOptionalAttribute(typeof(TAttribute));
        }

        /// <summary>Get the attribute</summary>
        /// <param name="attributeType">The type of the attribute</param>
        /// <returns></returns>
        public object GetOptionalAttribute(Type attributeType)
        {
            for (int i = 0; i < optionalAttributes.Count; i++)
            {
                // Returns the first exact match; since Set keeps one entry per type, that is the
                // only match.
                if (optionalAttributes[i].GetType() == attributeType) return optionalAttributes[i];
            }

            return null;
        }

        /// <summary>Get the attribute</summary>
        /// <typeparam name="TAttribute">The type of the attribute</typeparam>
        /// <returns></returns>
        public TAttribute GetOptionalAttribute<TAttribute>()
        {
            // A missing attribute yields null, so for a value-type TAttribute this cast throws
            // instead of returning a default.
            return (TAttribute)GetOptionalAttribute(typeof(TAttribute));
        }

        /// <summary>Add an optional attribute or change it if already present</summary>
        /// <param name="attribute">The new attribute</param>
        public void SetOptionalAttribute(object attribute)
        {
            for(int i = 0; i < optionalAttributes.Count; i++)
            {
                // Calling attribute.GetType() means a null attribute throws here when the list is
                // not empty, and is appended when it is empty.
                if (optionalAttributes[i].GetType() == attribute.GetType())
                {
                    // Replaces in place, so the attribute keeps its original position in the list.
                    optionalAttributes[i] = attribute;
                    return;
                }
            }
            optionalAttributes.Add(attribute);
        }

        /// <summary>Set a bunch of optional attributes</summary>
        /// <param name="attributes">The attributes to add go here</param>
        public void SetOptionalAttributes(params object[] attributes)
        {
            // Later entries with the same type as earlier ones overwrite them, so the last one
            // wins.
            for(int i = 0; i < attributes.Length; i++)
            {
                SetOptionalAttribute(attributes[i]);
            }
        }
        #endregion
    }

    public static class PropertyMetadataextensionMethods
    {
        /// <summary>Set the optional attribute of the metadata to the specified value</summary>
        /// <typeparam name="TAttribute">The type of the attribute</typeparam>
        /// <param name="metadata">The metadata</param>
        /// <param name="attribute">The attribute</param>
        /// <returns></returns>
        public static PropertyMetadata WithOptionalAttribute<TAttribute>(this PropertyMetadata metadata, TAttribute attribute)
        {
            metadata.SetOptionalAttribute(attribute);
            return metadata;
        }
    }
}
