/*
 * Include handler for compiling a host shader together with a sub-shader node. Any system include
 * returns the node's current Code, whatever name is requested. Local includes are read from the
 * directory of hostpath. Initialize must run before a system include is opened, and hostpath must
 * be set before a local one is opened.
 */
using System.IO;
using SeldaVik.Nodes.SceneGraph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Patches
{
	public class SubShaderIncludeHandler : CallbackBase, Include
	{
		SubShaderScriptNode subshader;
		string includepath;
		public string hostpath;
		public void Initialize(SubShaderScriptNode node)
		{
			subshader = node;
			includepath = System.Windows.Forms.Application.StartupPath + "\\includes\\";
		}
		
		
		public void Close(Stream stream)
		{
			if (stream != null)
				stream.Dispose();
		}
		
		public Stream Open(IncludeType type, string fileName, Stream parentStream)
		{
			Stream stream;
			if (type == IncludeType.System) {
				stream = new MemoryStream();
				StreamWriter writer = new StreamWriter(stream);
				writer.Write(subshader.Code);
				writer.Flush();
				stream.Position = 0;
				return stream;
			}
			else {
				string basedir = Path.GetDirectoryName(hostpath);
				string includefilepath = basedir + "\\" + fileName;
				if (File.Exists(includefilepath)) {
					stream = Process(includefilepath);
					return stream;
				} else {
					return null;
				}
			}
		}
		
		Stream Process(string path)
		{
			string content = File.ReadAllText(path);
			MemoryStream stream = new MemoryStream();
			StreamWriter writer = new StreamWriter(stream);
			writer.Write(content);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}
	}
}
