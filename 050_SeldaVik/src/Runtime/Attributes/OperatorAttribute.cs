/*
 * Marks a method, at most once, with an AlwaysRun flag that is false unless given.
 */
using System;


namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class OperatorAttribute : Attribute
	{
		public readonly Boolean AlwaysRun;

		public OperatorAttribute (bool alwaysRun = false)
		{
		    AlwaysRun = alwaysRun;
		}
	}
}
