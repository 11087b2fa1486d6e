/*
 * Instanced material node whose transform code comes from a connected sub-shader script. The base
 * effect source is read once at initialization and recompiled together with the script's handler
 * whenever a script connects or reports a change. A successful compile replaces the effect
 * instance and the semantic cache. PrepareRender then applies the material preset and the script's
 * values, and rendering waits until a script is connected.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "InstancerSub", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.instancersub")]
    public class InstancedSubMaterialNode : AbstractMaterialNode
    {
        private SeldaVik.DX11.SceneGraph.ISubShaderScriptObject subshader;
        private SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset material;

        /// <summary>
        /// Source text of the base effect, kept so every recompile starts from the same code.
        /// </summary>
        private string basecode;
        

        protected override string EffectName
        {
            get { return "deffered.materials.RenderInstanced10"; }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<ISubShaderScriptObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            this.basecode = GetMaterialShader(EffectName);
            material = new SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset(Container);
        }

        protected override void PrepareRender()
        {
            material.ApplySemantic(instance);
            // Relies on a script being connected, which CanRender reports.
            subshader.Apply(instance);
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

        void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }

        /// <summary>
        /// A failed compile changes nothing, so the previous instance and cache stay in use. On
        /// success the old instance is disposed before being replaced, the script is bound under
        /// the name field, and a fresh cache is built from the new effect.
        /// </summary>
        void CompileShader()
        {
            var eff = FeralTic.DX11.DX11Effect.CompileFromString(basecode,subshader.Handler);
            if (eff.IsCompiled)
            {
                if (this.instance != null)
                {
                    this.instance.Dispose();
                    this.instance = null;
                }

                this.instance = new FeralTic.DX11.EffectInstance(this.RenderContext.Device, eff);
                subshader.Bind(this.instance, "field",false);
                cache = new RenderSemanticCache();
                cache.Initialize(eff);
            }
            
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                subshader = instance as ISubShaderScriptObject;
                subshader.Changed += subshader_Changed;
                // The template is set before the first compile so that build uses it.
                subshader.SetTemplate("transformer.fxh");
                CompileShader();
            }
        }
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                // Unsubscribes so a disconnected script no longer triggers recompiles.
                if (subshader != null)
                {
                    subshader.Changed -= subshader_Changed;
                }
                subshader = null;
            }
        }

        protected override bool StaticShader
        {
            get
            {
                return false;
            }
        }

        protected override bool CanRender
        {
            get
            {
                return subshader != null;
            }
        }
        
    }
}
