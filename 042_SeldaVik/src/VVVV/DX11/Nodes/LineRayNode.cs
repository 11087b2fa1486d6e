/*
 * Geometry node that builds a two-point line from a ray parameter and a length. It rebuilds the
 * line only when either parameter changes or no geometry exists yet.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using SeldaVik.DX11.Interfaces;
using SharpDX;


namespace VVVV.DX11.Nodes
{
    [SceneGraphNode(Name = "Line", Category = "Geometry",SubCategory="Ray", SystemName = "flt.dx11.sg.stdgeom.rayline")]
    public class LineRayNode : SceneGraphGeometryNode
    {
        /// <summary>
        /// Starts true so that the first Update builds the line.
        /// </summary>
        private bool invalidate = true;

        private INodeParameter<Ray> ray;
        private INodeParameter<float> length;

        protected override void Initialized()
        {
            ray = Container.CreateParameter<Ray>("Ray", new Ray());
            ray.ValueChanged += ValueChanged;
            length = Container.CreateParameter<float>("Length", 1.0f);
            length.ValueChanged += ValueChanged; ;
        }

        void ValueChanged(object sender, EventArgs e)
        {
            this.invalidate = true;
        }

        protected override void Update()
        {
            IDxGeometry geom = this.Geometry;
            if (geom == null || invalidate)
            {
                if (geom != null)
                {
                    // The old geometry is disposed before its replacement is created.
                    geom.Dispose();
                }
                // The points are the ray origin and the origin plus direction times length;
                // position (0,0,0), direction (0,0,1) and length 2 give a line from (0,0,0) to
                // (0,0,2). The direction is not normalized here, so its magnitude also scales the
                // line.
                List<Vector3> points = new List<Vector3>();
                points.Add(ray.Value.Position);
                points.Add(ray.Value.Position + ray.Value.Direction * length.Value);

                this.Geometry = Container.RenderDevice.Primitives.LineStrip3d(points, false, false);
            }
            // Cleared after every Update, so the line is rebuilt again only after another
            // parameter change.
            this.invalidate = false;
        }
    }

}
