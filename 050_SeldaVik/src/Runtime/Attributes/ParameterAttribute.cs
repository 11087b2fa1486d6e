/*
 * Marker with no data for properties, fields and parameters, allowed once per member.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Parameter)]
	public class ParameterAttribute : Attribute
	{
		public ParameterAttribute ()
		{
		}
	}
}
