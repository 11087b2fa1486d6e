/*
 * Contains three forward material nodes that draw connected geometry with UV-generating effects,
 * each differing in its effect and in how it sets objectID. Geometry arrives through an
 * IGeometryObject input. An optional controller either supplies its own geometry or reuses the
 * bound geometry, and then drives drawing through controller.Render, which calls back into
 * DrawGeometry with a world matrix and an index. Without a controller, each node draws once with
 * the identity matrix and index 0. Connecting or disconnecting geometry drops the cached input
 * layout.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "UVMap", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.uvmap")]
    public class UVMapDrawerNode : SceneGraphRenderObjectNode, IDrawableObject
    {
        IGeometryObject geometry;
        IRenderableControllerObject controller;
        INodeParameter<Vector2> uvScale;
        INodeParameter<int> objectID;
        /// <summary>
        /// When true, DrawGeometry adds the draw index to Object ID, so each object drawn by a
        /// controller can get its own ID.
        /// </summary>
        INodeParameter<bool> incrementID;
        EffectInstance instance;
        InputLayout layout;
        protected SceneGraphSettingsBinder settingsBinder;
        public IDxGeometry CurrentGeometry { get; set; }
        protected override void Initialized()
        {
            // Each input is registered without a default object, and the sink events below keep
            // the geometry and controller fields in step with what is connected.
            this.Container.AddHandler<IGeometryObject>(false);
            this.Container.AddHandler<IRenderableControllerObject>(false);
            this.Container.AddHandler<IResourceObject>(false);

            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;


            this.uvScale = this.Container.CreateParameter("UV Scale", Vector2.One);
            this.objectID = this.Container.CreateParameter("Object ID", 0);
            this.incrementID = this.Container.CreateParameter("Increment ID", false);
            var effect = EffectManager.Instance.GetEffect("uvgenerators.RenderUVMap");
            this.instance = new EffectInstance(base.RenderContext.Device, effect);
            this.instance.SelectTechnique("Render");
            this.settingsBinder = new SceneGraphSettingsBinder(instance);
            effect.Dispose();
        }
        /// <summary>
        /// A new geometry can have a different vertex format, so any layout built for the previous
        /// one is dropped.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                this.geometry = instance as IGeometryObject;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                this.controller = instance as IRenderableControllerObject;
            }
        }
        /// <summary>
        /// Clearing geometry makes OnRender return early unless a controller supplies its own
        /// geometry.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                this.geometry = null;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                this.controller = null;
            }
        }
        /// <summary>
        /// Picks the geometry source, binds it, applies globals and the UV scale, then draws either
        /// through the controller or directly. When geometry is needed but missing, nothing is
        /// drawn that frame.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            base.RenderContext.ClearShaderStages();
            if (controller != null)
            {
                // The controller supplies its own geometry, so nothing is bound here and
                // CurrentGeometry is cleared.
                if (controller.ProvidesGeometry)
                {
                    this.CurrentGeometry = null;
                }
                else
                {
                    if (geometry == null)
                    {
                        return;
                    }
                    if (geometry.Geometry == null)
                    {
                        return;
                    }

                    if (layout == null)
                    {
                        // The field is passed by ref so the geometry can supply a layout for pass
                        // 0's input signature.
                        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                    }
                    geometry.Geometry.Bind(base.RenderContext, layout);
                    this.CurrentGeometry = geometry.Geometry;
                }
            }
            else
            {
                if (geometry == null)
                {
                    return;
                }
                if (geometry.Geometry == null)
                {
                    return;
                }

                if (layout == null)
                {
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }
                geometry.Geometry.Bind(base.RenderContext, layout);
                this.CurrentGeometry = geometry.Geometry;
            }
            if (layout != null)
            {
                layout.Dispose();
                layout = null;
            }
            this.instance.SetByName("uvScale", this.uvScale.Value);
            
            this.settingsBinder.ApplyGlobals(settings);

            if (controller != null)
            {
                controller.Render(this, settings);
            }
            else
            {
                this.DrawGeometry(settings, Matrix.Identity, 0);   
            }
        }

        /// <summary>
        /// Only the geometry input is updated here; the controller is not.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }
        }
        /// <summary>
        /// Example: with Object ID 3, Increment ID on and index 2, objectID is 5; with Increment ID
        /// off it stays 3. The world matrix goes into settings and then to the effect before
        /// ApplyPass, so the draw uses this object's values.
        /// </summary>
        public void DrawGeometry(SceneGraphSettings settings, Matrix world, int index)
        {
            this.instance.SetByName("objectID", this.incrementID.Value ? this.objectID.Value + index : this.objectID.Value);
            settings.ApplyWorldMatrix(world);
            this.settingsBinder.ApplyWorld(settings);
            this.instance.ApplyPass(this.RenderContext);
            this.CurrentGeometry.Draw(RenderContext);
        }
    }

    /// <summary>
    /// Works like UVMapDrawerNode but uses the planar UV effect; globals are applied before uvScale
    /// here, which does not change the result because they set different variables.
    /// </summary>
    [SceneGraphNode(Name = "ScreenUV", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.screenuvmap")]
    public class ScreenUVMapDrawerNode : SceneGraphRenderObjectNode, IDrawableObject
    {
        IGeometryObject geometry;
        IRenderableControllerObject controller;
        INodeParameter<Vector2> uvScale;
        INodeParameter<int> objectID;
        INodeParameter<bool> incrementID;
        EffectInstance instance;
        InputLayout layout;
        SceneGraphSettingsBinder settingsBinder;
        public IDxGeometry CurrentGeometry { get; set; }
        /// <summary>
        /// Same inputs and parameters as UVMapDrawerNode; only the effect differs.
        /// </summary>
        protected override void Initialized()
        {
            this.Container.AddHandler<IGeometryObject>(false);
            this.Container.AddHandler<IRenderableControllerObject>(false);
            this.Container.AddHandler<IResourceObject>(false);

            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;


            this.uvScale = this.Container.CreateParameter("UV Scale", Vector2.One);
            this.objectID = this.Container.CreateParameter("Object ID", 0);
            this.incrementID = this.Container.CreateParameter("Increment ID", false);
            var effect = EffectManager.Instance.GetEffect("uvgenerators.RenderUVMapPlanar");
            this.instance = new EffectInstance(base.RenderContext.Device, effect);
            this.instance.SelectTechnique("Render");
            this.settingsBinder = new SceneGraphSettingsBinder(instance);
            effect.Dispose();
        }
        /// <summary>
        /// Dropping the layout on a geometry change makes OnRender request a new one for the new
        /// vertex format.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                this.geometry = instance as IGeometryObject;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                this.controller = instance as IRenderableControllerObject;
            }
        }
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                this.geometry = null;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                this.controller = null;
            }
        }
        /// <summary>
        /// Follows the same source selection as UVMapDrawerNode; when a controller draws, it calls
        /// back into DrawGeometry once per object.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            base.RenderContext.ClearShaderStages();
            if (controller != null)
            {
                if (controller.ProvidesGeometry)
                {
                    this.CurrentGeometry = null;
                }
                else
                {
                    if (geometry == null)
                    {
                        return;
                    }
                    if (geometry.Geometry == null)
                    {
                        return;
                    }

                    if (layout == null)
                    {
                        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                    }
                    geometry.Geometry.Bind(base.RenderContext, layout);
                    this.CurrentGeometry = geometry.Geometry;
                }
            }
            else
            {
                if (geometry == null)
                {
                    return;
                }
                if (geometry.Geometry == null)
                {
                    return;
                }

                if (layout == null)
                {
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }
                geometry.Geometry.Bind(base.RenderContext, layout);
                this.CurrentGeometry = geometry.Geometry;
            }
            if (layout != null)
            {
                layout.Dispose();
                layout = null;
            }
            this.settingsBinder.ApplyGlobals(settings);
            this.instance.SetByName("uvScale", this.uvScale.Value);

            if (controller != null)
            {
                controller.Render(this, settings);
            }
            else
            {
                this.DrawGeometry(settings, Matrix.Identity, 0);
            }
        }
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }
        }
        /// <summary>
        /// Sets world values first and objectID second; both are set before ApplyPass, so the draw
        /// sees them. Object ID 10 with Increment ID on gives 10, 11, 12 for indices 0, 1, 2.
        /// </summary>
        public void DrawGeometry(SceneGraphSettings sceneSettings, Matrix world, int index)
        {
            sceneSettings.ApplyWorldMatrix(world);
            this.settingsBinder.ApplyWorld(sceneSettings);
            this.instance.SetByName("objectID", this.incrementID.Value ? this.objectID.Value + index : this.objectID.Value);
            this.instance.ApplyPass(this.RenderContext);
            this.CurrentGeometry.Draw(RenderContext);
        }
    }


    /// <summary>
    /// Per-triangle UV variant: it has no Increment ID parameter, so every object drawn in a frame
    /// shares one Object ID.
    /// </summary>
    [SceneGraphNode(Name = "TriangleUV", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.triangleuvmap")]
    public class TriangleUVMapDrawerNode : SceneGraphRenderObjectNode, IDrawableObject
    {
        public IDxGeometry CurrentGeometry { get; set; }
        IGeometryObject geometry;
        IRenderableControllerObject controller;
        INodeParameter<Vector2> uvScale;
        INodeParameter<int> objectID;
        EffectInstance instance;
        InputLayout layout;
        SceneGraphSettingsBinder settingsBinder;
        /// <summary>
        /// Creates only UV Scale and Object ID; the effect instance starts on its Render technique.
        /// </summary>
        protected override void Initialized()
        {
            this.Container.AddHandler<IGeometryObject>(false);
            this.Container.AddHandler<IRenderableControllerObject>(false);
            this.Container.AddHandler<IResourceObject>(false);

            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            this.uvScale = this.Container.CreateParameter("UV Scale", Vector2.One);
            this.objectID = this.Container.CreateParameter("Object ID", 0);

            var effect = EffectManager.Instance.GetEffect("uvgenerators.PerTriangleUV");
            this.instance = new EffectInstance(base.RenderContext.Device, effect);
            this.instance.SelectTechnique("Render");
            this.settingsBinder = new SceneGraphSettingsBinder(instance);
            effect.Dispose();
        }
        /// <summary>
        /// Geometry changes invalidate the cached layout here as in the other two nodes.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                this.geometry = instance as IGeometryObject;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                this.controller = instance as IRenderableControllerObject;
            }
        }
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                this.geometry = null;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IRenderableControllerObject)
            {
                this.controller = null;
            }
        }
        /// <summary>
        /// objectID is set once per frame below rather than per draw, because DrawGeometry ignores
        /// the index.
        /// </summary>
        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            base.RenderContext.ClearShaderStages();
            if (controller != null)
            {
                if (controller.ProvidesGeometry)
                {
                    this.CurrentGeometry = null;
                }
                else
                {
                    if (geometry == null)
                    {
                        return;
                    }
                    if (geometry.Geometry == null)
                    {
                        return;
                    }

                    if (layout == null)
                    {
                        geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                    }
                    geometry.Geometry.Bind(base.RenderContext, layout);
                    this.CurrentGeometry = geometry.Geometry;
                }
            }
            else
            {
                if (geometry == null)
                {
                    return;
                }
                if (geometry.Geometry == null)
                {
                    return;
                }

                if (layout == null)
                {
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }
                geometry.Geometry.Bind(base.RenderContext, layout);
                this.CurrentGeometry = geometry.Geometry;
            }
            if (layout != null)
            {
                layout.Dispose();
                layout = null;
            }
            this.settingsBinder.ApplyGlobals(settings);
            this.instance.SetByName("uvScale", this.uvScale.Value);
            // Set once for the whole frame, so objects drawn through a controller all get this
            // value.
            this.instance.SetByName("objectID", this.objectID.Value);
            if (controller != null)
            {
                controller.Render(this, settings);
            }
            else
            {
                this.DrawGeometry(settings, Matrix.Identity, 0);
            }
        }

        /// <summary>
        /// Forwards the update only to connected geometry.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }
        }
        /// <summary>
        /// The index argument is not used; only the world matrix varies per draw.
        /// </summary>
        public void DrawGeometry(SceneGraphSettings settings, Matrix world, int index)
        {
            settings.ApplyWorldMatrix(world);
            this.settingsBinder.ApplyWorld(settings);
            this.instance.ApplyPass(this.RenderContext);
            this.CurrentGeometry.Draw(RenderContext);
        }
    }
}
