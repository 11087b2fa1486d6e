/*
 * Builds a camera from raw view and projection matrices typed as text, together with near and far
 * planes. Initialized creates four parameters whose change events all set a rebuild flag.
 * SetCamera parses the two strings into matrices only while that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.DX11.Rendering;
using SharpDX;
using SeldaVik.API;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "Camera", Category = "Raw", SubCategory = "Cameras",
                    SystemName = "flt.dx11.sg.rawcam")]
    public class CamRawNode : AbstractCameraNode
    {
        protected override void Initialized()
        {
            view = Container.CreateParameter<string>("View", "").SetStringType(Runtime.StringType.Multiline);
            proj = Container.CreateParameter<string>("Proj", "").SetStringType(Runtime.StringType.Multiline);
            view.ValueChanged += world_ValueChanged;
            proj.ValueChanged += world_ValueChanged;

            near = Container.CreateParameter("Near", 0.1f);
            far = Container.CreateParameter("Far", 100.0f);
            near.ValueChanged += world_ValueChanged;
            far.ValueChanged += world_ValueChanged;
        }

        /// <summary>
        /// Shared handler for all four parameters, so any edit triggers one reparse on the next
        /// SetCamera.
        /// </summary>
        void world_ValueChanged(object sender, EventArgs e)
        {
            rebuild = true;
        }

        /// <summary>
        /// Starts true so that the first SetCamera parses the initial parameter values.
        /// </summary>
        private bool rebuild = true;
        
        /// <summary>
        /// Parsing runs only after a parameter change, not every frame.
        /// </summary>
        protected override void SetCamera()
        {
            if (rebuild)
            {
                // Any parse or length error is swallowed. With the empty defaults, float.Parse of
                // the single empty piece throws, so nothing is assigned. Near and Far are set
                // before the matrices, so a bad matrix string can still leave new planes applied.
                try
                {

                    var pm = view.Value;
                    // Each string is split on | and each piece is parsed with the current culture.
                    // For example, 1|0|0|0|0|1|0|0|0|0|1|0|0|0|5|1 gives 16 values that fill M11
                    // through M44 row by row: an identity rotation with a Z translation of 5.
                    var ps = pm.Split("|".ToCharArray());
                    List<float> list = new List<float>();


                    for (int j = 0; j < ps.Length; j++)
                    {
                        float fxz3 = float.Parse(ps[j]);
                        list.Add(fxz3);
                    }

                    pm = proj.Value;
                    ps = pm.Split("|".ToCharArray());

                    List<float> listz = new List<float>();


                    for (int j = 0; j < ps.Length; j++)
                    {
                        float fxz3 = float.Parse(ps[j]);
                        listz.Add(fxz3);
                    }

                    camera.Near = near.Value;
                    camera.Far = far.Value;
                    // SharpDX's Matrix array constructor needs exactly 16 values and throws
                    // otherwise, which lands in the catch.
                    camera.View = new SharpDX.Matrix(list.ToArray());
                    camera.Projection = new SharpDX.Matrix(listz.ToArray());



                }
                catch
                {
                }

                // The flag is cleared even after a failure, so a bad string is not reparsed every
                // frame; only another parameter change retries it.
                rebuild = false;
            }
        }

        private INodeParameter<string> view;
        private INodeParameter<string> proj;

        private INodeParameter<float> near;
        private INodeParameter<float> far;



        
    }
}
