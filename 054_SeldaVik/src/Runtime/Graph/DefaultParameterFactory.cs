/*
 * Builds a named GenericParameter of the requested type, sharing one string converter across every
 * parameter it creates; the converter is checked for null once, at construction.
 */
using System;

namespace SeldaVik.Runtime.Graph
{
	public class DefaultParameterFactory : IParameterFactory
	{
		private readonly SeldaVik.Runtime.Serialization.StringParameterConverter parameterConverter;

		public DefaultParameterFactory(SeldaVik.Runtime.Serialization.StringParameterConverter parameterConverter)
		{
			if (parameterConverter == null)
                throw new ArgumentNullException("parameterConverter");

            this.parameterConverter = parameterConverter;
		}

		public IParameter<TType> Create<TType>(string name)
		{
			var param = new SeldaVik.Graph.Interface.GenericParameter<TType>(parameterConverter);
			param.Name = name;
			return param;
		}
    }
}
