/*
 * Draws a wireframe from one of two sources, and a connected compute geometry takes priority over
 * ordinary geometry. The compute path uses a separate "forward.WireBuffer" instance, binds the
 * compute geometry as a point list, issues its generated draw call and then draws once with the
 * identity world. The geometry path uses the "forward.Wire" instance with a cached input layout,
 * and it either draws once or hands the node to each connected controller. The edge length range
 * and the color are sent to whichever instance is active. DrawGeometry always uses the
 * geometry-path instance and the settings stored by the latest OnRender.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct2D1;

using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Patches.DX11.Rendering;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
  [SceneGraphNode(Name = "Wire",Category="Materials",SubCategory="Forward",SystemName="flt.dx11.sg.fmat.wire")]
  public class WireDrawerNode : 
  SceneGraphRenderObjectNode, IRenderableObject
  {
    IGeometryObject geometry;
    IComputeGeometryObject compute;
    /// <summary>
    /// Tracks the connected controllers; only the geometry path consults it, and the compute path
    /// never calls them.
    /// </summary>
    MultipleGenericHandler<IRenderableControllerObject> controllerHandler;
    RenderSemanticCache cache = new RenderSemanticCache();

    EffectInstance instance;
    /// <summary>
    /// Used only when a compute geometry is connected; it reads positions from POSITIONBUFFER and
    /// needs no input layout.
    /// </summary>
    EffectInstance bufferInstance;
    InputLayout layout;

    IEnumParameter tech;
    INodeParameter<float> minedge;
    INodeParameter<float> maxedge;
    INodeParameter<Color4> color;

    SceneGraphSettings settings;

    public IDxGeometry CurrentGeometry { get; set; }

    protected override void Initialized()
    {
      controllerHandler = new MultipleGenericHandler<IRenderableControllerObject>(this.Container);
      this.Container.AddHandler<IGeometryObject>(false);
      this.Container.AddHandler<IComputeGeometryObject>(false);
      this.Container.Sink.SubObjectConnected +=new SubObjectConnectionDelegate(Sink_SubObjectConnected);
      this.Container.Sink.SubObjectDisconnected +=new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

      DX11Effect effect = ShaderManager.Instance.GetShader("forward.Wire");
      cache.Initialize(effect);
      instance = new EffectInstance(this.RenderContext.Device,effect);

      bufferInstance = ShaderManager.Instance.GetShaderInstance(this.RenderDevice, "forward.WireBuffer");
      
      // The enum is filled from the techniques of the forward.Wire instance, but its value also
      // selects the buffer instance's technique, so both effects need matching technique entries.
      tech = this.Container.CreateEnumParameter("Technique");
      ShaderTechniqueEnum ntech = new ShaderTechniqueEnum();
      ntech.Initialize(instance);
      tech.SetEnum(ntech);
      minedge = this.Container.CreateParameter<float>("Min Edge", 0.0f);
      maxedge = this.Container.CreateParameter<float>("Max Edge", 1.0f);
      color = this.Container.CreateParameter<Color4>("Color", SharpDX.Color.White);
    }

    void Sink_SubObjectConnected(object instance)
    {
      if (instance is IGeometryObject) 
      {
        geometry = (IGeometryObject)instance;
        // The layout was validated against the old geometry's vertex format, so it is dropped and
        // rebuilt on the next geometry-path render.
        if (layout != null) { layout.Dispose(); layout = null; }
      }
      if (instance is IComputeGeometryObject)
      {
        compute = (IComputeGeometryObject)instance;
      }
    }

    void Sink_SubObjectDisconnected(object instance)
    {
      if (instance is IGeometryObject) 
      {
        geometry = null;
        if (layout != null) { layout.Dispose(); layout = null; }
      }
      if (instance is IComputeGeometryObject)
      {
        compute = null;
      }
    }

    protected override void OnAfterRender(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
    {

    }

    protected override void OnRender(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
    {
      this.settings = settings;

      // The compute source wins whenever it is connected, even if ordinary geometry is also
      // attached.
      if (compute != null)
      {
        this.RenderContext.ClearShaderStages();
        
        this.bufferInstance.SelectTechnique(this.tech.Value);

        this.bufferInstance.SetBySemantic("MINEDGELENGTH", this.minedge.Value);
        this.bufferInstance.SetBySemantic("MAXEDGELENGTH", this.maxedge.Value);
        this.bufferInstance.SetBySemantic("POSITIONBUFFER", this.compute.Geometry.Vertices.PositionBuffer.ShaderView);
        
        this.bufferInstance.SetBySemantic("COLOR",this.color.Value);

        settings.SetGlobalSemantics(this.bufferInstance, cache);

        // The compute geometry is bound as a point list and asked to generate its draw call before
        // the pass is applied and the draw is made.
        this.compute.Geometry.Bind(this.RenderContext, SharpDX.Direct3D.PrimitiveTopology.PointList);
        this.compute.Geometry.GenerateDrawCall(this.RenderContext, 1);

        // The compute path always draws with the identity world matrix, and the value is written
        // into the shared settings so the cache can apply it.
        this.settings.World = SharpDX.Matrix.Identity;
        cache.ApplyWorld(this.bufferInstance, this.settings);

        this.bufferInstance.ApplyPass(this.RenderContext, 0);
        this.compute.Geometry.Draw(this.RenderContext);
      }
      else
      {
        // Without compute input, both the geometry object and its data are required; otherwise
        // nothing is drawn.
        if (geometry == null) return;
        if (geometry.Geometry == null) return;

        this.RenderContext.ClearShaderStages();

        this.instance.SelectTechnique(this.tech.Value);

        // Only geometry connect and disconnect clear the layout here, so a later technique change
        // reuses the layout validated against the earlier pass 0 signature.
        if (layout == null)
        {
          geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref this.layout);
        }
        geometry.Geometry.Bind(this.RenderContext, layout);

        this.instance.SetBySemantic("MINEDGELENGTH", this.minedge.Value);
        this.instance.SetBySemantic("MAXEDGELENGTH", this.maxedge.Value);
        this.instance.SetBySemantic("COLOR", this.color.Value);
        settings.SetGlobalSemantics(this.instance, cache);

        // Each controller receives this node and the settings; with no controllers, one draw is
        // made with the identity world.
        if (controllerHandler.ChildCount>0)
        {
          controllerHandler.ForEach((renderable) => renderable.Render(this, settings));
        }
        else
        {
          DrawGeometry(SharpDX.Matrix.Identity);
        }
      }
    }

    protected override void OnUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
    {
      // Only the ordinary geometry is updated; the compute source gets no update call from this
      // node.
      if (geometry != null)
      {
        geometry.Update(this, settings);
      }
    }

    protected override bool AllowControllers
    {
      get { return false; }
    }


    #region IRenderableObject Members


    /// <summary>
    /// Applies the world through the cache, then pass 0, then draws the ordinary geometry. It
    /// relies on the geometry path of OnRender having bound the geometry and set the instance
    /// values first.
    /// </summary>
    public void DrawGeometry(Matrix world)
    {
      this.settings.World = world;
      this.cache.ApplyWorld(this.instance,this.settings);
      this.instance.ApplyPass(this.RenderContext, 0);
      this.geometry.Geometry.Draw(this.RenderContext);
    }

    public EffectInstance ShaderInstance
    {
      get { return this.instance; }
    }

    public bool HasBoundingBox
    {
      get 
      {
        if (this.geometry == null) return false;
        if (this.geometry.Geometry == null) return false;
        return this.geometry.Geometry.HasBoundingBox; 
      }
    }

    /// <summary>
    /// Reads through the geometry without checks, so it needs a connected geometry; HasBoundingBox
    /// reports whether that holds.
    /// </summary>
    public SharpDX.BoundingBox BoundingBox
    {
      get { return this.geometry.Geometry.BoundingBox; }
    }

    #endregion
  }
}
