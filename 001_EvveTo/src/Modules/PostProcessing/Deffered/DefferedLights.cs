/*
 * Computes deferred lighting from the albedo, normals and depth textures into a pooled render
 * target, which it builds up in stages. Shadowed directional lights and shadowed spot lights are
 * drawn one at a time as additive full-screen triangles, each after its depth shadow maps are
 * rendered through ShadowMapRequest. Unshadowed directional lights are then drawn the same way
 * onto that target. Point and spot lights without shadows run through tiled compute shaders, and
 * each writes a fresh target that reads the previous one as an accumulation input. OnLoad must run
 * before Process, because it creates every buffer and effect that Process binds.
 */
#region Using directives

using EvveTo.PostProcessing;
using EvveTo.PostProcessing.Lights;
using EvveTo.Rendering.Shadow;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Lights;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

#endregion Using directives

namespace EvveTo.Modules.PostProcessing.Deffered
{
	public class DefferedLights : PostProcessorBase<DefferedLightsSettings>
	{
		/// <summary>
		/// Each shadow-filter mode has its own effect, and Process picks one per light from the
		/// shadow mode setting or that light's override.
		/// </summary>
		private EffectInstance directionalshader;
		private EffectInstance directionalshadershadow;
		private EffectInstance directionalshadershadowchsm;
		private EffectInstance directionalshadershadowdisc;
		private EffectInstance directionalshadershadowbox3;
		private EffectInstance directionalshadershadowbox5;
		private EffectInstance directionalshadershadowbox7;
		private EffectInstance directionalshadershadowbox9;
		private EffectInstance directionalshadershadowgather3;
		private EffectInstance directionalshadershadowgather5;
		private EffectInstance directionalshadershadowgather7;
		private EffectInstance directionalshadershadowgather9;
		/// <summary>
		/// The "add" variants of the spot and point compute effects also read the existing light
		/// target and add to it; the plain variants write lighting from scratch.
		/// </summary>
		private EffectInstance spotshader;
		private EffectInstance spotshaderadd;
		private static EffectInstance spotshadershadow;

		private EffectInstance pointshader;
		private EffectInstance pointshaderadd;

		/// <summary>
		/// These point-light variants read light data from the cbPoints constant buffer instead of
		/// pointlightbuffer; Properties.CBuffer chooses between the two paths.
		/// </summary>
		private EffectInstance pointshadercbuffer;
		private EffectInstance pointshadercbufferadd;		

		/// <summary>
		/// Each structured buffer is created dynamic with room for 1024 lights, and shaders index
		/// into it with LightIndex or loop up to LIGHTCOUNT.
		/// </summary>
		private DX11StructuredBuffer dirlightbuffer;
		private DX11StructuredBuffer spotlightbuffer;
		private DX11StructuredBuffer pointlightbuffer;
		/// <summary>
		/// Sized for 1024 PointLight structs at their marshalled size, matching the capacity of the
		/// structured buffers.
		/// </summary>
		private ConstantBuffer cbPoints;		

		#region Preparings

		/// <summary>
		/// Builds four point-light variants and two spot variants from the one tiled compute entry
		/// point, differing only by macro sets.
		/// </summary>
		private void PrepareComputeShaders()
		{
			//Light Base Pass
			ShaderElement base_element = new ShaderElement("post.lights", "CS_Lights_Tile");
			List<ShaderMacro> macros = new List<ShaderMacro>();
			macros.Add(new ShaderMacro("LIGHT_TYPE", 1));
			macros.Add(new ShaderMacro("ENABLE_SHADOWS", 0));
			macros.Add(new ShaderMacro("LIGHTCOUNT_MODE", 1));
			base_element.Macros = macros.ToArray();

			pointshader = ShaderManager.GetInstance(Device, base_element);
			// The list still holds the base macros, so the add variant is its base set plus
			// LIGHT_ACCUMULATE; Macros is reassigned because ToArray took a snapshot.
			macros.Add(new ShaderMacro("LIGHT_ACCUMULATE", 1));

			base_element.Macros = macros.ToArray();

			pointshaderadd = ShaderManager.GetInstance(Device, base_element);

			//Light CBuffer Pass
			macros.Clear();
			macros.Add(new ShaderMacro("LIGHT_TYPE", 1));
			macros.Add(new ShaderMacro("ENABLE_SHADOWS", 0));
			macros.Add(new ShaderMacro("LIGHTCOUNT_MODE", 1));
			macros.Add(new ShaderMacro("LIGHT_STORAGE_CB", 1));

			base_element.Macros = macros.ToArray();

			pointshadercbuffer = ShaderManager.GetInstance(Device, base_element);
			macros.Add(new ShaderMacro("LIGHT_ACCUMULATE", 1));

			base_element.Macros = macros.ToArray();

			pointshadercbufferadd = ShaderManager.GetInstance(Device, base_element);

			//SpotLight
			macros.Clear();
			macros.Add(new ShaderMacro("LIGHT_TYPE", 2));
			macros.Add(new ShaderMacro("ENABLE_SHADOWS", 0));
			macros.Add(new ShaderMacro("LIGHTCOUNT_MODE", 1));
			base_element.Macros = macros.ToArray();

			spotshader = ShaderManager.GetInstance(Device, base_element);
			macros.Add(new ShaderMacro("LIGHT_ACCUMULATE", 1));

			base_element.Macros = macros.ToArray();

			spotshaderadd = ShaderManager.GetInstance(Device, base_element);
		}

		/// <summary>
		/// The unshadowed and Basic shadow effects are built from macros through ShaderManager; the
		/// filtered shadow modes are loaded from precompiled effect files embedded in this
		/// assembly.
		/// </summary>
		private void PrepareDirectional()
		{	
			ShaderElement element = new ShaderElement("post.lights", "Light_Shadow");
			List<ShaderMacro> sms = new List<ShaderMacro>();
			sms.Add(new ShaderMacro("LIGHT_TYPE", 3));
			sms.Add(new ShaderMacro("ENABLE_SHADOWS", 0));
			sms.Add(new ShaderMacro("LIGHTCOUNT_MODE", 1));
			element.Macros = sms.ToArray();

			directionalshader = ShaderManager.GetInstance(Device, element);

			// The manifest name must match the embedded resource exactly, or
			// GetManifestResourceStream returns null and the BinaryReader constructor throws; the
			// whole stream is read as effect bytecode.
			var a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_chsm.fxc"));
			DX11Effect eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowchsm = new EffectInstance((DxDevice)Device, eff);
			a.Dispose();

			// The element object is reused, now with ENABLE_SHADOWS set to 1, to produce the Basic
			// shadowed variant.
			sms = new List<ShaderMacro>();
			sms.Add(new ShaderMacro("LIGHT_TYPE", 3));
			sms.Add(new ShaderMacro("ENABLE_SHADOWS", 1));
			sms.Add(new ShaderMacro("LIGHTCOUNT_MODE", 1));
			element.Macros = sms.ToArray();

			directionalshadershadow = ShaderManager.GetInstance(Device, element);

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfdisc.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowdisc = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfbox3.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowbox3 = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfbox5.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowbox5 = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfbox7.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowbox7 = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfbox9.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowbox9 = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfgather3.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowgather3 = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfgather5.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowgather5 = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfgather7.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowgather7 = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();

			a = new BinaryReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvveTo.Shaders.compiled.post.lightengine.directional_shadow_pcfgather9.fxc"));
			eff = DX11Effect.LoadFromByteCode(a.ReadBytes((int)a.BaseStream.Length));
			directionalshadershadowgather9 = new EffectInstance((DxDevice)Device, eff);

			a.Dispose();
		}

		/// <summary>
		/// Creates the single shadowed spot effect, using the same pixel entry point as the
		/// directional shadow effect with LIGHT_TYPE 2.
		/// </summary>
		private void PrepareSpot()
		{
			ShaderElement element = new ShaderElement("post.lights", "Light_Shadow");
			List<ShaderMacro> sms = new List<ShaderMacro>();
			sms.Add(new ShaderMacro("LIGHT_TYPE", 2));
			sms.Add(new ShaderMacro("ENABLE_SHADOWS", 1));
			sms.Add(new ShaderMacro("LIGHTCOUNT_MODE", 1));
			element.Macros = sms.ToArray();

			spotshadershadow = ShaderManager.GetInstance(Device, element);
		}

		#endregion Preparings

		/// <summary>
		/// The G-buffer inputs and camera must be set before Process; their sizes and format also
		/// size every target that Process locks.
		/// </summary>
		public IDxTexture2D AlbedoTexture { private get; set; }

		public IDxTexture2D NormalsTexture { private get; set; }

		public DX11DepthStencil DepthTexture { private get; set; }

		public LightCollector LightCollector { get; set; }

		/// <summary>
		/// Shadowed directional lights; a light with more than one camera gets one shadow map per
		/// camera, bound together as an array.
		/// </summary>
		public List<DirectionalLightShadow> DirectionalShadow { get; set; }

		public ICameraObject Camera { private get; set; }

		/// <summary>
		/// Raised once per shadow map while its depth target is bound, so subscribers can draw
		/// shadow casters from the given camera.
		/// </summary>
		public event EventHandler<ShadowMapRenderArgs> ShadowMapRequest;

		/// <summary>
		/// Creates the light buffers first, then compiles or loads every effect variant that
		/// Process can choose.
		/// </summary>
		protected override void OnLoad()
		{
			DirectionalShadow = new List<DirectionalLightShadow>();
			dirlightbuffer = DX11StructuredBuffer.CreateDynamic<DirectionalLight>((DxDevice)Device, 1024);
			spotlightbuffer = DX11StructuredBuffer.CreateDynamic<SpotLight>((DxDevice)Device, 1024);
			pointlightbuffer = DX11StructuredBuffer.CreateDynamic<PointLight>((DxDevice)Device, 1024);
			cbPoints = new ConstantBuffer((DxDevice)Device, 1024 * Marshal.SizeOf(typeof(PointLight)));
			PrepareComputeShaders();
			PrepareDirectional();
			PrepareSpot();
		}

		/// <summary>
		/// Returns the lit target still locked from the resource pool, or null when every light
		/// list is empty and no stage ran.
		/// </summary>
		public override DX11RenderTarget2D Process(RenderContext context)
		{
			bool isphong = false;

			Matrix InverseView = Camera.InverseView;
			Matrix Projection = Camera.Projection;

			DX11RenderTarget2D target = null;

			// Additive blending lets each full-screen light draw add onto the target; this state
			// stays pushed until the end of the method.
			RenderState processstate = new RenderState();
			processstate.Blend = Device.BlendStates.Additive;

			if (!isphong)
			{
				// With isphong fixed at false, depth testing is disabled and only the colour
				// target is pushed in each stage.
				processstate.DepthStencil = Device.DepthStencilStates.Disabled;
			}
			else
			{
				processstate.DepthStencil = Device.DepthStencilStates.StencilLess;
			}
			context.RenderStateStack.Push(processstate);

			// Records whether the target already holds lighting, so compute stages choose
			// accumulate variants and bind the previous target.
			bool useAdd = false;

			if (DirectionalShadow.Count > 0)
			{
				//While rendering the composite tec, let us generate the shadow maps.
				//We dunno how many renderings we will have

				//Step 1.Write directional lights to at-once to gpu
				dirlightbuffer.WriteData<DirectionalLight>(context, DirectionalShadow.Select(dls => dls.Light).ToArray());
				
				//Step 2.Start looping
				if (target == null)
				{
					// The first stage that draws locks a target sized and formatted like the
					// albedo texture and clears it to black with alpha 1; later stages reuse it.
					target = Device.ResourcePool.LockRenderTarget(AlbedoTexture.Width, AlbedoTexture.Height, AlbedoTexture.Format).Element;
					target.Clear(context, new Color4(0f, 0, 0, 1));
				}
				
				for (int i = 0; i < DirectionalShadow.Count; i++)
				{
					// A per-light override replaces the global shadow mode only when OverrideMode
					// is set.
					var so = DirectionalShadow[i].Override;

					EffectInstance stp = directionalshadershadow;
					eShadowMode esm = this.Properties.ShadowMode;
					if (so != null && so.OverrideMode)
					{
						esm = so.ShadowMode;
					}
					
					// Any mode without a case keeps the Basic shadow effect assigned above.
					switch (esm)
					{
						case eShadowMode.Basic:
							stp = directionalshadershadow;
							break;
						case eShadowMode.CHSM:
							stp = directionalshadershadowchsm;
							break;
						case eShadowMode.PcfBox3x3:
							stp = directionalshadershadowbox3;
							break;
						case eShadowMode.PcfBox5x5:
							stp = directionalshadershadowbox5;
							break;
						case eShadowMode.PcfBox7x7:
							stp = directionalshadershadowbox7;
							break;
						case eShadowMode.PcfBox9x9:
							stp = directionalshadershadowbox9;
							break;
						case eShadowMode.PcfDisc:
							stp = directionalshadershadowdisc;
							break;
						case eShadowMode.PcfGather3x3:
							stp = directionalshadershadowgather3;
							break;
						case eShadowMode.PcfGather5x5:
							stp = directionalshadershadowgather5;
							break;
						case eShadowMode.PcfGather7x7:
							stp = directionalshadershadowgather7;
							break;
						case eShadowMode.PcfGather9x9:
							stp = directionalshadershadowgather9;
							break;
						default:
							break;
					}

					DirectionalLightShadow light = DirectionalShadow[i];
					ICameraObject cam = DirectionalShadow[i].Camera[0];

					int shadowwidth = this.Properties.ShadowSizeX;
					int shadowheigh = this.Properties.ShadowSizeY;

					// The override size applies only when both sides are positive; for example 0
					// by 2048 keeps the global ShadowSizeX by ShadowSizeY.
					if (so != null)
					{
						if (so.Size.Width > 0 && so.Size.Height > 0)
						{
							shadowwidth = so.Size.Width;
							shadowheigh = so.Size.Height;
						}
					}

					//Step 2.1.First generate the shadow map
					context.ClearPipelineStages();
					bool isCascaded = light.Camera.Count > 1;
					// Each map is a pooled depth target locked by RenderShadowMap, and stays
					// locked until the draw below has used it.
					DX11DepthStencil[] stencils = new DX11DepthStencil[light.Camera.Count];
					for (int c = 0; c < stencils.Length; c++)
					{
						stencils[c] = RenderShadowMap(context, shadowwidth, shadowheigh, light.Camera[c]);
					}
					
					//Step 2.2.Start applying
					if (isphong)
					{
						context.RenderTargetStack.Push(DepthTexture, true, target);
					}
					else
					{
						context.RenderTargetStack.Push(target);
					}
					
					// Index i matches the order of the upload above, so the shader reads this
					// entry's light; the light matrices come from the first camera only.
					stp.SetByName("LightIndex", i);
					stp.SetByName("tLV", cam.View);
					stp.SetByName("tLVP", cam.ViewProjection);
					stp.GetVariableBySemantic("SHADOWMAPTEXTURE").AsShaderResource().SetResourceArray(stencils.Select(sm => sm.ShaderView).ToArray());
					stp.SetByName("tIV", InverseView);
					stp.SetByName("tP", Camera.Projection);
					stp.SetBySemantic("ALBEDOTEXTURE", AlbedoTexture.ShaderView);
					stp.SetBySemantic("NORMALSTEXTURE", NormalsTexture.ShaderView);
					stp.SetBySemantic("DEPTHTEXTURE", DepthTexture.ShaderView);
					// Binds the brdf interface to the class instance named after the BRDF setting,
					// so the effect must define an instance with exactly that name.
					stp.Effect.GetVariableByName("brdf").AsInterface().ClassInstance = stp.Effect.GetVariableByName(this.Properties.BRDF.ToString()).AsClassInstance();
					stp.SetBySemantic("DIRECTIONALLIGHTBUFFER", dirlightbuffer.ShaderView);

					// Bias and sun width can be overridden per light, while shadow strength always
					// comes from the global settings.
					float bias = this.Properties.ShadowBias;
					if (so != null && so.OverrideBias) { bias = so.Bias; }
					stp.SetByName("bias", bias);
					stp.SetByName("ShadowStrength", this.Properties.ShadowStrength);
					float w = this.Properties.ShadowWidth;
					if (so != null && so.OverrideWidth) { w = so.Width; }
					stp.SetByName("SunWidth", w);
					Device.Primitives.ApplyFullTriVS(context);
					stp.ApplyPass(context);
					Device.Primitives.FullScreenTriangle.Draw(context);
					
					//Release slots
					for (int mu = 0; mu < stencils.Length; mu++)
					{
						Device.ResourcePool.Unlock(stencils[mu]);
					}
					// Popping here matters because the next light's RenderShadowMap pushes its own
					// depth target and clears the pipeline.
					context.RenderTargetStack.Pop();
				}
				useAdd = true;
			}

			// Every shadowed spot light is uploaded first, but inside the loop the buffer is
			// overwritten with just the light being drawn.
			if (LightCollector.ShadowSpotLights.Count > 0)
			{
				//Step 2.Execute TEC per spot light
				EffectInstance cs = spotshadershadow;
				//Step 3.Write spot lights to at-once to gpu
				spotlightbuffer.WriteData<SpotLight>(context, LightCollector.ShadowSpotLights.Items.InternalArray, LightCollector.ShadowSpotLights.Count);
				if (target == null)
				{
					target = Device.ResourcePool.LockRenderTarget(AlbedoTexture.Width, AlbedoTexture.Height, AlbedoTexture.Format).Element;
					target.Clear(context, new Color4(0f, 0, 0, 1));
				}
				for (int i = 0; i < LightCollector.ShadowSpotLights.Count; i++)
				{
					//Step 4.First generate the shadow map
					SpotLight light = LightCollector.ShadowSpotLights.ItemAt(i);

					// The shadow camera spans from a fixed near plane of 0.02 to the light's
					// attenuation end, so the map covers only the lit range; spot maps always use
					// the global shadow size.
					CameraObject cam = new CameraObject()
					{
						FarPlane = light.AttenuationEnd,
						NearPlane = 0.02f,
						Projection = light.ProjectionLH(0.02f, light.AttenuationEnd),
						View = light.ViewLH,
					};

					// The initializer does not set ViewProjection, so it is built here as View
					// times Projection and then used for both the shadow render and tLVP.
					cam.ViewProjection = cam.View * cam.Projection;
					var sm = RenderShadowMap(context, this.Properties.ShadowSizeX, this.Properties.ShadowSizeY, cam);

					// The light is moved by the main camera view only after the shadow camera was
					// built from its untransformed values, so this order must stay.
					Matrix view = Camera.View;
					light.Transform(ref view);
					
					
					spotlightbuffer.WriteData<SpotLight>(context, new SpotLight[] { light });

					//Step 3.Start applying
					if (isphong)
					{
						context.RenderTargetStack.Push(DepthTexture, true, target);
					}
					else
					{
						context.RenderTargetStack.Push(target);
					}

					// The buffer written just above holds only this light, so it is read at index 0.
					cs.SetByName("LightIndex", 0);
					cs.SetByName("tLV", cam.View);
					cs.SetByName("tLVP", cam.ViewProjection);
					cs.SetBySemantic("SHADOWMAPTEXTURE", sm.ShaderView);
					cs.SetByName("tIV", InverseView);
					cs.SetByName("tP", Projection);
					cs.SetBySemantic("ALBEDOTEXTURE", AlbedoTexture.ShaderView);
					cs.SetBySemantic("NORMALSTEXTURE", NormalsTexture.ShaderView);
					cs.SetBySemantic("DEPTHTEXTURE", DepthTexture.ShaderView);
					cs.Effect.GetVariableByName("brdf").AsInterface().ClassInstance = cs.Effect.GetVariableByName(this.Properties.BRDF.ToString()).AsClassInstance();
					cs.SetBySemantic("SPOTLIGHTBUFFER", spotlightbuffer.ShaderView);
					cs.SetByName("bias", this.Properties.ShadowBias);
					cs.SetByName("ShadowStrength", this.Properties.ShadowStrength);
					cs.SetByName("SunWidth", this.Properties.ShadowWidth);
					Device.Primitives.ApplyFullTriVS(context);
					cs.ApplyPass(context);
					Device.Primitives.FullScreenTriangle.Draw(context);
					
					//Release slots
					Device.ResourcePool.Unlock(sm);
					context.RenderTargetStack.Pop();
				}
				useAdd = true;
			}
			
			context.CleanUpPS();
			var ld = LightCollector.DirectionalLights;
			// Unshadowed directional lights share one upload and one set of bindings; only
			// LightIndex changes between the full-screen draws.
			if (ld.Count > 0)
			{
				//Step 2.Execute TEC per directional light
				
				//Step 3.Write directional lights to at-once to gpu
				dirlightbuffer.WriteData<DirectionalLight>(context, ld.InternalArray, ld.Count);
				if (target == null)
				{
					target = Device.ResourcePool.LockRenderTarget(AlbedoTexture.Width, AlbedoTexture.Height, AlbedoTexture.Format).Element;
					target.Clear(context, new Color4(0f, 0, 0, 1));
				}
				//Step 4.Start applying
				if (isphong)
				{
					context.RenderTargetStack.Push(DepthTexture, true, target);
				}
				else
				{
					context.RenderTargetStack.Push(target);
				}
				directionalshader.SetByName("tIV", Camera.InverseView);
				directionalshader.SetByName("tP", Camera.Projection);
				ApplyTextures(directionalshader);

				directionalshader.BindClass(this.Properties.BRDF.ToString(), "brdf");
				directionalshader.SetBySemantic("DIRECTIONALLIGHTBUFFER", dirlightbuffer.ShaderView);
				for (int i = 0; i < ld.Count; i++)
				{
					directionalshader.SetByName("LightIndex", i);
					Device.Primitives.ApplyFullTriVS(context);
					directionalshader.ApplyPass(context);
					Device.Primitives.FullScreenTriangle.Draw(context);
				}
				context.RenderTargetStack.Pop();
				useAdd = true;
			}
			var lp = LightCollector.PointLights;
			if (lp.Count > 0)
			{				
				// Both paths run the same tiled compute pass and differ only in where the shader
				// reads point light data.
				if (this.Properties.CBuffer)
				{
					cbPoints.WriteData<PointLight>(context.Context, lp.InternalArray, lp.Count);
					EffectInstance cs = useAdd ? pointshadercbufferadd : pointshadercbuffer;
					// The compute pass writes a new target through its unordered view while
					// reading the old target as ACCUMULATIONTEXTURE, because Direct3D 11 cannot
					// bind one resource as both input and output.
					DX11RenderTarget2D target2 = Device.ResourcePool.LockRenderTarget(AlbedoTexture.Width, AlbedoTexture.Height,AlbedoTexture.Format).Element;
					ApplyTextures(cs);
					if (useAdd) { cs.SetBySemantic("ACCUMULATIONTEXTURE", target.ShaderView); }
					PrepareCS(cs, lp.Count);
					cs.Effect.GetConstantBufferByName("cbLightData").SetConstantBuffer(cbPoints.Buffer);
					cs.SetBySemantic("BACKBUFFER", target2.UnorderedView);
					
					cs.ApplyPass(context);
					// Dispatches one group per 16-pixel tile, rounded up; for example 1920 by 1080
					// gives 1935/16 = 120 and 1095/16 = 68 groups.
					context.Context.Dispatch((AlbedoTexture.Width + 15) / 16, (AlbedoTexture.Height + 15) / 16, 1);
					context.CleanUpCS();
					// target is null only when this is the first stage to run; otherwise the old
					// target is unlocked once it has been read and replaced.
					if (target != null)
					{
						Device.ResourcePool.Unlock(target);
					}
					target = target2;
					useAdd = true;
				}
				else
				{
					// Structured-buffer path: light data goes to pointlightbuffer, and the rest
					// matches the constant-buffer path above.
					pointlightbuffer.WriteData<PointLight>(context, lp.InternalArray, lp.Count);
					EffectInstance cs = useAdd ? pointshaderadd : pointshader;
					DX11RenderTarget2D target2 = Device.ResourcePool.LockRenderTarget(AlbedoTexture.Width, AlbedoTexture.Height,AlbedoTexture.Format).Element;
					ApplyTextures(cs);
					if (useAdd) { cs.SetBySemantic("ACCUMULATIONTEXTURE", target.ShaderView); }
					PrepareCS(cs, lp.Count);
					cs.SetBySemantic("POINTLIGHTBUFFER", pointlightbuffer.ShaderView);
					cs.SetBySemantic("BACKBUFFER", target2.UnorderedView);
					cs.ApplyPass(context);
					context.Context.Dispatch((AlbedoTexture.Width + 15) / 16, (AlbedoTexture.Height + 15) / 16, 1);
					context.CleanUpCS();
					if (target != null)
					{
						Device.ResourcePool.Unlock(target);
					}
					target = target2;
					useAdd = true;
				}				
			}
			// The last compute stage follows the same ping-pong as the point lights, choosing the
			// add variant if any earlier stage produced output.
			var ls = LightCollector.SpotLights;
			if (ls.Count > 0)
			{
				//Step 3.Write spot lights to at-once to gpu
				spotlightbuffer.WriteData<SpotLight>(context, ls.InternalArray, ls.Count);
				
					EffectInstance cs = useAdd ? spotshaderadd : spotshader;
					DX11RenderTarget2D target2 = Device.ResourcePool.LockRenderTarget(AlbedoTexture.Width, AlbedoTexture.Height, AlbedoTexture.Format).Element;
					ApplyTextures(cs);
					if (useAdd) { cs.SetBySemantic("ACCUMULATIONTEXTURE", target.ShaderView); }
					PrepareCS(cs, ls.Count);
					cs.SetBySemantic("SPOTLIGHTBUFFER", spotlightbuffer.ShaderView);
					cs.SetBySemantic("BACKBUFFER", target2.UnorderedView);
					
					cs.ApplyPass(context);
					context.Context.Dispatch((AlbedoTexture.Width + 15) / 16, (AlbedoTexture.Height + 15) / 16, 1);
					context.CleanUpCS();
					if (target != null)
					{
						Device.ResourcePool.Unlock(target);
					}
					target = target2;
				
				
			}
			
			// Pops the additive blend and depth state pushed before the first stage.
			context.RenderStateStack.Pop();
			context.CleanUpPS();
			return target;
		}

		/// <summary>
		/// Releases the effect instances and GPU buffers that OnLoad created, so it expects OnLoad
		/// to have run.
		/// </summary>
		public override void Dispose()
		{
			directionalshader.Dispose();
			directionalshadershadow.Dispose();
			directionalshadershadowchsm.Dispose();
			directionalshadershadowdisc.Dispose();
			directionalshadershadowbox3.Dispose();
			directionalshadershadowbox5.Dispose();
			directionalshadershadowbox7.Dispose();
			directionalshadershadowbox9.Dispose();
			directionalshadershadowgather3.Dispose();
			directionalshadershadowgather5.Dispose();
			directionalshadershadowgather7.Dispose();
			directionalshadershadowgather9.Dispose();
			cbPoints.Dispose();

			spotshader.Dispose();
			spotshaderadd.Dispose();

			pointshader.Dispose();
			pointshaderadd.Dispose();


			pointshadercbuffer.Dispose();
			pointshadercbufferadd.Dispose();

			dirlightbuffer.Dispose();
			spotlightbuffer.Dispose();
			pointlightbuffer.Dispose();
		}

		#region Prepare & Finalizing

		/// <summary>
		/// Binds the G-buffer inputs by semantic; the unshadowed directional stage and every
		/// compute stage use this helper.
		/// </summary>
		private void ApplyTextures(EffectInstance instance)
		{
			instance.SetBySemantic("ALBEDOTEXTURE", AlbedoTexture.ShaderView);
			instance.SetBySemantic("NORMALSTEXTURE", NormalsTexture.ShaderView);
			instance.SetBySemantic("DEPTHTEXTURE", DepthTexture.ShaderView);
		}

		/// <summary>
		/// LIGHTCOUNT tells the shader how many buffer entries are valid, since the buffers have
		/// room for 1024; near and far planes go in x and y, with z set to 0 and w to 1.
		/// </summary>
		private void PrepareCS(EffectInstance instance, int lightcount)
		{
			instance.SetBySemantic("LIGHTCOUNT", lightcount);
			instance.SetBySemantic("TARGETSIZE", new Vector2(AlbedoTexture.Width, AlbedoTexture.Height));
			instance.SetByName("tP", Camera.Projection);
			instance.SetByName("mCameraNearFar", new Vector4(Camera.NearPlane, Camera.FarPlane, 0, 1));
			instance.BindClass(this.Properties.BRDF.ToString(), "brdf");
		}

		#endregion Prepare & Finalizing

		#region Shadow Rendering

		/// <summary>
		/// Locks a single-sample 32-bit float depth target of w by h, clears it, and binds it as
		/// the only target under a default render state. If there is no subscriber, the map is
		/// returned just cleared. Both stacks are popped and the pipeline cleared, and the caller
		/// must unlock the returned map after use.
		/// </summary>
		private DX11DepthStencil RenderShadowMap(RenderContext context, int w, int h, ICameraObject camera)
		{
			DX11DepthStencil stencil = Device.ResourcePool.LockDepth(w, h, new SampleDescription(1, 0), eDepthFormat.D32_Float).Element;
			stencil.Clear(context, true, true);
			context.RenderTargetStack.Push(stencil, false);
			context.RenderStateStack.Push(new RenderState());
			if (ShadowMapRequest != null)
			{
				ShadowMapRequest.Invoke(this, new ShadowMapRenderArgs(stencil, camera));
			}
			context.RenderTargetStack.Pop();
			context.RenderStateStack.Pop();
			context.ClearPipelineStages();
			return stencil;
		}

		#endregion Shadow Rendering
	}
}
