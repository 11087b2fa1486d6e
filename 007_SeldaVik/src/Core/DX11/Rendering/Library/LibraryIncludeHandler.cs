/*
 * Supplies include files to the SharpDX D3D compiler. Local includes are resolved against
 * BaseShaderPath, read as text with every "export" removed, and returned as a rewound in-memory
 * stream; system includes and missing files yield null, and Close does nothing.
 */
using System;
using System.IO;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.Rendering.Library
{
    public class LibraryIncludeHandler 
        : SharpDX.CallbackBase, Include
    {
        private string baseShaderPath;
        public string BaseShaderPath
        {
            get
            {
                return baseShaderPath;
            }
            set
            {
                this.baseShaderPath = value;
            }
        }

        public void Close(Stream stream)
        {
        }

        public Stream Open(IncludeType type, string fileName, Stream parentStream)
        {
            if (type == IncludeType.Local)
            {
                //it opens relative to the curren path
                string totalpath = System.IO.Path.Combine(this.BaseShaderPath, fileName);
                if (System.IO.File.Exists(totalpath))
                {
                    string content = System.IO.File.ReadAllText(totalpath);
                    // A plain substring replace, so "export" is also removed from inside longer
                    // identifiers or comments.
                    content = content.Replace("export", "");
                    Stream ss = new MemoryStream();
                    StreamWriter wt = new StreamWriter(ss);
                    wt.Write(content);
                    // Flush pushes the buffered text into ss; disposing wt would close ss as well.
                    wt.Flush();
                    // Rewound so the compiler reads the content from the start.
                    ss.Position = 0;
                    return ss;
                }
                else
                {
                    return null;
                }
            }
            // Non-local (system) includes are not resolved here.
            return null;
        }
    }
}
