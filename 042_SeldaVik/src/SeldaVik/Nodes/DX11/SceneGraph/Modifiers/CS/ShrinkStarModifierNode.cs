/*
 * Declares a compute modifier node listed as ShrinkStar whose five settings live in a private
 * Props object that the container registers in Initialized. On each run, PrepareShader copies them
 * into the shader instance by semantic. After the modify pass, the geometry's dispatchers are
 * refreshed through the render context and then its index buffers are swapped.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

using SeldaVik.Patches.DX11;




namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
   [SceneGraphNode(Name = "ShrinkStar", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.shrinkstar")]
    public class ShrinkStarModifierNode : AbstractComputeLibraryModifierNode
    {
        /// <summary>
        /// Settings holder whose public properties the container registers and PrepareShader reads
        /// on every run.
        /// </summary>
        private class Props
        {
            /// <summary>
            /// Defaults are both weights at 1 and MinDispAmount -500, with FixedRadius and
            /// PreserveCenter false as bool defaults.
            /// </summary>
            public Props()
            {
                ShrinkWeight = 1f;
                ExtrudeWeight = 1f;
                MinDispAmount = -500f;
            }
            private float shr;
            private float exw;
            private float dsp;
            private bool fix;
            private bool prs;

            public float ShrinkWeight
            {
                get
                {
                    return this.shr;
                }
                set
                {
                    this.shr = value;
                }
            }

            public float ExtrudeWeight
            {
                get
                {
                    return this.exw;
                }
                set
                {
                    this.exw = value;
                }
            }
            public float MinDispAmount
            {
                get
                {
                    return this.dsp;
                }
                set
                {
                    this.dsp = value;
                }
            }

            public bool FixedRadius
            {
                get
                {
                    return this.fix;
                }
                set
                {
                    this.fix = value;
                }
            }
            
            public bool PreserveCenter
            {
                get
                {
                    return this.prs;
                }
                set
                {
                    this.prs = value;
                }
            }
        }

        /// <summary>
        /// The same instance is registered in Initialized and read in PrepareShader.
        /// </summary>
        private Props props = new Props();

        protected override void Initialized()
        {
            this.Container.RegisterProperties<Props>(props);
        }

        protected override string ShaderHostName
        {
            get { return "ShrinkStar"; }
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
        /// ShrinkWeight is sent as RADIUSWEIGHT, while the other four settings go out under
        /// semantics matching their names. The values are read at call time, so edits to Props show
        /// up on the next run.
        /// </summary>
        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            ShaderInstance.SetBySemantic("RADIUSWEIGHT", this.props.ShrinkWeight);
            ShaderInstance.SetBySemantic("EXTRUDEWEIGHT", this.props.ExtrudeWeight);
            ShaderInstance.SetBySemantic("PRESERVECENTER", this.props.PreserveCenter);
            ShaderInstance.SetBySemantic("FIXEDRADIUS", this.props.FixedRadius);
            ShaderInstance.SetBySemantic("MINDISPAMOUNT", this.props.MinDispAmount);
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
