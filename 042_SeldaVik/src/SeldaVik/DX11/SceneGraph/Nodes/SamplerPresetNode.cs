/*
 * Supplies a sampler state, chosen through a node parameter, to consumers of ISamplerStateObject.
 * AssignContainer binds the interface and stores the delegate created for the parameter. The
 * SamplerState property invokes that delegate on every read, so it follows the current parameter
 * value; reading it before AssignContainer runs throws on the null delegate.
 */
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode( Name="Sampler", Category="States", SystemName="flt.dx11.scene.samplerstate")]
    public class SamplerPresetNode : ISceneGraphNodeInstance, ISamplerStateObject
    {
        Func<SamplerState> stateFunc;
        FeralTic.DX11.RenderDevice device;
        ISceneGraphNodeContainer Container;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            Container.BindInterface<ISamplerStateObject>(this);
            this.device = container.RenderDevice;
            stateFunc = Container.CreateSamplerParameter("Sampler", device);
            
        }

        public SamplerState SamplerState
        {
            get
            {
                return this.stateFunc();
            }
        }

        public void Dispose()
        {
           
        }
    }
}
