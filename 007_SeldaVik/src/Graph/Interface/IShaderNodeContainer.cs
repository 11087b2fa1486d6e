/*
 * Host view for shader nodes on top of the shader patch pin factory: the owning shader patch, its
 * graph, a CollectData flag, and creation of named typed sink pin inspectors.
 */
using EvveTo;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Patches;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph;
using System;

namespace SeldaVik.Graph.Interface
{
    public interface IShaderNodeContainer : INodeContainer<IShaderPatchPinFactory>
    {
        ShaderPatch ShaderPatch { get;}

        SeldaVik.Nodes.DX11.Shader.FlgGraph Graph { get; }
        
        Boolean CollectData { get; }

        ShaderPinInspectorController<T> CreateSink<T>(String name);
    }
}
