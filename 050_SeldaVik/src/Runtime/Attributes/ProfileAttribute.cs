/*
 * Marker with no data; without AttributeUsage the default rules apply.
 */
using System;


namespace SeldaVik.Runtime.Attributes
{
	public class ProfileAttribute : Attribute
	{
		public ProfileAttribute ()
		{
		}
	}
}
