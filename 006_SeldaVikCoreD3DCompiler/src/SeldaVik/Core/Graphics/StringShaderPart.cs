/*
 * Two IShaderPart sources of include text, which an include handler matches by IncludeName. One
 * reads its code from a file each time Code is read; the other returns a fixed string given at
 * construction.
 */
using System.Collections.Generic;
using System.Linq;

using Zio;

namespace SeldaVik.Core.Graphics
{
    public class FileSystemShaderPart : IShaderPart
    {
        private readonly IFileSystem readFileSystem;
        private readonly string includeName;
        private readonly UPath path;
        private readonly IReadOnlyList<ShaderDefine> defines;

        public FileSystemShaderPart(IFileSystem readFileSystem, string includeName, UPath path, params ShaderDefine[] defines)
        {
            this.readFileSystem = readFileSystem;
            this.includeName = includeName;
            this.path = path;
            this.defines = defines;
        }

        public string IncludeName => this.includeName;

        /// <summary>
        /// Nothing is cached here: the file is read again on every access, so later edits on disk
        /// are seen by later compilations.
        /// </summary>
        public string Code => this.readFileSystem.ReadAllText(this.path);
    }

    public class StringShaderPart : IShaderPart
    {
        private readonly string includeName;
        private readonly string code;
        private readonly IReadOnlyList<ShaderDefine> defines;

        public StringShaderPart(string includeName, string code, params ShaderDefine[] defines)
        {
            this.includeName = includeName;
            this.code = code;
            // The define array is copied, so later changes to the caller's array do not alter this
            // part.
            this.defines = defines.ToArray();
        }

        public string IncludeName => this.includeName;

        public string Code => this.code;

        public IReadOnlyList<ShaderDefine> ShaderDefines => this.defines;
    }
}
