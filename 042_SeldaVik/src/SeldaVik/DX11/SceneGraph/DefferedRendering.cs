/*
 * Two scene-graph post-processing nodes, StencilColorMod and StencilColor, each pass integer node
 * parameters to a settings object they own and let that object run the pass. Initialized creates
 * the parameters, so it has to run before Apply. Each Apply copies the current parameter values
 * into the settings, sets Enabled to true and returns the render target that the settings produce.
 */
using EvveTo.Deffered;
using EvveTo.PostProcessing;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.Common;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11;
using SharpDX;
using SharpDX.DXGI;
using System;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.SceneGraph
{
    [SceneGraphNode(Name = "StencilColorMod",
     Category = "Post",
     SubCategory = "Standard",
     SystemName = "flt.dx11.sg.post.stcm"
 )]
    public class StencilColorModNode : SceneGraphPostProcessorNode
    {
        /// <summary>
        /// One settings instance lasts as long as the node and is overwritten on every Apply
        /// instead of being rebuilt.
        /// </summary>
        StencilColorModSettings df = new StencilColorModSettings();
        public StencilColorModNode()
       {
      
       }

        INodeParameter<int> index;
        INodeParameter<int> shift;
        INodeParameter<int> modvalue;
        protected override void Initialized()
        {
            index = Container.CreateParameter<int>("Index", 0);
            shift = Container.CreateParameter<int>("Shift", 0);
            // Mod Value starts at 1, while Index and Shift start at 0.
            modvalue = Container.CreateParameter<int>("Mod Value", 1);
        }



        public override FeralTic.DX11.Resources.DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            df.Enabled = true;
            df.Index = index.Value;
            df.Shift = shift.Value;
            df.Mod = modvalue.Value;

            return df.Apply(settings);
        }

    }

    [SceneGraphNode(Name = "StencilColor",
     Category = "Post",
     SubCategory = "Standard",
     SystemName = "flt.dx11.sg.post.stc"
 )]
    public class StencilColorNode : SceneGraphPostProcessorNode
    {
        StencilColorSettings df = new StencilColorSettings();
        public StencilColorNode()
       {
      
       }

        INodeParameter<int> index;
        INodeParameter<int> shift;
       
        protected override void Initialized()
        {
            index = Container.CreateParameter<int>("Index", 0);
            shift = Container.CreateParameter<int>("Shift", 0);
            
        }

        public override FeralTic.DX11.Resources.DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            // Follows the same flow as StencilColorModNode.Apply, minus the Mod value, which
            // StencilColorSettings is not given here.
            df.Enabled = true;
            df.Index = index.Value;
            df.Shift = shift.Value;
      

            return df.Apply(settings);
        }

    }
}
