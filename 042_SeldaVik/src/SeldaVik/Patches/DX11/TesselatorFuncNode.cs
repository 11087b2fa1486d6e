/*
 * Hybrid modifier that runs the shader at "modifiers.hybrid.ComputeTesselator" with edge and
 * inside factors read from a property object registered on the container. After the draw it
 * updates the geometry's dispatchers and swaps its index buffers.
 */
using SeldaVik.API.DX11;
using SharpDX;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "Tesselator", Category = "Modifiers", SubCategory = "Hybrid", SystemName = "flt.dx11.sg.hmod.tess")]
    public class TesselatorFuncNode:AbstractHybridModifierNode
    {
        public class Prop
        {
            /// <summary>
            /// By default all three edge factors and the inside factor are 1.
            /// </summary>
            public Prop()
            {
                this.Edges = Vector3.One;
                this.Inside = 1.0f;
            }
            public Vector3 Edges { get; set; }
            public float Inside { get; set; }


        }

        public Prop Properties = new Prop();

        protected override void Initialized()
        {
            // Hands the Properties object to the container. PrepareShader reads its current values
            // on every enabled Modify.
            this.Container.RegisterProperties<Prop>(this.Properties);
        }

        protected override string ShaderName
        {
            get { return "ComputeTesselator"; }
        }

        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            this.ShaderInstance.SetByName("EdgeFactor", this.Properties.Edges);
            this.ShaderInstance.SetByName("InsideFactor", this.Properties.Inside);
        }

        protected override void EndShader(IComputeGeometryObject geometry)
        {
            // Runs after the draw that wrote through the index-write UAV. The dispatchers are
            // updated first, and then the index buffers are swapped.
            geometry.Geometry.UpdateDispatchers(this.RenderContext);
            geometry.Geometry.SwapIndexBuffers();
        }
    }
}
