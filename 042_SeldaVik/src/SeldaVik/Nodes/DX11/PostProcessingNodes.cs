/*
 * Registers a set of ready-made post effects as scene-graph nodes. Each class is empty and only
 * closes the generic PostProcessorNode over an effect type and its properties type, so all
 * behaviour comes from that base class and the effect. The attribute supplies the display name,
 * the Post/Standard category and a SystemName under the shared flt.dx11.sg.post prefix.
 */
using EvveTo.PostProcessing;
using EvveTo;
using SeldaVik.API.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11
{
    /// <summary>
    /// Every node here uses the same attribute shape; adding an effect needs only another attribute
    /// and a one-line class naming its effect and properties pair.
    /// </summary>
    [SceneGraphNode(Name = "Edge",
        Category = "Post",
        SubCategory = "Standard",
        SystemName = "flt.dx11.sg.post.edge"
    )]
    public class EdgeNode : PostProcessorNode<Edge, EdgeProperties> { }

    [SceneGraphNode(Name = "Invert",
        Category = "Post",
        SubCategory = "Standard",
        SystemName = "flt.dx11.sg.post.invert"
    )]
    public class InvertNode : PostProcessorNode<Invert, InvertProperties> { }

    [SceneGraphNode(Name = "HSCB",
        Category = "Post",
        SubCategory = "Standard",
        SystemName = "flt.dx11.sg.post.hscb"
    )]
    public class HSCBNode : PostProcessorNode<HSCB, HSCBProperties> { }

    /// <summary>
    /// The display name Fog maps to the SimpleFog effect class, so the node name, effect type and
    /// SystemName need not match.
    /// </summary>
    [SceneGraphNode(Name = "Fog",
        Category = "Post",
        SubCategory = "Standard",
        SystemName = "flt.dx11.sg.post.fog"
    )]
    public class FogNode : PostProcessorNode<SimpleFog, FogProperties> { }

    /// <summary>
    /// Shown as LightScatter but registered under a SystemName ending in scatter and backed by the
    /// Scatter effect.
    /// </summary>
    [SceneGraphNode(Name = "LightScatter",
        Category = "Post",
        SubCategory = "Standard",
        SystemName = "flt.dx11.sg.post.scatter"
    )]
    public class ScatterNode : PostProcessorNode<Scatter, ScatterProperties> { }

    [SceneGraphNode(Name = "HBAO",
        Category = "Post",
        SubCategory = "Standard",
        SystemName = "flt.dx11.sg.post.hbao"
    )]
    public class HBAONode : PostProcessorNode<Hbao, HbaoProperties> { }

    /// <summary>
    /// Users see ToneMapSimple, while the class is ToneMapNode and the SystemName ends in tonemap.
    /// </summary>
    [SceneGraphNode(Name = "ToneMapSimple",
        Category = "Post",
        SubCategory = "Standard",
        SystemName = "flt.dx11.sg.post.tonemap"
    )]
    public class ToneMapNode : PostProcessorNode<ToneMapSimple, ToneMapSimpleProperties> { }

    [SceneGraphNode(Name = "UnsharpMask",
       Category = "Post",
       SubCategory = "Standard",
       SystemName = "flt.dx11.sg.post.unsharpmask"
   )]
    public class UnsharpMaskNode : PostProcessorNode<UnsharpMask, UnsharpMaskProperties> { }


    [SceneGraphNode(Name = "Bloom",
      Category = "Post",
      SubCategory = "Standard",
      SystemName = "flt.dx11.sg.post.bloom"
  )]
    public class BloomNode : PostProcessorNode<Bloom, BloomProperties> { }

    [SceneGraphNode(Name = "FXAA",
     Category = "Post",
     SubCategory = "Standard",
     SystemName = "flt.dx11.sg.post.fxaa"
 )]
    public class FXAANode : PostProcessorNode<Fxaa, FxaaProperties> { }
 

    /// <summary>
    /// ResetAlpha follows the same pattern, with no parameters or overrides of its own.
    /// </summary>
    [SceneGraphNode(Name = "ResetAlpha",
    Category = "Post",
    SubCategory = "Standard",
    SystemName = "flt.dx11.sg.post.resetalpha"
)]
    public class ResetAlphaNode : PostProcessorNode<ResetAlpha, ResetAlphaProperties> { }

    /// <summary>
    /// GaussianBlurNode pairs the GaussianBlur effect with GaussianBlurProperties and adds nothing
    /// else.
    /// </summary>
    [SceneGraphNode(Name = "GaussianBlur",
  Category = "Post",
  SubCategory = "Standard",
  SystemName = "flt.dx11.sg.post.gaussianblur"
)]
    public class GaussianBlurNode : PostProcessorNode<GaussianBlur, GaussianBlurProperties> { }

}
