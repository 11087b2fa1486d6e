/*
 * Draws geometry with deferred material parameters and an albedo texture taken from an optional
 * connected resource object. Connect and disconnect events store or clear that resource.
 * PrepareRender chooses which texture to bind, and OnUpdate runs the base update before updating
 * the resource.
 */
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11.SceneGraph;
using SeldaVik.API;
using System.ComponentModel;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "Textured", Category = "Materials", SubCategory= "Deffered",SystemName="flt.dx11.sg.dmat.textured")]
    public class TexturedMaterialNode : AbstractMaterialNode
    {
        DefferedMaterialPreset material;
        /// <summary>
        /// Holds the connected resource object, or null when none is connected.
        /// </summary>
        IResourceObject ro;

        protected override string EffectName
        {
            get
            {
                return "deffered.materials.RenderTextured";
            }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<IResourceObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            material = new DefferedMaterialPreset(this.Container);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
                ro = instance as IResourceObject;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject)
                ro = null;
        }

        protected override void PrepareRender()
        {
            // The material preset is applied before the albedo texture is set.
            material.Apply(instance);
            // There are three cases. With no resource object, the default white texture is bound.
            // With a connected object that has no resource yet, the texalbedo slot is cleared to
            // null. Otherwise the resource's shader view is bound.
            if (ro != null)
            {
                if (ro.Resource != null)
                    instance.SetByName("texalbedo", ro.Resource.ShaderView);
                else
                    instance.Effect.GetVariableByName("texalbedo").AsShaderResource().SetResource(null);
            }
            else
                instance.SetByName("texalbedo", this.RenderDevice.DefaultTextures.WhiteTexture.ShaderView);
        }

        protected override bool AutoSelectTechnique
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The base update runs first, then the connected resource updates itself.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            base.OnUpdate(parent, settings);
            if (ro != null)
                ro.Update(this, settings);
        }
    }
}
