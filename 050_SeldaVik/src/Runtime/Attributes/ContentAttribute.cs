/*
 * Pairs a property name with a ContentAttributeType. No AttributeUsage is declared, so the
 * defaults apply: any target, one per member, inherited. A null name throws.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    public class ContentAttribute : Attribute
    {
        public readonly String PropertyName;
        public readonly ContentAttributeType ContentType;

        public ContentAttribute(String propertyName, ContentAttributeType contentType)
        {
            if (propertyName == null)
                throw (new ArgumentNullException("propertyName"));

            PropertyName = propertyName;
            ContentType = contentType;
        }
    }
}
