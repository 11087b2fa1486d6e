/*
 * Marker with no data, allowed once on a property, field or parameter.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Parameter, AllowMultiple = false)]
	public class ObjectIdAttribute : Attribute
	{
		public ObjectIdAttribute ()
		{
		}
	}
}
