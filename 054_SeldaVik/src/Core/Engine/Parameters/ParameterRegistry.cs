/*
 * Maps float, double, int, bool and string to parameter builders supplied by a node container,
 * then builds typed node parameters on request. Builders are registered once in the constructor
 * and all share one string converter.
 */
using SeldaVik.API;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Graph.Interface;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Engine.Parameters
{
    public class ParameterRegistry<T> where T : IPinFactory
    {
        Dictionary<Type, Func<string, StringParameterConverter, INodeParameter>> builders = new Dictionary<Type, Func<string, StringParameterConverter, INodeParameter>>();

        StringParameterConverter sConv = new StringParameterConverter();

        private void RegisterBuilder<TType>(Func<string, StringParameterConverter, INodeParameter> parameterbuilder)
        {
            // Dictionary.Add throws on a second builder for the same type.
            builders.Add(typeof(TType), parameterbuilder);
        }

        public ParameterRegistry(AbstractNodeContainer<T> container)
        {
            RegisterBuilder<float>(container.DoCreateParameter<FloatParameter>);
            RegisterBuilder<double>(container.DoCreateParameter<DoubleParameter>);
            RegisterBuilder<int>(container.DoCreateParameter<IntParameter>);
            RegisterBuilder<bool>(container.DoCreateParameter<BoolParameter>);
            RegisterBuilder<string>(container.DoCreateParameter<StringParameter>);
            
        }

        public bool CanCreate<TType>()
        {
            return builders.ContainsKey(typeof(TType));
        }

        public INodeParameter<TType> Create<TType>(string name)
        {
            // Throws KeyNotFoundException for an unregistered type, so check CanCreate first; a
            // product that is not a GenericParameter<TType> becomes null through the as cast.
            var p = builders[typeof(TType)](name, sConv) as GenericParameter<TType>;

            return p;

        }
    }
}
