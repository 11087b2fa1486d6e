/*
 * Marks a class or method, at most once, with an optional constraint provider type and a list of
 * optional argument names, both exposed read-only through getters.
 */
using System;


namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Method,
                    AllowMultiple = false)]
	public class OpenGenericAttribute : Attribute
	{
		private readonly Type constraintProviderType;
		private readonly String[] optionalArguments;

		public Type ConstraintProviderType
		{
			get
			{
				return (this.constraintProviderType);
			}
		}

		public String[] OptionalArgument
		{
			get
			{
				return (this.optionalArguments);
			}
		}
		
		public OpenGenericAttribute(Type constraintProviderType, params String[] optionalArguments)
        {
            // Only reached with an explicitly null array, since params with no arguments yields an
            // empty one.
            if (optionalArguments == null)
                throw (new ArgumentNullException("optionalArguments"));


            this.constraintProviderType = constraintProviderType;
			this.optionalArguments = optionalArguments;
		}

		/// <summary>
		/// Leaves ConstraintProviderType null, so readers must handle that case.
		/// </summary>
		public OpenGenericAttribute(params String[] optionalArguments)
        {
            if (optionalArguments == null)
                throw(new ArgumentNullException("optionalArguments"));

			this.optionalArguments = optionalArguments;
		}
	}
}
