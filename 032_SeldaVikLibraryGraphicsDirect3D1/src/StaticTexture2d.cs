/*
 * Loads a 2D texture from a file parameter into an output data source. It reloads when the path
 * changes, when the Reload bang fires, or, with Auto Reload on, when the file's last-modified time
 * changes. Each load first removes the previous error notification and disposes the previous
 * texture. The output is therefore null during loading and stays null on failure. Failures are
 * reported as error notifications rather than thrown.
 */
using System;
using System.ComponentModel;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using Zio;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[RootPatchNode(SystemName = "flt.library.assimp.statictexture2d", Name = "StaticTexture2d", Category = "Direct3D11", SubCategory = "", Help = "")]
	public class StaticTexture2d : IRootNodeInstance, IDisposable
	{
		private readonly ISystemNotification systemNotification;
		private readonly FileSystemProvider fileSystemProvider;
		private Direct3D11GraphicsDevice graphicsDevice;
		private INodeParameter<string> file;
		private INodeParameter<bool> reload;
		private INodeParameter<bool> autoReload;
		private IDataSource<Texture2dReadView> current;
		private DateTime fileDate;
		private INotification error;

		public StaticTexture2d(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider, ISystemNotification systemNotification)
		{
			this.graphicsDevice = graphicsDevice;
			this.fileSystemProvider = fileSystemProvider;
			this.systemNotification = systemNotification;
		}

		public void AssignContainer(IRootNodeContainer container)
		{
			current = container.CreateDataSource<Texture2dReadView>(new PropertyMetadata("Output"));
			file = container.CreateParameter("File", "").SetStringType(StringType.File);
			// The path and the Reload bang share one handler, so a bang repeats the load for the
			// current path.
			file.ValueChanged += File_ValueChanged;
			reload = container.CreateParameter("Reload", false).SetBoolBehaviour(BoolBehaviour.Bang);
			reload.ValueChanged += File_ValueChanged;
			autoReload = container.CreateParameter("Auto Reload", false);
		}

		private void File_ValueChanged(Object sender, EventArgs e)
		{
			if (error != null)
			{
				systemNotification.RemoveNotification(this, error);
				error = null;
			}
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
	                    // An empty file makes data[0] throw. The exception is caught below and
	                    // reported like any other load failure.
	                    fixed (byte* ptr = &data[0])
	                    {
		                    current.Value = graphicsDevice.ResourceFactory.LoadTexture2dFromMemory(new IntPtr(ptr), data.Length, true);
                        }
                    }

                    DateTime date;
                    // The timestamp is recorded only after a successful load, and Evaluate
                    // compares against it.
                    if (fs.TryGetLastModified(file_path, out date))
                    {
	                    fileDate = date;
                    }
				}
				catch (Exception ex)
				{
					error = new Notification(NotificationSeverity.Error, this.file.Value + " : " + ex.Message);
					systemNotification.AddNotification(this, error);
				}
			}
			else
			{
				error = new Notification(NotificationSeverity.Error, file.Value + " does not exists");
				systemNotification.AddNotification(this, error);
			}
		}

		public void Evaluate()
		{
			// Polling runs only while a texture is loaded. After a failed load it stops until the
			// path changes or Reload fires.
			if (autoReload.Value && current.Value != null)
			{
				UPath file_path;
				var fs = fileSystemProvider.ProjectOrRootFileSystem(file.Value, out file_path);
				DateTime date;
				if (fs.TryGetLastModified(file_path, out date))
				{
					// Any difference, earlier or later, triggers a full reload.
					if (date != fileDate)
					{
						File_ValueChanged(this, EventArgs.Empty);
					}
				}
			}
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
