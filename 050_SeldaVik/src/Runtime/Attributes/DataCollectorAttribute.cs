/*
 * Marker with no data, allowed once on a property, field or parameter; only its presence carries
 * meaning.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Parameter,
                    AllowMultiple = false)]
	public class DataCollectorAttribute : Attribute
	{
		public DataCollectorAttribute ()
		{
		}
	}
}
