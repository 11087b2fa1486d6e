/*
 * Handler keyed by an interface type that updates and connects or disconnects untyped instances.
 */
using System;

namespace SeldaVik.Core.DX11
{
    public interface ISimpleHandler
    {
        Type InterfaceType { get; }

        void Update();

        void Connect(object instance);

        void Disconnect(object instance);
    }
}
