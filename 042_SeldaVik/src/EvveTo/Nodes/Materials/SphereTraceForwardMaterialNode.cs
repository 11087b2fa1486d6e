/*
 * Renders a sphere-traced forward material by drawing a full-screen quad whose effect is compiled
 * from a base material shader plus a connected sub-shader script. Connecting a sub-shader sets its
 * template and compiles the effect, and each later Changed event recompiles it. The effect
 * instance and semantic cache are replaced only when compilation succeeds. Before each draw,
 * PrepareRender unprojects the four screen corners into world-space ray origins and directions and
 * binds the quad; DrawGeometry then draws it under a pushed depth state.
 */
using System;
using SeldaVik.API;
using FeralTic.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Common;
using SeldaVik.API.DX11;
using SharpDX.DXGI;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.D3DCompiler;
using SeldaVik.DX11.SceneGraph.Nodes;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using FeralTic.DX11.Geometry;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name="SphereTrace",Category="Materials",SubCategory="Forward",SystemName="flt.dx11.sg.fmat.spheretracer")]
    public class SphereTraceForwardMaterialNode : AbstractMaterialNode
    {
        ISubShaderScriptObject subshader;
        string basecode;
        DX11IndexedGeometry quad;
        InputLayout quadlayout;
        /// <summary>
        /// Ray origins on the near plane, one per screen corner; rebuilt from constants every
        /// PrepareRender, so nothing carries over between frames.
        /// </summary>
        Vector3[] rfrom = new Vector3[4];
        /// <summary>
        /// First filled with far-plane points, then overwritten per corner with far minus near, so
        /// after PrepareRender it holds ray directions, not positions.
        /// </summary>
        Vector3[] to = new Vector3[4];
        
        protected override bool NeedGeometry
        {
            get {return false;}
        }
        protected override string EffectName
        {
            get { return "SphereTrace"; }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<ISubShaderScriptObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            basecode = GetMaterialShader("deffered.materials.SphereTrace");
            // The quad comes from the device's shared primitives and is not disposed anywhere in
            // this node.
            quad = RenderDevice.Primitives.FullScreenQuad;

        }

        private void subshader_Changed(object sender, System.EventArgs e)
        {
            CompileShader();
        }
        /// <summary>
        /// Requires a connected subshader, whose Handler code is compiled together with basecode.
        /// On failure nothing is replaced, so the last successfully compiled instance and cache
        /// stay in use. On success the old instance is disposed before the new one is created, then
        /// the sub-shader binds to it and a fresh semantic cache is built for the new effect.
        /// </summary>
        private void CompileShader()
        {
            DX11Effect effect = DX11Effect.CompileFromString(basecode, subshader.Handler);
            if (effect.IsCompiled)
            {
                if (instance != null)
                {
                    instance.Dispose();
                    instance = null;
                }
                instance = new EffectInstance(RenderDevice, effect);
                subshader.Bind(instance, "", false);
                cache = new RenderSemanticCache();
                cache.Initialize(effect);
            }
        }

        /// <summary>
        /// The parameter named instance hides the effect instance field, so here it means the
        /// connected object. The template is set before CompileShader, which reads
        /// subshader.Handler.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                subshader = instance as ISubShaderScriptObject;
                subshader.Changed += subshader_Changed;
                subshader.SetTemplate("DistanceFieldColor_Func.fx");
                CompileShader();
            }
        }
        /// <summary>
        /// Only unsubscribes and drops the sub-shader; the compiled instance stays alive, but
        /// CanRender then reports false.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                if (subshader != null)
                {
                    subshader.Changed -= subshader_Changed;
                }
                subshader = null;
            }
        }
        protected override bool StaticShader
        {
            get { return false; }
        }
        protected override bool CanRender
        {
            get
            {
                return !(subshader == null);
            }
        }

        public override void DrawGeometry(SharpDX.Matrix world)
        {
            // The write-only depth-stencil state applies to this draw only and is popped
            // afterwards, restoring whatever state was below it on the stack.
            var state = new RenderState();
            state.DepthStencil = RenderDevice.DepthStencilStates.WriteOnly;

            RenderContext.RenderStateStack.Push(state);

            cache.ApplyGlobals(instance, settings);
            subshader.Apply(instance);
            instance.ApplyPass(RenderContext, 0);
            quad.Draw(RenderContext);

            RenderContext.RenderStateStack.Pop();
        }
        protected override void  SelectTechnique()
        {
            instance.SelectTechnique("Render");
        }

        protected override void PrepareRender()
        {
            // Corners in normalized device coordinates at depth 0, ordered top-left, top-right,
            // bottom-left, bottom-right; the to array repeats them at depth 1.
            rfrom[0] = new Vector3(-1.0f, 1.0f, 0.0f);
            rfrom[1] = new Vector3(1.0f, 1.0f, 0.0f);
            rfrom[2] = new Vector3(-1.0f, -1.0f, 0.0f);
            rfrom[3] = new Vector3(1.0f, -1.0f, 0.0f);

            to[0] = new Vector3(-1.0f, 1.0f, 1.0f);
            to[1] = new Vector3(1.0f, 1.0f, 1.0f);
            to[2] = new Vector3(-1.0f, -1.0f, 1.0f);
            to[3] = new Vector3(1.0f, -1.0f, 1.0f);

            // TransformCoordinate through the inverse view-projection divides by w and yields
            // world-space points. Example with an identity camera: corner 0 stays (-1,1,0), its
            // far point is (-1,1,1), so its direction becomes (0,0,1), spanning the full
            // near-to-far distance and left unnormalized.
            Matrix invp = Matrix.Invert(settings.Camera.ViewProjection);
            for (int c = 0; c < 4; c++)
            {
                rfrom[c] = Vector3.TransformCoordinate(rfrom[c], invp);
                to[c] = Vector3.TransformCoordinate(to[c], invp);
                to[c] = to[c] - rfrom[c];
            }

            Vector4[] v4from =new Vector4[4];
            Vector4[] v4to = new Vector4[4];
            for (int c = 0; c < 4; c++)
            {
                v4from[c] = new Vector4(rfrom[c], 1.0f);
                v4to[c] = new Vector4(to[c], 1.0f);
            }
            // The layout is built once, against pass 0 of the instance current at that moment, and
            // reused on every later frame.
            if (quadlayout == null) quad.ValidateLayout(instance.GetPass(0).Description.Signature,ref quadlayout);
            quad.Bind(RenderContext, quadlayout);
            // Both arrays hold four entries in corner order, each with w set to 1.
            instance.SetBySemantic("RAYFROM", v4from);
            instance.SetBySemantic("RAYTO", v4to);
        }

        protected override bool AutoSelectTechnique
        {
            get
            {
                return false;
            }
        }
    
    }
}
