/*
 * Declares a compute modifier node listed as ShFieldRotate whose five settings sit in a private
 * Props object that the container registers in Initialized. PrepareShader copies them into the
 * shader instance by semantic on each run, and the base class runs the shader under the host name
 * FieldShrinkRotate. After the modify pass, the geometry's dispatchers are refreshed through the
 * render context and then its index buffers are swapped.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

using SeldaVik.Patches.DX11;




namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
   [SceneGraphNode(Name = "ShFieldRotate", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.shrinkfieldrotate")]
    public class ShrinkFieldRotateModifierNode : AbstractComputeLibraryModifierNode
    {
       /// <summary>
       /// Settings holder whose public properties the container registers and PrepareShader reads
       /// on every run.
       /// </summary>
       private class Props
        {
            /// <summary>
            /// Defaults are both weights at 1, MinDispAmount -500 and RotationAmount 0, with
            /// FixedRadius false as the bool default; there is no PreserveCenter setting in this
            /// variant.
            /// </summary>
            public Props()
            {
                ShrinkWeight = 1f;
                ExtrudeWeight = 1f;
                MinDispAmount = -500f;
                RotationAmount = 0f;
            }
            private float shr;
            private float exw;
            private bool fix;
            private float dsp;
            private float rot;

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
            
            public float RotationAmount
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
            // FieldShrinkRotate differs from the node's listed name ShFieldRotate, and this string
            // is what the base class receives.
            get { return "FieldShrinkRotate"; }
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
        /// ShrinkWeight is mapped to RADIUSWEIGHT, while the remaining four settings use semantics
        /// named after themselves. The values are read at call time, so the shader sees whatever
        /// Props holds when this runs.
        /// </summary>
        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            ShaderInstance.SetBySemantic("RADIUSWEIGHT", this.props.ShrinkWeight);
            ShaderInstance.SetBySemantic("EXTRUDEWEIGHT", this.props.ExtrudeWeight);
            ShaderInstance.SetBySemantic("FIXEDRADIUS", this.props.FixedRadius);
            
            ShaderInstance.SetBySemantic("MINDISPAMOUNT", this.props.MinDispAmount);
            ShaderInstance.SetBySemantic("ROTATIONAMOUNT", this.props.RotationAmount);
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
