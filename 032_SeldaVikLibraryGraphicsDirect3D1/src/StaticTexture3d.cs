/*
 * Loads a 3D texture from a file parameter into an output data source whenever the path changes or
 * the Reload bang fires. The previous texture is disposed before each attempt, so the output stays
 * null after a failure. Load exceptions are written to the log console. A missing file leaves the
 * output null without a message, and Evaluate does no polling.
 */
using System;
using System.ComponentModel;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using Zio;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[RootPatchNode(SystemName = "flt.library.assimp.statictexture3d", Name = "StaticTexture3d", Category = "Direct3D11", SubCategory = "", Help = "")]
	public class StaticTexture3d : IRootNodeInstance, IDisposable
	{
		private readonly IFlareContext flareContext;
		private readonly FileSystemProvider fileSystemProvider;
		private Direct3D11GraphicsDevice graphicsDevice;
		private INodeParameter<string> file;
		private INodeParameter<bool> reload;
		private IDataSource<Texture3dReadView> current;

		public StaticTexture3d(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider, IFlareContext flareContext)
		{
			this.graphicsDevice = graphicsDevice;
			this.fileSystemProvider = fileSystemProvider;
			this.flareContext = flareContext;
		}

		public void AssignContainer(IRootNodeContainer container)
		{
			current = container.CreateDataSource<Texture3dReadView>(new PropertyMetadata("Output"));
			file = container.CreateParameter("File", "").SetStringType(StringType.File);
			// File and Reload share one handler, so Reload re-reads the current path.
			file.ValueChanged += File_ValueChanged;
			reload = container.CreateParameter("Reload", false).SetBoolBehaviour(BoolBehaviour.Bang);
			reload.ValueChanged += File_ValueChanged;
		}

		private void File_ValueChanged(object sender, EventArgs e)
		{
			if (current.Value != null)
			{
				current.Value.Dispose();
			}
			current.Value = null;
			UPath file_path;
			var fs = fileSystemProvider.ProjectOrRootFileSystem(file.Value, out file_path);
			if (fs.FileExists(file_path))
			{
				try
				{
					byte[] data = fs.ReadAllBytes(file_path);
					unsafe
					{
						// An empty file makes data[0] throw, and the exception is caught and
						// logged like other failures.
						fixed (byte* ptr = &data[0])
						{
							current.Value = graphicsDevice.ResourceFactory.LoadTexture3dFromMemory(new IntPtr(ptr), data.Length);
						}
					}
				}
				catch (Exception ex)
				{
					flareContext.LogConsole.Log(NotificationSeverity.Error, ex.Message);
				}
			}
		}

		public void Evaluate()
		{
		}

		public void Dispose()
		{
			if (current.Value != null)
			{
				current.Value.Dispose();
			}
		}
    }
}
