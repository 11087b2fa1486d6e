/*
 * Defines data pins that report their value type and connect to or disconnect from other data
 * pins. Sink pins expose a raw value and accept a user value. Source pins let their raw value be
 * both read and written.
 */
using SeldaVik.Core;
using System;

namespace SeldaVik.Runtime.Graph
{
    public interface IDataPinInstance : IPinInstance
    {
        Type DataType { get; }

        bool CanConnect(IDataPinInstance otherpin, bool replace);


        void Connect(IDataPinInstance otherpin);

        void Disconnect(IDataPinInstance otherpin);
    }

    public interface IDataSinkPinInstance : IDataPinInstance, IPinInstance
    {
        object RawValue { get; }

        void SetUserValue(object rawValue);
    }

    public interface IDataSourcePinInstance : IDataPinInstance, IPinInstance
    {
        /// <summary>
        /// Updates the buffer of the datasource
        /// </summary>
        object RawValue { get; set; }
    }
}
