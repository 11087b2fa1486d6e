/*
 * Tags a property, field or parameter, at most once, with one BoolBehaviour value that readers get
 * back through the readonly Behaviour field.
 */
using System;


namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Property |
                    AttributeTargets.Field |
                    AttributeTargets.Parameter, AllowMultiple = false)]
	public class BoolBehaviourAttribute : Attribute
	{
		public readonly BoolBehaviour Behaviour;

        public BoolBehaviourAttribute(BoolBehaviour behaviour)
        {
            Behaviour = behaviour;
        }
	}
}
