/*
 * Builds a Bezier patch mesh with a 3 by 3 control grid from nine Vector2 control parameters and
 * two resolution parameters, each defaulting to 16. Any parameter change sets the invalidate flag.
 * Update then copies the current values into the shared Bezier2d instance and queues a load task.
 * That task creates the geometry on the device and stores it as both the current and the initial
 * geometry.
 */
using System;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using DataChannels = SeldaVik.Common.DataChannels;
using SeldaVik.API;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.API.DX11;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.API.Graph;

namespace VVVV.DX11.Nodes
{
  [SceneGraphNode(Name = "Bezier3x3", Category = "Geometry", SubCategory = "Standard", SystemName = "flt.dx11.sg.stdgeom.bezierpatch")]
  public class BezierPatchNode : SceneGraphGeometryNode
  {
    INodeParameter<int> resx, resy;
    INodeParameter<SharpDX.Vector2>[] ctrlpoints = new INodeParameter<Vector2>[9];
    bool invalidate = true;
    Bezier2d bezier = new Bezier2d();

    protected override void Initialized()
    {
      this.resx = Container.CreateParameter<int>("Res X", 16);
      this.resx.ValueChanged += ValueChanged;
      this.resy = Container.CreateParameter<int>("Res Y", 16);
      this.resy.ValueChanged += ValueChanged;
      for (int i = 0; i < 9; i++)
      {
        this.ctrlpoints[i] = Container.CreateParameter<Vector2>("Ctrl " + i, Vector2.Zero);
        this.ctrlpoints[i].ValueChanged += ValueChanged;
      }
      // There are nine slots, one for each control parameter; they are refilled from the
      // parameters on every rebuild.
      this.bezier.ControlPoints = new Vector2[9];
    }

    private void ValueChanged(object sender, EventArgs e)
    {
      this.invalidate = true;
    }


    protected override void Update()
    {
      IDxGeometry geom;
      geom = Geometry;
      // A missing geometry also triggers a build, so the node rebuilds whenever no geometry is
      // set, even if no parameter changed.
      if (geom == null || invalidate)
      {
        if (geom != null) geom.Dispose();
        this.bezier.ControlResolutionX = 3;
        this.bezier.ControlResolutionY = 3;
        bezier.ResolutionX = this.resx.Value;
        bezier.ResolutionY = this.resy.Value;

        for (int i = 0; i < 9; i++)
        {
          bezier.ControlPoints[i] = ctrlpoints[i].Value;
        }


        resourceloader.AddLoadTask((device) => this.SetGeometry(device));
      }

      // Cleared after queuing, so several parameter changes before this Update give one load task.
      invalidate = false;
    }

    void SetGeometry(RenderDevice device)
    {
      Geometry = bezier.GetGeometry(device);
      InitialGeometry = Geometry;
    }
  }
}
