/*
 * Renders a full-screen sphere-traced pass in the forward pipeline from a distance-field script
 * supplied by a connected sub-shader. The base shader code is read once at initialize. Connecting
 * a script sets its template and compiles the base code plus the script into a new instance and
 * settings binder. PrepareRender unprojects the four screen corners into ray origins and
 * directions and binds the full-screen quad. DrawGeometry then draws that quad under a
 * depth-enabled, stencil-disabled state.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Drawing;
using SharpDX.Direct3D11;
using SharpDX;
using System;
using FeralTic.DX11.Resources;

using SharpDX.Direct3D;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11;
using FeralTic.DX11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SphereTrace", Category = "Materials", SubCategory="Forward", SystemName = "flt.dx11.sg.fmat.spheretracer")]
    public class SphereTraceForwardMaterialNode : AbstractMaterialNode
    {
        private ISubShaderScriptObject subshader;

        protected override bool NeedGeometry
        {
            get { return false; }
        }

        /// <summary>
        /// Base effect source loaded in OnInitialize; every compile combines it with the current
        /// script handler.
        /// </summary>
        private string basecode;

       

        /// <summary>
        /// Full-screen quad taken from the render device; it is drawn in place of any input
        /// geometry.
        /// </summary>
        private DX11Geometry quad;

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
            quad = RenderDevice.Primitives.FullScreenQuad;
        }

        private void subshader_Changed(object sender, EventArgs e)
        {
            this.CompileShader();
        }

        /// <summary>
        /// If compiling fails, the previous instance and binder stay in use.
        /// </summary>
        private void CompileShader()
        {
            var effect = DX11Effect.CompileFromString(this.basecode, this.subshader.Handler);
            if (effect.IsCompiled)
            {
                if (instance != null)
                {
                    this.instance.Dispose();
                    this.instance = null;
                }

                this.instance = new EffectInstance(this.RenderDevice, effect);
                subshader.Bind(this.instance, "", false);
                this.settingsBinder = new SceneGraphSettingsBinder(this.instance);
            }
        }


        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                this.subshader = (ISubShaderScriptObject)instance;
                this.subshader.Changed += new EventHandler(this.subshader_Changed);
                this.subshader.SetTemplate("DistanceFieldColor_Func.fx");
                this.CompileShader();
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                if (this.subshader != null)
                {
                    this.subshader.Changed -= new EventHandler(this.subshader_Changed);
                }
                this.subshader = null;
            }
        }

        protected override bool StaticShader
        {
            get { return false; }
        }

        protected override bool CanRender
        {
            // Without a script no instance has been compiled, so rendering is off.
            get { return this.subshader != null; }
        }

        /// <summary>
        /// Corner buffers reused on each frame; PrepareRender overwrites all four entries before
        /// use.
        /// </summary>
        Vector3[] rfrom = new Vector3[4];
        Vector3[] to = new Vector3[4];

        public override void DrawGeometry(SceneGraphSettings settings, Matrix world, int index)
        {
            SeldaVik.Graphics.Direct3D11.RenderState state = new SeldaVik.Graphics.Direct3D11.RenderState();
            state.DepthStencil = this.RenderDevice.RenderStates.DepthStencil.GetState(SeldaVik.Core.Graphics.DepthStencilStatePreset.DepthEnableStencilDisable);

            // The pushed state is popped right after the draw, so the caller's render states come
            // back unchanged.
            this.RenderContext.RenderStateStack.Push(state);
            this.settingsBinder.ApplyGlobals(settings);
            this.subshader.Apply(this.instance);
            this.instance.ApplyPass(this.RenderContext, 0);
            this.quad.Draw(this.RenderContext);
            this.RenderContext.RenderStateStack.Pop();
        }

        protected override void PrepareRender(SceneGraphSettings settings)
        {
            this.instance.SelectTechnique("Render");
            // Clip-space corners top-left, top-right, bottom-left, bottom-right, at z -1 for the
            // ray starts.
            rfrom[0] = new Vector3(-1, 1.0f, -1);
            rfrom[1] = new Vector3(1, 1.0f, -1);
            rfrom[2] = new Vector3(-1, -1.0f, -1);
            rfrom[3] = new Vector3(1, -1.0f, -1);

            // The same four corners at z 1 for the far ends.
            to[0] = new Vector3(-1, 1.0f, 1);
            to[1] = new Vector3(1, 1.0f, 1);
            to[2] = new Vector3(-1, -1.0f, 1);
            to[3] = new Vector3(1, -1.0f, 1);

            // Inverting the camera's view-projection maps clip-space corners back to world space.
            Matrix inverted = Matrix.Invert(settings.ActiveCamera.ViewProjection);

            for (int i = 0; i < 4; i++)
            {
                rfrom[i] = Vector3.TransformCoordinate(rfrom[i], inverted);
                to[i] = Vector3.TransformCoordinate(to[i], inverted);
                // After unprojecting, to holds far point minus near point, so it becomes a
                // direction whose length is the distance between the two.
                to[i] = to[i] - rfrom[i];
            }

            Vector4[] rayFrom = new Vector4[4];
            Vector4[] rayTo = new Vector4[4];

            for (int i = 0; i < 4; i++)
            {
                rayFrom[i] = new Vector4(rfrom[i].X, rfrom[i].Y,rfrom[i].Z, 1.0f);
                // The direction is packed with w 1, like the origin.
                rayTo[i] = new Vector4(to[i].X, to[i].Y, to[i].Z, 1.0f);
            }

            // The input layout is built once, from the pass 0 signature, and then reused on later
            // frames.
            if (this.quadlayout == null)
            {
                this.quad.ValidateLayout(this.instance.GetPass(0).Description.Signature, ref quadlayout);
            }


            this.quad.Bind(this.RenderContext, quadlayout);
            this.instance.SetBySemantic("RAYFROM", rayFrom);
            this.instance.SetBySemantic("RAYTO", rayTo);

        }

        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        InputLayout quadlayout;
    }
}
