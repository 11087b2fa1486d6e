/*
 * Builds a camera from matching world-space and screen-space point lists entered as text, and
 * hands them to a calibration routine that produces view and projection matrices. Both text
 * parameters share one change handler that only sets a rebuild flag. Parsing and calibration
 * therefore run lazily on the next SetCamera call. Near and far come straight from parameters,
 * while view and projection come from the calibrator's latest result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;
using SharpDX;
using SeldaVik.Common.Maths;
using SeldaVik.Core.Maths;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "Camera", Category="Calbrate", SubCategory="Cameras", SystemName="flt.dx11.sg.calibratecamera")]
    public class CameraCalibrateNode : AbstractCameraNode
    {
        private INodeParameter<string> world;
        private INodeParameter<string> screen;
        private INodeParameter<int> sizex;
        private INodeParameter<int> sizey;
        private INodeParameter<float> near;
        private INodeParameter<float> far;

        CameraCalibration calibrator;

        protected override void Initialized()
        {
            calibrator = new CameraCalibration();
            world = Container.CreateParameter<string>("World", "").SetStringType(StringType.Multiline);
            screen = Container.CreateParameter<string>("Screen", "").SetStringType(StringType.Multiline);
            world.ValueChanged += world_ValueChanged;
            screen.ValueChanged += world_ValueChanged;
            near = Container.CreateParameter<float>("Near", 0.1f);
            far = Container.CreateParameter<float>("Far", 100.0f);
            sizex = Container.CreateParameter<int>("Size X", 1024);
            sizey = Container.CreateParameter<int>("Size Y", 768);
        }

        /// <summary>
        /// Starts true so the first SetCamera call calibrates even if neither text parameter has
        /// changed yet.
        /// </summary>
        private bool rebuild = true;

        void world_ValueChanged(object sender, EventArgs e)
        {
            rebuild = true;
        }

        protected override void SetCamera()
        {
            if (rebuild)
            {
                try
                {
                    string wd = this.world.Value;
                    // World text is a flat |-separated list read three values at a time, and
                    // leftovers after the last full triple are ignored; seven values give two
                    // points.
                    string[] wda = wd.Split("|".ToCharArray());

                    List<Vector3> world = new List<Vector3>();
                    List<Vector2> screen = new List<Vector2>();

                    for (int i = 0; i < wda.Length / 3; i++)
                    {
                        float x = float.Parse(wda[i * 3]);
                        float y = float.Parse(wda[i * 3 + 1]);
                        float z = float.Parse(wda[i * 3 + 2]);
                        world.Add(new Vector3(x, y, z));
                    }

                    string sc = this.screen.Value;
                    // Screen values are read in pairs, so "1|2|3|4|5" yields two points and drops
                    // the 5.
                    string[] sca = sc.Split("|".ToCharArray());

                    for (int i = 0; i < sca.Length / 2; i++)
                    {
                        float x = float.Parse(sca[i * 2]);
                        float y = float.Parse(sca[i * 2 + 1]);
                        screen.Add(new Vector2(x, y));
                    }

                    // Only as many correspondences as the shorter list holds are passed, so
                    // unequal counts are trimmed rather than rejected.
                    calibrator.Calibrate(world.ToArray(), screen.ToArray(), System.Math.Min(world.Count, screen.Count));
                }
                catch
                {
                }
                
                // The flag is cleared even when parsing or calibration throws, so bad input is not
                // retried until one of the texts changes again.
                rebuild = false;            
            }

            camera.Near = near.Value;
            camera.Far = far.Value;
            camera.View = calibrator.View;
            camera.Projection = calibrator.Projection;
        }
    }
}
