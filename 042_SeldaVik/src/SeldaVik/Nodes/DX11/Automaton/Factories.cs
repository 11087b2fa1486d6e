/*
 * Publishes the DXGI factory and adapter that belong to the render device as two library
 * operators. Both methods cast the injected RenderDevice to DxDevice and return one of its
 * properties, so they throw InvalidCastException for any other device type.
 */
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.API;
using FeralTic.DX11;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using FeralTic.DX11.Resources;
namespace SeldaVik.Nodes.DX11.Automaton
{
    [ServiceImporter]
    public class Factories
    {

        private readonly RenderDevice renderDevice;
        public Factories(RenderDevice renderDevice)
        {
            this.renderDevice = renderDevice;
        }

        [Metadata("flt.library.dxgi.factory", "Factory", "DXGI", Author = "daldetro", Help = "")]
        [Operator(false)]
        public  Factory Factory()
        {
            return ((DxDevice)renderDevice).Factory;
        }

        [Metadata("flt.library.dxgi.deviceAdapter", "DeviceAdapter", "DXGI", Author = "daldetro", Help = "")]
        [Operator(false)]
        public  Adapter Adapter()
        {
            return ((DxDevice)renderDevice).Adapter;
        }

    }
}
