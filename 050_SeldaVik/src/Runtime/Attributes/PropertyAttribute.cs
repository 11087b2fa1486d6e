/*
 * Marker with no data, allowed once on a property or field.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property |
                    AttributeTargets.Field)]
	public class PropertyAttribute : Attribute
	{
		public PropertyAttribute ()
		{
		}
	}
}
