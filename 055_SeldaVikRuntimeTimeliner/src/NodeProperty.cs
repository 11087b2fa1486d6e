/*
 * Describes what a track animates: a node parameter, a node's data sink pin, or an unknown target
 * that carries only a data type. The constructor is private, so instances come only from the three
 * static factories, each taking the name and data type from the parameter or pin.
 * GetUpdateAction<T> turns the target into a setter that evaluators call with sampled values,
 * together with a dispose action.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Runtime.Timeliner
{
    public class NodeProperty
    {
        private class TimelineDataSource<T> : IDataSource<T>
        {
            public T Value { get; set; }
            public string Name { get => ""; }
        }

        public readonly Type DataType;
        public readonly PropertyType Type;

        public readonly INode Node;

        public readonly INodeParameter Parameter;

        public readonly IDataSinkPinInstance Pin;
        public readonly string PropertyName;

        public enum PropertyType
        {
            Parameter, Pin, Unknown
        }

        NodeProperty(INode node, PropertyType type, string name, IDataSinkPinInstance pin, INodeParameter parameter, Type dataType)
        {
            DataType = dataType;
            Node = node;
            Type = type;
            PropertyName = name;
            Pin = pin;
            Parameter = parameter;
        }

        public static NodeProperty Unknown(Type dataType)
        {
            return new NodeProperty(null, PropertyType.Unknown, "", null, null, dataType);
        }

        public static NodeProperty AsParameter(INode node, INodeParameter parameter)
        {
            return new NodeProperty(node, PropertyType.Parameter, parameter.Name, null, parameter, parameter.ParameterType);
        }

        public static NodeProperty AsPin(INode node, IDataSinkPinInstance pin)
        {
            return new NodeProperty(node, PropertyType.Pin, pin.Name, pin, null, pin.DataType);
        }

        public Action<T> GetUpdateAction<T>(out Action disposeAction)
        {
            if (Type == PropertyType.Parameter)
            {
                // The cast throws InvalidCastException when T does not match the parameter's value
                // type.
                var parameter = (INodeParameter<T>)this.Parameter;
                // On every branch the dispose action is a no-op, so callers can invoke it without
                // checking the target kind.
                disposeAction = () => { };
                return v => parameter.Value = v;
            }
            else if (Type == PropertyType.Pin)
            {
                var pin = (IDataSink<T>)Pin;
                disposeAction = () => { };
                return pin.GetSinkDataPinUserSetter<T>();
            }

            // An unknown target yields a null setter; the evaluators' Update returns early on
            // null, so nothing is pushed.
            disposeAction = () => { };
            return null;
        }
    }
}
