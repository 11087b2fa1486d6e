/*
 * Copies a 2D texture to the clipboard in the chosen image format through the device's readback
 * pipeline.
 */
using SharpDX.DXGI;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Texture;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporterAttribute()]
	public class WriteTextureClipboard
	{
		Direct3D11GraphicsDevice graphicsDevice;
		
		public WriteTextureClipboard(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
		}
		
		[MetadataAttribute("flt.library.graphics.direct3d11.textures.toclipboard", "WriteTextureToClipboard", "Direct3D11", SubCategory = "Texture2D", Author = "daldetro", Help = "")]
		[OperatorAttribute(true)]
		[FlowControlAttribute("Write", false)]
		public void Apply(Texture2dReadView input, out bool valid, ImageFormat format = ImageFormat.PNG)
		{
			//input==null ignored
			if (input != null)
			{
				valid = graphicsDevice.GraphicsContext.ReadbackPipeline.TryCopyToClipboard(input, format);
			}
			else
			{
				valid = false;
			}
		}
	}
}
