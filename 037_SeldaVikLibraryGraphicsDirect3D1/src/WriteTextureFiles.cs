/*
 * Saves 1D, 2D or 3D textures to files through DirectXTexLib, with one Apply overload per texture
 * dimension. Each overload reports success in valid and turns both a null input and any exception
 * during saving into false. Only the 2D overload offers block compression.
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
	public class WriteTextureFiles
	{
		IFileSystem fileSystem;
		Direct3D11GraphicsDevice graphicsDevice;
		
		public WriteTextureFiles(Direct3D11GraphicsDevice graphicsDevice, IFileSystem fileSystem)
		{
			this.graphicsDevice = graphicsDevice;
			this.fileSystem = fileSystem;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.textures.tofile", "WriteTextureToFile", "Direct3D11", SubCategory = "Texture2D", Author = "daldetro", Help = "")]
		[OperatorAttribute(true)]
		[FlowControlAttribute("Write", false)]
		public void Apply(Texture2dReadView input, out bool valid, [StringTypeAttribute(StringType.FileSave)] string path = "file.jpg", bool compress = false, DdsBlockType blockType = DdsBlockType.BC1)
		{
			if (input != null)
			{
				// Any exception from the save, such as a path that cannot be written, is caught
				// and reported as valid false.
				try
				{
					if (compress)
					{
						DirectXTexLib.SaveToFileBlockCompressed(graphicsDevice, input, path, blockType);
					}
					else
					{
						DirectXTexLib.SaveToFile(graphicsDevice, input, path);
					}
					
					// Set only after the save call returned without throwing.
					valid = true;
				}
				catch
				{
					valid = false;
				}
			}
			else
			{
				valid = false;
			}
		}
		
		[MetadataAttribute("flt.library.graphics.direct3d11.textures.tofile3d", "WriteTextureToFile", "Direct3D11", SubCategory = "Texture3D", Author = "daldetro", Help = "")]
		[OperatorAttribute(true)]
		[FlowControlAttribute("Write", false)]
		public void Apply(Texture3dReadView input, out bool valid, [StringTypeAttribute(StringType.FileSave)] string path = "file.dds")
		{
			if (input != null)
			{
				try
				{
					// Same success rule as the 2D overload: true only if SaveToFile returns
					// without an exception.
					DirectXTexLib.SaveToFile(graphicsDevice, input, path);
					valid = true;
				}
				catch
				{
					valid = false;
				}
			}
			else
			{
				valid = false;
			}
		}
		
		[MetadataAttribute("flt.library.graphics.direct3d11.textures.tofile1d", "WriteTextureToFile", "Direct3D11", SubCategory = "Texture1D", Author = "daldetro", Help = "")]
		[OperatorAttribute(true)]
		[FlowControlAttribute("Write", false)]
		public void Apply(Texture1dReadView input, out bool valid, [StringTypeAttribute(StringType.FileSave)] string path = "file.dds")
		{
			if (input != null)
			{
				try
				{
					DirectXTexLib.SaveToFile(graphicsDevice, input, path);
					valid = true;
				}
				catch
				{
					valid = false;
				}
			}
			else
			{
				valid = false;
			}
		}
	}
}
