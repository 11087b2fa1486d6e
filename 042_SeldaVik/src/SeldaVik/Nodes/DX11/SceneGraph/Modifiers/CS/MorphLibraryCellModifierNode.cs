/*
 * Cell displacer that uses the MorphVertex shader host and adds a Morph Target vector parameter.
 * Initialized creates that parameter during the base AssignContainer, before any compile takes
 * place. On each Displace, PrepareModify sets the target by the MORPHTARGET semantic, ahead of the
 * base parameters. With DefaultDisplace false, compilation waits for a rebuild request from the
 * library handler while a displacer is present.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11.SceneGraph.CellGeometry;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name="MorphCell",Category="Modifiers",SubCategory="Compute", SystemName="flt.dx11.sg.csmod.morphtargecelllibrary")]
    public class MorphLibraryCellModifierNode : CellLibraryDisplacerNode
    {
        private INodeParameter<Vector3> morphtarget;

        protected override void Initialized()
        {
            // Defaults to the zero vector.
            this.morphtarget = this.Container.CreateParameter<Vector3>("Morph Target", Vector3.Zero);
        }

        protected override string ShaderHostName
        {
            get { return "MorphVertex"; }
        }

        protected override bool AllowDirection
        {
            get { return true; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }

        protected override Boolean DefaultDisplace
        {
            get
            {
                return false;
            }
        }

        protected override void PrepareModify(RenderContext context, DX11StructuredBuffer initial, DX11StructuredBuffer writeBuffer)
        {
            // ShaderInstance is non-null here, because Displace returns before calling this hook
            // when no shader exists.
            this.ShaderInstance.SetBySemantic("MORPHTARGET", this.morphtarget.Value);
        }

        protected override void PrepareShader()
        {
        }
    }
}
