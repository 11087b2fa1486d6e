/*
 * Marker with no data for classes, methods and properties, allowed once per member.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Method |
                    AttributeTargets.Property)]
	public class DeterministicAttribute : Attribute
	{
		public DeterministicAttribute ()
		{
		}
	}
}
