/*
 * Cell displacer that uses the DisplaceVertex shader host, with direction and operator options
 * allowed. Because DefaultDisplace is false, no shader is compiled at assignment. A shader appears
 * only when the library handler requests a rebuild while a displacer is present, and until then
 * Displace returns false.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11.SceneGraph.CellGeometry;
using SharpDX;
namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "DisplaceCell", Category = "Modifiers", SubCategory = "Cells", SystemName = "flt.dx11.sg.csmod.displacelibcells")]
    public class DisplaceVertexCellNode : CellLibraryDisplacerNode
    {
        
        protected override string ShaderHostName
        {
            get
            {
                // Resolves to the host path modifiers.cells.DisplaceVertex.
                return "DisplaceVertex";
            }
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
            get
            {
                return false;
            }
        }

        protected override void PrepareShader()
        {
           
        }

    }
}
