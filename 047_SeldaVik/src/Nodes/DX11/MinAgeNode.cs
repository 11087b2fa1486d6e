/*
 * Five particle selector nodes, each of which runs one compute pass that marks particles by a
 * single attribute: minimum age, maximum age, miscellaneous ID, miscellaneous ID against a modulo
 * value, or position inside a sphere. AssignContainer binds the node as an
 * IParticleSelectorObject, creates its editable parameters and loads two effect instances of the
 * same shader entry in "particles.compute.selectors": one plain, and one compiled with
 * PARTICLE_USE_SELECTION set to 1. Select picks the variant from whether the selector context
 * already holds a selection, writes the current parameter values, binds the default and attribute
 * buffers, applies pass 0, dispatches over all particles with 64 as the group argument, and then
 * cleans up compute state. AssignContainer must run before Select or Dispose, because it fills
 * every parameter and effect field.
 */
using System;
using System.ComponentModel;
using System.Windows;
using EvveTo;
using EvveTo.Particles;
using FeralTic;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Device = SharpDX.Direct3D11.Device;
using ShaderMacro = SharpDX.Direct3D.ShaderMacro;

namespace SeldaVik.Nodes.DX11
{
    /// <summary>
    /// Selector that compares each particle's Age attribute against a single float threshold held
    /// in a node parameter.
    /// </summary>
    [SceneGraphNode(Name = "MinAge", Category = "Particles", SubCategory = "Selectors", SystemName = "flt.dx11.sg.particles.selector.minAge")]
    public class MinAgeNode : ISceneGraphNodeInstance, IParticleSelectorObject
    {

        #region Properties

        /// <summary>
        /// Holds the node parameter labelled "Minimum Age" (default 50), which Select writes to the
        /// shader variable "minAge".
        /// </summary>
        private INodeParameter<float> maxAge;

        #endregion

        /// <summary>
        /// Creates this node's parameters and shader instances and registers the node with the
        /// container so that a Filter node's selector handler can find it.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            var device = container.RenderDevice;
            this.container = container;

            // Exposing the node as IParticleSelectorObject is what lets ParticleFilterNode call
            // Select on it through its GenericHandler.
            container.BindInterface<IParticleSelectorObject>(this);

            this.maxAge = this.container.CreateParameter("Minimum Age", 50.0f);

            // The same shader file and entry name are loaded twice. This instance has no macros
            // and is used when the selector context has no prior selection.
            var element = new ShaderElement("particles.compute.selectors", "MinimumAge");
            this.applyStandard = EffectManager.Instance.GetInstance(container.RenderDevice, element);

            // With PARTICLE_USE_SELECTION defined as "1", the second instance is compiled to work
            // on an existing selection. Select switches to it when HasSelection is true.
            var selectionMacros = new []  { new ShaderMacro("PARTICLE_USE_SELECTION", "1") };
            element = new ShaderElement("particles.compute.selectors", "MinimumAge", selectionMacros);
            this.applySelection = EffectManager.Instance.GetInstance(container.RenderDevice, element);
        }

        #region Dispose

        /// <summary>
        /// Releases both effect instances. This assumes AssignContainer has already run, because
        /// both fields are null until then.
        /// </summary>
        public void Dispose()
        {
            this.applySelection.Dispose();
            this.applyStandard.Dispose();
        }

        #endregion

        #region Handlers


        /// <summary>
        /// Kept from AssignContainer. Select and Dispose do not read it.
        /// </summary>
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Variant without the selection macro, chosen when selectorContext.HasSelection is false.
        /// </summary>
        private EffectInstance applyStandard;

        /// <summary>
        /// Variant compiled with PARTICLE_USE_SELECTION, chosen when selectorContext.HasSelection
        /// is true.
        /// </summary>
        private EffectInstance applySelection;

        #endregion

        /// <summary>
        /// Runs one selection pass each time it is called. The threshold is read from the parameter
        /// on every call, so an edit takes effect on the next frame. Binding and setting values
        /// come before ApplyPass, and the dispatch comes after it.
        /// </summary>
        public void Select(RenderContext context, ParticleSelectorBuilderContext selectorContext)
        {
            var kernel = this.applyStandard;
            // The two shader variants cannot be swapped: using the wrong one for the context's
            // selection state would run code built for the other case.
            if (selectorContext.HasSelection)
            {
                kernel = this.applySelection;
            }

            // Sets the variable by name, unlike the MiscID and sphere selectors, which set theirs
            // by semantic.
            kernel.SetByName("minAge", this.maxAge.Value);
            selectorContext.BindDefaults(kernel);
            // Only the Age attribute buffer is bound for reading, because this shader needs no
            // other particle data.
            selectorContext.BindForRead(kernel, ParticleAttribute.Age);
            kernel.ApplyPass(context, 0);
            // Covers every particle in the context. The 64 is passed as the group argument,
            // matching the other selectors in this document.
            selectorContext.DispatchAll(context, 64);

            // Resets the compute-shader bindings made above, so they do not stay attached to the
            // context for the caller's next compute work.
            context.CleanUpCS();
        }

        /// <summary>
        /// Part of the selector contract. This class neither assigns nor reads it.
        /// </summary>
        public Func<bool> UpdateProperties { get; set; }

        /// <summary>
        /// Left empty, because the device and effects are set up in AssignContainer instead.
        /// </summary>
        public void Initialize(FeralTic.DX11.RenderDevice device, IEffectManager shaderManager)
        {

        }

    }

    /// <summary>
    /// Selector that tests each particle's MiscID attribute against an integer. The "Equals" switch
    /// chooses between the ProcessEquals and ProcessNotEquals techniques.
    /// </summary>
    [SceneGraphNode(Name = "MiscID", Category = "Particles", SubCategory = "Selectors", SystemName = "flt.dx11.sg.particles.selector.miscID")]
    public class MiscIdNode : ISceneGraphNodeInstance, IParticleSelectorObject
    {

        #region Properties

        /// <summary>
        /// Integer parameter labelled "Id" (default 0), sent to the shader under the semantic "ID".
        /// </summary>
        private INodeParameter<int> id;

        /// <summary>
        /// Parameter labelled "Equals" (default true). When true, Select uses ProcessEquals; when
        /// false, it uses ProcessNotEquals.
        /// </summary>
        private INodeParameter<bool> eq;

        #endregion

        /// <summary>
        /// Same setup as the other selectors, but with two parameters and the "MiscID" shader
        /// entry.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            var device = container.RenderDevice;
            this.container = container;

            container.BindInterface<IParticleSelectorObject>(this);

            this.id = this.container.CreateParameter("Id", 0);
            this.eq = this.container.CreateParameter("Equals", true);

            var element = new ShaderElement("particles.compute.selectors", "MiscID");
            this.applyStandard = EffectManager.Instance.GetInstance(container.RenderDevice, element);

            var selectionMacros = new[] { new ShaderMacro("PARTICLE_USE_SELECTION", "1") };
            element = new ShaderElement("particles.compute.selectors", "MiscID", selectionMacros);
            this.applySelection = EffectManager.Instance.GetInstance(container.RenderDevice, element);
        }

        #region Dispose

        public void Dispose()
        {
            this.applySelection.Dispose();
            this.applyStandard.Dispose();
        }

        #endregion

        #region Handlers


        private ISceneGraphNodeContainer container;

        private EffectInstance applyStandard;

        private EffectInstance applySelection;

        #endregion

        /// <summary>
        /// Same flow as the age selector, with an extra technique choice made before ApplyPass.
        /// </summary>
        public void Select(RenderContext context, ParticleSelectorBuilderContext selectorContext)
        {
            var kernel = this.applyStandard;
            if (selectorContext.HasSelection)
            {
                kernel = this.applySelection;
            }

            // The technique must be chosen before ApplyPass, because ApplyPass applies pass 0 of
            // whichever technique is current on the kernel.
            if (this.eq.Value == true)
            {
                kernel.SelectTechnique("ProcessEquals");
            }
            else
            {
                kernel.SelectTechnique("ProcessNotEquals");
            }

            // The ID value is set by semantic rather than by variable name.
            kernel.SetBySemantic("ID", this.id.Value);
            selectorContext.BindDefaults(kernel);
            // Binds the MiscID attribute, which is the only particle data this test reads.
            selectorContext.BindForRead(kernel, ParticleAttribute.MiscID);
            kernel.ApplyPass(context, 0);
            selectorContext.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        public Func<bool> UpdateProperties { get; set; }

        public void Initialize(FeralTic.DX11.RenderDevice device, IEffectManager shaderManager)
        {

        }
    }

    /// <summary>
    /// Selector over the MiscID attribute driven by a "Mod Value" integer and the same
    /// Equals/NotEquals technique switch as MiscIdNode, using the "MiscIDMod" shader entry.
    /// </summary>
    [SceneGraphNode(Name = "MiscIDmod", Category = "Particles", SubCategory = "Selectors", SystemName = "flt.dx11.sg.particles.selector.miscIDMod")]
    public class MiscIdModNode : ISceneGraphNodeInstance, IParticleSelectorObject
    {

        #region Properties

        /// <summary>
        /// Despite its name, this field holds the parameter labelled "Mod Value" (default 0), sent
        /// under the semantic "MODVALUE".
        /// </summary>
        private INodeParameter<int> id;

        /// <summary>
        /// Parameter labelled "Equals" (default true) that chooses between ProcessEquals and
        /// ProcessNotEquals.
        /// </summary>
        private INodeParameter<bool> eq;

        #endregion

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            var device = container.RenderDevice;
            this.container = container;

            container.BindInterface<IParticleSelectorObject>(this);

            this.id = this.container.CreateParameter("Mod Value", 0);
            this.eq = this.container.CreateParameter("Equals", true);

            var element = new ShaderElement("particles.compute.selectors", "MiscIDMod");
            this.applyStandard = EffectManager.Instance.GetInstance(container.RenderDevice, element);

            var selectionMacros = new[] { new ShaderMacro("PARTICLE_USE_SELECTION", "1") };
            element = new ShaderElement("particles.compute.selectors", "MiscIDMod", selectionMacros);
            this.applySelection = EffectManager.Instance.GetInstance(container.RenderDevice, element);
        }

        #region Dispose

        public void Dispose()
        {
            this.applySelection.Dispose();
            this.applyStandard.Dispose();
        }

        #endregion

        #region Handlers


        private ISceneGraphNodeContainer container;

        private EffectInstance applyStandard;

        private EffectInstance applySelection;

        #endregion

        public void Select(RenderContext context, ParticleSelectorBuilderContext selectorContext)
        {
            var kernel = this.applyStandard;
            if (selectorContext.HasSelection)
            {
                kernel = this.applySelection;
            }

            if (this.eq.Value == true)
            {
                kernel.SelectTechnique("ProcessEquals");
            }
            else
            {
                kernel.SelectTechnique("ProcessNotEquals");
            }

            // Only the semantic differs from MiscIdNode. The attribute read is still MiscID.
            kernel.SetBySemantic("MODVALUE", this.id.Value);
            selectorContext.BindDefaults(kernel);
            selectorContext.BindForRead(kernel, ParticleAttribute.MiscID);
            kernel.ApplyPass(context, 0);
            selectorContext.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        public Func<bool> UpdateProperties { get; set; }

        public void Initialize(FeralTic.DX11.RenderDevice device, IEffectManager shaderManager)
        {

        }
    }

    /// <summary>
    /// Selector that compares each particle's Age attribute against a float threshold sent as
    /// "maxAge", using the "MaximumAge" shader entry.
    /// </summary>
    [SceneGraphNode(Name = "MaxAge", Category = "Particles", SubCategory = "Selectors", SystemName = "flt.dx11.sg.particles.selector.maxAge")]
    public class MaxAgeNode : ISceneGraphNodeInstance, IParticleSelectorObject
    {

        #region Properties

        /// <summary>
        /// Holds the node parameter labelled "Maximum Age" (default 50).
        /// </summary>
        private INodeParameter<float> maxAge;

        #endregion

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            var device = container.RenderDevice;
            this.container = container;

            container.BindInterface<IParticleSelectorObject>(this);

            this.maxAge = this.container.CreateParameter("Maximum Age", 50.0f);

            var element = new ShaderElement("particles.compute.selectors", "MaximumAge");
            this.applyStandard = EffectManager.Instance.GetInstance(container.RenderDevice, element);

            var selectionMacros = new[] { new ShaderMacro("PARTICLE_USE_SELECTION", "1") };
            element = new ShaderElement("particles.compute.selectors", "MaximumAge", selectionMacros);
            this.applySelection = EffectManager.Instance.GetInstance(container.RenderDevice, element);
        }

        #region Dispose

        public void Dispose()
        {
            this.applySelection.Dispose();
            this.applyStandard.Dispose();
        }

        #endregion

        #region Handlers


        private ISceneGraphNodeContainer container;

        private EffectInstance applyStandard;

        private EffectInstance applySelection;

        #endregion

        public void Select(RenderContext context, ParticleSelectorBuilderContext selectorContext)
        {
            var kernel = this.applyStandard;
            if (selectorContext.HasSelection)
            {
                kernel = this.applySelection;
            }

            // Sets the variable by name, as MinAgeNode does with "minAge".
            kernel.SetByName("maxAge", this.maxAge.Value);
            selectorContext.BindDefaults(kernel);
            selectorContext.BindForRead(kernel, ParticleAttribute.Age);
            kernel.ApplyPass(context, 0);
            selectorContext.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        public Func<bool> UpdateProperties { get; set; }

        public void Initialize(FeralTic.DX11.RenderDevice device, IEffectManager shaderManager)
        {

        }

    }

    /// <summary>
    /// Selector that tests each particle's Position attribute against a sphere built from a centre
    /// and a radius parameter.
    /// </summary>
    [SceneGraphNode(Name = "WithinSphere", Category = "Particles", SubCategory = "Selectors", SystemName = "flt.dx11.sg.particles.selector.withinSphere")]
    public class WithinSphereNode : ISceneGraphNodeInstance, IParticleSelectorObject
    {

        #region Position

        /// <summary>
        /// Sphere centre parameter labelled "Position", starting at the origin.
        /// </summary>
        private INodeParameter<Vector3> position;

        /// <summary>
        /// Exposes the centre through a property marked for the viewport translate tool. Reads and
        /// writes go straight through to the node parameter, so a viewport drag and an edit in the
        /// parameter panel change the same value.
        /// </summary>
        [ViewportTool(ViewportToolType.Translate)]
        public Vector3 Position { 
            get
            {
                return this.position.Value;
            }
            set
            {
                this.position.Value = value;
            }
        }

        /// <summary>
        /// Sphere radius parameter labelled "Radius" (default 0.5).
        /// </summary>
        private INodeParameter<float> radius;

        #endregion

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            var device = container.RenderDevice;
            this.container = container;

            container.BindInterface<IParticleSelectorObject>(this);

            this.position = this.container.CreateParameter("Position", Vector3.Zero);
            this.radius = this.container.CreateParameter("Radius", 0.5f);

            var element = new ShaderElement("particles.compute.selectors", "WithinSphere");
            this.applyStandard = EffectManager.Instance.GetInstance(container.RenderDevice, element);

            var selectionMacros = new[] { new ShaderMacro("PARTICLE_USE_SELECTION", "1") };
            element = new ShaderElement("particles.compute.selectors", "WithinSphere", selectionMacros);
            this.applySelection = EffectManager.Instance.GetInstance(container.RenderDevice, element);
        }

        #region Dispose

        public void Dispose()
        {
            this.applySelection.Dispose();
            this.applyStandard.Dispose();
        }

        #endregion

        #region Handlers


        private ISceneGraphNodeContainer container;

        private EffectInstance applyStandard;

        private EffectInstance applySelection;

        #endregion

        public void Select(RenderContext context, ParticleSelectorBuilderContext selectorContext)
        {
            var kernel = this.applyStandard;
            if (selectorContext.HasSelection)
            {
                kernel = this.applySelection;
            }

            // Packs the centre into xyz and the radius into w. For example, a centre of (1, 2, 3)
            // with radius 0.5 is sent as (1, 2, 3, 0.5).
            kernel.SetBySemantic("SPHERE", new Vector4(this.position.Value, this.radius.Value));
            selectorContext.BindDefaults(kernel);
            // Binds the Position attribute, which is the only particle data the sphere test reads.
            selectorContext.BindForRead(kernel, ParticleAttribute.Position);
            kernel.ApplyPass(context, 0);
            selectorContext.DispatchAll(context, 64);

            context.CleanUpCS();
        }

        public Func<bool> UpdateProperties { get; set; }

        public void Initialize(FeralTic.DX11.RenderDevice device, IEffectManager shaderManager)
        {

        }

    }
}
