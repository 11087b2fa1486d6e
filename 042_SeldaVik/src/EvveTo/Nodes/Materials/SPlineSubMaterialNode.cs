/*
 * Draws connected spline geometry as tubes in a deferred material, using an effect compiled from a
 * connected sub-shader script. The compile macros come from the Res setting, the Flat Normals
 * switch and whether a colour palette is connected. The container sink's connect and disconnect
 * events store the spline, palette and sub-shader inputs. Changes to Res or Flat Normals, palette
 * connections, sub-shader connection and the script's own Changed event all call CompileShader,
 * which rebuilds the effect instance and the semantic cache. In embedded mode nothing is compiled;
 * LoadObject supplies stored bytecode instead. Each frame, OnUpdate refreshes the splines,
 * PrepareRender binds their buffers and parameters, and DrawGeometry issues the draw.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using FeralTic.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Nodes.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core;
using SeldaVik.Core.DX11.Rendering;
using SharpDX.Direct3D;
using FeralTic.DX11.Resources;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SplineSub", Category = "Materials", SubCategory="Deffered", SystemName = "flt.dx11.sg.dmat.splinesub")]
    public class SPlineSubMaterialNode : AbstractMaterialNode,IBinaryPersistableNodeInstance
    {
        /// <summary>
        /// The numeric values are the tube resolution written into the TUBE_RES macro;
        /// CompileShader maps the Res index 0, 1 or 2 onto them.
        /// </summary>
        enum eResMode { Three = 3, Four = 4, Six = 6 };

        ISplineGeometryObject splines;
        ISubShaderScriptObject subshader;
        IColorPaletteFactory palette;

        IEnumParameter res;
        INodeParameter<float> tessfactor;
        INodeParameter<float> radius;
        DefferedMaterialPreset material;
        INodeParameter<bool> forceupdate;
        INodeParameter<bool> flatnorm;
        INodeParameter<float> smoothnorm;
        INodeParameter<bool> leftOnly;
        INodeParameter<int> divide;
        INodeParameter<int> offset;
    
       
        /// <summary>
        /// Geometry comes from the connected spline object in DrawGeometry rather than from a
        /// separate geometry input.
        /// </summary>
        protected override bool NeedGeometry
        {
            get { return false; }
        }

        protected override bool CanRender
        {
            // All three are required; the palette is optional and only changes the compiled macros
            // and the bound semantics.
            get { return splines != null && subshader != null && ShaderInstance != null; }
        }

        protected override bool StaticShader
        {
            get
            {
                return false;
            }
        }

        protected override string EffectName
        {
            get
            {
                return "deffered.materials.Splines.spline";
            }
        }

        protected override void OnInitialize()
        {
            // Registers the three input kinds this node accepts from child connections.
            Container.AddHandler<ISubShaderScriptObject>(false);
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.AddHandler<IColorPaletteFactory>(false);

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            res = Container.CreateEnumParameter("Res");
            // The parameter holds an index into this enum, not the enum's numeric value.
            res.SetEnum(new StaticEnum<eResMode>());
            res.ValueChanged += new EventHandler(res_ValueChanged);

            forceupdate = Container.CreateParameter<bool>("Force Update", false);
            // Limited to 0..1 and multiplied by 64 in PrepareRender.
            tessfactor = Container.CreateParameter<float>("Tess Factor", 0.1f).SetLimit(0, 1);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
            material = new DefferedMaterialPreset(this.Container);
            flatnorm = Container.CreateParameter<bool>("Flat Normals", false);
            // Flat Normals feeds the FLAT_NORM macro, so toggling it needs the same recompile as
            // Res.
            flatnorm.ValueChanged += res_ValueChanged;
            divide = Container.CreateParameter<int>("Divider", 1);
            offset = Container.CreateParameter<int>("Offset", 0);
            leftOnly = Container.CreateParameter<bool>("Left Only", false);
            smoothnorm = Container.CreateParameter<float>("Smooth Norm", 0);
            
        }

        void res_ValueChanged(object sender, EventArgs e)
        {
            CompileShader();
        }

        /// <summary>
        /// Any edit to the connected script recompiles the effect.
        /// </summary>
        void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }

        /// <summary>
        /// Each check is independent, so one instance that implements several interfaces fills
        /// every matching slot. Connecting splines does not recompile, because no macro depends on
        /// them.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISplineGeometryObject)
                splines = instance as ISplineGeometryObject;

            if (instance is IColorPaletteFactory)
            {
                palette = instance as IColorPaletteFactory;
                // ENABLE_PALETTE depends on whether a palette is present, so the effect is
                // rebuilt.
                CompileShader();
            }
            if (instance is ISubShaderScriptObject)
            {
                subshader = instance as ISubShaderScriptObject;
                subshader.Changed += new EventHandler(subshader_Changed);
                // The template is set before compiling so that the first compile already uses it.
                subshader.SetTemplate("splineradius.fxh");
                CompileShader();
            }
        }

       

        /// <summary>
        /// On disconnect, the Changed handler is removed so a detached script stops recompiling
        /// this node. Losing the sub-shader does not recompile; CanRender becomes false instead.
        /// Losing the palette recompiles with ENABLE_PALETTE set to 0.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISplineGeometryObject)
                splines = null;
            if (instance is ISubShaderScriptObject)
            {
                if (subshader != null)
                {
                    subshader.Changed -= new EventHandler(subshader_Changed);
                }

                subshader = null;
            }
            if (instance is IColorPaletteFactory)
            {
                palette = null;
                CompileShader();
            }
        }

        /// <summary>
        /// Either compiled from source in CompileShader or loaded from bytecode in LoadObject.
        /// PersistObject reads it.
        /// </summary>
        FeralTic.DX11.DX11Effect effect;

        private void CompileShader()
        {
            // Source compilation needs a connected script and is skipped in embedded mode, where
            // the effect comes from LoadObject.
            if (subshader != null && this.Container.Context.AppMode != AppMode.Embedded)
            {
                int restess;
                // Example: index 1 gives restess 4 and TUBE_RES "4"; every index other than 0 or 1
                // gives 6.
                if (res.Value == 0)
                    restess = (int)eResMode.Three;
                else
                    if (res.Value == 1)
                        restess = (int)eResMode.Four;
                    else
                        restess = (int)eResMode.Six;
                var sim = new ShaderMacro[] { new ShaderMacro("TUBE_RES",restess.ToString()),
                    new ShaderMacro("FLAT_NORM",flatnorm.Value?"1":"0"),
                    new ShaderMacro("ENABLE_PALETTE",palette!=null?"1":"0")};

                // The handler's host path is set to the resolved SplineRadius effect location
                // before the source is compiled through that handler.
                subshader.Handler.hostpath = ShaderManager.Instance.ResolveHostPath("deffered.materials.Splines.SplineRadius");
                var srcs = this.GetMaterialShader("deffered.materials.Splines.SplineRadius");
                effect = FeralTic.DX11.DX11Effect.CompileFromString(srcs, subshader.Handler, sim);


            }


            // Runs in both modes. If the effect is null or failed to compile, the previous
            // instance stays in place.
            if (this.effect != null && this.effect.IsCompiled)
            {
                // The old instance is disposed before it is replaced.
                if (base.instance != null)
                {
                    base.instance.Dispose();
                    base.instance = null;
                }

                instance = new EffectInstance(RenderContext.Device, this.effect);
                // Without a sub-shader, the script is not bound and the semantic cache is not
                // rebuilt.
                if (subshader != null)
                {
                    subshader.Bind(instance, "", false);
                    cache = new RenderSemanticCache();
                    cache.Initialize(effect);
                }

            }
        }

        /// <summary>
        /// Uses the instance and cache built by CompileShader; the spline geometry was already
        /// bound in PrepareRender.
        /// </summary>
        public override void DrawGeometry(Matrix world)
        {
            cache.ApplyGlobals(instance, settings);
            instance.ApplyPass(base.RenderContext, 0);
            ((DX11BaseGeometry)splines.Splines.Geometry).Draw(base.RenderContext);
        }

        /// <summary>
        /// Splines update while the node is enabled, or while it is disabled but Force Update is
        /// set.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            bool update = enabled.Value;
            if (!update)
                update = forceupdate.Value;
            if (splines != null && update)
                splines.Update(this, settings);
        }

        /// <summary>
        /// Example: Tess Factor 0.25 sends 16 as TESSELATIONFACTOR; the 0..1 limit caps it at 64.
        /// </summary>
        protected override void PrepareRender()
        {
            ((DX11BaseGeometry)splines.Splines.Geometry).Bind(settings.RenderContext, null);
            material.ApplySemantic(instance);
            ShaderInstance.SetBySemantic("TESSELATIONFACTOR", tessfactor.Value * 64);
            ShaderInstance.SetBySemantic("CONTROLPOINTSBUFFER", splines.Splines.PositionBuffer.ShaderView);
            ShaderInstance.SetBySemantic("VERTEXPERSPLINE", splines.Splines.VertexCountPerSpline);
            ShaderInstance.SetBySemantic("CONTROLPOINTSPERSPLINE", splines.Splines.ControlPointPerSpline);
            ShaderInstance.SetBySemantic("USERADIUS", splines.Splines.UseRadius);
            ShaderInstance.SetBySemantic("RADIUS", radius.Value);
            ShaderInstance.SetBySemantic("NORMALSMOOTH", smoothnorm.Value);
           
            // Palette semantics are set only when a palette is connected, which matches the
            // ENABLE_PALETTE value used at compile time.
            if (palette != null)
            {
                ShaderInstance.SetBySemantic("COLORPALETTEBUFFER", palette.Palette.Buffer.ShaderView);
                ShaderInstance.SetBySemantic("COLORCOUNT", palette.Palette.Buffer.ElementCount);
                ShaderInstance.SetBySemantic("OFFSET", offset.Value);
                ShaderInstance.SetBySemantic("DIVIDER", divide.Value);
                ShaderInstance.SetBySemantic("LEFTCOLOR", leftOnly.Value);
            }
            // The radius buffer is bound only when the splines supply per-spline radii; USERADIUS
            // tells the shader which radius source to use.
            if (splines.Splines.UseRadius)
                ShaderInstance.SetBySemantic("SPLINERADIUSBUFFER", splines.Splines.RadiusBuffer.ShaderView);
            // The sub-shader applies its own parameters after the node's semantics.
            subshader.Apply(ShaderInstance);
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

        #region IBinaryPersistableNodeInstance Members

        public byte[] PersistObject
        {
            // Returns the compiled bytecode so playback-only mode can load it without the shader
            // compiler; null while no effect has been compiled or loaded.
            get { return (byte[])effect?.ByteCode; }
        }

        /// <summary>
        /// Outside embedded mode the data is ignored. The loaded effect becomes an instance the
        /// next time CompileShader runs, for example when a palette or sub-shader connects.
        /// </summary>
        public void LoadObject(byte[] data)
        {
            if (this.Container.Context.AppMode == AppMode.Embedded)
                effect = DX11Effect.LoadFromByteCode(data);
        }

        #endregion
    }
}
