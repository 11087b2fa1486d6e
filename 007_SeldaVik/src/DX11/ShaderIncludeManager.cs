/*
 * D3DCompiler include handler that resolves #include names against configurable directories and
 * hands the compiler each file's text as an in-memory stream. Local includes try ShaderPath first,
 * then AdditionalPath when UseAdditional is set, then DefaultIncludePath. System includes go to
 * the overridable ProcessSystemInclude, which looks only in SysIncludePath. A null return means
 * the file was not found.
 */
using SharpDX;
using SharpDX.D3DCompiler;
using System.IO;
using SeldaVik.Core;
using SeldaVik.DX11;

namespace SeldaVik.DX11
{
	public class ShaderIncludeManager : CallbackBase, Include
	{
		public string DefaultIncludePath {
			get;
			set;
		}
		
		public string ShaderPath {
			get;
			set;
		}
		
		public string SysIncludePath {
			get;
			set;
		}
		
		public string AdditionalPath {
			get;
			set;
		}
		
		public bool UseAdditional {
			get;
			set;
		}
		
		public void Close(Stream stream)
		{
			if (stream != null)
				stream.Dispose();
		}
		
		public Stream Open(IncludeType type, string fileName, Stream parentStream)
		{
			System.IO.Stream stream = null;
			if(type == IncludeType.Local) {
				// Example: ShaderPath fx and fileName common.fxh give fx\common.fxh.
				string fullpath = ShaderPath+"\\"+fileName;
				if(File.Exists(fullpath)) {
					stream = Process(fullpath);
					return stream;
				} else {
					if(UseAdditional) {
						fullpath = AdditionalPath+"\\"+fileName;
						if(File.Exists(fullpath)) {
							stream = Process(fullpath);
							return stream;
						}
					}
					fullpath = DefaultIncludePath+"\\"+fileName;
					if(File.Exists(fullpath)) {
						stream = Process(fullpath);
						return stream;
					} else {
						return null;
					}
				}
			} else {
				stream = this.ProcessSystemInclude(fileName);
				return stream;
			}	
		}
		
		protected virtual Stream ProcessSystemInclude(string fileName)
		{
			string fullpath = SysIncludePath+"\\"+fileName;
			System.IO.Stream stream = null;
			if(File.Exists(fullpath)) {
				stream = Process(fullpath);
				return stream;
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Reads the whole file as text and rewrites it into a MemoryStream through a StreamWriter.
		/// Position is reset to 0 so the compiler reads from the start. The writer is not disposed,
		/// because disposing it would also close the stream.
		/// </summary>
		System.IO.Stream Process(string path)
		{
			string content = File.ReadAllText(path);
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
			writer.Write(content);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}
	}
}
