/*
 * Declares a FogNoise post-processing scene graph node entirely through the generic
 * PostProcessorNode base, with FogNoiseProperties as its settings type.
 */
#region using

using System.ComponentModel;

using SeldaVik.DX11.Interfaces;
using FeralTic.DX11;

using EvveTo.PostProcessing;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
#endregion

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "FogNoise", Category = "Post", SubCategory = "Standard", SystemName = "flt.dx11.sg.post.fognoise")]
    public class FogNoiseNode :  PostProcessorNode<FogNoise, FogNoiseProperties>
    {
    }
}
