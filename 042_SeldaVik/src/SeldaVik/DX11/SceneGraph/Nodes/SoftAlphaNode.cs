/*
 * Draws connected geometry as an overlay with the "deffered.overlay.SoftAlphaObject" effect,
 * passing a color, two depth falloff values and the scene's read-only depth texture. Pin events
 * keep the geometry, resource and controller references current, and they drop the cached input
 * layout whenever the vertex source changes. OnRender picks a technique based on whether a
 * resource is connected, rebuilds the layout if it is missing, and sets every parameter. It then
 * draws once or hands the node to each controller. DrawGeometry reads the settings stored by the
 * latest OnRender, so it only works after that call.
 */
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct2D1;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.SceneGraph.Nodes;
using SeldaVik.Core.DX11.Resources;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
  [SceneGraphNode(Name = "SoftAlpha", Category = "Materials", SubCategory = "Overlays",SystemName="flt.dx11.sg.omat.softalpha")]
  public class SoftAlphaNode : SceneGraphRenderObjectNode, IRenderableObject
  {
    IGeometryObject geometry;
    IResourceObject resource;
    List<IRenderableControllerObject> controllers = new List<IRenderableControllerObject>();
    /// <summary>
    /// Initialized from the same effect as the instance; it fills global semantics once per render
    /// and writes the world matrix on every draw.
    /// </summary>
    RenderSemanticCache cache = new RenderSemanticCache();

    EffectInstance instance;
    InputLayout layout;

    INodeParameter<Color4> camb;
    INodeParameter<float> falloff;
    INodeParameter<float> fallpower;

    SceneGraphSettings settings;

    EffectShaderResourceVariable vartexture;
    /// <summary>
    /// Name of the technique currently selected on the instance, so that SelectTechnique and a
    /// layout rebuild only happen when the choice changes; it starts as "Render" to match the
    /// selection made in Initialized.
    /// </summary>
    string oldtechnique;

    public IDxGeometry CurrentGeometry { get; set; }

    protected override void Initialized()
    {
      this.Container.AddHandler<IGeometryObject>(false);
      this.Container.AddHandler<IRenderableControllerObject>(true);
      this.Container.AddHandler<IResourceObject>(false);
      this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
      this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

      DX11Effect effect = ShaderManager.Instance.GetShader("deffered.overlay.SoftAlphaObject");
      this.cache.Initialize(effect);
      instance = new EffectInstance(this.RenderDevice, effect);
      instance.SelectTechnique("Render");
      oldtechnique = "Render";

      camb = this.Container.CreateParameter<Color4>("Color", SharpDX.Color4.White);
      falloff = this.Container.CreateParameter<float>("FallOff", 1.0f);
      fallpower = this.Container.CreateParameter<float>("FallOff Power", 1.0f);

      // Looked up once here; OnRender later binds either the resource's view or null to this
      // variable.
      vartexture = instance.Effect.GetVariableBySemantic("INPUTTEXTURE").AsShaderResource();
    }

    void Sink_SubObjectConnected(object instance)
    {
      if (instance is IGeometryObject)
      {
        geometry = (IGeometryObject)instance;
        // The cached layout was validated against the previous geometry, so it is disposed and
        // rebuilt on the next render.
        if (layout != null) { layout.Dispose(); layout = null; }
      }
      if (instance is IRenderableControllerObject)
      {
        // The controller list is re-read from the sink on every connect and disconnect, not edited
        // in place.
        this.controllers = this.Container.Sink.FindSources<IRenderableControllerObject>();
      }
      if (instance is IResourceObject)
      {
        this.resource = (IResourceObject)instance;
      }
    }

    void Sink_SubObjectDisconnected(object instance)
    {
      if (instance is IGeometryObject)
      {
        geometry = null;
        if (layout != null) { layout.Dispose(); layout = null; }
      }
      if (instance is IRenderableControllerObject)
      {
        this.controllers = this.Container.Sink.FindSources<IRenderableControllerObject>();
      }
      if (instance is IResourceObject)
      {
        this.resource = null;
      }
    }

    protected override void OnAfterRender(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
    {

    }

    protected override void OnRender(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
    {
      // The MRT pass is skipped entirely, so the stored settings keep the values from the last
      // pass that did render.
      if (settings.RenderHint == eRenderHint.MRT) { return; }
      this.settings = settings;

      if (geometry == null) return;
      if (geometry.Geometry == null) return;

      this.RenderContext.ClearShaderStages();

      // With no resource the plain "Render" technique is used, and with one "RenderTextured" is
      // used. A switch disposes the layout because the layout was validated against the previous
      // technique's pass 0 signature.
      if (resource == null)
      {
        string pname = "Render";
        if (oldtechnique != pname)
        {
          instance.SelectTechnique(pname);
          oldtechnique = pname;
          if (layout != null) { layout.Dispose(); layout = null; }
        }
      }
      else
      {
        string pname = "RenderTextured";
        if (oldtechnique != pname)
        {
          instance.SelectTechnique(pname);
          oldtechnique = pname;
          if (layout != null) { layout.Dispose(); layout = null; }
        }
        // A connected resource that has no data yet binds null, so no earlier view stays bound.
        if (resource.Resource != null)
        {
          this.vartexture.SetResource(resource.Resource.ShaderView);
        }
        else
        {
          this.vartexture.SetResource(null);
        }
      }
      // The layout is null after any geometry or technique change; ValidateLayout receives it by
      // reference and fills it against pass 0's input signature.
      if (layout == null)
      {
        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref this.layout);
      }
      geometry.Geometry.Bind(this.RenderContext, layout);

      this.instance.SetBySemantic("COLOR", new Color4(camb.Value));
      this.instance.SetBySemantic("DEPTHFALLOFF", falloff.Value);
      this.instance.SetBySemantic("DEPTHPOWER", fallpower.Value);
      this.instance.SetBySemantic("DEPTHTEXTURE", settings.ReadOnlyDepth.ShaderView);

      settings.SetGlobalSemantics(this.instance, cache);

      // When controllers are attached, each one receives this node and the settings; when there
      // are none, the geometry is drawn once with the identity world matrix.
      if (controllers.Count > 0)
      {
        foreach (IRenderableControllerObject renderable in controllers)
        {
          renderable.Render(this, settings);
        }
      }
      else
      {
        DrawGeometry(SharpDX.Matrix.Identity);
      }
    }

    protected override void OnUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
    {
      if (geometry != null)
      {
        geometry.Update(this, settings);
      }
      if (resource != null)
      {
        resource.Update(this, settings);
      }
    }

    protected override bool AllowControllers
    {
      get { return false; }
    }

    #region IRenderableObject Members

    /// <summary>
    /// Writes the world into the shared settings, lets the cache apply the world-derived semantics,
    /// applies pass 0 and draws. It relies on OnRender having bound the geometry and set the other
    /// values first.
    /// </summary>
    public void DrawGeometry(Matrix world)
    {
      settings.World = world;
      this.cache.ApplyWorld(this.instance, settings);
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
    /// Reads through the geometry and its data without checks, so it needs a connected geometry;
    /// HasBoundingBox reports whether that holds.
    /// </summary>
    public SharpDX.BoundingBox BoundingBox
    {
      get { return this.geometry.Geometry.BoundingBox; }
    }

    #endregion
  }
}
