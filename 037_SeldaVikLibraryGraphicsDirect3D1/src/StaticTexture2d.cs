/*
 * A root patch node that loads one 2D texture, always with mips, whenever its File or Reload
 * parameter changes. It publishes the result through an output data source. AssignContainer must
 * run first because it creates the output and parameters and wires both change events to the same
 * handler. All loading happens inside that handler on the thread raising the event, so Evaluate
 * has nothing to do.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using Zio;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	/// <summary>
	/// A simple texturereader
	/// </summary>
	[RootPatchNodeAttribute(SystemName = "flt.library.assimp.statictexture2d", Name = "StaticTexture2d", Category = "Assimp", SubCategory = "", Author = "daldetro", Help = "")]
	public class StaticTexture2d : IRootNodeInstance
	{
		readonly FileSystemProvider fileSystemProvider;
		Direct3D11GraphicsDevice graphicsDevice;
		
		INodeParameter<string> file;
		INodeParameter<bool> reload;
		IDataSource<Texture2dReadView> current;

		public StaticTexture2d(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
		{
			this.graphicsDevice = graphicsDevice;
			this.fileSystemProvider = fileSystemProvider;
		}
		
		public void AssignContainer(IRootNodeContainer container)
		{
			// The output has to exist before any handler can fire, because File_ValueChanged reads
			// and writes current.Value.
			current = container.CreateDataSource<Texture2dReadView>(new PropertyMetadata("Output", 0));
			file = container.CreateParameter("File", "").SetStringType(StringType.FileName);
			// File and Reload share one handler, so changing the file or pressing reload both
			// dispose the current texture and load again.
			file.ValueChanged += File_ValueChanged;
			reload = container.CreateParameter("Reload", false).SetBoolBehaviour(BoolBehaviour.Button);
			reload.ValueChanged += File_ValueChanged;
		}
		
		unsafe void File_ValueChanged(object sender, EventArgs e)
		{
			// The previous texture is released and the output cleared first. A missing or
			// unreadable file therefore leaves the output null rather than stale.
			if (current.Value != null) current.Value.Dispose();
			current.Value = null;
			
			var fileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Resource);
			var upath = fileSystem.ConvertPathFromInternal(file.Value);
			
			// A missing file is skipped silently. Read and decode errors are caught below and
			// their message is written to the console.
			if (fileSystem.FileExists(upath))
			{
				try
				{
					byte[] bytes = fileSystem.ReadAllBytes(upath);
					
					// An empty file throws on &bytes[0]. The exception is caught and printed, and
					// the output stays null.
					fixed(byte* p = &bytes[0])
					{
						// Unlike the file loaders, this overload also receives the file name, and
						// mip generation is always on.
						var tex = graphicsDevice.ResourceFactory.LoadTexture2dFromMemory(file.Value, (IntPtr)p, bytes.Length, true);
						
						current.Value = tex;
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
			}
		}
		
		/// <summary>
		/// Empty because the texture is loaded only when a parameter value changes, never per
		/// frame.
		/// </summary>
		public void Evaluate() {}

		public void Dispose()
		{
			if (current.Value != null) current.Value.Dispose();
		}
	}
}
