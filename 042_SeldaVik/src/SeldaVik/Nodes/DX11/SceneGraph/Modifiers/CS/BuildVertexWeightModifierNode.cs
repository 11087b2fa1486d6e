/*
 * Sets up a compute modifier node, listed as VertexWeight, by overriding settings of
 * AbstractComputeLibraryModifierNode. It names the shader host ComputeVertexWeight, allows the
 * direction and operator options, turns default displacement off and marks the work as per-vertex.
 * Before each run, PrepareShader binds the geometry's vertex count buffer for reading and its
 * position and normals buffers as unordered views, so the shader can rewrite both in place.
 */
using System.ComponentModel;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;
using FeralTic.DX11;

using SeldaVik.Patches.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "VertexWeight", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.vweightlib")]
    public class BuildVertexWeightModifierNode : AbstractComputeLibraryModifierNode
    {
        #region Overrides

        /// <summary>
        /// Nothing to set up here, because this node adds no parameters of its own.
        /// </summary>
        protected override void Initialized()
        {
        }

        protected override string ShaderHostName
        {
            get { return "ComputeVertexWeight"; }
        }

        protected override bool AllowDirection
        {
            get { return true; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }

        protected override bool DefaultDisplace
        {
            get { return false; }
        }

        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            ShaderInstance.SetBySemantic("VERTEXCOUNTERBUFFER", geometry.Geometry.Vertices.VertexCountBuffer.ShaderView);
            ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", geometry.Geometry.Vertices.PositionBuffer.UnorderedView);
            ShaderInstance.SetBySemantic("RWNORMALSBUFFER", geometry.Geometry.Vertices.NormalsBuffer.UnorderedView);
        }

        protected override bool PerVertex
        {
            get { return true; }
        }

        #endregion
    }
}
