/*
 * Declares sub-shader scene graph nodes. Each one is an empty subclass of SubShaderObject that
 * fixes one sub-shader type and its property type, while its attribute supplies the name,
 * category, subcategory and system name. All behaviour comes from the generic base, which builds
 * the sub-shader, registers its properties and binds it, so a new node needs only another such
 * declaration.
 */
using EvveTo.Modules.SubShaders;
using SeldaVik.API.DX11;
using SeldaVik.Patches.DX11;

namespace SeldaVik.Nodes.DX11 {
    #region - Operators -
    /// <summary>
    /// Pairs the Operator sub-shader with its nested PropertyBag; the class body stays empty.
    /// </summary>
    [SceneGraphNode(Name = "Operator", Category = "SubShaders", SubCategory = "Operators", SystemName = "flt.dx11.sg.subshader.op")]
    public class OperatorSubNode : SubShaderObject<Operator, Operator.PropertyBag> {
    }
    /// <summary>
    /// The displayed name is WavOperator, while the system name ends in waveop.
    /// </summary>
    [SceneGraphNode(Name = "WavOperator", Category = "SubShaders", SubCategory = "Operators", SystemName = "flt.dx11.sg.subshader.waveop")]
    public class WaveOperatorSubNode : SubShaderObject<WaveOperator, WaveOperator.PropertyBag> {
    }
    #endregion

    #region - Displacers -
    [SceneGraphNode(Name = "AttractorNoise", Category = "SubShaders", SubCategory = "Displacers", SystemName = "flt.dx11.sg.subshader.attractornoise")]
    public class AttractorNoiseSubNode : SubShaderObject<attractorNoise, attractorNoise.PropertyBag> {
    }
    [SceneGraphNode(Name = "DisplaceAxis", Category = "SubShaders", SubCategory = "Displacers", SystemName = "flt.dx11.sg.subshader.daxis")]
    public class DisplacementAxisNode : SubShaderObject<DisplaceAxis, DisplaceAxis.PropertyBag> {
    }
    [SceneGraphNode(Name = "idMod", Category = "SubShaders", SubCategory = "Displacers", SystemName = "flt.dx11.sg.subshader.idMod")]
    public class idModNode : SubShaderObject<idMod, idMod.PropertyBag> {
    }
    [SceneGraphNode(Name = "iqNoise", Category = "SubShaders", SubCategory = "Displacers", SystemName = "flt.dx11.sg.subshader.iqNoise")]
    public class iqNoiseNode : SubShaderObject<iqNoise, iqNoise.PropertyBag> {
    }
    #endregion

    #region - Directions -
    /// <summary>
    /// The direction sub-shaders use their own nested property types rather than a PropertyBag; any
    /// type with a public parameterless constructor meets the base constraint.
    /// </summary>
    [SceneGraphNode(Name = "DirectionScale", Category = "SubShaders", SubCategory = "Directions", SystemName = "flt.dx11.sg.subshader.directionscale")]
    public class DirectionScaleSubNode : SubShaderObject<DirectionScale, DirectionScale.DirectionScaleProperties> {
    }
    [SceneGraphNode(Name = "Direction", Category = "SubShaders", SubCategory = "Directions", SystemName = "flt.dx11.sg.subshader.directions")]
    public class DirectionSubNode : SubShaderObject<Direction, Direction.DirectionProperties> {
    }
    [SceneGraphNode(Name = "Gravity", Category = "SubShaders", SubCategory = "Directions", SystemName = "flt.dx11.sg.subshader.gravity")]
    public class GravitySubNode : SubShaderObject<Gravity, Gravity.GravityProperties> {
    }
    /// <summary>
    /// Declared in this region, but its attribute places it under Displacers.
    /// </summary>
    [SceneGraphNode(Name = "Attractor", Category = "SubShaders", SubCategory = "Displacers", SystemName = "flt.dx11.sg.subshader.attractor")]
    public class AttractorSubNode : SubShaderObject<Attractor, Attractor.PropertyBag> {
    }
    [SceneGraphNode(Name = "DirectionNoise", Category = "SubShaders", SubCategory = "Displacers", SystemName = "flt.dx11.sg.subshader.directionnoise")]
    public class DirectionNoiseSubNode : SubShaderObject<DirectionNoise, DirectionNoise.PropertyBag> {
    }
    #endregion
}
