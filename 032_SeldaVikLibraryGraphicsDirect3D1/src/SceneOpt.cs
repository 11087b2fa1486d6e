/*
 * A static operator that writes renderer choices into the caller's SceneRenderOptions.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[FunctionLibrary("Option")]
	public static class SceneOpt
	{
		[OperatorAttribute(false)]
		[MetadataAttribute("flt.library.graphics.direct3d11.scene.options", "SceneOptions", "Direct3D11",
			SubCategory = "", Author = "node_author", HeaderKey = "layers")]
		public static void Scene(ref SceneRenderOptions output, RenderPath renderPath=RenderPath.Forward, bool enableDepthPrePass=false, bool preferHdr=false, bool forceUnlit=false)
		{
			// Output is passed by ref, so the caller's struct is modified in place. Only these
			// four fields change, and any other option keeps the value it had.
			output.EnableDepthPrepass = enableDepthPrePass;
			output.PreferHdr = preferHdr;
			output.PrefferedRenderPath = renderPath;
			output.ForceUnlit = forceUnlit;
		}
	}
}
