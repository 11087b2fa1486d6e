/*
 * Marks a method, at most once, with a system name; the constructor throws ArgumentNullException
 * for null and ArgumentException for an empty or all-whitespace name.
 */
using System;


namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class ClosedDelegateAttribute : Attribute
	{
		public readonly String SystemName;
		
		public ClosedDelegateAttribute (String systemName)
		{
		    if (systemName == null)
		        throw (new ArgumentNullException("systemName"));
            if (String.IsNullOrWhiteSpace(systemName))
		        throw (new ArgumentException("Cannot be empty or only whitespaces", "systemName"));

            SystemName = systemName;
		}
	}
}
