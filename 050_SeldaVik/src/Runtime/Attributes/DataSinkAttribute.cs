/*
 * Marker with no data that can be placed only on properties.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
	public class DataSinkAttribute : Attribute
	{
		public DataSinkAttribute ()
		{
		}
	}
}
