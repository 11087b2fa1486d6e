/*
 * Builds per-pass setters for effect variables that carry known semantics.
 * ProcessTextureShadersActions checks each variable of the effect once and keeps an action only
 * for those with a recognized type name and semantic; the caller invokes these with a
 * TextureShaderContext to push target size, pass and repeat indices, or input textures into the
 * effect.
 */
using System;
using System.Collections.Generic;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graphics.Direct3D11.TextureShaders;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
	public static class TextureEffectActionFactory
	{
		public static List<Action<TextureShaderContext>> ProcessTextureShadersActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
		{
			var texActions = new List<Action<TextureShaderContext>>();

			for (var i = 0; i < effect.VariableCount; i++)
			{
				var act = TryGetTextureShaderContextActions(effect.GetVariableByIndex(i));
				if (act != null) texActions.Add(act);
			}

			return texActions;
		}

		/// <summary>
		/// Returns null when type name and semantic match no case, which tells the caller to skip
		/// the variable; all matching is exact and case-sensitive.
		/// </summary>
		private static Action<TextureShaderContext> TryGetTextureShaderContextActions(EffectVariable effectVar)
		{
			if (effectVar.TypeName == "float2")
			{
				switch (effectVar.Semantic)
				{
					case "TARGETSIZE":
						return ctx => effectVar.TrySetVector2(new SharpDX.Vector2(ctx.OutputSize.Width, ctx.OutputSize.Height));
					case "INVTARGETSIZE":
						// With a width or height of 0 the float reciprocal becomes infinity.
						return ctx => effectVar.TrySetVector2(new SharpDX.Vector2(1.0f / ctx.OutputSize.Width, 1.0f / ctx.OutputSize.Height));
				}
			}

			if (effectVar.TypeName == "int")
			{
				switch (effectVar.Semantic)
				{
					case "PASSINDEX":
						return ctx => effectVar.TrySetInt(ctx.PassIndex);
					case "REPEATINDEX":
						return ctx => effectVar.TrySetInt(ctx.RepeatIndex);
				}
			}

			if (effectVar.TypeName == "float4" && effectVar.Semantic == "TARGETSIZE")
			{
				// Packs size and reciprocal together: 1920 by 1080 gives (1920, 1080, 1/1920,
				// 1/1080).
				return ctx => effectVar.TrySetVector4(new SharpDX.Vector4(ctx.OutputSize.Width, ctx.OutputSize.Height, 1.0f / ctx.OutputSize.Width, 1.0f / ctx.OutputSize.Height));
			}

			if (effectVar.TypeName == "Texture2D")
			{
				switch (effectVar.Semantic)
				{
					case "INITIAL":
						// A missing texture is bound as a zero pointer instead of being skipped.
						return ctx => effectVar.TrySetShaderResource(ctx.InitialTexture != null ? ctx.InitialTexture.View.NativePointer : System.IntPtr.Zero);
					case "PREVIOUS":
						return ctx => effectVar.TrySetShaderResource(ctx.PreviousTexture != null ? ctx.PreviousTexture.View.NativePointer : System.IntPtr.Zero);
					default:
						if (effectVar.Semantic != null && effectVar.Semantic.StartsWith("PASSRESULT"))
						{
							int idx;
							// The number after the prefix picks the pass: PASSRESULT3 reads pass
							// 3, while plain PASSRESULT or a non-numeric suffix fails to parse and
							// yields no action.
							if(int.TryParse(effectVar.Semantic.Replace("PASSRESULT",""), out idx))
							{
								return ctx => effectVar.TrySetShaderResource(ctx.GetPassResult(idx)?.NativePointer ?? System.IntPtr.Zero);
							}
						}
						break;
				}
			}

			return null;
		}
	}
}
