/*
 * Marker with no data, allowed once on a method.
 */
using System;


namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class IfAnyChangedAttribute : Attribute
	{
		public IfAnyChangedAttribute ()
		{
		}
	}
}
