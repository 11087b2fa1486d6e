/*
 * Declares a compute modifier node listed as TetraUnfold whose two settings sit in a private Props
 * object that the container registers in Initialized. On each run, PrepareShader copies them into
 * the shader instance under the MAXHEIGHT and MAXROTATION semantics. After the modify pass, the
 * geometry's dispatchers are refreshed through the render context and then its index buffers are
 * swapped.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

using SeldaVik.Patches.DX11;




namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
   [SceneGraphNode(Name = "TetraUnfold", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.tetraunfold")]
    public class TetraUnfoldModifierNode : AbstractComputeLibraryModifierNode
    {
        /// <summary>
        /// Settings holder whose public properties the container registers and PrepareShader reads
        /// on every run.
        /// </summary>
        private class Props
        {
            /// <summary>
            /// MaxHeight starts at 0.2 and MaxRotation at 0.
            /// </summary>
            public Props()
            {
                MaxHeight = 0.2f;
                MaxRotation = 0f;
            }
            private float hei;
            private float rot;

            public float MaxHeight
            {
                get
                {
                    return this.hei;
                }
                set
                {
                    this.hei = value;
                }
            }

            public float MaxRotation
            {
                get
                {
                    return this.rot;
                }
                set
                {
                    this.rot = value;
                }
            }
        }

        /// <summary>
        /// The same instance is registered in Initialized and read in PrepareShader for the node's
        /// lifetime.
        /// </summary>
        private Props props = new Props();

        protected override void Initialized()
        {
            this.Container.RegisterProperties<Props>(props);
        }

        protected override string ShaderHostName
        {
            get { return "TetraUnfold"; }
        }

        protected override bool AllowDirection
        {
            get { return false; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }

        protected override bool AllowPredicate
        {
            get { return true; }
        }

        /// <summary>
        /// The values are read at call time, so the shader receives whatever Props holds when this
        /// runs.
        /// </summary>
        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            ShaderInstance.SetBySemantic("MAXHEIGHT", this.props.MaxHeight);
            ShaderInstance.SetBySemantic("MAXROTATION", this.props.MaxRotation);
        }

        protected override void OnAfterModify(IComputeGeometryObject parent)
        {
            parent.Geometry.UpdateDispatchers(RenderContext);
            parent.Geometry.SwapIndexBuffers();
        }

        protected override bool PerVertex
        {
            get { return false; }
        }
   }
}
